using System.Reflection;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class ProgressTreeTests
	{
		static string[] Stats(CGame game)
		{
			object tree = typeof(CUI).GetField("m_pUISystem", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game.GetUI());
			tree = tree.GetType().GetMethod("GetScreen").Invoke(tree, new object[] { (int)EUIScreen.ProgressTree });
			return (string[])typeof(CProgressTreeScreen).GetField("m_astrStatValue", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tree);
		}

		[Fact]
		public void ContinueAfterResultsPlaysTheNextLevelAndTheTitleShowsTheTotals()
		{
			Main app = LevelPlay.ToResults(out CGame game);
			LevelPlay.Feed("Enter");
			GameDriver.RunUntil(app, () => game.InProgressTree(), 200, "tree");
			Assert.False(game.GetUI().ProgressTreeFromFE());
			LevelPlay.Feed("wait 120\nEnter");
			GameDriver.RunUntil(app, () => GameDriver.s_Log.ToString().Contains("StartLevel Level=Year 1, Spring, Stage 2"), 400, "next level");
			Assert.Equal(1, game.GetGameData().GetCurrentLevel());

			// From the title's acorn button (on a new start of the saved game) it shows the
			// totals and stats, and Continue goes back to the title.
			app = GameDriver.Start("", false);
			game = app.m_AcornsGame;
			GameDriver.RunUntil(app, () => LevelPlay.On(game, EUIScreen.Title), 700, "title");
			LevelPlay.Feed("wait 60\nRight\nwait 5\nEnter");
			GameDriver.RunUntil(app, () => game.InProgressTree(), 200, "tree");
			Assert.True(game.GetUI().ProgressTreeFromFE());
			Assert.Equal(new[] { "1/57", "0/3", "1/60", "1/60" }, Stats(game));
			Assert.Equal(24 + 2 * CGameData.BonusAcorns, game.GetGameData().GetOverallTotalCollectedAcorns());
			LevelPlay.Feed("wait 120\nEnter");
			GameDriver.RunUntil(app, () => LevelPlay.On(game, EUIScreen.Title), 300, "title again");
		}

		[Fact]
		public void AfterTheLastLevelContinueGoesToTheCredits()
		{
			Main app = LevelPlay.ToResults(out CGame game);
			// As if the level just completed were the game's last.
			game.GetGameData().SetCurrentLevel(59);
			LevelPlay.Feed("Enter\nwait 200\nEnter");
			GameDriver.RunUntil(app, () => LevelPlay.On(game, EUIScreen.Credits), 600, "credits");
			Assert.Equal(59, game.GetGameData().GetCurrentLevel());
		}
	}
}
