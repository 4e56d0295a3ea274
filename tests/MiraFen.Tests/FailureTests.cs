/*
 * Drives levels to the failed screen. A clock cut to its last second fails as time up, Retry
 * restarts the level with a full timer at the start, and Left then Enter exits to level select
 * with nothing cleared, unlocked or timed. Running into water on level 2 drowns.
 */
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class FailureTests
	{
		// Runs the level's clock down to a second, as waiting out its 60 s would.
		static void TimeOut(Main app, CGame game)
		{
			// The timer sits strictly between 0 and 60 only once the level's countdown has begun,
			// so the cut below lands on a live clock.
			GameDriver.RunUntil(app, () => game.GetLevelData().GetTimer() > 0.0f && game.GetLevelData().GetTimer() < 60.0f, 400, "level running");
			// Subtracting the timer less one leaves 1 s whatever the clock showed: 57.5 - 56.5 =
			// 1.
			game.GetLevelData().DecTimer(game.GetLevelData().GetTimer() - 1.0f);
			GameDriver.RunUntil(app, () => GameDriver.On(app, EUIScreen.Failed), 300, "failed");
			GameDriver.Run(app, 30);
		}

		[Fact]
		public void RunningOutOfTimeFailsRetryRestartsAndExitGoesToLevelSelect()
		{
			Main app = GameDriver.StartLevel(out CGame game, "wait 200\nRight 30");
			TimeOut(app, game);
			Assert.Equal(EFailure.TimeUp, game.GetGameData().GetFailureType());

			GameDriver.Feed("Enter");
			GameDriver.RunUntil(app, () => !GameDriver.On(app, EUIScreen.Failed) && game.GetLevelData().GetTimer() == 60.0f, 200, "retry");
			Assert.Equal(160.0f, game.GetPlayerPosition().fX);

			TimeOut(app, game);
			GameDriver.Feed("Left\nwait 5\nEnter");
			GameDriver.RunUntil(app, () => GameDriver.On(app, EUIScreen.LevelSelect), 200, "level select");
			CGameData gd = game.GetGameData();
			Assert.False(gd.LevelCleared(0) || gd.LevelUnlocked(1));
			// A failed run records no best time, so level 0's best time stays below zero.
			Assert.True(gd.GetLevelState(0).fBestTime < 0.0f);
		}

		[Fact]
		public void FallingInWaterDrowns()
		{
			Main app = GameDriver.StartLevel(out CGame game, "wait 200\nRight 300", 2);
			GameDriver.RunUntil(app, () => GameDriver.On(app, EUIScreen.Failed), 800, "failed");
			Assert.Equal(EFailure.Drowned, game.GetGameData().GetFailureType());
		}
	}
}
