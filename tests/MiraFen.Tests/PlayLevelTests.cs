using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class PlayLevelTests
	{
		[Fact]
		public void HoldingRightCollectsEveryAcornAndCompletesTheLevel()
		{
			Main app = GameDriver.Start("wait 300\nRight 100000");
			CGame game = GameDriver.Play(app, 0);
			CLevelData ld = game.GetLevelData();
			GameDriver.RunUntil(app, () => ld.GetCollectedAcorns() == 12, 600, "half the acorns");
			Assert.True(ld.GetTimer() < 59.0f);
			Assert.False(game.GetEntityManager().GetExit().IsOpen());
			GameDriver.RunUntil(app, () => game.GetUI().ScreenIsActive(EUIScreen.Results), 600, "results");
			Assert.Equal(24, ld.GetTotalAcorns());
			Assert.Equal(24, ld.GetCollectedAcorns());
			Assert.Contains("LevelCompleted", GameDriver.s_Log.ToString());
			Assert.True(game.GetGameData().LevelCleared(0));
		}

		// Every shipped level starts (as a restart does) and runs and draws a few frames.
		[Fact]
		public void EveryLevelBuildsUpdatesAndDrawsItsEntities()
		{
			Main app = GameDriver.Start("Right 100000");
			CGame game = GameDriver.Play(app, 0);
			var start = typeof(CGame).GetMethod("StartLevel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
			for (int i = 0; i < 60; ++i)
			{
				game.GetGameData().SetCurrentLevel(i);
				start.Invoke(game, null);
				GameDriver.Run(app, 5);
			}
		}

		// A jump from the start skips acorns: at the exit it stays shut and the player stays out.
		[Fact]
		public void ExitStaysShutWhileAnAcornRemains()
		{
			Main app = GameDriver.Start("wait 300\nRight Enter 100000");
			CGame game = GameDriver.Play(app, 0);
			GameDriver.RunUntil(app, () => game.GetPlayerPosition().fX > 2000.0f, 600, "exit");
			GameDriver.Run(app, 60);
			Assert.InRange(game.GetLevelData().GetCollectedAcorns(), 1, 23);
			Assert.False(game.GetEntityManager().GetExit().IsOpen());
			Assert.False(game.GetEntityManager().GetPlayer().IsExiting());
		}

		// Running into the first pool drowns the player (01-01-03); in 01-01-05 (past its
		// tutorial sign) the frog hurts twice and the ghost a third time, which poisons: each ends
		// on the failed screen.
		[Theory]
		[InlineData(2, false, EFailure.Drowned)]
		[InlineData(4, true, EFailure.Dead)]
		public void WaterAndEnemiesHurt(int iLevel, bool bJump, EFailure eFailure)
		{
			Main app = GameDriver.Start("wait 300");
			CGame game = GameDriver.Play(app, iLevel);
			GameDriver.RunRight(app, () => game.GetUI().ScreenIsActive(EUIScreen.Failed), 1200, bJump);
			Assert.Equal(eFailure, game.GetGameData().GetFailureType());
			Assert.Equal(bJump ? 0 : 3, game.GetLevelData().GetHitPoints());
		}

		// 02-01-03: a jump at the start bumps the switch block above, which flips the toggle
		// blocks; running on, the signpost opens its tutorial and OK resumes the level.
		[Fact]
		public void SwitchFlipsToggleBlocksAndSignpostOkResumes()
		{
			Main app = GameDriver.Start("wait 300");
			CGame game = GameDriver.Play(app, 22);
			CTileMap map = game.GetEntityManager().GetMap();
			GameDriver.RunUntil(app, () => game.GetEntityManager().GetPlayer().IsActive(), 300, "active");
			Assert.Equal(19, map.GetTile(11, 10));
			Assert.Equal(18, map.GetTile(13, 10));
			GameDriver.Feed("Enter 15");
			GameDriver.RunUntil(app, () => map.GetTile(13, 10) == 19, 60, "toggle");
			Assert.Equal(18, map.GetTile(11, 10));
			GameDriver.RunRight(app, () => game.GetUI().ScreenIsActive(EUIScreen.Signpost), 300, false);
			GameDriver.Feed("wait 30\nEnter\nRight 300");
			GameDriver.RunUntil(app, () => !game.GetUI().IsActive() && game.GetPlayerPosition().fX > 500.0f, 300, "resumed");
		}

		// Taps on the HUD's right-arrow area move the player right; a tap on the jump area jumps.
		[Fact]
		public void TouchOnHudButtonsMovesAndJumps()
		{
			Main app = GameDriver.Start("wait 300");
			CGame game = GameDriver.Play(app, 0);
			GameDriver.RunUntil(app, () => game.GetEntityManager().GetPlayer().IsActive(), 300, "active");
			GameDriver.Feed(string.Concat(System.Linq.Enumerable.Repeat("tap 300 500\n", 30)));
			GameDriver.Run(app, 60);
			Assert.InRange(game.GetPlayerPosition().fX, 165.0f, 400.0f);
			GameDriver.Feed("tap 800 500");
			GameDriver.RunUntil(app, () => game.GetPlayerPosition().fY < 660.0f, 20, "jump");
		}

		// A hop onto the spring (01-02-02) or into the cannon (02-01-01), or a run into the
		// portal (02-01-02), lifts the player far above any jump; a second jump press in the air
		// near a grapple point (01-02-03) swings from it.
		[Theory]
		[InlineData(6, 400.0f, "Right Enter 3")]
		[InlineData(20, 340.0f, "Right Enter 3")]
		[InlineData(21, 1000.0f, "Right Enter 3")]
		[InlineData(7, 600.0f, "Right Enter 10\nRight 10\nRight Enter 80")]
		public void SpringCannonPortalAndGrapplePointAct(int iLevel, float fJumpX, string szJump)
		{
			Main app = GameDriver.Start("wait 300");
			CGame game = GameDriver.Play(app, iLevel);
			CPlayerEntity player = game.GetEntityManager().GetPlayer();
			GameDriver.RunRight(app, () => game.GetPlayerPosition().fX > fJumpX || game.GetPlayerPosition().fY < 420.0f, 400, false);
			GameDriver.Feed(szJump + "\nRight 300");
			GameDriver.RunUntil(app, () => game.GetPlayerPosition().fY < 420.0f || player.IsSwinging(), 300, "lifted");
		}

		// Running and jumping on: the first baby squirrel of 01-02-04 is counted, the clock of
		// 01-01-03 adds 10 s and the star of 01-02-05 makes the player invincible.
		[Theory]
		[InlineData(8)]
		[InlineData(2)]
		[InlineData(9)]
		public void BabiesClocksAndPowerUpsArePickedUp(int iLevel)
		{
			Main app = GameDriver.Start("wait 300");
			CGame game = GameDriver.Play(app, iLevel);
			CLevelData ld = game.GetLevelData();
			GameDriver.RunRight(app, () => ld.GetCollectedBabySquirrels() + ld.GetAddedTime() > 0.0f || game.GetEntityManager().GetPlayer().IsInvincible(), 900);
			Assert.Equal(iLevel == 8 ? 1 : 0, ld.GetCollectedBabySquirrels());
			Assert.Equal(iLevel == 2 ? 10.0f : 0.0f, ld.GetAddedTime());
		}
	}
}
