using System;
using System.IO;
using Sce.PlayStation.Core.Environment;
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class PlayLevelTests
	{
		// Starts level iLevel as the level select screen does, once the title is up.
		public static CGame Play(Main app, int iLevel)
		{
			CGame game = app.m_AcornsGame;
			GameDriver.RunUntil(app, () => game.GetUI() != null && game.IsTitleScreen() && !game.IsFading(), 900, "title");
			CUI ui = game.GetUI();
			ui.GetGameData().SetCurrentLevel(iLevel);
			ui.SetExitCode(EUIExitCode.StartLevel);
			ui.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
			GameDriver.RunUntil(app, () => game.GetEntityManager().GetPlayer() != null && !game.IsFading(), 300, "level");
			return game;
		}

		// Every shipped level starts (as a restart does) and runs and draws a few frames.
		// Feeds more input from the next frame on.
		public static void Feed(string szInput)
		{
			Console.SetIn(new StringReader(szInput + "\nwait 1000000\n"));
			SystemEvents.ResetInput();
		}

		[Fact]
		public void EveryLevelBuildsUpdatesAndDrawsItsEntities()
		{
			Main app = GameDriver.Start("Right 100000");
			CGame game = Play(app, 0);
			var start = typeof(CGame).GetMethod("StartLevel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			for (int i = 0; i < 60; ++i)
			{
				game.GetGameData().SetCurrentLevel(i);
				start.Invoke(game, null);
				GameDriver.Run(app, 5);
			}
		}

		[Fact]
		public void HoldingRightCollectsEveryAcornAndCompletesTheLevel()
		{
			Main app = GameDriver.Start("wait 400\nRight 100000");
			CGame game = Play(app, 0);
			CLevelData ld = game.GetLevelData();
			GameDriver.RunUntil(app, () => game.GetUI().ScreenIsActive(EUIScreen.Results), 900, "results " + ld.GetCollectedAcorns() + " " + game.GetPlayerPosition().fX);
			Assert.Equal(24, ld.GetCollectedAcorns());
			Assert.Contains("LevelCompleted", GameDriver.s_Log.ToString());
		}
	}
}
