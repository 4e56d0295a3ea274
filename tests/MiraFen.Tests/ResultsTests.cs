using System;
using System.IO;
using Sce.PlayStation.Core.Environment;
using Xunit;

namespace MiraFen.Tests
{
	// Steps shared by the results, failure and progress tree tests.
	static class LevelPlay
	{
		public static void Feed(string szInput)
		{
			Console.SetIn(new StringReader(szInput + "\nwait 1000000\n"));
			SystemEvents.ResetInput();
		}

		public static bool On(CGame game, EUIScreen eScreen)
		{
			return game.GetUI() != null && game.GetUI().ScreenIsActive(eScreen);
		}

		// A fresh start to the title, then Start and the controls screen into level iLevel.
		public static Main Start(out CGame game, string szThen, int iLevel = 0)
		{
			Main app = GameDriver.Start("");
			CGame g = game = app.m_AcornsGame;
			GameDriver.RunUntil(app, () => On(g, EUIScreen.Title), 700, "title");
			g.GetGameData().SetCurrentLevel(iLevel);
			Feed("wait 60\nEnter\nwait 60\nEnter\n" + szThen);
			return app;
		}

		// Holds Right through 01-01-01 until its results show.
		public static Main ToResults(out CGame game)
		{
			Main app = Start(out game, "wait 200\nRight 900");
			CGame g = game;
			GameDriver.RunUntil(app, () => On(g, EUIScreen.Results), 1500, "results");
			GameDriver.Run(app, 30);
			return app;
		}
	}

	[Collection("WorkingFolder")]
	public class ResultsTests
	{
		[Fact]
		public void CompletingALevelSavesItUnlocksTheNextAndRetryRestarts()
		{
			Main app = LevelPlay.ToResults(out CGame game);
			CGameData gd = game.GetGameData();
			SLevelState state = gd.GetLevelState(0);
			float fTime = gd.GetLevelTimeLimit(0) - game.GetLevelData().GetTimer();
			Assert.True(state.bAcornsCleared && state.bFruitCleared);
			Assert.Equal(fTime, state.fBestTime);
			Assert.True(game.GetLevelData().IsTimeRecord());
			Assert.True(gd.LevelUnlocked(1));
			Assert.Contains("LevelCompleted Level=Year 1, Spring, Stage 1", GameDriver.s_Log.ToString());

			// Retry: the level starts again from its start with a full timer.
			LevelPlay.Feed("Left\nwait 5\nEnter");
			GameDriver.RunUntil(app, () => !LevelPlay.On(game, EUIScreen.Results) && game.GetLevelData().GetTimer() == 60.0f, 200, "retry");
			Assert.Equal(160.0f, game.GetPlayerPosition().fX);

			// The save holds it: a new start reads the cleared level, its best time and the unlock.
			app = GameDriver.Start("", false);
			GameDriver.RunUntil(app, () => LevelPlay.On(app.m_AcornsGame, EUIScreen.Title), 700, "title");
			gd = app.m_AcornsGame.GetGameData();
			Assert.True(gd.LevelCleared(0) && gd.LevelFruitCleared(0) && gd.LevelUnlocked(1));
			Assert.Equal(fTime, gd.GetLevelState(0).fBestTime);
		}

		static CLevelData Run(CGameData gd, int iLevel, float fTime, int iAcorns = 2)
		{
			gd.SetCurrentLevel(iLevel);
			CLevelData ld = new CLevelData();
			ld.Init(gd);
			ld.IncTotalAcorns();
			ld.IncTotalAcorns();
			for (int i = 0; i < iAcorns; ++i)
			{
				ld.IncCollectedAcorns();
			}
			ld.DecTimer(fTime);
			gd.OnLevelCompleted(ld);
			return ld;
		}

		[Fact]
		public void OnlyAFasterTimeIsARecordAndEveryClearIsSaved()
		{
			Main app = GameDriver.Start("");
			GameDriver.RunUntil(app, () => LevelPlay.On(app.m_AcornsGame, EUIScreen.Title), 700, "title");
			CGameData gd = app.m_AcornsGame.GetGameData();

			Assert.True(Run(gd, 0, 20.0f).IsTimeRecord());
			Assert.False(Run(gd, 0, 30.0f).IsTimeRecord());
			Assert.Equal(20.0f, gd.GetLevelState(0).fBestTime);
			Assert.True(Run(gd, 0, 15.0f).IsTimeRecord());
			Assert.Equal(15.0f, gd.GetLevelState(0).fBestTime);

			// A slower run that only clears the fruit is saved too.
			Run(gd, 5, 20.0f);
			File.Delete(CGameData.SaveName.Replace('\\', '/'));
			Run(gd, 5, 30.0f, 1);
			Assert.True(File.Exists(CGameData.SaveName.Replace('\\', '/')));

			// The last level of a chapter opens the next chapter only by acorns.
			Run(gd, 19, 20.0f);
			Assert.False(gd.LevelUnlocked(20));
			Run(gd, 59, 20.0f);
			Assert.True(gd.LevelCleared(59));

			string szTime = "";
			CGameData.FormatTime(ref szTime, 12.999f, true);
			Assert.Equal("0:13.00", szTime);
		}
	}
}
