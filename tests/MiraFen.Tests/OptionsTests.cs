using System;
using System.IO;
using System.Reflection;
using Sce.PlayStation.Core.Environment;
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	// Front-end steps shared by the options, customization, achievement and leaderboard tests.
	static class Menus
	{
		// Starts the program and runs it to the title screen, faded in.
		public static Main ToTitle(bool bFresh = true)
		{
			Main app = GameDriver.Start("", bFresh);
			CGame game = app.m_AcornsGame;
			GameDriver.RunUntil(app, () => game.GetUI() != null && game.IsTitleScreen(), 900, "title");
			GameDriver.Run(app, 60);
			return app;
		}

		// Feeds the steps to the stand-in, each followed by a short wait, and runs them.
		public static void Input(Main app, params string[] aSteps)
		{
			Console.SetIn(new StringReader(string.Join("\nwait 15\n", aSteps) + "\nwait 1000000\n"));
			SystemEvents.ResetInput();
			GameDriver.Run(app, aSteps.Length * 16 + 30);
		}

		public static bool On(Main app, EUIScreen eScreen)
		{
			return app.m_AcornsGame.GetUI().ScreenIsActive(eScreen);
		}

		// A 2D point (640 high) as a tap on the 960x544 screen.
		public static string Tap(float fX, float fY)
		{
			return "tap " + (int)(fX * 0.85f) + " " + (int)(fY * 0.85f);
		}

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

		public static object Screen(Main app, EUIScreen eScreen)
		{
			return ((CUISystem)Get(app.m_AcornsGame.GetUI(), "m_pUISystem")).GetScreen((int)eScreen);
		}
	}

	[Collection("WorkingFolder")]
	public class OptionsTests
	{
		[Fact]
		public void VolumesChangeAndOkKeepsAndSavesThem()
		{
			Main app = Menus.ToTitle();
			CGameData gd = app.m_AcornsGame.GetGameData();
			Menus.Input(app, "Down", "Enter");
			Assert.True(Menus.On(app, EUIScreen.Options));
			// Cancel has the focus: up to the music "<" twice, then the effects ">" once.
			Menus.Input(app, "Up", "Up", "Up", "Enter", "Enter", "Down", "Right", "Enter");
			Assert.Equal(0.3f, CSoundSystem.GetMasterMusicVol(), 3);
			Assert.Equal(0.6f, CSoundSystem.GetMasterSFXVol(), 3);
			Assert.Equal(5, gd.GetMusicVolume());
			// Down from the reset row lands on Cancel; OK is to its right.
			Menus.Input(app, "Down", "Down", "Right", "Enter");
			Assert.True(Menus.On(app, EUIScreen.Title));
			Assert.Equal(3, gd.GetMusicVolume());
			byte[] ab = File.ReadAllBytes("Documents/savegame.dat");
			Assert.Equal(3, BitConverter.ToInt32(ab, 8));
			Assert.Equal(6, BitConverter.ToInt32(ab, 12));
		}

		[Fact]
		public void CancelAfterChangingAVolumeRestoresIt()
		{
			Main app = Menus.ToTitle();
			Menus.Input(app, "Down", "Enter");
			Menus.Input(app, "Up", "Up", "Up", "Right", "Enter");
			Assert.Equal(0.6f, CSoundSystem.GetMasterMusicVol(), 3);
			Menus.Input(app, "Down", "Down", "Down", "Enter");
			Assert.True(Menus.On(app, EUIScreen.Title));
			Assert.Equal(5, app.m_AcornsGame.GetGameData().GetMusicVolume());
			Assert.Equal(0.5f, CSoundSystem.GetMasterMusicVol(), 3);
			Assert.False(File.Exists("Documents/savegame.dat"));
		}

		[Fact]
		public void ResetAsksFirstThenClearsProgressAndSaves()
		{
			Main app = Menus.ToTitle();
			CGameData gd = app.m_AcornsGame.GetGameData();
			gd.UnlockAll();
			Menus.Input(app, "Down", "Enter");
			Menus.Input(app, "Up", "Enter");
			Assert.True(Menus.On(app, EUIScreen.ConfirmationDialog));
			// Cancel has the focus in the dialog.
			Menus.Input(app, "Enter");
			Assert.True(Menus.On(app, EUIScreen.Options));
			Assert.True(gd.LevelUnlocked(1));
			Assert.False(File.Exists("Documents/savegame.dat"));
			Menus.Input(app, "Up", "Enter");
			Menus.Input(app, "Right", "Enter");
			Assert.True(Menus.On(app, EUIScreen.Options));
			Assert.False(gd.LevelUnlocked(1));
			Assert.Contains("Game Data Reset", GameDriver.s_Log.ToString());
			Assert.True(File.Exists("Documents/savegame.dat"));
		}
	}
}
