using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class AboutTests
	{
		[Fact]
		public void HelpIconShowsAboutWhoseButtonsHandTheLegalPagesToTheBrowser()
		{
			Main app = GameDriver.ToTitle();
			CUI ui = app.m_AcornsGame.GetUI();
			GameDriver.Feed(GameDriver.Tap(CRender.Get2DLeftX() + 64, CRender.Get2DTopY() + 64));
			GameDriver.RunUntil(app, () => ui.ScreenIsActive(EUIScreen.About), 60, "about");
			GameDriver.Run(app, 60);
			float fX = CRender.Get2DCentreX(), fY = CRender.Get2DMiddleY() + 20;
			// The three taps are 85 units apart down the centre. Each is followed by 30 frames of
			// waiting, so every press is released before the next one lands.
			GameDriver.Feed(GameDriver.Tap(fX, fY - 85) + "\nwait 30\n" + GameDriver.Tap(fX, fY) + "\nwait 30\n" + GameDriver.Tap(fX, fY + 85));
			GameDriver.Run(app, 100);
			Assert.Contains("browser: http://legal.example/legalapp/mobileeula/US/en/GM/\nbrowser: http://legal.example/legalapp/WEBPRIVACY/US/en/PC/\nbrowser: http://legal.example/legalapp/WEBTERMS/US/en/PC/\n", GameDriver.s_Log.ToString());
			GameDriver.Feed(GameDriver.Tap(CRender.Get2DRightX() - 80, CRender.Get2DBottomY() - 80));
			GameDriver.RunUntil(app, () => app.m_AcornsGame.IsTitleScreen(), 120, "back to title");
		}
	}
}
