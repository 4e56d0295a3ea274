using System;
using System.IO;
using System.Linq;
using System.Reflection;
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

		static object F(object o, string n)
		{
			return o.GetType().GetField(n, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance).GetValue(o);
		}

		static void Feed(Main app, string szInput, int iFrames = 1)
		{
			Console.SetIn(new StringReader(szInput + "\nwait 1000000\n"));
			SystemEvents.ResetInput();
			GameDriver.Run(app, iFrames);
		}

		static CUIScreen Screen(CUI ui, EUIScreen e)
		{
			return (CUIScreen)((CUISystem)F(ui, "m_pUISystem")).GetScreen((int)e);
		}

		// Waits until the screen is current and takes input.
		static void Await(Main app, CUI ui, EUIScreen e)
		{
			GameDriver.RunUntil(app, () => ui.ScreenIsActive(e) && Screen(ui, e).GetState() == EUIScreenState.Active, 600, e.ToString());
		}

		// Taps the IAP icon (bottom left) once it is in, and waits for the shop's list.
		static string OpenShop(Main app, CUI ui)
		{
			GameDriver.RunUntil(app, () => ui.m_fIAPButtonFade >= 1, 600, "IAP icon");
			Feed(app, "tap 54 484");
			Await(app, ui, EUIScreen.Shop);
			object shop = Screen(ui, EUIScreen.Shop);
			Assert.Equal("DisplayPurchases", F(shop, "m_ePurchaseState").ToString());
			return string.Join("|", ((Array)F(shop, "m_aPurchases")).Cast<object>().Take((int)F(shop, "m_iNumPurchasesAvailable"))
				.Select(p => F(p, "szTitle") + " " + F(p, "szPrice") + " " + F(p, "bPurchased")));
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
			Feed(app, "tap 595 467");
			Assert.Equal(CommonDialogResult.Canceled, Main.TrialMode.Dialog.Result);
			GameDriver.Run(app, 30);
			Assert.True(ui.ScreenIsActive(EUIScreen.Shop));
			Assert.Equal("DisplayPurchases", F(Screen(ui, EUIScreen.Shop), "m_ePurchaseState").ToString());
			Assert.False(gd.LevelUnlocked(59) || gd.BigFatCheatActive() || gd.AllCostumesUnlocked());

			InAppPurchaseDialog.MarkPaidForTest("LA0001");
			InAppPurchaseDialog.MarkPaidForTest("LA0002");
			Feed(app, "Back");
			Await(app, ui, EUIScreen.Title);
			Assert.Equal("Unlock All Levels $0.99 True|Costumes $0.99 True", OpenShop(app, ui));

			// Activate LA0001: every level, then the level select under the shop.
			Feed(app, "tap 595 467");
			Await(app, ui, EUIScreen.LevelSelect);
			Assert.True(Enumerable.Range(0, CGameData.NumLevels).All(gd.LevelUnlocked));
			Assert.False(gd.AllCostumesUnlocked());

			// Activate LA0002 (right arrow): every accessory, then the customization screen.
			Feed(app, "Back");
			Await(app, ui, EUIScreen.Title);
			OpenShop(app, ui);
			Feed(app, "tap 782 140", 30);
			Feed(app, "tap 595 467");
			Await(app, ui, EUIScreen.Customization);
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
			Await(app, ui, EUIScreen.Title);
			// The query is answered and TrialMode idles, full as it starts.
			Assert.Equal("Finished", F(Main.TrialMode, "m_eState").ToString());
			Assert.True(Main.TrialMode.IsFullVersion() && !Main.TrialMode.IsBusy);

			// Opened as the title's Buy button opens it; it saves on entry.
			Assert.False(File.Exists("Documents/savegame.dat"));
			ui.ActivateScreen(EUIScreen.Buy, EUIActivateType.PushScreen);
			Await(app, ui, EUIScreen.Buy);
			Assert.True(File.Exists("Documents/savegame.dat"));
			Feed(app, "tap 480 391");
			Assert.True((bool)F(F(Screen(ui, EUIScreen.Buy), "m_xBuyButton"), "bPressed"));
			Await(app, ui, EUIScreen.Title);
			// TrialMode took the purchase and, being full, asked the store for nothing.
			Assert.Equal(CommonDialogResult.OK, Main.TrialMode.Dialog.Result);
			Assert.True(Main.TrialMode.IsFullVersion() && !Main.TrialMode.IsBusy);

			ui.ActivateScreen(EUIScreen.Buy, EUIActivateType.PushScreen);
			Await(app, ui, EUIScreen.Buy);
			Feed(app, "tap 480 480");
			Assert.True((bool)F(F(Screen(ui, EUIScreen.Buy), "m_xBackButton"), "bPressed"));
			Await(app, ui, EUIScreen.Title);
		}
	}
}
