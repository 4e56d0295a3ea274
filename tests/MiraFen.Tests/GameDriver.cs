using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using Sce.PlayStation.Core.Environment;
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	// Drives the program as Main.Run does: Initialize, then each frame the device's events, Update
	// and Render, with the input given as the stand-in's standard input. The steps the tests share
	// are here too.
	public static class GameDriver
	{
		public static StringWriter s_Log;

		// Starts the program in the test's output folder, which holds Application/; a fresh start
		// drops the save in Documents/ first.
		public static Main Start(string szInput, bool bFresh = true)
		{
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			if (bFresh && Directory.Exists("Documents"))
			{
				Directory.Delete("Documents", true);
			}
			Feed(szInput);
			// The song the last run left playing ends with it, as it would with the process.
			if (TwoDeePSM.CSoundSystem.GetMusicPlayer() != null)
				typeof(Main).Assembly.GetType("MiraFen.CGameSounds").GetMethod("StopMusic").Invoke(null, null);
			s_Log = new StringWriter();
			Console.SetError(s_Log);
			Main app = new Main();
			app.Initialize();
			return app;
		}

		public static void Run(Main app, int iFrames)
		{
			for (int i = 0; i < iFrames; ++i)
			{
				SystemEvents.CheckEvents();
				app.Update();
				app.Render();
			}
		}

		// Runs until the condition holds, failing after iMaxFrames.
		public static void RunUntil(Main app, Func<bool> fnDone, int iMaxFrames, string szWhat)
		{
			for (int i = 0; i < iMaxFrames; ++i)
			{
				if (fnDone())
				{
					return;
				}
				Run(app, 1);
			}
			throw new Exception("not reached within " + iMaxFrames + " frames: " + szWhat);
		}

		// Feeds more input from the next frame on. The input never runs out inside a test, so the
		// stand-in never closes the process.
		public static void Feed(string szInput)
		{
			Console.SetIn(new StringReader(szInput + "\nwait 1000000\n"));
			SystemEvents.ResetInput();
		}

		// Feeds the input and runs the frames it takes.
		public static void Feed(Main app, string szInput, int iFrames = 10)
		{
			Feed(szInput);
			Run(app, iFrames);
		}

		// Feeds the steps, each followed by a short wait, and runs them.
		public static void Input(Main app, params string[] aSteps)
		{
			Feed(app, string.Join("\nwait 15\n", aSteps), aSteps.Length * 16 + 30);
		}

		// "tap X Y N" at the screen pixel showing 2D point fX,fY.
		public static string Tap(float fX, float fY, int iFrames = 1)
		{
			int x = (int)((fX - CRender.Get2DLeftX()) / (CRender.Get2DRightX() - CRender.Get2DLeftX()) * 960);
			int y = (int)((fY - CRender.Get2DTopY()) / (CRender.Get2DBottomY() - CRender.Get2DTopY()) * 544);
			return "tap " + x + " " + y + " " + iFrames;
		}

		public static int Count(string szEvent)
		{
			return Regex.Matches(s_Log.ToString(), szEvent).Count;
		}

		// A field of any access, of the object or (given a Type) static, declared on its type or a base.
		public static object Get(object o, string szField)
		{
			for (Type t = o as Type ?? o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(szField, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
				if (f != null)
				{
					return f.GetValue(o is Type ? null : o);
				}
			}
			throw new Exception(szField);
		}

		public static bool On(Main app, EUIScreen eScreen)
		{
			CUI ui = app.m_AcornsGame.GetUI();
			return ui != null && ui.ScreenIsActive(eScreen);
		}

		public static CUIScreen Screen(Main app, EUIScreen eScreen)
		{
			return (CUIScreen)((CUISystem)Get(app.m_AcornsGame.GetUI(), "m_pUISystem")).GetScreen((int)eScreen);
		}

		// Waits for the screen, then lets its slide-in settle before any key.
		public static void To(Main app, EUIScreen eScreen, int iMax = 900)
		{
			RunUntil(app, () => On(app, eScreen) && !app.m_AcornsGame.IsFading(), iMax, eScreen.ToString());
			Run(app, 40);
		}

		// Starts the program and runs it to the title screen, then iSettle frames more for it to
		// fade in and take input.
		public static Main ToTitle(bool bFresh = true, int iSettle = 60, int iMax = 900)
		{
			Main app = Start("", bFresh);
			RunUntil(app, () => On(app, EUIScreen.Title), iMax, "title");
			Run(app, iSettle);
			return app;
		}

		// Runs until the level is under way, past its opening fade.
		public static void InLevel(Main app, int iStarts = 1)
		{
			CGame game = app.m_AcornsGame;
			RunUntil(app, () => Count("StartLevel") >= iStarts && !game.InFrontEnd() && !game.IsFading(), 900, "level start");
			Run(app, 30);
		}

		// A fresh start with nothing cleared: Start on the title and OK on the controls screen
		// into 01-01-01, until it is under way.
		public static Main NewGame()
		{
			Main app = Start("wait 1000000");
			To(app, EUIScreen.Title);
			Feed(app, "Enter");
			To(app, EUIScreen.IntroControls);
			Feed(app, "Enter");
			InLevel(app);
			return app;
		}

		// A fresh start to the title, then Start and the controls screen into level iLevel.
		public static Main StartLevel(out CGame game, string szThen, int iLevel = 0)
		{
			Main app = ToTitle(true, 0, 700);
			game = app.m_AcornsGame;
			game.GetGameData().SetCurrentLevel(iLevel);
			Feed("wait 60\nEnter\nwait 60\nEnter\n" + szThen);
			return app;
		}

		// Holds Right through 01-01-01 until its results show.
		public static Main ToResults(out CGame game)
		{
			Main app = StartLevel(out game, "wait 200\nRight 900");
			RunUntil(app, () => On(app, EUIScreen.Results), 1500, "results");
			Run(app, 30);
			return app;
		}

		// Starts level iLevel as the level select screen does, once the title is up.
		public static CGame Play(Main app, int iLevel)
		{
			CGame game = app.m_AcornsGame;
			RunUntil(app, () => On(app, EUIScreen.Title) && !game.IsFading(), 900, "title");
			CUI ui = game.GetUI();
			ui.GetGameData().SetCurrentLevel(iLevel);
			ui.SetExitCode(EUIExitCode.StartLevel);
			ui.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
			RunUntil(app, () => game.GetEntityManager().GetPlayer() != null && !game.IsFading(), 300, "level");
			return game;
		}

		// Runs right a frame at a time until fnDone, jumping (if bJump) before a block or a gap
		// and pressing OK on a tutorial screen.
		public static void RunRight(Main app, Func<bool> fnDone, int iMaxFrames, bool bJump = true)
		{
			CGame game = app.m_AcornsGame;
			CEntityManager em = game.GetEntityManager();
			for (int i = 0; !fnDone(); ++i)
			{
				Assert.True(i < iMaxFrames, "not done in " + iMaxFrames + " frames at x " + game.GetPlayerPosition().fX);
				SVector2D v = game.GetPlayerPosition();
				bool bGap = em.IsTileSolidAt(new SVector2D(v.fX + 70, 650)) || !em.IsTileSolidAt(new SVector2D(v.fX + 60, 690));
				Feed(game.GetUI().ScreenIsActive(EUIScreen.Signpost) ? (i % 2 == 0 ? "wait 1" : "Enter") : bJump && bGap && i % 30 < 20 ? "Right Enter" : "Right");
				Run(app, 1);
			}
		}
	}
}
