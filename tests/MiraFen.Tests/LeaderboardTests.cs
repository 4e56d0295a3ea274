/*
 * Opens the leaderboard screen with taps on the title and pages through its boards, reading the
 * screen's private fields by reflection. When signed out, the same taps leave the title up and log
 * no view request.
 */
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class LeaderboardTests
	{
		[Fact]
		public void TheBoardsOpenFromTheTitleAndPage()
		{
			Main app = GameDriver.ToTitle();
			GameDriver.Input(app, GameDriver.Tap(408, 550));
			Assert.True(GameDriver.On(app, EUIScreen.Leaderboards));
			Assert.Contains("ViewLeaderboards", GameDriver.s_Log.ToString());
			object screen = GameDriver.Screen(app, EUIScreen.Leaderboards);
			Assert.Equal(BoardState.Display, (BoardState)GameDriver.Get(screen, "m_BoardState"));
			// Five boards: the fifth tap on Next finds the last board and stays.
			for (int i = 0; i < 5; ++i)
			{
				GameDriver.Input(app, GameDriver.Tap(785, 50));
			}
			Assert.Equal(4, (int)GameDriver.Get(screen, "m_iCurrentBoardIndex"));
			// Back from the last board steps down one index, and the board is in its display state
			// again straight away.
			GameDriver.Input(app, GameDriver.Tap(165, 50));
			Assert.Equal(3, (int)GameDriver.Get(screen, "m_iCurrentBoardIndex"));
			Assert.Equal(BoardState.Display, (BoardState)GameDriver.Get(screen, "m_BoardState"));
			GameDriver.Input(app, GameDriver.Tap(1032, 52));
			Assert.True(GameDriver.On(app, EUIScreen.Title));
		}

		[Fact]
		public void SignedOutTheStatsButtonsAreGreyedAndRefuse()
		{
			Main app = GameDriver.ToTitle();
			// Auth is turned off only after the title is up, so the taps that follow see a
			// signed-out player.
			CStats.SetAuth(false);
			// Both stats buttons are tapped, and neither may open its screen or log its view.
			GameDriver.Input(app, GameDriver.Tap(408, 550), GameDriver.Tap(672, 460));
			Assert.True(GameDriver.On(app, EUIScreen.Title));
			Assert.DoesNotContain("ViewLeaderboards", GameDriver.s_Log.ToString());
			Assert.DoesNotContain("ViewAchievements", GameDriver.s_Log.ToString());
		}
	}
}
