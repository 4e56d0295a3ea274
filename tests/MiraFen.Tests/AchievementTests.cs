/*
 * One test sets play time just short of an hour and checks that the hour-played achievement queues
 * one popup, is saved and is shown. The achievements screen must list it as the only one earned,
 * and a restarted app must load its progress. The other test forces the trial through a private
 * field and checks that nothing counts.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class AchievementTests
	{
		// With 59 minutes played and counted, the hour fills within the next second.
		static void NearlyAnHour(CGameData gd)
		{
			gd.GetAchievementState(EAchievement.EAchi_HourPlayed).iLocalProgress = 3540;
			// The game adds the gap, so the total lands at 3599.5 s whatever was played before.
			gd.IncTotalPlayTime(3599.5f - gd.GetTotalPlayTime());
		}

		static int Popups()
		{
			return (int)GameDriver.Get(typeof(CAchievements), "s_iNumQueuedPopups");
		}

		[Fact]
		public void AnHourPlayedIsEarnedShownListedAndSaved()
		{
			Main app = GameDriver.ToTitle();
			NearlyAnHour(app.m_AcornsGame.GetGameData());
			GameDriver.RunUntil(app, () => Popups() == 1, 60, "popup");
			GameDriver.RunUntil(app, () => File.Exists("Documents/savegame.dat"), 30, "save");
			GameDriver.RunUntil(app, () => Popups() == 0, 300, "popup shown");
			GameDriver.Input(app, GameDriver.Tap(672, 460));
			Assert.True(GameDriver.On(app, EUIScreen.Achievements));
			Assert.Contains("ViewAchievements", GameDriver.s_Log.ToString());
			object screen = GameDriver.Screen(app, EUIScreen.Achievements);
			Assert.Equal(10, (int)GameDriver.Get(screen, "m_GamerScore"));
			List<SAchievement> list = (List<SAchievement>)GameDriver.Get(screen, "m_AchievementList");
			Assert.Equal("HourPlayed", Assert.Single(list, a => a.bEarned).AchievementDef.szID);
			Assert.Equal(19, list.Count);

			// A new app reads the save written above, so the progress shows the full 3600 seconds.
			app = GameDriver.ToTitle(false);
			Assert.Equal(3600, app.m_AcornsGame.GetGameData().GetAchievementState(EAchievement.EAchi_HourPlayed).iLocalProgress);
		}

		[Fact]
		public void InTheTrialNothingCounts()
		{
			Main app = GameDriver.ToTitle();
			// The field is private, so reflection sets the trial on the shared TrialMode instance.
			typeof(TrialMode).GetField("m_bIsFullVersion", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(Main.TrialMode, false);
			NearlyAnHour(app.m_AcornsGame.GetGameData());
			GameDriver.Run(app, 60);
			Assert.Equal(3540, app.m_AcornsGame.GetGameData().GetAchievementState(EAchievement.EAchi_HourPlayed).iLocalProgress);
			Assert.Equal(0, Popups());
		}
	}
}
