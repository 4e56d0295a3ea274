using System;
using System.IO;
using System.Text.RegularExpressions;
using Sce.PlayStation.Core.Environment;
using Xunit;

namespace MiraFen.Tests
{
	// Steps shared by the playing tests: more input mid-run, waiting for a screen, counting log lines.
	public static class Play
	{
		public static void Feed(string szInput)
		{
			Console.SetIn(new StringReader(szInput + "\nwait 1000000\n"));
			SystemEvents.ResetInput();
		}

		// Waits for the screen, then lets its slide-in settle before any key.
		public static void To(Main app, EUIScreen eScreen, int iMax = 900)
		{
			CGame game = app.m_AcornsGame;
			GameDriver.RunUntil(app, () => game.GetUI() != null && game.GetUI().ScreenIsActive(eScreen) && !game.IsFading(), iMax, eScreen.ToString());
			GameDriver.Run(app, 40);
		}

		// Feeds the keys and runs the frames they take.
		public static void Keys(Main app, string szInput, int iFrames = 10)
		{
			Feed(szInput);
			GameDriver.Run(app, iFrames);
		}

		public static int Count(string szEvent)
		{
			return Regex.Matches(GameDriver.s_Log.ToString(), szEvent).Count;
		}

		// Runs until the level is under way, past its opening fade.
		public static void InLevel(Main app, int iStarts = 1)
		{
			CGame game = app.m_AcornsGame;
			GameDriver.RunUntil(app, () => Count("StartLevel") >= iStarts && !game.InFrontEnd() && !game.IsFading(), 900, "level start");
			GameDriver.Run(app, 30);
		}

		static byte[] s_Cleared;

		// Starts with 01-01-01 cleared, as the game saved it after a run holding Right through it.
		public static Main Cleared()
		{
			if (s_Cleared == null)
			{
				Main app = GameDriver.Start("wait 1000000");
				To(app, EUIScreen.Title);
				Keys(app, "Enter");
				To(app, EUIScreen.IntroControls);
				Keys(app, "Enter");
				InLevel(app);
				Feed("Right 5000");
				GameDriver.RunUntil(app, () => Count("LevelCompleted") > 0, 5000, "01-01-01 cleared");
				s_Cleared = File.ReadAllBytes("Documents/savegame.dat");
			}
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			Directory.CreateDirectory("Documents");
			File.WriteAllBytes("Documents/savegame.dat", s_Cleared);
			return GameDriver.Start("wait 1000000", false);
		}
	}

	[Collection("WorkingFolder")]
	public class NewGameTests
	{
		[Fact]
		public void StartWithNothingClearedGoesThroughTheControlsIntoTheFirstLevel()
		{
			Main app = GameDriver.Start("wait 1000000");
			CGame game = app.m_AcornsGame;
			Play.To(app, EUIScreen.Title);
			Play.Keys(app, "Enter");
			Play.To(app, EUIScreen.IntroControls);
			// The controls stay until their arrow is pressed.
			GameDriver.Run(app, 120);
			Assert.Equal(0, Play.Count("StartLevel"));
			Play.Keys(app, "Enter");
			Play.InLevel(app);
			Assert.Contains("StartLevel Level=Year 1, Spring, Stage 1", GameDriver.s_Log.ToString());
			Assert.Equal(0, game.GetGameData().GetCurrentLevel());
		}
	}
}
