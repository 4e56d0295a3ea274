using System.Diagnostics;
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class CreditsTests
	{
		static Main ToCredits()
		{
			Main app = GameDriver.ToTitle();
			GameDriver.Feed("Down\nwait 5\nRight\nwait 5\nEnter");
			GameDriver.RunUntil(app, () => app.m_AcornsGame.GetUI().ScreenIsActive(EUIScreen.Credits), 200, "credits");
			Assert.Contains("analytics: ViewCredits", GameDriver.s_Log.ToString());
			return app;
		}

		[Fact]
		public void CreditsPlayEveryItemFasterWhileTouchedThenReturnToTitle()
		{
			Main app = ToCredits();
			GameDriver.Run(app, 30);
			GameDriver.Feed(GameDriver.Tap(CRender.Get2DCentreX(), CRender.Get2DMiddleY(), 2000));
			Stopwatch sw = Stopwatch.StartNew();
			GameDriver.RunUntil(app, () => app.m_AcornsGame.IsTitleScreen(), 1200, "title after credits");
			// credits.txt's 7 items start 3.6 s apart and the last ends 10 s after its start: 31.6 s,
			// a third of that with the touch held, then the fade to the title.
			Assert.InRange(sw.Elapsed.TotalSeconds, 9.5, 14);
		}

		[Fact]
		public void SkipArrowReturnsToTitleAtOnce()
		{
			Main app = ToCredits();
			GameDriver.Run(app, 30);
			float fSize = (CRender.Get2DBottomY() / 1024.0f) * 75.0f;
			GameDriver.Feed(GameDriver.Tap(CRender.Get2DRightX() - fSize, CRender.Get2DBottomY() - fSize));
			GameDriver.RunUntil(app, () => app.m_AcornsGame.IsTitleScreen(), 150, "title after skip");
		}
	}
}
