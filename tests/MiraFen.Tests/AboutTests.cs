using System;
using System.IO;
using Sce.PlayStation.Core.Environment;
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	// Helpers for the front-end tests: feed input mid-run and tap points of the 2D virtual space.
	static class FrontEnd
	{
		public static void Feed(string szInput)
		{
			Console.SetIn(new StringReader(szInput + "\nwait 1000000\n"));
			SystemEvents.ResetInput();
		}

		// "tap X Y N" at the screen pixel showing 2D point fX,fY.
		public static string Tap(float fX, float fY, int iFrames = 1)
		{
			int x = (int)((fX - CRender.Get2DLeftX()) / (CRender.Get2DRightX() - CRender.Get2DLeftX()) * 960);
			int y = (int)((fY - CRender.Get2DTopY()) / (CRender.Get2DBottomY() - CRender.Get2DTopY()) * 544);
			return "tap " + x + " " + y + " " + iFrames;
		}

		// Starts the program and waits until the title screen takes input.
		public static Main ToTitle(string szInput = "", bool bFresh = true)
		{
			Main app = GameDriver.Start(szInput, bFresh);
			GameDriver.RunUntil(app, () => app.m_AcornsGame.GetUI() != null && app.m_AcornsGame.IsTitleScreen(), 900, "title");
			GameDriver.Run(app, 60);
			return app;
		}
	}

	[Collection("WorkingFolder")]
	public class AboutTests
	{
		[Fact]
		public void HelpIconShowsAboutWhoseButtonsHandTheLegalPagesToTheBrowser()
		{
			Main app = FrontEnd.ToTitle();
			CUI ui = app.m_AcornsGame.GetUI();
			FrontEnd.Feed(FrontEnd.Tap(CRender.Get2DLeftX() + 64, CRender.Get2DTopY() + 64));
			GameDriver.RunUntil(app, () => ui.ScreenIsActive(EUIScreen.About), 60, "about");
			GameDriver.Run(app, 60);
			float fX = CRender.Get2DCentreX(), fY = CRender.Get2DMiddleY() + 20;
			FrontEnd.Feed(FrontEnd.Tap(fX, fY - 85) + "\nwait 30\n" + FrontEnd.Tap(fX, fY) + "\nwait 30\n" + FrontEnd.Tap(fX, fY + 85));
			GameDriver.Run(app, 100);
			Assert.Contains("browser: http://legal.example/legalapp/mobileeula/US/en/GM/\nbrowser: http://legal.example/legalapp/WEBPRIVACY/US/en/PC/\nbrowser: http://legal.example/legalapp/WEBTERMS/US/en/PC/\n", GameDriver.s_Log.ToString());
			FrontEnd.Feed(FrontEnd.Tap(CRender.Get2DRightX() - 80, CRender.Get2DBottomY() - 80));
			GameDriver.RunUntil(app, () => app.m_AcornsGame.IsTitleScreen(), 120, "back to title");
		}
	}
}
