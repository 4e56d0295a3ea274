/*
 * Checks that a fresh start, scripted only to wait, reaches the title screen with the game music
 * playing.
 */
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class StartTests
	{
		[Fact]
		public void StartsThroughTheSplashesToTheTitleWithItsMusic()
		{
			Main app = GameDriver.Start("wait 600");
			CGame game = app.m_AcornsGame;
			GameDriver.Run(app, 600);
			Assert.True(game.IsTitleScreen());
			Assert.True(CSoundSystem.GetMusicPlayer().IsGameMusicPlaying);
		}
	}
}
