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
			Main app = Menus.ToTitle();
			Menus.Input(app, Menus.Tap(408, 550));
			Assert.True(Menus.On(app, EUIScreen.Leaderboards));
			Assert.Contains("ViewLeaderboards", GameDriver.s_Log.ToString());
			object screen = Menus.Screen(app, EUIScreen.Leaderboards);
			Assert.Equal(BoardState.Display, (BoardState)Menus.Get(screen, "m_BoardState"));
			// Five boards: the fifth tap on Next finds the last board and stays.
			for (int i = 0; i < 5; ++i)
			{
				Menus.Input(app, Menus.Tap(785, 50));
			}
			Assert.Equal(4, (int)Menus.Get(screen, "m_iCurrentBoardIndex"));
			Menus.Input(app, Menus.Tap(165, 50));
			Assert.Equal(3, (int)Menus.Get(screen, "m_iCurrentBoardIndex"));
			Assert.Equal(BoardState.Display, (BoardState)Menus.Get(screen, "m_BoardState"));
			Menus.Input(app, Menus.Tap(1032, 52));
			Assert.True(Menus.On(app, EUIScreen.Title));
		}

		[Fact]
		public void SignedOutTheStatsButtonsAreGreyedAndRefuse()
		{
			Main app = Menus.ToTitle();
			CStats.SetAuth(false);
			Menus.Input(app, Menus.Tap(408, 550), Menus.Tap(672, 460));
			Assert.True(Menus.On(app, EUIScreen.Title));
			Assert.DoesNotContain("ViewLeaderboards", GameDriver.s_Log.ToString());
			Assert.DoesNotContain("ViewAchievements", GameDriver.s_Log.ToString());
		}
	}
}
