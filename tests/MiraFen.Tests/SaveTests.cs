using System.IO;
using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class SaveTests
	{
		static CGameData Restart()
		{
			Main app = GameDriver.Start("", false);
			GameDriver.Run(app, 2);
			return app.m_AcornsGame.GetGameData();
		}

		[Fact]
		public void ClearedLevelAndItsAchievementsSurviveARestart()
		{
			// Start with no level cleared goes through the controls screen into 01-01-01; holding
			// Right collects its acorns and reaches the exit.
			Main app = GameDriver.ToTitle();
			GameDriver.Feed("Enter\nwait 200\nEnter\nwait 200\nRight 2000");
			CGameData gd = app.m_AcornsGame.GetGameData();
			GameDriver.RunUntil(app, () => gd.LevelCleared(0), 2400, "01-01-01 cleared");
			Assert.True(File.Exists("Documents/savegame.dat"));
			CGameData gd2 = Restart();
			Assert.True(gd2.LevelCleared(0) && gd2.LevelUnlocked(1));
			Assert.Equal(gd.GetLevelState(0).fBestTime, gd2.GetLevelState(0).fBestTime);
			for (int i = 0; i < 20; i++)
			{
				Assert.Equal(gd.GetAchievementState((EAchievement)i).iLocalProgress, gd2.GetAchievementState((EAchievement)i).iLocalProgress);
			}
		}

		// A save is read only when its version and checksum match: byte 0 is the version, the
		// last byte is covered by the checksum; otherwise the game starts fresh.
		[Theory]
		[InlineData(-1)]
		[InlineData(0)]
		[InlineData(1000)]
		public void SaveIsReadOnlyWhenVersionAndChecksumMatch(int iByte)
		{
			Main app = GameDriver.Start("");
			GameDriver.Run(app, 2);
			CGameData gd = app.m_AcornsGame.GetGameData();
			int iVol = gd.GetMusicVolume();
			ECustomizeElement eHead = gd.GetCustomizeElement(ECustomizeSlot.Head);
			gd.SetMusicVolume(3);
			gd.SetCustomizeElement(ECustomizeSlot.Head, ECustomizeElement.Headphones);
			gd.Save();
			byte[] a = File.ReadAllBytes("Documents/savegame.dat");
			if (iByte >= 0)
			{
				a[System.Math.Min(iByte, a.Length - 1)] ^= 1;
			}
			File.WriteAllBytes("Documents/savegame.dat", a);
			CGameData gd2 = Restart();
			Assert.Equal(iByte < 0 ? 3 : iVol, gd2.GetMusicVolume());
			Assert.Equal(iByte < 0 ? ECustomizeElement.Headphones : eHead, gd2.GetCustomizeElement(ECustomizeSlot.Head));
		}
	}
}
