using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class ProgressTreeTests
	{
		static string[] Stats(Main app)
		{
			return (string[])GameDriver.Get(GameDriver.Screen(app, EUIScreen.ProgressTree), "m_astrStatValue");
		}

		[Fact]
		public void ContinueAfterResultsPlaysTheNextLevelAndTheTitleShowsTheTotals()
		{
			Main app = GameDriver.ToResults(out CGame game);
			GameDriver.Feed("Enter");
			GameDriver.RunUntil(app, () => game.InProgressTree(), 200, "tree");
			Assert.False(game.GetUI().ProgressTreeFromFE());
			GameDriver.Feed("wait 120\nEnter");
			GameDriver.RunUntil(app, () => GameDriver.s_Log.ToString().Contains("StartLevel Level=Year 1, Spring, Stage 2"), 400, "next level");
			Assert.Equal(1, game.GetGameData().GetCurrentLevel());

			// From the title's acorn button (on a new start of the saved game) it shows the
			// totals and stats, and Continue goes back to the title.
			app = GameDriver.ToTitle(false, 0, 700);
			game = app.m_AcornsGame;
			GameDriver.Feed("wait 60\nRight\nwait 5\nEnter");
			GameDriver.RunUntil(app, () => game.InProgressTree(), 200, "tree");
			Assert.True(game.GetUI().ProgressTreeFromFE());
			Assert.Equal(new[] { "1/57", "0/3", "1/60", "1/60" }, Stats(app));
			Assert.Equal(24 + 2 * CGameData.BonusAcorns, game.GetGameData().GetOverallTotalCollectedAcorns());
			GameDriver.Feed("wait 120\nEnter");
			GameDriver.RunUntil(app, () => GameDriver.On(app, EUIScreen.Title), 300, "title again");
		}

		[Fact]
		public void AfterTheLastLevelContinueGoesToTheCredits()
		{
			Main app = GameDriver.ToResults(out CGame game);
			// As if the level just completed were the game's last.
			game.GetGameData().SetCurrentLevel(59);
			GameDriver.Feed("Enter\nwait 200\nEnter");
			GameDriver.RunUntil(app, () => GameDriver.On(app, EUIScreen.Credits), 600, "credits");
			Assert.Equal(59, game.GetGameData().GetCurrentLevel());
		}
	}
}
