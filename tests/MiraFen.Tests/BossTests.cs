using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class BossTests
	{
		// Each boss level is a race: the boss flies its markers towards the exit while the player
		// runs and jumps there first, which completes the level.
		[Theory]
		[InlineData(19)]
		[InlineData(39)]
		[InlineData(59)]
		public void BossRacesAndIsBeatenToTheExit(int iLevel)
		{
			Main app = GameDriver.Start("wait 300");
			CGame game = GameDriver.Play(app, iLevel);
			CEntityManager em = game.GetEntityManager();
			Assert.True(game.GetGameData().CurrentLevelIsBoss());
			float fBossX = em.GetBoss().GetPosition().fX;
			GameDriver.RunRight(app, () => em.GetPlayer().IsExiting(), 1200);
			Assert.True(em.GetBoss().GetPosition().fX > fBossX + 1000.0f);
			Assert.True(em.CalcBossRaceProgress(em.GetBoss().GetPosition()) < 1.0f);
			GameDriver.RunUntil(app, () => game.GetUI().ScreenIsActive(EUIScreen.Results), 300, "results");
			Assert.Contains("LevelCompleted", GameDriver.s_Log.ToString());
			Assert.True(game.GetGameData().LevelCleared(iLevel));
		}
	}
}
