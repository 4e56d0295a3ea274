using Xunit;

namespace MiraFen.Tests
{
	[Collection("WorkingFolder")]
	public class CustomizationTests
	{
		// Completes the current level with fruit cleared, after iOthers more fruit-cleared levels.
		static CGameData FruitCleared(Main app, int iOthers)
		{
			CGameData gd = app.m_AcornsGame.GetGameData();
			SLevelState[] aStates = (SLevelState[])GameDriver.Get(gd, "m_aLevelState");
			for (int i = 1; i <= iOthers; ++i)
			{
				aStates[i].bFruitCleared = true;
			}
			gd.OnLevelCompleted(app.m_AcornsGame.GetLevelData());
			return gd;
		}

		// The title reads the unlock as it is entered: through Options and back by Cancel.
		static void ReenterTitle(Main app)
		{
			GameDriver.Input(app, "Down", "Enter");
			GameDriver.Input(app, "Enter");
		}

		[Fact]
		public void TheTitleSquirrelOpensItAndOkSavesTheChoice()
		{
			Main app = GameDriver.ToTitle();
			FruitCleared(app, 0);
			ReenterTitle(app);
			GameDriver.Input(app, GameDriver.Tap(1009, 160));
			Assert.True(GameDriver.On(app, EUIScreen.Customization));
			Assert.Contains("CustomizeSquirrel", GameDriver.s_Log.ToString());
			// OK has the focus; the head ">" is left and up of it.
			GameDriver.Input(app, "Left", "Up", "Enter");
			GameDriver.Input(app, "Down", "Right", "Enter");
			Assert.True(GameDriver.On(app, EUIScreen.Title));
			app = GameDriver.ToTitle(false);
			Assert.Equal(ECustomizeElement.Fez, app.m_AcornsGame.GetGameData().GetCustomizeElement(ECustomizeSlot.Head));
		}

		[Fact]
		public void OnlyAccessoriesUnlockedByFruitClearedLevelsCanBeChosen()
		{
			Main app = GameDriver.ToTitle();
			GameDriver.Input(app, GameDriver.Tap(1009, 160));
			Assert.True(GameDriver.On(app, EUIScreen.Title));
			CGameData gd = FruitCleared(app, 4);
			Assert.Equal(5, gd.GetNumAccessoriesUnlocked());
			Assert.True(gd.CustomizationElementUnlocked(ECustomizeElement.Bowler));
			Assert.False(gd.CustomizationElementUnlocked(ECustomizeElement.SantaHat));
			ReenterTitle(app);
			GameDriver.Input(app, GameDriver.Tap(1009, 160));
			// Fez, Bowler, then the locked Santa hat: shown, but the squirrel wears nothing.
			GameDriver.Input(app, "Left", "Up", "Enter", "Enter", "Enter");
			int[] aSel = (int[])GameDriver.Get(GameDriver.Screen(app, EUIScreen.Customization), "m_aSelections");
			Assert.Equal((int)ECustomizeElement.SantaHat, aSel[(int)ECustomizeSlot.Head]);
			Assert.Equal(ECustomizeElement.None, gd.GetCustomizeElement(ECustomizeSlot.Head));
			GameDriver.Input(app, "Left", "Enter");
			Assert.Equal(ECustomizeElement.Bowler, gd.GetCustomizeElement(ECustomizeSlot.Head));
		}
	}
}
