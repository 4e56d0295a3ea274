using System;
using System.IO;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class ResultsTests
	{
		[Fact]
		public void CompletingALevelSavesItUnlocksTheNextAndRetryRestarts()
		{
			Main app = GameDriver.ToResults(out CGame game);
			CGameData gd = game.GetGameData();
			SLevelState state = gd.GetLevelState(0);
			float fTime = gd.GetLevelTimeLimit(0) - game.GetLevelData().GetTimer();
			Assert.True(state.bAcornsCleared && state.bFruitCleared);
			Assert.Equal(fTime, state.fBestTime);
			Assert.True(game.GetLevelData().IsTimeRecord());
			Assert.True(gd.LevelUnlocked(1));
			Assert.Contains("LevelCompleted Level=Year 1, Spring, Stage 1", GameDriver.s_Log.ToString());

			// Retry: the level starts again from its start with a full timer.
			GameDriver.Feed("Left\nwait 5\nEnter");
			GameDriver.RunUntil(app, () => !GameDriver.On(app, EUIScreen.Results) && game.GetLevelData().GetTimer() == 60.0f, 200, "retry");
			Assert.Equal(160.0f, game.GetPlayerPosition().fX);

			// The save holds it: a new start reads the cleared level, its best time and the unlock.
			app = GameDriver.ToTitle(false, 0, 700);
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
			Main app = GameDriver.ToTitle(true, 0, 700);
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
