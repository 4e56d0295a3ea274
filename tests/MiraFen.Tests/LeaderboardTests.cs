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
			Main app = FrontEnd.ToTitle();
			FrontEnd.Input(app, FrontEnd.Tap(408, 550));
			Assert.True(FrontEnd.On(app, EUIScreen.Leaderboards));
			Assert.Contains("ViewLeaderboards", GameDriver.s_Log.ToString());
			object screen = FrontEnd.Screen(app, EUIScreen.Leaderboards);
			Assert.Equal(BoardState.Display, (BoardState)FrontEnd.Get(screen, "m_BoardState"));
			// Five boards: the fifth tap on Next finds the last board and stays.
			for (int i = 0; i < 5; ++i)
			{
				FrontEnd.Input(app, FrontEnd.Tap(785, 50));
			}
			Assert.Equal(4, (int)FrontEnd.Get(screen, "m_iCurrentBoardIndex"));
			FrontEnd.Input(app, FrontEnd.Tap(165, 50));
			Assert.Equal(3, (int)FrontEnd.Get(screen, "m_iCurrentBoardIndex"));
			Assert.Equal(BoardState.Display, (BoardState)FrontEnd.Get(screen, "m_BoardState"));
			FrontEnd.Input(app, FrontEnd.Tap(1032, 52));
			Assert.True(FrontEnd.On(app, EUIScreen.Title));
		}

		[Fact]
		public void SignedOutTheStatsButtonsAreGreyedAndRefuse()
		{
			Main app = FrontEnd.ToTitle();
			CStats.SetAuth(false);
			FrontEnd.Input(app, FrontEnd.Tap(408, 550), FrontEnd.Tap(672, 460));
			Assert.True(FrontEnd.On(app, EUIScreen.Title));
			Assert.DoesNotContain("ViewLeaderboards", GameDriver.s_Log.ToString());
			Assert.DoesNotContain("ViewAchievements", GameDriver.s_Log.ToString());
		}
	}
}
