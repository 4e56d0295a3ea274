/*
 * Runs the in-app purchase shop screen and a tutorial signpost overlay, both driven by the UI once
 * per frame through UpdateAndRender. The shop is a small state machine: Enter resets it to
 * StartQuery, then UpdateStates polls the shared store dialog each frame. Product info flows from
 * the dialog through AddProduct into m_aPurchases, and ProductInfoFinished moves the screen to
 * DisplayPurchases. Buy and Activate buttons then call BeginPurchase or ActivatePurchase. Both
 * screens load textures into the FrontEndTemp asset group in Enter and flush that group in Exit.
 */
using System;

using TwoDeePSM;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Services;
using Sce.PlayStation.Core.Environment;

namespace MiraFen
{
	/// <summary>
	/// Summary description for CShopScreen.
	/// </summary>
	public class CShopScreen : CUIScreen
	{
		/// <summary>
		/// Slots are filled in the order products arrive from the store, so a slot index need not
		/// equal its EPeskyPurchase value; eID records which product it is. Only the first
		/// m_iNumPurchasesAvailable entries are valid.
		/// </summary>
		private CPurchaseInfo[] m_aPurchases = new CPurchaseInfo[(int)EPeskyPurchase.Count];

		private CButtonState m_xBackButton;
		private CButtonState m_xBuyButton;
		private CButtonState m_xLeftArrow;
		private CButtonState m_xRightArrow;

		private bool m_bBillingAvailable;
		/// <summary>
		/// Index into m_aPurchases of the product on show. The arrow buttons keep it between 0 and
		/// m_iNumPurchasesAvailable - 1.
		/// </summary>
		private int m_iCurrentPurchase;
		private int m_iNumPurchasesAvailable;
		/// <summary>
		/// Moves StartQuery → Querying → DisplayPurchases, or to Offline; Purchasing returns to
		/// DisplayPurchases or restarts the query.
		/// </summary>
		private EPurchaseScreenState m_ePurchaseState;
		/// <summary>
		/// Accumulates frame time only to drive the spinner's rotation.
		/// </summary>
		private float m_fTimer;

		private CMaterial[] m_aBannerMaterials = new CMaterial[(int)EPeskyPurchase.Count];
		private CSpriteDef[] m_aBannerSprites = new CSpriteDef[(int)EPeskyPurchase.Count];

		/// <summary>
		/// Ordered by EPeskyPurchase value; Enter loads one banner per slot from this table.
		/// </summary>
		private static readonly string[] s_aszPurchaseBanners = new string[]{"ui/purchases/bigfatcheat.png", "ui/purchases/costumes.png"};

		/// <summary>
		/// Store labels ordered by EPeskyPurchase value. AddProduct matches offer.Label against
		/// them and casts the matching index to the enum; BeginPurchase and UpdatePurchase look
		/// them up by m_iCurrentPurchase.
		/// </summary>
		public static readonly string[] PurchaseIDs = new string[]{"LA0001", "LA0002"};
		InAppPurchaseDialog m_Dialog = null;
		CWordWrapper xWrapper;

		public CShopScreen(CUI pUI) : base(pUI)
		{
			m_xBackButton = new CButtonState();
			m_xBuyButton = new CButtonState();
			m_xLeftArrow = new CButtonState();
			m_xRightArrow = new CButtonState();

			m_bBillingAvailable = true;

			for(int i=0;i<(int)EPeskyPurchase.Count;++i)
			{
				m_aPurchases[i] = new CPurchaseInfo();
			}
			// The dialog object belongs to Main.TrialMode and is shared, so its State, Result and
			// ProductList reflect whatever request was issued last.
			m_Dialog = Main.TrialMode.Dialog;
			xWrapper = new CWordWrapper();
		}

		public override void Enter()
		{
			m_xBackButton.Reset();
			m_xBuyButton.Reset();
			m_xLeftArrow.Reset();
			m_xRightArrow.Reset();
	
			// StartQuery makes the first UpdateStates call start a fresh product request each time
			// the screen is entered.
			m_ePurchaseState = EPurchaseScreenState.StartQuery;
			m_fTimer = 0.0f;

			m_iNumPurchasesAvailable = 0;
			m_iCurrentPurchase = 0;

			for(int i=0;i<(int)EPeskyPurchase.Count;++i)
			{
				m_aBannerMaterials[i] = new CMaterial();
				// Loaded into FrontEndTemp so that Exit releases every banner with one FlushGroup
				// call.
				m_aBannerMaterials[i].m_Texture = CTexture.LoadTexture(EAssetGroup.FrontEndTemp, s_aszPurchaseBanners[i], true);
				m_aBannerMaterials[i].m_eBlendMode = EBlendMode.Standard;

				SSpriteFrame xFrame = new SSpriteFrame(0,0,256,128,128,64);
				m_aBannerSprites[i] = new CSpriteDef();
				m_aBannerSprites[i].Init(m_aBannerMaterials[i], xFrame);
			}

		}

		public override void Exit()
		{
			CAssetManager.FlushGroup(EAssetGroup.FrontEndTemp);
		}

		public override void UpdateAndRender(float fTimeStep)
		{
			float fX = CRender.Get2DCentreX();
			float fY;
			float fFade, fAlpha;

			float fTransitionRange = 320.0f;
			SVector vMainColour = m_pUI.GetColour(EUIColour.PlainText);
			SVector vTitleColour = m_pUI.GetColour(EUIColour.TitleText);

			fFade = GetFadeValue();
            vTitleColour.fW = GetFadeValue();
			vMainColour.fW = GetFadeValue();

			// The title slides by up to 320 units as the transition runs, e.g. fade 1 and anim 0.5
			// give a y of 85 + 0.5*320 = 245.
			fAlpha = fFade * (1.0f - TransitionAnim(0, 1, 0.0f, false));

			m_pUI.Title(CLocaliser.GetString("UI_IAP_TITLE"), 85.0f + fAlpha * fTransitionRange);

			float fButtonY = CRender.Get2DBottomY() - 90.0f;
			float fButtonStartX = CRender.Get2DMiddleY();
			float fButtonH = 86.0f;
			float fButtonW = 260.0f;
			float fButtonSpacing = fButtonW + 10.0f;

			bool bShowSpinner = false;

			// fY becomes the slide offset for the arrows and buttons; at anim 0 everything is in
			// place, at 1 it is pushed 320 units away.
			fY = fTransitionRange * TransitionAnim(0, 1, 0.0f, false, out fAlpha);

			m_fTimer += fTimeStep;

			// State changes happen before drawing, so this frame already renders the state the
			// dialog poll just produced.
			UpdateStates(fTimeStep);

			bool bAlreadyPurchased = false;
			// Checks whether the game data already has the item switched on; the result greys the
			// Activate button and picks "active" over "purchased".
			if(m_iCurrentPurchase == (int)EPeskyPurchase.BigDirtyCheat) bAlreadyPurchased = m_pUI.GetGameData().BigFatCheatActive();
			if(m_iCurrentPurchase == (int)EPeskyPurchase.Costumes) bAlreadyPurchased = m_pUI.GetGameData().AllCostumesUnlocked();


			for(int i=0;i<m_iNumPurchasesAvailable;++i)
			{
				// Decays at one third of the timestep, so a timer of 1.0 keeps szMessage on screen
				// for three seconds before the price line returns.
				m_aPurchases[i].fMessageTimer = CMath.Max(0, m_aPurchases[i].fMessageTimer - fTimeStep *(1.0f/3.0f));
			}

			//display stuff
			switch(m_ePurchaseState)
			{
				//offline
				case EPurchaseScreenState.Offline:
				{
					string text = CLocaliser.GetString("UI_IAP_NOCONNECTION");
					// Wraps to 800 units wide so the localised message fits; Init is called again
					// before each Wrap because the same wrapper serves the description too.
					xWrapper.Init(m_pMainFont,800,m_pUI.GetFontSize(EUIFontSize.Normal),-0.1f,0.2f);
					xWrapper.Wrap(ref text);
					xWrapper.Render(fX,fButtonStartX-20,17,ref vTitleColour,ref vTitleColour);
				}
				break;
				//query
				case EPurchaseScreenState.StartQuery:
				case EPurchaseScreenState.Querying:
				{
					m_pMainFont.RenderString(CLocaliser.GetString("UI_IAP_RETRIEVINGPRODUCTS"), fX, fButtonStartX + 45, m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref vTitleColour);
					bShowSpinner = true;
				}
				break;
				//purchasing
				case EPurchaseScreenState.Purchasing:
				{
					bShowSpinner = true;
				}
				break;
				//display info
				case EPurchaseScreenState.DisplayPurchases:
				{
					if(m_iNumPurchasesAvailable > 0)
					{
						
						CPurchaseInfo xPurchase = m_aPurchases[m_iCurrentPurchase];
						//title
						m_pMainFont.RenderString(xPurchase.szTitle, fX, 150.0f, m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref vTitleColour);
						
						//price
						if(xPurchase.fMessageTimer > 0)
						{
							m_pMainFont.RenderString(xPurchase.szMessage, fX, 190.0f, m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref vMainColour);
						}
						else
						{
							if(xPurchase.bPurchased)
							{
								SVector vColour = m_pUI.GetColour(EUIColour.HUDText_Fruit);
								vColour.fW = vMainColour.fW;
								if(bAlreadyPurchased)
								
									m_pMainFont.RenderString(CLocaliser.GetString("UI_IAP_STATE_ACTIVE"), fX, 190.0f, m_pUI.GetFontSize(EUIFontSize.Normal), 17,ref vColour);
								else
									m_pMainFont.RenderString(CLocaliser.GetString("UI_IAP_STATE_PURCHASED"), fX, 190.0f, m_pUI.GetFontSize(EUIFontSize.Normal), 17,ref vColour);
							}
							else
							{
								m_pMainFont.RenderString(xPurchase.szPrice, fX, 190.0f, m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref vMainColour);
							}
						}

						//desc
						xWrapper.Init(m_pMainFont,800,m_pUI.GetFontSize(EUIFontSize.Normal),-0.1f,0.2f);
						// Wraps the stored description in place through ref, so the wrapped text
						// is kept in the purchase slot.
						xWrapper.Wrap(ref xPurchase.szDesc);
						xWrapper.Render(fX,445,17,ref vMainColour,ref vTitleColour);
						
						bool bGreyed = m_ePurchaseState == EPurchaseScreenState.Querying;

						// Each arrow disables itself at its end of the list, so the index changes
						// below can't leave the valid range. The x positions move outward by fY
						// during the transition.
						bool bLeft = m_pUI.ArrowButton(m_xLeftArrow,	CRender.Get2DCentreX() - 355.0f - fY, 165.0f, true,    bGreyed || (m_iCurrentPurchase==0), 16);
						bool bRight = m_pUI.ArrowButton(m_xRightArrow,	CRender.Get2DCentreX() + 355.0f + fY, 165.0f, false,  bGreyed || (m_iCurrentPurchase == m_iNumPurchasesAvailable - 1), 16);

						if(bLeft) m_iCurrentPurchase--;
						if(bRight) m_iCurrentPurchase++;
					}
					else
					{
						m_pMainFont.RenderString(CLocaliser.GetString("UI_IAP_NONEAVAILABLE"), fX, fButtonStartX - 20, m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref vTitleColour);
					}
				}
				break;
			}

			if(bShowSpinner)
			{
				// Draws seven dots at 45° steps on a 24-unit circle, leaving one gap. It spins at
				// -3.5 rad/s. At timer 0, dot i=2 has fT = π/2, placing it 24 units right of
				// centre. The dot with i=0 uses the title colour to mark the head.
				for(int i=0;i<7;++i)
				{
					float fT = m_fTimer * -3.5f + i * (CMath.Pi/4.0f);
					float fSpinX = CMath.Sin(fT) * 24.0f;
					float fSpinY = CMath.Cos(fT) * 24.0f;
					SVector vDotColour = i == 0 ? vTitleColour : vMainColour;
					m_pMainFont.RenderString(".", fX + fSpinX, fButtonStartX + fSpinY - 30.0f, m_pUI.GetFontSize(EUIFontSize.Normal), 17, ref vDotColour);
				}
			}


			//banner
			if(m_ePurchaseState == EPurchaseScreenState.DisplayPurchases || m_ePurchaseState == EPurchaseScreenState.Purchasing)
			{
				if(m_iNumPurchasesAvailable > 0)
				{
					// While Purchasing (the spinner is on) the banner dims to 20% of the fade, so
					// it stays visible behind the spinner.
					float fBannerAlpha = bShowSpinner ? 0.2f * fFade : fFade;
					CRenderBuffer pBuffer = CRender.Get2DRenderBuffer();
					CXForm2D pXForm = CXForm2D.GetTempInstance();
					pXForm.Set(0, 1, 1, fX, fButtonStartX - 35.0f, 0.0f);
					pBuffer.DrawSprite(pXForm, m_aBannerSprites[m_iCurrentPurchase], CRender.RGBA(fBannerAlpha, fBannerAlpha, fBannerAlpha, fBannerAlpha),0);
				}
			}

			//buttons
			bool bBuy = false;
			bool bDisplay = m_ePurchaseState == EPurchaseScreenState.DisplayPurchases;
			if(bDisplay || m_ePurchaseState == EPurchaseScreenState.Purchasing)
			{
				if(m_iNumPurchasesAvailable > 0)
				{
					// During Purchasing the button is still drawn but greyed, so the layout
					// doesn't jump while the store dialog is open.
					m_xBuyButton.bGreyed = !bDisplay;
					m_xBuyButton.iOverrideSFX = -1;
					
					bBuy = true;
					
					// An owned item shows Activate, greyed once the game data reports it active.
					// Otherwise it shows Buy with the price.
					if(m_aPurchases[m_iCurrentPurchase].bPurchased)
					{
						m_xBuyButton.bGreyed = bAlreadyPurchased;
						m_xBuyButton.iOverrideSFX = (int)EGameSound.Select;
						bool bActivate = m_pUI.Button(m_xBuyButton, CLocaliser.GetString("UI_IAP_ACTIVATE"), fX + (fButtonSpacing * 0.5f), fButtonY + fY, fButtonW, fButtonH, fFade, STextStyle.k_uDefaultStyle);
						if(bActivate)
						{	
							CGameSounds.Play(EGameSound.Select);
							// Sound is played here directly with the button's own effect
							// overridden, then music is ducked before ActivatePurchase rebuilds
							// the screens.
							CGameSounds.DuckMusic(2.5f,0);
							ActivatePurchase(m_aPurchases[m_iCurrentPurchase].eID);
						}
					}
					else
					{
						bool bBuyButton = m_pUI.Button(m_xBuyButton, CLocaliser.GetString("UI_IAP_BUY"), fX + (fButtonSpacing * 0.5f), fButtonY + fY, fButtonW, fButtonH, fFade, STextStyle.k_uMenuYepButton);
						if(bBuyButton)	BeginPurchase();
					}
				}
			}
			
			// Back is blocked while a purchase is in flight. It sits 135 units left of centre when
			// Buy is shown (half of 260+10), otherwise centred.
			m_xBackButton.bGreyed = m_ePurchaseState == EPurchaseScreenState.Purchasing;
			bool bBack = m_pUI.Button(m_xBackButton, CLocaliser.GetString("UI_GENERAL_BACK"), bBuy ? fX - (fButtonSpacing * 0.5f) : fX, fButtonY + fY, fButtonW, fButtonH, fFade, STextStyle.k_uMenuNoButton);
			if(bBack)
			{
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
			}
		}

		/// <summary>
		/// Advances the shop state machine by polling m_Dialog. It returns early while the dialog
		/// is still Running, so each outcome is handled only once, on the first frame after the
		/// dialog stops.
		/// </summary>
		private void UpdateStates(float fTimeStep)
		{
			switch(m_ePurchaseState)
			{
				case EPurchaseScreenState.StartQuery:
				{
					// Set to Querying before the billing check, so the next frame's poll handles
					// the dialog's answer.
					m_ePurchaseState = EPurchaseScreenState.Querying;
					if(m_bBillingAvailable)
					{	
						m_Dialog.GetProductInfo(null);
					}
					else
					{
						// Without billing, both slots are filled locally and marked purchased, and
						// the screen goes straight to DisplayPurchases with two entries.
						m_ePurchaseState = EPurchaseScreenState.DisplayPurchases;
						m_aPurchases[0].eID				= EPeskyPurchase.BigDirtyCheat;
						m_aPurchases[0].bPurchased	= true;
						m_aPurchases[0].szDesc			= CLocaliser.GetString("IAP_CHEAT_DESC");
						m_aPurchases[0].szTitle			= CLocaliser.GetString("IAP_CHEAT_NAME");
						m_aPurchases[0].szPrice			= "£999.99";

						m_aPurchases[1].eID				= EPeskyPurchase.Costumes;
						m_aPurchases[1].bPurchased	= true;
						m_aPurchases[1].szDesc			= CLocaliser.GetString("IAP_COSTUMES_DESC");
						m_aPurchases[1].szTitle			= CLocaliser.GetString("IAP_COSTUMES_NAME");
						m_aPurchases[1].szPrice			= "£123.45";
					
						m_iCurrentPurchase = 0;
						m_iNumPurchasesAvailable = 2;
					}
				}
				break;
				case EPurchaseScreenState.Querying:
				{
					if(m_Dialog.State == CommonDialogState.Running) return;
					if(m_Dialog.Result == CommonDialogResult.OK)
					{
						// AddProduct runs while the state is still Querying, which its guard
						// requires; ProductInfoFinished must come after it.
						for(int i=0;i<m_Dialog.ProductList.Count;++i)
						{
							AddProduct(m_Dialog.ProductList[i]);
						}
						ProductInfoFinished();
						
						// If the dialog reports more product info or ticket info to fetch, the
						// list just built is discarded (count 0), another request is issued and
						// the state is forced back to Querying. The screen only settles in
						// DisplayPurchases once both are complete.
						if(!m_Dialog.IsProductInfoComplete)
						{
							m_Dialog.GetProductInfo(null);
							m_ePurchaseState = EPurchaseScreenState.Querying;
							m_iNumPurchasesAvailable = 0;
						}
						else
						if(!m_Dialog.IsTicketInfoComplete)
						{
							m_Dialog.GetTicketInfo();
							m_ePurchaseState = EPurchaseScreenState.Querying;
							m_iNumPurchasesAvailable = 0;
						}
					}
					else
					{
						FlagAsOffline();
					}
				}					
				break;
				case EPurchaseScreenState.Purchasing:
				{
					if(m_Dialog.State == CommonDialogState.Running) return;
					if(m_Dialog.Result == CommonDialogResult.OK)
					{	
						// Incomplete ticket info after a purchase leads to a full requery from
						// StartQuery rather than updating one slot.
						if(m_Dialog.IsTicketInfoComplete)
						{
							UpdatePurchase();
							m_ePurchaseState = EPurchaseScreenState.DisplayPurchases;
						}
						else
						{
							m_ePurchaseState = EPurchaseScreenState.StartQuery;
							m_iNumPurchasesAvailable = 0;
						}
					}
					else if(m_Dialog.Result == CommonDialogResult.Canceled)
					{
						m_ePurchaseState = EPurchaseScreenState.StartQuery;
						m_iNumPurchasesAvailable = 0;
					}
					else
					{
						FlagAsOffline();
					}
				}					
				break;
			}
		}

		/// <summary>
		/// Ignored unless products are on display and billing is available, so repeated Buy presses
		/// can't start a second purchase while one is pending.
		/// </summary>
		private void BeginPurchase()
		{
			if(m_ePurchaseState == EPurchaseScreenState.DisplayPurchases && m_bBillingAvailable)
			{
				m_Dialog.Purchase((string)PurchaseIDs.GetValue(m_iCurrentPurchase));
				m_ePurchaseState = EPurchaseScreenState.Purchasing;	
			}
		}

		/// <summary>
		/// Copies a store offer into the next free slot if its label matches one of PurchaseIDs.
		/// Unknown labels are skipped, and nothing happens outside Querying.
		/// </summary>
		private void AddProduct(InAppPurchaseProduct offer)
		{
			if(m_ePurchaseState == EPurchaseScreenState.Querying)
			{
				int iIndex = -1;

				// Descriptions come from localised text indexed in the same order as PurchaseIDs;
				// the store supplies title and price.
				string[] descIDs = new string[2]{"IAP_CHEAT_DESC","IAP_COSTUMES_DESC"};

				//find
				for(int i=0;i<(int)EPeskyPurchase.Count;++i)
				{
					if(offer.Label == PurchaseIDs[i])
					{
						iIndex = i;
					}
				}
				
				//add
				if(iIndex >= 0)
				{
					int index = m_iNumPurchasesAvailable;

					m_aPurchases[index].eID				= (EPeskyPurchase)iIndex;
					m_aPurchases[index].bPurchased	= false;
					m_aPurchases[index].fMessageTimer = 0;
					m_aPurchases[index].szMessage = "";

					m_aPurchases[index].szDesc			= CLocaliser.GetString(descIDs[iIndex]);
					m_aPurchases[index].szTitle			= string.Copy(offer.Name);
					m_aPurchases[index].szPrice			= string.Copy(offer.Price);

					m_aPurchases[index].bPurchased		= m_pUI.GetGameData().HasPurchased(m_aPurchases[index].eID);
					// The stored flag ends as the offer's ticket validity.
					m_aPurchases[index].bPurchased		= offer.IsTicketValid;

					++m_iNumPurchasesAvailable;
				}
			}
		}

		/// <summary>
		/// Only Querying or Purchasing can go Offline; the count is zeroed so no product, banner or
		/// Buy button is drawn.
		/// </summary>
		private void FlagAsOffline()
		{
			if(m_ePurchaseState == EPurchaseScreenState.Querying
					|| m_ePurchaseState == EPurchaseScreenState.Purchasing)
			{
				m_ePurchaseState = EPurchaseScreenState.Offline;
				m_iNumPurchasesAvailable = 0;
			}
		}

		/// <summary>
		/// Always resets the selection to the first product, even when the state isn't changed.
		/// </summary>
		private void ProductInfoFinished()
		{
			m_iCurrentPurchase = 0;

			if(m_ePurchaseState == EPurchaseScreenState.Querying)
			{
				m_ePurchaseState = EPurchaseScreenState.DisplayPurchases;
			}
		}

		private void UpdatePurchase()
		{
			string purchaseId = (string)PurchaseIDs.GetValue(m_iCurrentPurchase);
			// ProductList is indexed here by label string rather than by position.
			InAppPurchaseProduct product = m_Dialog.ProductList[purchaseId];
			m_aPurchases[m_iCurrentPurchase].bPurchased = product.IsTicketValid;
		}

		/// <summary>
		/// Unlocks the chosen content and saves it. It then clears the screen stack and pushes
		/// Title plus the matching destination screen without activating them. Finally it activates
		/// the shop with PopFrom.
		/// </summary>
		private void ActivatePurchase(EPeskyPurchase ePurchase)
		{
			if(ePurchase == EPeskyPurchase.BigDirtyCheat)
			{
				m_pUI.GetGameData().UnlockBigFatCheat();
				m_pUI.GetGameData().Save();

				m_pUI.FlushScreenStack();
				m_pUI.ActivateScreen(EUIScreen.Title, EUIActivateType.PushWithoutActivate);
				m_pUI.ActivateScreen(EUIScreen.LevelSelect, EUIActivateType.PushWithoutActivate);
				m_pUI.ActivateScreen(EUIScreen.Shop, EUIActivateType.PopFrom);
			}
			if(ePurchase == EPeskyPurchase.Costumes)
			{
				m_pUI.GetGameData().UnlockAllCustomizations();
				m_pUI.GetGameData().Save();

				m_pUI.FlushScreenStack();
				m_pUI.ActivateScreen(EUIScreen.Title, EUIActivateType.PushWithoutActivate);
				m_pUI.ActivateScreen(EUIScreen.Customization, EUIActivateType.PushWithoutActivate);
				m_pUI.ActivateScreen(EUIScreen.Shop, EUIActivateType.PopFrom);
			}
		}
	}



	/// <summary>
	/// Signpost Screen
	/// </summary>
	public class CSignpostScreen : CUIScreen
	{
		/// <summary>
		///  SSignpostLoctext structure
		/// </summary>
		private struct SSignpostLocText
		{
			/// <summary>
			/// Compared with the icon filename chosen in Enter; every row that matches is drawn, so
			/// one picture can carry several captions.
			/// </summary>
			public string strScreen;	///< Screen Text
			public string strTextID;	///< Text ID String
			/// <summary>
			/// Offset within the bubble: the text origin is the bubble position minus (248, 131)
			/// plus these values.
			/// </summary>
			public float fX;			///< X coord
			public float fY;			///< Y coord 
			public float fRot;			///< Rotation
			/// <summary>
			/// The caption shrinks proportionally if its rendered width at the base size exceeds
			/// this.
			/// </summary>
			public float fMaxW;			///< Max Width 
			/// <summary>
			/// Sets the base text size as fMaxH * 1.25.
			/// </summary>
			public float fMaxH;			///< Max Height

			/// <summary>
			/// SSignpostLocText Initializer Advanced
			/// </summary>
			/// <param name="strScreen">Screen Text</param>
			/// <param name="strTextID">Loc Text String</param>
			/// <param name="fX">X coord</param>
			/// <param name="fY">Y coord</param>
			/// <param name="fRot">Rotation</param>
			/// <param name="fMaxW">Max Width</param>
			/// <param name="fMaxH">Max Height</param>
			public SSignpostLocText(string strScreen, string strTextID, float fX, float fY, float fRot, float fMaxW, float fMaxH)
			{
				this.strScreen	= strScreen;
				this.strTextID	= strTextID;
				this.fX			= fX;
				this.fY			= fY;
				this.fRot		= fRot;
				this.fMaxW		= fMaxW;
				this.fMaxH		= fMaxH;
			}
			
		}

		private CButtonState m_xOKButton;

		private CSpriteDef   m_xGhostSprite;
		private float        m_fAnimTimer;

		CTexture	m_pIconTexture;
		CMaterial	m_IconMaterial;
		CSpriteDef	m_IconSprite;

		string		m_strFile;


		/// <summary>
		/// Caption table for the tutorial pictures; rows are matched by filename, not by position.
		/// </summary>
		private static SSignpostLocText[] s_aLocStrings =
			new SSignpostLocText[]
			{
				new SSignpostLocText( "acorns.png",		"UI_TUTORIAL_TICKTOCK",	184.0f,		86.0f,	-5.0f,	280.0f,	65.0f),
				new SSignpostLocText( "fruit.png",			"UI_TUTORIAL_COSTUMES",	242.0f,		70.0f,	-3.0f,	450.0f,	65.0f),
				new SSignpostLocText( "enemies.png",			"UI_TUTORIAL_JUMPON",	242.0f,		135.0f,	-18.0f,450.0f,	60.0f),
				new SSignpostLocText( "powerups.png",		"UI_TUTORIAL_POWERUPS",	242.0f,		70.0f,	-3.0f,	450.0f,	65.0f),
				new SSignpostLocText( "babies.png",			"UI_TUTORIAL_BABIES",	242.0f,		85.0f,	3.0f,	450.0f,	65.0f),
				new SSignpostLocText( "grappling.png",		"UI_TUTORIAL_GRAPPLEJUMP",137.0f,		127.0f,	-14.0f,	205.0f,	50.0f),
				new SSignpostLocText( "grappling.png",		"UI_TUTORIAL_GRAPPLEGRAB",363.0f,		228.0f,	-3.0f,	215.0f,	50.0f),
				new SSignpostLocText( "bossrace.png",		"UI_TUTORIAL_BOSSRACE",	354.0f,		82.0f,	-5.0f,	256.0f,	65.0f),
				new SSignpostLocText( "breakable.png",		"UI_TUTORIAL_SMASH",	320.0f,		65.0f,	8.0f,	325.0f,	65.0f),
				new SSignpostLocText( "toggle.png",			"UI_TUTORIAL_TOGGLE",	250.0f,		42.0f,	3.0f,	290.0f,	60.0f),
			};

		/// <summary>
		/// CSignpostScreen Initailizer
		/// </summary>
		/// <param name="pUI">CUI pUI</param>
		public CSignpostScreen(CUI pUI) : base(pUI)
		{
			m_xOKButton = new CButtonState();
			m_IconSprite = new CSpriteDef();
			m_xGhostSprite = new CSpriteDef();
			m_xGhostSprite.Init(m_pUI.GetMaterial(EUITexture.SignpostGhost), 38.0f, 46.0f, 88.0f, 80.0f, 98.0f, 94.0f);
		}

		/// <summary>
		/// Enter
		/// </summary>
		public override void Enter()
		{
			m_xOKButton.Reset();
			m_fAnimTimer = 0;

			m_pIconTexture = null;
			String szFilePath = string.Empty;
			
			// The UI supplies the filename. It both builds the texture path under ui\tutorials and
			// selects caption rows, so it must match strScreen exactly.
			m_strFile = m_pUI.GetSignpostIconFilename();
			szFilePath = string.Format("ui\\tutorials\\{0}", m_strFile);
			
			// Loaded into FrontEndTemp so that Exit frees it with the group flush.
			m_pIconTexture = CTexture.LoadTexture(EAssetGroup.FrontEndTemp, szFilePath, true);
			m_IconMaterial = new CMaterial();
			m_IconMaterial.m_bUWrap = m_IconMaterial.m_bVWrap = false;
			m_IconMaterial.m_eBlendMode = EBlendMode.Standard;
			m_IconMaterial.m_Texture = m_pIconTexture;
			m_IconSprite.Init(m_IconMaterial, 0.0f, 132.0f, 512.0f, 380.0f, 256.0f, 282.0f);
		}

		/// <summary>
		/// Exit
		/// </summary>
		public override void Exit()
		{
			CAssetManager.FlushGroup(EAssetGroup.FrontEndTemp);
		}

		/// <summary>
		/// Updates the game logic, and renders
		/// </summary>
		/// <param name="fTimeStep">World Time Step</param>
		public override void UpdateAndRender(float fTimeStep)
		{
			float fX = CRender.Get2DCentreX();
			float fY = CRender.Get2DMiddleY();

			float fFade;
			float fButtonY;
			float fTransitionRange = 100.0f;

			m_fAnimTimer += fTimeStep;

			SVector vMainColour = m_pUI.GetColour(EUIColour.PlainText);
			SVector vTitleColour = m_pUI.GetColour(EUIColour.TitleText);

			CRenderBuffer pBuffer = CRender.Get2DRenderBuffer();
			CXForm2D pXForm = new CXForm2D();
			
			float fScale = 1.0f;
			float fBubbleY = fY - 60.0f;

			//adjust flow
			float fBubbleX = 800 * TransitionAnim(0, 1, 0.0f, true);

			//adjust size
			float fBubbleH = 0;

			// fFloatX (±5) goes into the first argument of Set, the slot that gets fRot for
			// captions, so the ghost wobbles while fFloatY (±10) bobs it.
			float fFloatX = (CMath.Sin(m_fAnimTimer*2.0f) + CMath.Sin(m_fAnimTimer*3.3f))*2.5f;		
			float fFloatY = CMath.Sin(m_fAnimTimer*2.1f)*5.0f +  CMath.Cos(m_fAnimTimer*3.2f)*5.0f;
			
			// Pulses between 0.2 and 0.5. When the sine is 1 it is 0.2 + 0.3*1 = 0.5, and when it
			// is -1 it is 0.2. It is then scaled by the screen fade.
			float fGhostAlpha = 0.2f + (0.3f) * (0.5f * (CMath.Sin(m_fAnimTimer*3.5f)+1.0f));
			fGhostAlpha *= GetFadeValue();

			uint uGhostCol = CRender.RGBA(fGhostAlpha, fGhostAlpha, fGhostAlpha, fGhostAlpha);
			pXForm.Set(fFloatX,
				1.0f*fScale, 
				1.0f*fScale,
				fX - 246.0f*fScale + fBubbleX,
				fFloatY + fBubbleY + fBubbleH + 250.0f*fScale,
				0.0f
				);
			//Render Ghost
			pBuffer.DrawSprite(pXForm, m_xGhostSprite, uGhostCol, 0.0f);
			

			if(m_pIconTexture != null)
			{
				uGhostCol = 0xffffffff;
				pXForm.Set(0.0f,
							1.0f*fScale, 
							1.0f*fScale,
							fX + fBubbleX,
							fBubbleY + fBubbleH,
							0.0f
							);
				pBuffer.DrawSprite(pXForm, m_IconSprite, uGhostCol, 0.0f);

				int iLen = CSignpostScreen.s_aLocStrings.Length;

				for(int iText = 0; iText < iLen; iText++)
				{
					if(CSignpostScreen.s_aLocStrings[iText].strScreen == m_strFile)
					{
						CFont pFont = m_pUI.GetFont();

						float fTextX = fBubbleX  + fX - 248.0f + (CSignpostScreen.s_aLocStrings[iText].fX);
						float fTextY = fBubbleH + fBubbleY	  - 131.0f + (CSignpostScreen.s_aLocStrings[iText].fY);

						// Example: fMaxH 65 gives a base size of 81.25. If the string measures 560
						// against an fMaxW of 280, the size is halved to 40.625.
						float fSizeX = CSignpostScreen.s_aLocStrings[iText].fMaxH * 1.25f;
						SVector vCol = new SVector(0.95f, 0.8f, 0.4f, 1.0f);

						pXForm.Set(CSignpostScreen.s_aLocStrings[iText].fRot,
							1.0f*fScale, 
							1.0f*fScale,
							fTextX,
							fTextY,
							0.0f
							);
						// The rotated transform is applied only around this caption, so the string
						// is drawn at local (0,0).
						CRender.Set2DXForm(pXForm);
						string szText = CLocaliser.GetString(CSignpostScreen.s_aLocStrings[iText].strTextID);
						float fLength = pFont.GetStringLength(szText, fSizeX);
						if(fLength > CSignpostScreen.s_aLocStrings[iText].fMaxW)
						{
							fSizeX *= CSignpostScreen.s_aLocStrings[iText].fMaxW / fLength;
						}
						pFont.RenderString(szText, 0, 0, fSizeX, 17, ref vCol);
						
						// Cleared after each caption so later drawing, including the next row,
						// isn't rotated or offset by it.
						CRender.Set2DXForm(null);
						
					}
				}
				
			}
			fButtonY = CRender.Get2DBottomY() - 90.0f;
			fTransitionRange = 100.0f;

			// The OK arrow drops down by up to 100 units while the transition runs.
			float fButtonX = fTransitionRange * TransitionAnim(0, 1, 0.0f, false, out fFade);
			float fButtonWidth = 80.0f;

			bool bBack = m_pUI.ArrowButton(m_xOKButton, CRender.Get2DRightX() - fButtonWidth, CRender.Get2DBottomY() - fButtonWidth + fButtonX, false, false, 17);

			if(bBack)
			{
				// "Return to Game" screen
				m_pUI.SetExitCode(EUIExitCode.Resume);
				// Exits the UI with Resume set first, so the caller knows to continue play.
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
			}
		}

	}
}
