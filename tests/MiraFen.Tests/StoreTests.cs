using System;
using System.IO;
using System.Linq;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Services;
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	// The shop and the buy screen against the store stand-in, which answers unpaid unless a test
	// marks a product paid.
	[Collection("WorkingFolder")]
	public class StoreTests : IDisposable
	{
		// Each test leaves the store unpaid, as a fresh start finds it.
		public void Dispose()
		{
			InAppPurchaseDialog.ResetForTest();
		}

		// Waits until the screen is current and takes input.
		static void Await(Main app, EUIScreen e)
		{
			GameDriver.RunUntil(app, () => GameDriver.On(app, e) && GameDriver.Screen(app, e).GetState() == EUIScreenState.Active, 600, e.ToString());
		}

		// Taps the IAP icon (bottom left) once it is in, and waits for the shop's list.
		static string OpenShop(Main app, CUI ui)
		{
			GameDriver.RunUntil(app, () => ui.m_fIAPButtonFade >= 1, 600, "IAP icon");
			GameDriver.Feed(app, "tap 54 484", 1);
			Await(app, EUIScreen.Shop);
			object shop = GameDriver.Screen(app, EUIScreen.Shop);
			Assert.Equal("DisplayPurchases", GameDriver.Get(shop, "m_ePurchaseState").ToString());
			return string.Join("|", ((Array)GameDriver.Get(shop, "m_aPurchases")).Cast<object>().Take((int)GameDriver.Get(shop, "m_iNumPurchasesAvailable"))
				.Select(p => GameDriver.Get(p, "szTitle") + " " + GameDriver.Get(p, "szPrice") + " " + GameDriver.Get(p, "bPurchased")));
		}

		[Fact]
		public void ShopListsTheAddOnsRefusesAnUnpaidBuyAndActivatesPaidOnesIntoTheSave()
		{
			Main app = GameDriver.Start("");
			GameDriver.RunUntil(app, () => app.m_AcornsGame.GetUI() != null, 600, "UI");
			CUI ui = app.m_AcornsGame.GetUI();
			CGameData gd = ui.GetGameData();
			Assert.Equal("Unlock All Levels $0.99 False|Costumes $0.99 False", OpenShop(app, ui));

			// Buy: the store cancels, the shop asks again and nothing unlocks.
			GameDriver.Feed(app, "tap 595 467", 1);
			Assert.Equal(CommonDialogResult.Canceled, Main.TrialMode.Dialog.Result);
			GameDriver.Run(app, 30);
			Assert.True(ui.ScreenIsActive(EUIScreen.Shop));
			Assert.Equal("DisplayPurchases", GameDriver.Get(GameDriver.Screen(app, EUIScreen.Shop), "m_ePurchaseState").ToString());
			Assert.False(gd.LevelUnlocked(59) || gd.BigFatCheatActive() || gd.AllCostumesUnlocked());

			InAppPurchaseDialog.MarkPaidForTest("LA0001");
			InAppPurchaseDialog.MarkPaidForTest("LA0002");
			GameDriver.Feed(app, "Back", 1);
			Await(app, EUIScreen.Title);
			Assert.Equal("Unlock All Levels $0.99 True|Costumes $0.99 True", OpenShop(app, ui));

			// Activate LA0001: every level, then the level select under the shop.
			GameDriver.Feed(app, "tap 595 467", 1);
			Await(app, EUIScreen.LevelSelect);
			Assert.True(Enumerable.Range(0, CGameData.NumLevels).All(gd.LevelUnlocked));
			Assert.False(gd.AllCostumesUnlocked());

			// Activate LA0002 (right arrow): every accessory, then the customization screen.
			GameDriver.Feed(app, "Back", 1);
			Await(app, EUIScreen.Title);
			OpenShop(app, ui);
			GameDriver.Feed(app, "tap 782 140", 30);
			GameDriver.Feed(app, "tap 595 467", 1);
			Await(app, EUIScreen.Customization);
			Assert.True(gd.AllCostumesUnlocked());

			CGameData xSaved = new CGameData();
			xSaved.Load();
			Assert.True(xSaved.BigFatCheatActive() && xSaved.AllCostumesUnlocked() && xSaved.LevelUnlocked(59));
		}

		[Fact]
		public void TrialModePollsTheStoreAndTheBuyScreenHandsBuyToItAndBackReturns()
		{
			Main app = GameDriver.Start("");
			GameDriver.RunUntil(app, () => app.m_AcornsGame.GetUI() != null, 600, "UI");
			CUI ui = app.m_AcornsGame.GetUI();
			Await(app, EUIScreen.Title);
			// The query is answered and TrialMode idles, full as it starts.
			Assert.Equal("Finished", GameDriver.Get(Main.TrialMode, "m_eState").ToString());
			Assert.True(Main.TrialMode.IsFullVersion() && !Main.TrialMode.IsBusy);

			// Opened as the title's Buy button opens it; it saves on entry.
			Assert.False(File.Exists("Documents/savegame.dat"));
			ui.ActivateScreen(EUIScreen.Buy, EUIActivateType.PushScreen);
			Await(app, EUIScreen.Buy);
			Assert.True(File.Exists("Documents/savegame.dat"));
			GameDriver.Feed(app, "tap 480 391", 1);
			Assert.True((bool)GameDriver.Get(GameDriver.Get(GameDriver.Screen(app, EUIScreen.Buy), "m_xBuyButton"), "bPressed"));
			Await(app, EUIScreen.Title);
			// TrialMode took the purchase and, being full, asked the store for nothing.
			Assert.Equal(CommonDialogResult.OK, Main.TrialMode.Dialog.Result);
			Assert.True(Main.TrialMode.IsFullVersion() && !Main.TrialMode.IsBusy);

			ui.ActivateScreen(EUIScreen.Buy, EUIActivateType.PushScreen);
			Await(app, EUIScreen.Buy);
			GameDriver.Feed(app, "tap 480 480", 1);
			Assert.True((bool)GameDriver.Get(GameDriver.Get(GameDriver.Screen(app, EUIScreen.Buy), "m_xBackButton"), "bPressed"));
			Await(app, EUIScreen.Title);
		}
	}
}
