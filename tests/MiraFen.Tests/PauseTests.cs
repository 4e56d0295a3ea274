/*
 * Drives the pause menu inside the first level with key input. InFirstLevel waits for the player's
 * first move, so position checks compare against a level already running. The first test checks
 * that pausing freezes movement, Continue resumes it, and Restart and Exit each pass a
 * confirmation before logging their event. The second test checks that Back, or Enter on the
 * dialog's Cancel, returns to the pause screen with nothing logged.
 */
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class PauseTests
	{
		static Main InFirstLevel()
		{
			Main app = GameDriver.NewGame();
			// The squirrel takes its first step a moment after the level shows.
			float fX = app.m_AcornsGame.GetPlayerPosition().fX;
			GameDriver.Feed("Right 600");
			GameDriver.RunUntil(app, () => app.m_AcornsGame.GetPlayerPosition().fX > fX, 300, "first step");
			// Feeding new input replaces the held Right, so the player stops being driven before
			// each test feeds its own keys.
			GameDriver.Feed(app, "wait 5");
			return app;
		}

		[Fact]
		public void StartPausesContinueResumesRestartAndExitAskFirst()
		{
			Main app = InFirstLevel();
			CGame game = app.m_AcornsGame;
			GameDriver.Feed(app, "Start");
			GameDriver.To(app, EUIScreen.Paused);
			float fX = game.GetPlayerPosition().fX;
			GameDriver.Feed(app, "Right 30", 30);
			// Held Right while paused must leave the position exactly unchanged.
			Assert.Equal(fX, game.GetPlayerPosition().fX);
			// Continue has the focus.
			GameDriver.Feed(app, "Enter", 60);
			Assert.False(game.GetUI().IsActive());
			GameDriver.Feed(app, "Right 30", 30);
			Assert.True(game.GetPlayerPosition().fX > fX);

			GameDriver.Feed(app, "Start");
			GameDriver.To(app, EUIScreen.Paused);
			// From Continue, one Left reaches Restart and two reach Exit, as the logged
			// PauseRestart and PauseQuit counts confirm.
			GameDriver.Feed(app, "Left\nwait 3\nEnter");
			GameDriver.To(app, EUIScreen.ConfirmationDialog);
			GameDriver.Feed(app, "Right\nwait 3\nEnter");
			// The restart is done only once a second StartLevel has been logged and its fade has
			// ended.
			GameDriver.InLevel(app, 2);
			Assert.Equal(1, GameDriver.Count("PauseRestart"));

			GameDriver.Feed(app, "Start");
			GameDriver.To(app, EUIScreen.Paused);
			GameDriver.Feed(app, "Left\nwait 3\nLeft\nwait 3\nEnter");
			GameDriver.To(app, EUIScreen.ConfirmationDialog);
			Assert.Equal(0, GameDriver.Count("PauseQuit"));
			GameDriver.Feed(app, "Right\nwait 3\nEnter");
			GameDriver.To(app, EUIScreen.LevelSelect);
			Assert.Equal(1, GameDriver.Count("PauseQuit"));
		}

		[Fact]
		public void BackCancelsTheConfirmationAndLeavesTheLevelPaused()
		{
			Main app = InFirstLevel();
			GameDriver.Feed(app, "Start");
			GameDriver.To(app, EUIScreen.Paused);
			GameDriver.Feed(app, "Left\nwait 3\nLeft\nwait 3\nEnter");
			GameDriver.To(app, EUIScreen.ConfirmationDialog);
			GameDriver.Feed(app, "Back");
			GameDriver.To(app, EUIScreen.Paused);
			GameDriver.Feed(app, "Left\nwait 3\nEnter");
			GameDriver.To(app, EUIScreen.ConfirmationDialog);
			// Enter on the focused Cancel.
			GameDriver.Feed(app, "Enter");
			GameDriver.To(app, EUIScreen.Paused);
			Assert.Equal(1, GameDriver.Count("StartLevel"));
			Assert.Equal(0, GameDriver.Count("PauseQuit|PauseRestart"));
		}
	}
}
