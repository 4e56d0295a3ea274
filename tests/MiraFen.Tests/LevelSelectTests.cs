/*
 * Tests the level grid, which Enter on the title opens once progress exists. Cleared builds a save
 * with 01-01-01 completed by one real run, keeps its bytes for the test class, and writes them
 * back before each non-fresh start. Every test therefore begins from the same save, then moves the
 * selection with the pad or R/L and reads the current level and the logged StartLevel line.
 */
using System;
using System.IO;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class LevelSelectTests
	{
		/// <summary>
		/// Filled by the first call to Cleared and reused by later calls, so only one test pays for
		/// the long run through the level.
		/// </summary>
		static byte[] s_Cleared;

		// Starts with 01-01-01 cleared, as the game saved it after a run holding Right through it,
		// and opens the level grid from the title.
		static Main Cleared()
		{
			if (s_Cleared == null)
			{
				Main first = GameDriver.NewGame();
				GameDriver.Feed("Right 5000");
				// The save is read only after a LevelCompleted event has been logged, by which
				// point the completion has been stored.
				GameDriver.RunUntil(first, () => GameDriver.Count("LevelCompleted") > 0, 5000, "01-01-01 cleared");
				s_Cleared = File.ReadAllBytes("Documents/savegame.dat");
			}
			// The save must sit in Documents under the output folder before Start runs, and
			// passing false to Start keeps it from being wiped.
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			Directory.CreateDirectory("Documents");
			File.WriteAllBytes("Documents/savegame.dat", s_Cleared);
			Main app = GameDriver.Start("wait 1000000", false);
			GameDriver.To(app, EUIScreen.Title);
			GameDriver.Feed(app, "Enter");
			GameDriver.To(app, EUIScreen.LevelSelect);
			return app;
		}

		[Fact]
		public void ContinueOpensTheGridWhereTheArrowsPickAnUnlockedLevelToStart()
		{
			Main app = Cleared();
			CGameData data = app.m_AcornsGame.GetGameData();
			// With 01-01-01 cleared, the grid opens on the next level, index 1.
			Assert.Equal(1, data.GetCurrentLevel());
			GameDriver.Feed(app, "Left");
			Assert.Equal(0, data.GetCurrentLevel());
			GameDriver.Feed(app, "Right");
			GameDriver.Feed(app, "Enter");
			GameDriver.InLevel(app);
			Assert.Contains("StartLevel Level=Year 1, Spring, Stage 2", GameDriver.s_Log.ToString());
		}

		[Fact]
		public void LockedLevelsAndALockedChapterCantBePickedAndBackReturnsToTheTitle()
		{
			Main app = Cleared();
			CGameData data = app.m_AcornsGame.GetGameData();
			// 01-01-03 to the right and 01-02-02 below are locked, as is the whole of chapter 2.
			GameDriver.Feed(app, "Right");
			GameDriver.Feed(app, "Down");
			GameDriver.Feed(app, "R", 60);
			Assert.Equal(1, data.GetCurrentLevel());
			GameDriver.Feed(app, "Back");
			GameDriver.To(app, EUIScreen.Title);
			Assert.Equal(0, GameDriver.Count("StartLevel"));
		}

		[Fact]
		public void RAndLChangeChapterAndTakeTheSelectionAlong()
		{
			Main app = GameDriver.Start("wait 1000000");
			GameDriver.To(app, EUIScreen.Title);
			CGameData data = app.m_AcornsGame.GetGameData();
			data.UnlockAll();
			GameDriver.Feed(app, "Enter");
			GameDriver.To(app, EUIScreen.LevelSelect);
			GameDriver.Feed(app, "R", 60);
			// R moves the selection a chapter of 20 levels at a time: 0 to 20 to 40, and L moves
			// it back to 20.
			Assert.Equal(20, data.GetCurrentLevel());
			GameDriver.Feed(app, "R", 60);
			Assert.Equal(40, data.GetCurrentLevel());
			GameDriver.Feed(app, "L", 60);
			Assert.Equal(20, data.GetCurrentLevel());
			GameDriver.Feed(app, "Down");
			GameDriver.Feed(app, "Enter");
			GameDriver.InLevel(app);
			Assert.Contains("StartLevel Level=Year 2, Summer, Stage 1", GameDriver.s_Log.ToString());
		}
	}
}
