using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class PauseTests
	{
		static Main InFirstLevel()
		{
			Main app = GameDriver.Start("wait 1000000");
			Play.To(app, EUIScreen.Title);
			Play.Keys(app, "Enter");
			Play.To(app, EUIScreen.IntroControls);
			Play.Keys(app, "Enter");
			Play.InLevel(app);
			// The squirrel takes its first step a moment after the level shows.
			float fX = app.m_AcornsGame.GetPlayerPosition().fX;
			Play.Feed("Right 600");
			GameDriver.RunUntil(app, () => app.m_AcornsGame.GetPlayerPosition().fX > fX, 300, "first step");
			Play.Keys(app, "wait 5");
			return app;
		}

		[Fact]
		public void StartPausesContinueResumesRestartAndExitAskFirst()
		{
			Main app = InFirstLevel();
			CGame game = app.m_AcornsGame;
			Play.Keys(app, "Start");
			Play.To(app, EUIScreen.Paused);
			float fX = game.GetPlayerPosition().fX;
			Play.Keys(app, "Right 30", 30);
			Assert.Equal(fX, game.GetPlayerPosition().fX);
			// Continue has the focus.
			Play.Keys(app, "Enter", 60);
			Assert.False(game.GetUI().IsActive());
			Play.Keys(app, "Right 30", 30);
			Assert.True(game.GetPlayerPosition().fX > fX);

			Play.Keys(app, "Start");
			Play.To(app, EUIScreen.Paused);
			Play.Keys(app, "Left\nwait 3\nEnter");
			Play.To(app, EUIScreen.ConfirmationDialog);
			Play.Keys(app, "Right\nwait 3\nEnter");
			Play.InLevel(app, 2);
			Assert.Equal(1, Play.Count("PauseRestart"));

			Play.Keys(app, "Start");
			Play.To(app, EUIScreen.Paused);
			Play.Keys(app, "Left\nwait 3\nLeft\nwait 3\nEnter");
			Play.To(app, EUIScreen.ConfirmationDialog);
			Assert.Equal(0, Play.Count("PauseQuit"));
			Play.Keys(app, "Right\nwait 3\nEnter");
			Play.To(app, EUIScreen.LevelSelect);
			Assert.Equal(1, Play.Count("PauseQuit"));
		}

		[Fact]
		public void BackCancelsTheConfirmationAndLeavesTheLevelPaused()
		{
			Main app = InFirstLevel();
			Play.Keys(app, "Start");
			Play.To(app, EUIScreen.Paused);
			Play.Keys(app, "Left\nwait 3\nLeft\nwait 3\nEnter");
			Play.To(app, EUIScreen.ConfirmationDialog);
			Play.Keys(app, "Back");
			Play.To(app, EUIScreen.Paused);
			Play.Keys(app, "Left\nwait 3\nEnter");
			Play.To(app, EUIScreen.ConfirmationDialog);
			// Enter on the focused Cancel.
			Play.Keys(app, "Enter");
			Play.To(app, EUIScreen.Paused);
			Assert.Equal(1, Play.Count("StartLevel"));
			Assert.Equal(0, Play.Count("PauseQuit|PauseRestart"));
		}
	}
}
