using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class LevelSelectTests
	{
		[Fact]
		public void ContinueOpensTheGridWhereTheArrowsPickAnUnlockedLevelToStart()
		{
			Main app = Play.Cleared();
			Play.To(app, EUIScreen.Title);
			CGameData data = app.m_AcornsGame.GetGameData();
			Play.Keys(app, "Enter");
			Play.To(app, EUIScreen.LevelSelect);
			Assert.Equal(1, data.GetCurrentLevel());
			Play.Keys(app, "Left");
			Assert.Equal(0, data.GetCurrentLevel());
			Play.Keys(app, "Right");
			Play.Keys(app, "Enter");
			Play.InLevel(app);
			Assert.Contains("StartLevel Level=Year 1, Spring, Stage 2", GameDriver.s_Log.ToString());
		}

		[Fact]
		public void LockedLevelsAndALockedChapterCantBePickedAndBackReturnsToTheTitle()
		{
			Main app = Play.Cleared();
			Play.To(app, EUIScreen.Title);
			CGameData data = app.m_AcornsGame.GetGameData();
			Play.Keys(app, "Enter");
			Play.To(app, EUIScreen.LevelSelect);
			// 01-01-03 to the right and 01-02-02 below are locked, as is the whole of chapter 2.
			Play.Keys(app, "Right");
			Play.Keys(app, "Down");
			Play.Keys(app, "R", 60);
			Assert.Equal(1, data.GetCurrentLevel());
			Play.Keys(app, "Back");
			Play.To(app, EUIScreen.Title);
			Assert.Equal(0, Play.Count("StartLevel"));
		}

		[Fact]
		public void RAndLChangeChapterAndTakeTheSelectionAlong()
		{
			Main app = GameDriver.Start("wait 1000000");
			Play.To(app, EUIScreen.Title);
			CGameData data = app.m_AcornsGame.GetGameData();
			data.UnlockAll();
			Play.Keys(app, "Enter");
			Play.To(app, EUIScreen.LevelSelect);
			Play.Keys(app, "R", 60);
			Assert.Equal(20, data.GetCurrentLevel());
			Play.Keys(app, "R", 60);
			Assert.Equal(40, data.GetCurrentLevel());
			Play.Keys(app, "L", 60);
			Assert.Equal(20, data.GetCurrentLevel());
			Play.Keys(app, "Down");
			Play.Keys(app, "Enter");
			Play.InLevel(app);
			Assert.Contains("StartLevel Level=Year 2, Summer, Stage 1", GameDriver.s_Log.ToString());
		}
	}
}
