/*
 * Tests the options screen, which Down then Enter on the title opens. Volume changes reach the
 * sound system at once, but they reach the game data and the save file only through OK. Cancel
 * restores the sound from the unchanged game data and writes nothing. Reset asks through a
 * confirmation dialog whose focus starts on Cancel, and only its confirm clears the unlocks and
 * saves.
 */
using System;
using System.IO;
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class OptionsTests
	{
		[Fact]
		public void VolumesChangeAndOkKeepsAndSavesThem()
		{
			Main app = GameDriver.ToTitle();
			CGameData gd = app.m_AcornsGame.GetGameData();
			GameDriver.Input(app, "Down", "Enter");
			Assert.True(GameDriver.On(app, EUIScreen.Options));
			// Cancel has the focus: up past reset and replay to the music "<" twice, then the
			// effects ">" once.
			GameDriver.Input(app, "Up", "Up", "Up", "Up", "Enter", "Enter", "Down", "Right", "Enter");
			// Volumes step in tenths from the default 5: two presses of the music "<" give 3, or
			// 0.3, and one press of the effects ">" gives 6, or 0.6.
			Assert.Equal(0.3f, CSoundSystem.GetMasterMusicVol(), 3);
			Assert.Equal(0.6f, CSoundSystem.GetMasterSFXVol(), 3);
			// The game data still holds 5 until OK commits the new levels.
			Assert.Equal(5, gd.GetMusicVolume());
			// Down from the reset row lands on Cancel; OK is to its right.
			GameDriver.Input(app, "Down", "Down", "Down", "Right", "Enter");
			Assert.True(GameDriver.On(app, EUIScreen.Title));
			Assert.Equal(3, gd.GetMusicVolume());
			byte[] ab = File.ReadAllBytes("Documents/savegame.dat");
			// The save stores the music level at byte 8 and the effects level at byte 12, each as
			// a 32-bit integer.
			Assert.Equal(3, BitConverter.ToInt32(ab, 8));
			Assert.Equal(6, BitConverter.ToInt32(ab, 12));
		}

		[Fact]
		public void CancelAfterChangingAVolumeRestoresIt()
		{
			Main app = GameDriver.ToTitle();
			GameDriver.Input(app, "Down", "Enter");
			GameDriver.Input(app, "Up", "Up", "Up", "Up", "Right", "Enter");
			Assert.Equal(0.6f, CSoundSystem.GetMasterMusicVol(), 3);
			GameDriver.Input(app, "Down", "Down", "Down", "Down", "Enter");
			Assert.True(GameDriver.On(app, EUIScreen.Title));
			Assert.Equal(5, app.m_AcornsGame.GetGameData().GetMusicVolume());
			Assert.Equal(0.5f, CSoundSystem.GetMasterMusicVol(), 3);
			// Cancel writes no save, and the fresh start has already deleted any earlier one.
			Assert.False(File.Exists("Documents/savegame.dat"));
		}

		[Fact]
		public void ReplayRowIsReachedWithThePadAndStartsTheIntro()
		{
			Main app = GameDriver.ToTitle();
			GameDriver.Input(app, "Down", "Enter");
			// Cancel has the focus: up past the reset row to the replay row.
			GameDriver.Input(app, "Up", "Up", "Enter");
			GameDriver.To(app, EUIScreen.IntroControls);
		}

		[Fact]
		public void ResetAsksFirstThenClearsProgressAndSaves()
		{
			Main app = GameDriver.ToTitle();
			CGameData gd = app.m_AcornsGame.GetGameData();
			gd.UnlockAll();
			GameDriver.Input(app, "Down", "Enter");
			GameDriver.Input(app, "Up", "Enter");
			Assert.True(GameDriver.On(app, EUIScreen.ConfirmationDialog));
			// Cancel has the focus in the dialog.
			GameDriver.Input(app, "Enter");
			Assert.True(GameDriver.On(app, EUIScreen.Options));
			Assert.True(gd.LevelUnlocked(1));
			Assert.False(File.Exists("Documents/savegame.dat"));
			GameDriver.Input(app, "Up", "Enter");
			GameDriver.Input(app, "Right", "Enter");
			Assert.True(GameDriver.On(app, EUIScreen.Options));
			Assert.False(gd.LevelUnlocked(1));
			Assert.Contains("Game Data Reset", GameDriver.s_Log.ToString());
			Assert.True(File.Exists("Documents/savegame.dat"));
		}
	}
}
