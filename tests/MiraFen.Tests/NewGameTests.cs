/*
 * A fresh start's Enter on the title opens the controls screen, which waits for input; its Enter
 * then starts level index 0.
 */
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class NewGameTests
	{
		[Fact]
		public void StartWithNothingClearedGoesThroughTheControlsIntoTheFirstLevel()
		{
			Main app = GameDriver.Start("wait 1000000");
			CGame game = app.m_AcornsGame;
			GameDriver.To(app, EUIScreen.Title);
			GameDriver.Feed(app, "Enter");
			GameDriver.To(app, EUIScreen.IntroControls);
			// The controls stay until their arrow is pressed.
			GameDriver.Run(app, 120);
			Assert.Equal(0, GameDriver.Count("StartLevel"));
			GameDriver.Feed(app, "Enter");
			GameDriver.InLevel(app);
			Assert.Contains("StartLevel Level=Year 1, Spring, Stage 1", GameDriver.s_Log.ToString());
			// Level index 0 is the one logged as Year 1, Spring, Stage 1.
			Assert.Equal(0, game.GetGameData().GetCurrentLevel());
		}
	}
}
