/*
 * Loads the shared UI textures and icon sprites, registers the menu screens with a CUISystem and
 * drives it each frame through UpdateAndRender. The same call also runs the shop button, gamepad
 * focus movement and the bouncing babies. Screens call back into immediate-mode helpers such as
 * Button, ArrowButton, DrawBox and Title every frame. Button also records each button's rectangle
 * in a list that HandleGamePadSelection walks, and ActivateScreen empties that list on every
 * screen change. Backdrop rendering keeps two background textures in a double buffer and
 * cross-fades between level styles, sharing the style state with the seasonal effects.
 */
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using TwoDeePSM;

namespace MiraFen
{	
	public class CUI
	{
		#region Class Data
		
		public const float UI_DEFAULT_BUTTON_HEIGHT = 86.0f;
		// Button styles; Button has no bits for them, so they set none.
		public const uint BUTTON_CONTINUE = 0, BUTTON_PURPLE = 0, BUTTON_LEFT = 0, BUTTON_RIGHT = 0;

		/// <summary>
		/// Texture description table, filled by SetupStaticData in EUITexture order; static, so
		/// each CUI construction replaces it for all instances.
		/// </summary>
		protected static SUITexture[] s_aTextures;
		/// <summary>
		/// One material per EUITexture entry, built in the constructor from s_aTextures and indexed
		/// by (int)EUITexture in GetMaterial and DrawBox.
		/// </summary>
		protected CMaterial[] s_aMaterials;
		/// <summary>
		/// Two backdrop texture slots used as a double buffer by SwitchTexture, so the outgoing
		/// style stays loaded while the incoming one fades in.
		/// </summary>
		protected CTexture[] m_apBackgrounds;
		/// <summary>
		/// Set when the destination style changes; SwitchTexture loads a new background only while
		/// this is true, then clears it.
		/// </summary>
		protected bool m_bBackdropChanged = true;
		/// <summary>
		/// Slot, 0 or 1, that the next SwitchTexture load goes into; it flips after each load.
		/// </summary>
		protected int m_iCurrentBackdropBuffer;
		/// <summary>
		/// Slot holding the outgoing backdrop, drawn over the new one while m_fStyleBlendTimer is
		/// above zero.
		/// </summary>
		protected int m_iCurrentBackdrop;
		/// <summary>
		/// Slot holding the most recently loaded backdrop, drawn as the base layer.
		/// </summary>
		protected int m_iDestinationBackdrop;
		protected CMaterial m_BGMaterial;
		/// <summary>
		/// Copy of m_BGMaterial with standard blending, so the outgoing backdrop can be drawn
		/// translucent on top.
		/// </summary>
		protected CMaterial m_BGBlendMaterial;
		protected CSeasonalFX m_SeasonalFX;
		/// <summary>
		/// Text colours indexed by EUIColour, set in SetupStaticData.
		/// </summary>
		protected static SVector[] s_avColours;
		/// <summary>
		/// Font sizes indexed by EUIFontSize, set in SetupStaticData.
		/// </summary>
		protected static float[] s_afSizes;
		/// <summary>
		/// Sprite definitions indexed by EUIIcon; the constructor allocates 27 slots and
		/// initialises the ones it uses.
		/// </summary>
		protected CSpriteDef[] m_aIcons;
		/// <summary>
		/// Accumulated time shared by all instances; drives the IAP swirl's rotation.
		/// </summary>
		private static float fTimer = 0.0f;
		private static float fTimer2 = 0.0f;
		private static CWordWrapper wrapper = new CWordWrapper();
		protected CGameData m_pGameData;
		protected CLevelData m_pLevelData;
		protected CUISystem m_pUISystem;
		protected CFont m_pMainFont;
		protected CFont m_pTitleFont;
		/// <summary>
		/// Unwrapped scroll amount, growing by 0.05 per second in the backdrop renderers; its
		/// fractional part gives the tile offset, and it also drives the shop and buy button
		/// wobble.
		/// </summary>
		protected float m_fBGScroll;
		/// <summary>
		/// Cross-fade progress, counting from 1 down to 0 over half a second; above zero means the
		/// old style is still fading out.
		/// </summary>
		protected float m_fStyleBlendTimer;
		/// <summary>
		/// Style currently shown; -1 until the first style is picked, which makes the next change
		/// snap instead of blending.
		/// </summary>
		protected int m_iStyle;
		/// <summary>
		/// Style being blended towards, and the style whose background SwitchTexture loads.
		/// </summary>
		protected int m_iDestStyle;
		/// <summary>
		/// Style of the current level, read again each frame in UpdateAndRenderSeasonalFX.
		/// </summary>
		protected int m_iTargetStyle;
		/// <summary>
		/// Style the seasonal effect was last initialised with, so it is re-initialised only when
		/// the displayed style changes.
		/// </summary>
		protected int m_iSeasonalFXStyle;
		protected bool m_bProgressTreeFromFE;
		protected bool m_bCustomizeFromResultsScreen;
		protected bool m_bBuyFromResultsScreen;
		protected string m_szSignpostText;
		protected string m_szSignpostIconFile;
		
		protected EUIExitCode m_eExitCode;
		protected EUIDialogResult m_eDialogResult;
		
		public bool m_bShopAvailable;
		/// <summary>
		/// Slide-in amount of the IAP button, from 0 (hidden) to 1 (fully shown), following the
		/// current screen's fade.
		/// </summary>
		public float m_fIAPButtonFade;
		public CButtonState m_IAPButton;
		public bool m_bIAPButtonPressed;
		/// <summary>
		/// While true, the IAP button's fade never drops below its current value, so the button
		/// stays on screen across a screen wipe.
		/// </summary>
		public bool m_bKeepIAPIconDuringTransition;
		
		public float m_fBuyButtonFade;
		public CButtonState m_BuyButton;
		public bool m_bBuyButtonPressed;
		public bool m_bKeepBuyIconDuringTransition;
		
		/// <summary>
		/// Wraps in [0,1) every second; drives the flashing of the gamepad-selected button.
		/// </summary>
		public float m_fAnimTimer;
		protected CBouncingBabies m_pBouncingBabies;
		
		#endregion //Class Data
		
		#region Setters And Getters

		public EUIDialogResult GetDialogResult()
		{
			return m_eDialogResult;
		}
		
		public void SetDialogResult(EUIDialogResult eResult)
		{
			m_eDialogResult = eResult;
		}

		public CFont GetFont()
		{
			return(m_pMainFont);
		}
		
		public CFont GetTitleFont()
		{
			return(m_pTitleFont);
		}
		
		public bool IsActive()
		{
			return(m_pUISystem.IsActive());
		}
		
		public EUIExitCode GetExitCode()
		{
			return(m_eExitCode);
		}
		
		public void SetExitCode(EUIExitCode eCode)
		{
			m_eExitCode = eCode;
		}
		
		public void FlushScreenStack()
		{
			m_pUISystem.FlushScreenStack();
		}
		
		/// <summary>
		/// Indexes s_afSizes directly by the enum value, so the enum must not run past the six
		/// entries set in SetupStaticData.
		/// </summary>
		public float GetFontSize(EUIFontSize eSize)
		{
			return s_afSizes[(int)eSize];
		}
		
		public SVector GetColour(EUIColour eColour)
		{
			return s_avColours[(int)eColour];
		}
		
		public CMaterial GetMaterial(EUITexture eTex)
		{
			return s_aMaterials[(int)eTex];
		}
		
		public CMaterial GetBackdropMaterial()
		{
			return m_BGMaterial;
		}
		
		public CGameData GetGameData()
		{
			return m_pGameData;
		}
		
		public CLevelData GetLevelData()
		{
			return m_pLevelData;
		}
		
		public CSpriteDef GetIcon(int iIcon)
		{
			return m_aIcons[iIcon];
		}
		
		public void SetHoldScreenSwitching(bool bHold)
		{
			m_pUISystem.SetHoldScreenSwitching(bHold);
		}

		public void SetProgressTreeFromFE(bool bFE)
		{
			m_bProgressTreeFromFE = bFE;
		}
		
		public bool ProgressTreeFromFE()
		{
			return (m_bProgressTreeFromFE);
		}
		
		public void SetCustomizeFromResultsScreen(bool bVal)
		{
			m_bCustomizeFromResultsScreen = bVal;
		}
		
		public bool CustomizeFromResultsScreen()
		{
			return (m_bCustomizeFromResultsScreen);
		}

		public void SetBuyFromResultsScreen(bool bVal)
		{
			m_bBuyFromResultsScreen = bVal;
		}
		
		public bool BuyFromResultsScreen()
		{
			return (m_bBuyFromResultsScreen);
		}

		public void SetSignpostData(string szText, string szIconFile)
		{
			m_szSignpostText = szText;
			m_szSignpostIconFile = szIconFile;
		}
		
		public string GetSignpostText()
		{
			return m_szSignpostText;
		}
		
		public string GetSignpostIconFilename()
		{
			return m_szSignpostIconFile;
		}
		
		public bool IAPButtonPressed()
		{
			return m_bIAPButtonPressed;
		}
		
		public bool BuyButtonPressed()
		{
			return m_bBuyButtonPressed;
		}

		private CButtonState m_CurrentButton;
		public void SetButtonGrid(CButtonMap[,] buttonGrid)
		{
			m_ButtonGrid = buttonGrid;
		}

		/// <summary>
		/// Finds the grid cell whose button state is pState, compared by reference, scanning the
		/// first index in the outer loop; x and y are left untouched when the grid is null or no
		/// cell matches.
		/// </summary>
		public void GetButtonPositionFromGrid(CButtonState pState, ref int x, ref int y)
		{
			if ( m_ButtonGrid != null )
			{
				for( int a = 0; a < m_ButtonGrid.GetLength( 0 ); a++ )
				{
					for( int b = 0; b < m_ButtonGrid.GetLength( 1 ); b++ )
					{
						if ( m_ButtonGrid[a,b] != null )
						{
							if ( m_ButtonGrid[a,b].buttonState == pState )
							{
								x = a;
								y = b;
								return;
							}
						}
					}
				}
			}
		}
		/// <summary>
		/// Sets the gamepad focus; HandleGamePadSelection only moves from it once Button has
		/// recorded a mapping for that state on the current screen.
		/// </summary>
		public void SetCurrentButton(CButtonState state)
		{
			m_CurrentButton = state;
		}
		/// <summary>
		/// Turns off mapping registration, the gamepad highlight and ActionA presses in Button
		/// until the next ActivateScreen turns them back on.
		/// </summary>
		public void DisableButtonMaps()
		{
			m_bUseButtonMaps = false;
		}
		#endregion //Setters And Getters

		#region Single Screen Methods

		/// <summary>
		/// Statics are rebuilt first because the material loop reads s_aTextures, icons need the
		/// materials, and each screen is registered with this instance so it can call back into the
		/// helpers.
		/// </summary>
		public CUI(CFont pFont, CFont pTitleFont, CGameData pGameData, CLevelData pLevelData)
		{
			SetupStaticData();

			s_aMaterials = new CMaterial[(int)EUITexture.Count];
			m_apBackgrounds = new CTexture[2];
			m_aIcons = new CSpriteDef[27];

			m_pUISystem = new CUISystem();
			m_pMainFont = pFont;
			m_pTitleFont = pTitleFont;
			m_pGameData = pGameData;
			m_pLevelData = pLevelData;
			m_fAnimTimer = 0.0f;

			// Console devices take the low-res mipmap flag and a -0.25 mip bias, other devices the
			// hi-res flag; every texture goes into the permanent asset group.
			for (int i=0; i<(int)EUITexture.Count; i++)
			{
				bool bMipMap = s_aTextures[i].bMipMapForHiRes;
				if (CBase.GetDeviceType() == EDeviceType.Console)
				{
					bMipMap = s_aTextures[i].bMipMapForLoRes;
				}
	
				s_aMaterials[i] = new CMaterial();	
				s_aMaterials[i].m_Texture = CTexture.LoadTexture(EAssetGroup.Permanent, s_aTextures[i].szFileName, bMipMap);
				s_aMaterials[i].m_eBlendMode = s_aTextures[i].eBlend;
				s_aMaterials[i].m_bUWrap = s_aMaterials[i].m_bVWrap = s_aTextures[i].bUVWrap;
				if (CBase.GetDeviceType() == EDeviceType.Console)
				{
					s_aMaterials[i].m_fMipBias = -0.25f;
				}
			}
			
			// On non-console devices the logo material uses the default shader.
			if (CBase.GetDeviceType() != EDeviceType.Console)
			{
				s_aMaterials[(int)EUITexture.Logo].m_eShader = EShader.EShader_Default;
			}

			// Every slot gets an empty sprite first, so icons not initialised below are still
			// non-null.
			for (int i=0; i<27; i++)
			{
				m_aIcons[i] = new CSpriteDef();
			}
			
			// Init takes the material, the source rectangle (x, y, width, height) and the pivot in
			// the same coordinates; for SmallTick the 40x40 rect at 0,40 has its middle at 20,60,
			// which is the pivot given.
			m_aIcons[(int)EUIIcon.SmallTick].Init(
				s_aMaterials[(int)EUITexture.Icons],
				0, 40, 40, 40, 		//source rect
				20, 60);			//centre position

			m_aIcons[(int)EUIIcon.SmallAcorn].Init(
				s_aMaterials[(int)EUITexture.Icons],
				0, 92, 32, 38, 		//source rect
				16, 112);			//centre position

			m_aIcons[(int)EUIIcon.SmallStar].Init(
				s_aMaterials[(int)EUITexture.Icons],
				32, 92, 32, 38, 	//source rect
				48, 112);			//centre position

			m_aIcons[(int)EUIIcon.SmallFruit].Init(
				s_aMaterials[(int)EUITexture.Icons],
				64, 92, 32, 38, 	//source rect
				80, 112);			//centre position

			m_aIcons[(int)EUIIcon.SmallSkull].Init(
				s_aMaterials[(int)EUITexture.Icons],
				0, 129, 32, 38, 	//source rect
				16, 147);			//centre position

			m_aIcons[(int)EUIIcon.SmallBaby].Init(
				s_aMaterials[(int)EUITexture.Icons],
				32, 129, 32, 38, 	//source rect
				48, 147);			//centre position

			m_aIcons[(int)EUIIcon.SmallMrS].Init(
				s_aMaterials[(int)EUITexture.Icons],
				64, 129, 32, 38, 	//source rect
				81, 147);			//centre position

			m_aIcons[(int)EUIIcon.BigStar].Init(
				s_aMaterials[(int)EUITexture.Icons],
				40, 0, 80, 80, 		//source rect
				80, 40);			//centre position

			m_aIcons[(int)EUIIcon.BigAcorn].Init(
				s_aMaterials[(int)EUITexture.Icons],
				128, 128, 64, 64, 	//source rect
				160, 160);		//centre position

			m_aIcons[(int)EUIIcon.TreeAcorn].Init(
				s_aMaterials[(int)EUITexture.Icons],
				128, 192, 58, 64, 	//source rect
				160, 226);	//centre position

			m_aIcons[(int)EUIIcon.Fruit1].Init(
				s_aMaterials[(int)EUITexture.Icons],
				128, 0, 64, 64, 	//source rect
				160, 32);		//centre position

			m_aIcons[(int)EUIIcon.Fruit2].Init(
				s_aMaterials[(int)EUITexture.Icons],
				192, 0, 64, 64, 	//source rect
				224, 32);		//centre position

			m_aIcons[(int)EUIIcon.Fruit3].Init(
				s_aMaterials[(int)EUITexture.Icons],
				128, 64, 64, 64, 	//source rect
				160, 96);		//centre position

			m_aIcons[(int)EUIIcon.Fruit4].Init(
				s_aMaterials[(int)EUITexture.Icons],
				192, 64, 64, 61, 	//source rect
				224, 96);		//centre position

			m_aIcons[(int)EUIIcon.Fruit5].Init(
				s_aMaterials[(int)EUITexture.Icons],
				192, 128, 64, 61, 	//source rect
				224, 160);		//centre position

			m_aIcons[(int)EUIIcon.GameCtr].Init(
					s_aMaterials[(int)EUITexture.Icons],
					0, 176, 80, 80, 	//source rect
					80-40, 212);		//centre position
			
			m_aIcons[(int)EUIIcon.Arrow].Init(
					s_aMaterials[(int)EUITexture.Icons],
					188, 190, 68, 65, 	//source rect
					221, 223);		//centre position

			m_aIcons[(int)EUIIcon.SkipVideo].Init(
				s_aMaterials[(int)EUITexture.SkipVideo],
				0, 0, 64, 64, 		//source rect
				32, 32);			//centre position
			
			m_aIcons[(int)EUIIcon.HelpButton].Init(
				s_aMaterials[(int)EUITexture.HelpButton],
				0, 0, 64, 64, 		//source rect
				32, 32);			//centre position
			
			m_aIcons[(int)EUIIcon.ShopButton].Init(
				s_aMaterials[(int)EUITexture.ShopButton],
				0, 22, 64, 84, 		//source rect
				32, 74);			//centre position

			m_aIcons[(int)EUIIcon.MiniRays].Init(
				s_aMaterials[(int)EUITexture.MiniRays],
				0, 0, 128, 128, 	//source rect
				64, 64);			//centre position

			m_aIcons[(int)EUIIcon.IAPSwirl].Init(
				s_aMaterials[(int)EUITexture.IAPSwirl],
				0, 0, 128, 128, 	//source rect
				64, 64);			//centre position
			
			// TapMe's pivot at 90,96 lies on the bottom edge of its 128x96 rect, so the sprite is
			// placed by that point rather than by its middle.
			m_aIcons[(int)EUIIcon.TapMe].Init(
				s_aMaterials[(int)EUITexture.TapMe],
				0, 0, 128, 96, 		//source rect
				90, 96);			//centre position

            // The leaderboard icons use a 256x128 rect with the pivot at its middle.
            m_aIcons[(int)EUIIcon.LeaderboardWorld].Init(
                s_aMaterials[(int)EUITexture.LeaderboardWorld],
                0, 0, 128*2, 128, 	//source rect
                128, 64);			//centre position

            m_aIcons[(int)EUIIcon.LeaderboardMe].Init(
                s_aMaterials[(int)EUITexture.LeaderboardMe],
                0, 0, 128*2, 128, 	//source rect
                128, 64);			//centre position
            
            m_aIcons[(int)EUIIcon.LeaderboardFriends].Init(
                s_aMaterials[(int)EUITexture.LeaderboardFriends],
                0, 0, 128*2, 128, 	//source rect
                128, 64);			//centre position
            
            m_aIcons[(int)EUIIcon.BuyButton].Init(
                s_aMaterials[(int)EUITexture.BuyButton],
                0, 0, 128, 128, 	//source rect
                64, 64);			//centre position

			// Each screen is stored under its EUIScreen value, which GetScreen and ActivateScreen
			// later use as the key.
			m_pUISystem.RegisterScreen(new CPausedScreen(this), (int)EUIScreen.Paused);
			m_pUISystem.RegisterScreen(new CResultsScreen(this), (int)EUIScreen.Results);
			m_pUISystem.RegisterScreen(new CFailedScreen(this), (int)EUIScreen.Failed);
			m_pUISystem.RegisterScreen(new CTitleScreen(this), (int)EUIScreen.Title);
			m_pUISystem.RegisterScreen(new CLevelSelectScreen(this), (int)EUIScreen.LevelSelect);
			m_pUISystem.RegisterScreen(new COptionsScreen(this), (int)EUIScreen.Options);
			m_pUISystem.RegisterScreen(new CCreditsScreen(this), (int)EUIScreen.Credits);
			m_pUISystem.RegisterScreen(new CCustomizationScreen(this), (int)EUIScreen.Customization);
			m_pUISystem.RegisterScreen(new CConfirmationDialogScreen(this), (int)EUIScreen.ConfirmationDialog);
            m_pUISystem.RegisterScreen(new CProgressTreeScreen(this), (int)EUIScreen.ProgressTree);
            m_pUISystem.RegisterScreen(new CSignpostScreen(this), (int)EUIScreen.Signpost);
            m_pUISystem.RegisterScreen(new CIntroMovieScreen(this), (int)EUIScreen.IntroMovie);
            m_pUISystem.RegisterScreen(new CIntroControlsScreen(this), (int)EUIScreen.IntroControls);
            m_pUISystem.RegisterScreen(new CAchievementScreen(this), (int)EUIScreen.Achievements);
            m_pUISystem.RegisterScreen(new CLeaderboardScreen(this), (int)EUIScreen.Leaderboards);
            m_pUISystem.RegisterScreen(new CBuyScreen(this), (int)EUIScreen.Buy);
			m_pUISystem.RegisterScreen(new CAboutScreen(this), (int)EUIScreen.About);
			m_pUISystem.RegisterScreen(new CShopScreen(this), (int)EUIScreen.Shop);

			m_fBGScroll = 0.0f;
			// -1 means no style yet, so the first UpdateAndRenderSeasonalFX snaps to the level's
			// style instead of blending.
			m_iStyle = -1;
			m_iTargetStyle = -1;
			m_iDestStyle = -1;
			m_fStyleBlendTimer = 0.0f;
			m_iSeasonalFXStyle = -1;
			m_bCustomizeFromResultsScreen = false;
			m_bProgressTreeFromFE = false;
			m_SeasonalFX = new CSeasonalFX();
			// m_fBGScroll is 0 here, so the effect starts centred at 480,320.
			m_SeasonalFX.SetFor2D(new SVector2D(480.0f+960*m_fBGScroll, 320.0f), 2.0f);
			m_SeasonalFX.Init(CRender.Get2DRenderBuffer(), 3, new SVector2D(480, 320));
            
            m_pBouncingBabies = new CBouncingBabies();
            m_pBouncingBabies.Init( GetMaterial(EUITexture.BabySquirrel) );

			m_bShopAvailable = false;
			// The shop button only appears where the platform reports IAP support.
			if (CBase.FeatureSupported( EDeviceFeature.IAPs ))
			{
				m_bShopAvailable = true;
			}
			m_IAPButton = new CButtonState();
			m_IAPButton.Reset();
			m_fIAPButtonFade = 0.0f;
			m_bIAPButtonPressed = false;
			m_bKeepIAPIconDuringTransition = false;

			m_BuyButton = new CButtonState();
			m_BuyButton.Reset();
			m_fBuyButtonFade = 0.0f;
			m_bBuyButtonPressed = false;
			m_bKeepBuyIconDuringTransition = false;

			m_BGMaterial = new CMaterial();
			m_BGMaterial.m_bUWrap = true;
			m_BGMaterial.m_bVWrap = true;
			m_BGMaterial.m_eBlendMode = EBlendMode.Off;
			m_BGMaterial.m_eShader = EShader.EShader_Default;
			m_BGMaterial.m_eStencilMode = EStencilMode.Off;

			// Cloned so the two materials share wrap, shader and stencil settings and differ only
			// in blend mode.
			m_BGBlendMaterial = m_BGMaterial.Clone();
			m_BGBlendMaterial.m_eBlendMode = EBlendMode.Standard;
			m_BGBlendMaterial.m_eShader = EShader.EShader_Default;

			// Created here because Button adds to it from the first frame.
			m_ButtonMappings = new List<CButtonMap>();
		}
		
		void SetupStaticData()
		{
			// Entries must stay in EUITexture order, because the constructor and GetMaterial index
			// this array by the enum value; the size is fixed by EUITexture.Count, so a missing or
			// extra entry fails to compile.
			s_aTextures = new SUITexture[(int)EUITexture.Count]
			{
				//szFileName						bDownScale	bMipMapForLowRes	eBlend				bUVWrap
				new SUITexture("ui\\buttonrect.png",				true,	false,				EBlendMode.Standard,	false), // EUITexture.BackdropRays
				new SUITexture("ui\\buttonrect_lit.png",			true,	false,				EBlendMode.Standard,	false), // EUITexture.BackdropRaysLit
				new SUITexture("ui\\levelselectbuttons.png",		true,	false,				EBlendMode.Standard,	false), // EUITexture.LevelButtons
				new SUITexture("ui\\logo.png",					true,	false,				EBlendMode.Standard,	false), // EUITexture.Logo
				new SUITexture("ui\\uistars.png",					true,	true,				EBlendMode.Standard,	false), // EUITexture.OverallStars
				new SUITexture("ui\\progresstree.png",			true,	true,				EBlendMode.Standard,	false), // EUITexture.ProgressTree
				new SUITexture("ui\\acornfill.png",				true,	false,				EBlendMode.Standard,	true), // EUITexture.OutlineFog
				new SUITexture("ui\\sadfamily.png",				true,	false,				EBlendMode.Standard,	true), // EUITexture.SadFamily
				new SUITexture("ui\\achievementpopup.png",		true,	false,				EBlendMode.Standard,	false), // EUITexture.AchievementPopup
				new SUITexture("ui\\ray.png",						true,	true,				EBlendMode.Add,false), // EUITexture.Ray
				new SUITexture("ui\\sparkle.png",				true,	true,				EBlendMode.Add,false), // EUITexture.Sparkle
				new SUITexture("ui\\minirays.png",				true,	false,				EBlendMode.Add,false), // EUITexture.MiniRay
				new SUITexture("ui\\iapswirl.png",				true,	false,				EBlendMode.Add,	false), // EUITexture.IapSwirl
				new SUITexture("ui\\skipvid.png",				true,	false,				EBlendMode.Standard,	false), // EUITexture.SkipVideo
				new SUITexture("ui\\help.png",					true,	false,				EBlendMode.Standard,	false), // EUITexture.Help
				new SUITexture("ui\\shop.png",					true,	false,				EBlendMode.Standard,	false), // EUITexture.Shop
				new SUITexture("ui\\tap_me.png",					true,	false,				EBlendMode.Standard,	false), // EUITexture.TapMe
				new SUITexture("entities\\signpostghost.png",	true,	true,				EBlendMode.Standard,	false), // EUITexture.Signpost
				new SUITexture("entities\\babysquirrel.png",		true,	true,				EBlendMode.Standard,	false), // EUITexture.BabySquirrel
				new SUITexture("ui\\achievements.png",			true,	true,				EBlendMode.Standard,	false), // EUITexture.Achievements
				new SUITexture("ui\\xbltitlebar.png",			true,	true,				EBlendMode.Standard,	false), // EUITexture.XboxBar
				new SUITexture("ui\\upgradeNowWP7.png",			true,	true,				EBlendMode.Standard,	false), // EUITexture.UpgradeYourDevice
				new SUITexture("ui\\leaderboardWorld.png",		true,	true,				EBlendMode.Standard,	false), // EUITexture.LeaderboardWorldwide
				new SUITexture("ui\\leaderboardSolo.png",		true,	true,				EBlendMode.Standard,	false), // EUITexture.LeaderboardInPlay
				new SUITexture("ui\\leaderboardFriends.png",		true,	true,				EBlendMode.Standard,	false), // EUITexture.LeaderboardFriends
				new SUITexture("ui\\ChestyMorgan.png",			true,	true,				EBlendMode.Standard,	false), // EUITexture.ChestyMorgan
			};
			
			// Order must match EUIColour, since GetColour indexes this array by the enum value.
			s_avColours = new SVector[]
				{
					new SVector(1.0f, 1.0f, 1.0f, 1.0f),// EUIColour.PlainText
					new SVector(1.0f, 0.8f, 0.2f, 1.0f),// EUIColour.TitleText
					new SVector(1.0f, 1.0f, 0.0f, 1.0f),// EUIColour.SelectedText
					new SVector(0.5f, 0.5f, 0.5f, 1.0f),// EUIColour.OutlineText
					new SVector(1.0f, 0.8f, 0.2f, 1.0f),// EUIColour.OrangeText
					new SVector(0.2f, 0.8f, 0.2f, 1.0f),// EUIColour.GreenText
	                new SVector(1.0f, 1.0f, 1.0f, 1.0f),// EUIColour.BlackText
	                new SVector(1.0f, 0.3f, 0.3f, 1.0f),// EUIColour.RedText
				};
			
			// Order must match EUIFontSize, since GetFontSize indexes this array by the enum
			// value.
			s_afSizes = new float[] { 25.0f, 35.0f, 38.0f, 45.0f, 55.0f, 72.0f };
		}
		
		~CUI()
		{
		}

		/// <summary>
		/// Compares screen objects by reference, so the result is true only when the current screen
		/// is the one registered under that value.
		/// </summary>
		public bool ScreenIsActive(EUIScreen screen)
		{
			if (m_pUISystem.GetCurrentScreen() == m_pUISystem.GetScreen((int)screen)) 
			{
				return(true);
			}
			return false; 
		}
		
		/// <summary>
		/// The buttons and gamepad focus are handled before the screens run, using the mappings
		/// Button recorded on earlier frames, so the press flags and m_CurrentButton are already
		/// current when screens read them this frame.
		/// </summary>
		public void UpdateAndRender(float fTimeStep)
		{			
			UpdateIAPButton( fTimeStep );
			UpdateBuyButton( fTimeStep );

			HandleGamePadSelection();

			// Wraps to [0,1): at 0.9 with a step of 0.3 it becomes 0.2.
			m_fAnimTimer = (m_fAnimTimer + fTimeStep) % 1.0f;
			
			m_pUISystem.UpdateAndRender(fTimeStep);
            
                    
            // Babies are only counted and drawn in the front end or the progress tree.
            if ( CGame.GetInstance().InFrontEnd() || CGame.GetInstance().InProgressTree() )
            {
                if ( m_pUISystem.GetCurrentScreen() == m_pUISystem.GetScreen( (int)EUIScreen.Title ) ||
                     m_pUISystem.GetCurrentScreen() == m_pUISystem.GetScreen( (int)EUIScreen.ProgressTree ) )
                {
                    // One baby for every three levels among the first 60 with acorns cleared,
                    // rounding down: 31 cleared levels give 10. The debug output switch forces 26.
                    int iCount = 0;
                    for ( int iLevel = 0; iLevel < 60; iLevel++ )
                    {
                        if ( m_pGameData.GetLevelState( iLevel ).bAcornsCleared ) iCount++;
                    }
                    
                    if ( CBase.ShowDebugOutput() )
                    {
                        m_pBouncingBabies.SetCount( 26 );
                    }
                    else
                    {
                        m_pBouncingBabies.SetCount( iCount / 3 );
                    }
                }
                else
                {
                    // On other screens in these modes the babies are still updated below, but with
                    // a count of zero.
                    m_pBouncingBabies.SetCount(0);	
                }
                
                // The progress tree's scroll is passed on so the babies move with it; elsewhere
                // they get no offset.
                float fScrollOffset = 0.0f;
                if ( CGame.GetInstance().InProgressTree() )
                {
                    fScrollOffset = ((CProgressTreeScreen)m_pUISystem.GetScreen( (int)EUIScreen.ProgressTree )).GetScrollOffset();
                }
                m_pBouncingBabies.UpdateAndRender( fTimeStep, fScrollOffset );
            }
		}

        /// <summary>
        /// Moves gamepad focus one step per frame on a directional key press. With a button grid it
        /// steps cell by cell from the current button's cell until it reaches an enabled button or
        /// leaves the grid. Without one it marches a probe point 10 units at a time from the
        /// current button's centre and picks the first other enabled button whose rectangle
        /// contains it, stopping at the m_ButtonMin/m_ButtonMax bounds. If nothing is found the
        /// focus stays where it was.
        /// </summary>
        private void HandleGamePadSelection()
        {
			float fClosestDist = float.MaxValue;
			CButtonState closestButtonState = null;
            
            // Nothing happens unless the focused state has a mapping recorded by Button since the
            // last ActivateScreen.
            CButtonMap pButtonMap = this.GetButtonByState(m_CurrentButton);

			if (pButtonMap != null)
			{
				SVector2D probePos = pButtonMap.aPosition;
				SVector2D moveDir = new SVector2D(0, 0);
                
                bool bPressed = false;
                
                // Left wins over Right and Up over Down, but one horizontal and one vertical press
                // together give a diagonal step.
                if (CInput.KeyPressed(EKeys.Left))
                {
                    bPressed = true;
                    moveDir.fX = -1;
                }
                else if (CInput.KeyPressed(EKeys.Right))
                {
                    bPressed = true;
                    moveDir.fX = 1;   
                }

                if (CInput.KeyPressed(EKeys.Up))
                {
                    bPressed = true;
                    moveDir.fY = -1;
                }
                else if (CInput.KeyPressed(EKeys.Down))
                {
                    bPressed = true;
                    moveDir.fY = 1;   
                }

                if (bPressed)
				{
					if ( m_ButtonGrid != null )
					{
						int x = 0, y = 0;
						// If m_CurrentButton is not in the grid, x and y stay 0, so the walk
						// starts from cell 0,0.
						GetButtonPositionFromGrid(m_CurrentButton, ref x, ref y);
						// Example: in a 3x2 grid with the current cell at 0,1 and Right pressed,
						// cells 1,1 then 2,1 are tried; if both are null or disabled, x reaches 3,
						// the loop ends and the focus does not change.
						while(closestButtonState == null && 
						x >= 0 && x < m_ButtonGrid.GetLength( 0 ) &&
						y >= 0 && y < m_ButtonGrid.GetLength( 1 ))
						{
							x += (int)moveDir.fX;
							y += (int)moveDir.fY;
							if ( x >= 0 && x < m_ButtonGrid.GetLength( 0 ) &&
							y >= 0 && y < m_ButtonGrid.GetLength( 1 ))
							{
								if (m_ButtonGrid[x,y] != null && m_ButtonGrid[x,y].bEnabled)
								{
									closestButtonState = m_ButtonGrid[x,y].buttonState;
								}
							}
						}
					}
					else
					{
						// Strict bounds: the probe starts at a button centre, which lies inside
						// the bounds, and the loop stops once the probe reaches or passes an edge.
						while(probePos.fX > m_ButtonMin.fX && probePos.fX < m_ButtonMax.fX && probePos.fY > m_ButtonMin.fY && probePos.fY < m_ButtonMax.fY)
						{
							probePos.fX += moveDir.fX*10;
							probePos.fY += moveDir.fY*10;
							
							for (int i=0; i<m_ButtonMappings.Count; i++)
							{
								// Skips the starting button and disabled buttons; the enabled flag
								// is the touchability recorded when the button was first drawn.
								if (pButtonMap == m_ButtonMappings[i] || !m_ButtonMappings[i].bEnabled)
								{
									continue;
								}
								{
									// Rectangles are centred on aPosition with aDimensions as
									// their full size; a probe on an edge counts as inside.
									SVector2D tl = new SVector2D(m_ButtonMappings[i].aPosition.fX-m_ButtonMappings[i].aDimensions.fX/2, m_ButtonMappings[i].aPosition.fY-m_ButtonMappings[i].aDimensions.fY/2);
									SVector2D br = new SVector2D(m_ButtonMappings[i].aPosition.fX+m_ButtonMappings[i].aDimensions.fX/2, m_ButtonMappings[i].aPosition.fY+m_ButtonMappings[i].aDimensions.fY/2);
									if (probePos.fX >= tl.fX && probePos.fX <= br.fX &&
										probePos.fY >= tl.fY && probePos.fY <= br.fY)
									{
										closestButtonState = m_ButtonMappings[i].buttonState;
										break;
									}
								}
							}
							if (closestButtonState != null)
							{
								break;
							}
						}
					}
				}
				
				if (closestButtonState != null)
				{
					m_CurrentButton = closestButtonState;
				}
			}
        }

		/// <summary>
		/// fExpectedFade hides the button completely when the shop is unavailable or both cheat
		/// checks pass; otherwise the drawn fade follows the current screen.
		/// </summary>
		public void UpdateIAPButton(float fTimeStep)
		{
			float fExpectedFade = 0.0f;

			bool bCheatsActive = m_pGameData.BigFatCheatActive() && m_pGameData.AllCostumesUnlocked();
			if ( m_bShopAvailable && !bCheatsActive )
			{
				fExpectedFade = 1.0f;
			}

			CUIScreen pScr = (CUIScreen)m_pUISystem.GetCurrentScreen();
			if ( pScr != null )
			{
				if ( pScr.ShowIAPIcon() )
				{
					if ( !m_bKeepIAPIconDuringTransition )
					{
						m_fIAPButtonFade = pScr.GetUnsmoothedFadeValue();
					}
					else
					{
						// During a kept transition the fade only rises, taking the larger of the
						// old value and the screen's fade, so the button does not slide out and
						// back in.
						m_fIAPButtonFade = CMath.Max( m_fIAPButtonFade, pScr.GetUnsmoothedFadeValue() );
					}
				}
				else
				{
					// Screens that do not show the icon hide it at once, without sliding.
					m_fIAPButtonFade = 0.0f;
				}
			}

            float fDisplay = m_fIAPButtonFade*fExpectedFade;
			// When nothing is shown no input is read, and m_bIAPButtonPressed keeps its previous
			// value.
			if ( fDisplay > 0.0f )
			{
				CRenderBuffer buf = CRender.Get2DRenderBuffer();
				fTimer += fTimeStep;
				
				// Slides the button in from the left: fDisplay 1 gives an offset of 150 times
				// SmoothStep(0), and smaller fades push the button further off to the left.
				float fOffset = 150.0f*CMath.SmoothStep(1.0f-fDisplay);

                float size = 64.0f;
				float x = CRender.Get2DLeftX()+size-fOffset;
				float y = CRender.Get2DBottomY()-size-6;
                
                CXForm2D xform = new CXForm2D();
                // The rotation grows with fTimer, so the swirl spins continuously behind the shop
                // icon at 15% alpha.
                xform.Set(fTimer*35.0f, 1.15f, 1.15f, x, y, 0);

                uint col = CRender.RGBA(1.0f, 1.0f, 1.0f, 0.15f);

                buf.DrawSprite(xform, GetIcon((int)EUIIcon.IAPSwirl), col);

				// ShopButton is one of the ArrowButton icons that report a press only after the
				// press animation finishes.
				m_bIAPButtonPressed = ArrowButton(m_IAPButton, x, y, false, false, (int)EUIIcon.ShopButton);
			}
		}

		public void UpdateBuyButton(float fTimeStep)
		{
		}
		
		public void ResetBouncingBabies()
		{	
			m_pBouncingBabies.Reset();
		}
		
		public void ActivateScreen(EUIScreen eScreen, EUIActivateType eType)
		{
			// Exit keeps the code the screen has just set, for CGame to read.
			if (eType != EUIActivateType.Anim && eType != EUIActivateType.Exit)
			{
				SetExitCode(EUIExitCode.None);
			}
			// The dialog result is kept only when the confirmation dialog is the screen being
			// left, so the code that opened it can read the answer afterwards.
			if (m_pUISystem.GetCurrentScreen() != m_pUISystem.GetScreen((int)(EUIScreen.ConfirmationDialog)))
			{
				m_eDialogResult = EUIDialogResult.None;
			}
			
			// A wipe keeps the IAP icon if the incoming screen shows it; an IAPSwirl activation
			// keeps it whatever the screen.
			m_bKeepIAPIconDuringTransition = false;
			if ( eType == EUIActivateType.Wipe )
			{
				CUIScreen pScreen = (CUIScreen)m_pUISystem.GetScreen( (int)eScreen );
				if ( pScreen != null )
				{
					m_bKeepIAPIconDuringTransition = pScreen.ShowIAPIcon();
				}
			}

			if ( eType == EUIActivateType.IAPSwirl ) m_bKeepIAPIconDuringTransition = true;
			m_pUISystem.ActivateScreen( (int)eScreen, eType );
            // Mappings belong to one screen; the new screen's Button calls rebuild them, and map
            // use is turned back on after any DisableButtonMaps.
            m_ButtonMappings.Clear();
            m_bUseButtonMaps = true;
		}
		
		/// <summary>
		/// Only m_iStyle returns to -1, so the next style change snaps; the backdrop slots stay
		/// loaded.
		/// </summary>
		public void Reset()
		{
			m_iStyle = -1;

			m_pUISystem.Reset();
		}
		
		public void ExitCurrentScreen()
		{
			m_pUISystem.GetCurrentScreen().Exit();
		}

		/// <summary>
		/// Loads the background for m_iDestStyle into the free slot, then rotates the roles: the
		/// old destination becomes the fade-out slot, the new load becomes the destination, and the
		/// free slot flips. From current 0, destination 0, buffer 0, a load goes into slot 0 and
		/// the buffer becomes 1; the next load goes into slot 1, giving current 0, destination 1,
		/// buffer 0.
		/// </summary>
		void SwitchTexture()
		{
			if (m_bBackdropChanged)
			{
				// Each backdrop slot has its own asset group, counted from FrontEndBackdropOne, so flushing
				// one slot leaves the other slot's texture loaded.
				int bufferIndex = (int)EAssetGroup.FrontEndBackdropOne + m_iCurrentBackdropBuffer;
				CAssetManager.FlushGroup((EAssetGroup)bufferIndex);
				string backgroundFile = string.Format("levels\\{0}\\background.png", m_pGameData.GetStyleName(m_iDestStyle));
				m_apBackgrounds[m_iCurrentBackdropBuffer] = CTexture.LoadTexture((EAssetGroup)bufferIndex, backgroundFile, true);
				
				m_iCurrentBackdrop = m_iDestinationBackdrop;
				m_iDestinationBackdrop = m_iCurrentBackdropBuffer;
				// The absolute value of buffer minus one turns 0 into 1 and 1 into 0.
				m_iCurrentBackdropBuffer = (int)CMath.FAbs(m_iCurrentBackdropBuffer - 1);
				
				m_bBackdropChanged = false;
			}
		}
		
		/// <summary>
		/// Runs the seasonal effect first, which advances the style blend. It then draws the
		/// destination backdrop as five scrolling tiles and, while a blend runs, the outgoing
		/// backdrop on top with alpha equal to m_fStyleBlendTimer.
		/// </summary>
		public void RenderFEBackdrop()
		{
			int iLevel = m_pGameData.GetCurrentLevel();
			float fTimeStep = CBase.GetTimeStep();

			// At 0.05 per second a full tile scrolls past every 20 seconds; fOffset is the
			// fractional part of the scroll.
			m_fBGScroll += fTimeStep * 0.05f;
			float fOffset = CMath.FMod(m_fBGScroll, 1.0f);
			
			// The effect's x offset uses the unwrapped scroll, at 960 units per whole unit of
			// scroll.
			UpdateAndRenderSeasonalFX(fTimeStep, 960.0f*m_fBGScroll, 0.0f, false);
				
			CRenderBuffer buf = CRender.Get2DRenderBuffer();
			CMaterial backMat = m_BGMaterial;
			
			float fScreenH = CRender.Get2DBottomY();
			float fCentreX = CRender.Get2DCentreX();
			float fCentreY = CRender.Get2DMiddleY();
			CSpriteDef def = new CSpriteDef();
			// The 1024-square texture is scaled to the screen height, so each tile is fScreenH
			// wide: a bottom Y of 640 gives a scale of 0.625.
			float fScale = fScreenH / 1024.0f;

			uint col = 0xffffffff;
			CXForm2D xform = new CXForm2D();
			
			// Must run before m_iDestinationBackdrop is read, since a pending change loads the new
			// texture and makes it the destination slot.
			SwitchTexture();
			
			m_BGMaterial.m_Texture = m_apBackgrounds[m_iDestinationBackdrop];
			
			def.Init(m_BGMaterial,
				0, 0,				//top left
				1024.0f, 1024.0f,	//Width & height
				512, 512);
			
			// Tiles i = -2..2 sit one screen height apart, shifted left by fOffset: with a height
			// of 640 and an offset of 0.25, their centres are at centreX -1440, -800, -160, 480
			// and 1120.
			for (int i=-2; i<=2; i++)
			{
				float fX = fCentreX+(i-fOffset)*fScreenH;
				xform.Set(0.0f, fScale, fScale, fX, fCentreY, 0);
				buf.DrawSprite(xform, def, col, 128.0f);
			}
			
			if (m_fStyleBlendTimer > 0.0f)
			{
				m_BGBlendMaterial.m_Texture = m_apBackgrounds[m_iCurrentBackdrop];

				def.Init(m_BGBlendMaterial,
					0, 0,				//top left
					1024.0f, 1024.0f,	//Width & height
					512, 512);
				
				for (int i=-2; i<=2; i++)
				{
					float fX = fCentreX+(i-fOffset)*fScreenH;
					xform.Set(0.0f, fScale, fScale, fX, fCentreY, 0);
					// Depth 127 against the base layer's 128, with alpha taken from the blend
					// timer, so the old style fades away as the timer falls to zero.
					buf.DrawSprite(xform, def, CRender.ReplaceAlpha(col, m_fStyleBlendTimer), 127.0f);
				}
			}
		}
		
		/// <summary>
		/// Clears to black and scrolls like RenderFEBackdrop, but without seasonal effects or
		/// blending, always using the credits style's background.
		/// </summary>
		public void RenderCreditsBackdrop()
		{
			CRender.Clear(0.0f, 0.0f, 0.0f, 1.0f);
			
			float fTimeStep = CBase.GetTimeStep();
			
			m_fBGScroll += fTimeStep * 0.05f;
			float fOffset = CMath.FMod(m_fBGScroll, 1.0f);
			
			CRenderBuffer buf = CRender.Get2DRenderBuffer();
			CMaterial backMat = m_BGMaterial;
			
			float fScreenH = CRender.Get2DBottomY();
			float fCentreX = CRender.Get2DCentreX();
			float fCentreY = CRender.Get2DMiddleY();
			CSpriteDef def = new CSpriteDef();
			float fScale = fScreenH / 1024.0f;

			uint col = 0xffffffff;
			CXForm2D xform = new CXForm2D();
			
			// Crops 150 units off the top and bottom of the texture: the source rect starts at y
			// 150 and is 1024 - 300 = 724 tall.
			float fPitch = 150;

			// GetCreditsBGTexture returns null on the frame it switches style, so the material has
			// no texture for that frame.
			m_BGMaterial.m_Texture = GetCreditsBGTexture();
			
			def.Init(m_BGMaterial,
				0, fPitch,				//top left
				1024.0f, 1024.0f-fPitch*2.0f,	//Width & height
				512, 512);
			
			for (int i=-2; i<=2; i++)
			{
				float fX = fCentreX+(i-fOffset)*fScreenH;
				xform.Set(0.0f, fScale, fScale, fX, fCentreY, 0);
				buf.DrawSprite(xform, def, col, 128.0f);
			}
		}
		
		/// <summary>
		/// Returns the destination backdrop when the current level's style is already the
		/// destination. Otherwise it records the new style, loads it through SwitchTexture and
		/// returns null, so the texture comes back from the next call. This changes m_iDestStyle
		/// outside UpdateAndRenderSeasonalFX.
		/// </summary>
		public CTexture GetCurrentBGTexture()
		{
			int iLevel = m_pGameData.GetCurrentLevel();
            int iStyle = m_pGameData.GetLevelStyle( iLevel );
            if ( iStyle == m_iDestStyle )
            {
                return m_apBackgrounds[m_iDestinationBackdrop];
            }
            
            m_iDestStyle = iStyle;
            m_bBackdropChanged = true;
    
            SwitchTexture();

            return null;       
		}
		
		/// <summary>
		/// Works like GetCurrentBGTexture with the style fixed at index 4.
		/// </summary>
		private CTexture GetCreditsBGTexture()
		{
			int iStyle = 4;
			if (iStyle == m_iDestStyle)
			{
				return m_apBackgrounds[m_iDestinationBackdrop];
			}
			
			m_iDestStyle = iStyle;
			m_bBackdropChanged = true;
	
			SwitchTexture();
			return null;
		}
	
		/// <summary>
		/// Advances the style cross-fade and drives the seasonal effect. A running blend counts
		/// down first; a new level style is picked up only when no blend runs, and in the progress
		/// tree only when bForceReset is set.
		/// </summary>
		public void UpdateAndRenderSeasonalFX(float fTimeStep, float fXO, float fYO, bool bForceReset)
		{
			int iLevel = m_pGameData.GetCurrentLevel();
			m_iTargetStyle = m_pGameData.GetLevelStyle(iLevel);
			SVector2D vPos = new SVector2D(480.0f+fXO, 320.0f+fYO);
			
			if (m_fStyleBlendTimer > 0.0f)
			{
				// The timer falls by 2 per second, so a blend lasts half a second; when it ends
				// the shown style becomes the destination.
				m_fStyleBlendTimer = CMath.Max(0.0f, m_fStyleBlendTimer-fTimeStep*2.0f);
				if (m_fStyleBlendTimer <= 0.0f)
				{
					m_iStyle = m_iDestStyle;
				}
			}
			else
			{
				if (m_iTargetStyle != m_iStyle && (bForceReset || !CGame.GetInstance().InProgressTree()))
				{
					// Snaps without blending on the first style or on a forced reset; either way
					// the backdrop is flagged for reload.
					if (m_iStyle < 0 || bForceReset)
					{
						// First time. Don't blend, just set it
						m_iStyle = m_iDestStyle = m_iTargetStyle;
						m_fStyleBlendTimer = 0.0f;
					}
					else
					{
						m_fStyleBlendTimer = 1.0f;
						m_iDestStyle = m_iTargetStyle;
					}
					m_bBackdropChanged = true;
				}
			}
			
			int iStyle = m_iStyle;
			// The effect switches style at the halfway point: the old style while the timer is 0.5
			// or more, the new style below that.
			if (m_fStyleBlendTimer < 0.5f) iStyle = m_iDestStyle;
			
			// The ratio dips to 0 at the midpoint and is 1 at both ends, so the effect fades out
			// and back in around the switch: a timer of 0.75 gives 0.5, a timer of 0 gives 1.
			float fRatio = CMath.FAbs(m_fStyleBlendTimer-0.5f)*2.0f;
			
			if ((m_iSeasonalFXStyle != iStyle) || bForceReset)
			{
				m_iSeasonalFXStyle = iStyle;
				m_SeasonalFX.Init(CRender.Get2DRenderBuffer(), m_iSeasonalFXStyle, vPos);
			}
			
			m_SeasonalFX.SetFor2D(vPos, 2.0f);
			m_SeasonalFX.Update(fTimeStep);
			m_SeasonalFX.Render(fRatio);
		}

        /// <summary>
        /// Casts the screen registered under ProgressTree, so that slot must hold a
        /// CProgressTreeScreen.
        /// </summary>
        public void RenderProgressTreeBackdrop()
        {
            CProgressTreeScreen pProgTree = (CProgressTreeScreen)m_pUISystem.GetScreen((int)EUIScreen.ProgressTree);
            pProgTree.RenderScene();
        }

        /// <summary>
        /// Sets up the dialog before activating it with a wipe. ActivateScreen runs while the
        /// previous screen is still current, so any earlier dialog result is cleared unless the
        /// dialog itself was current.
        /// </summary>
        public void PopupDialog(string szTitle, string szMessage, string szDetails, EButtonType buttonType = EButtonType.OkCancel)
        {
            CConfirmationDialogScreen pDialog = (CConfirmationDialogScreen)m_pUISystem.GetScreen((int)EUIScreen.ConfirmationDialog);
            pDialog.SetupDialog(szTitle, szMessage, szDetails, buttonType);

            ActivateScreen( EUIScreen.ConfirmationDialog, EUIActivateType.Wipe ); 
        }

		/// <summary>
		/// Draws a nine-slice box: a 3x3 grid of quads whose corners keep the fTexRadius size while
		/// the edges and centre stretch.
		/// </summary>
		public void DrawBox(EUITexture eTex, float fX, float fY, float fW, float fH, float fTexRadius, uint uCol)
		{
			CMaterial pMat = s_aMaterials[(int)eTex];
			float fTW = pMat.m_Texture.GetWidth();
			float fTH = pMat.m_Texture.GetHeight();
			// Texture coordinates: with a 128-wide texture and a radius of 32, fTCW is 32 and U
			// runs 0.25, 0.5, 0.5, 0.75, so the corner cells sample 0.25 to 0.5 and the middle
			// column samples the single column at 0.5.
			float fTCW = 0.5f*(fTW-2*fTexRadius);
			float fTCH = 0.5f*(fTH-2*fTexRadius);
			float[] fTexU = new float[4] { fTCW/fTW, (fTW*0.5f)/fTW, (fTW*0.5f)/fTW, (fTW-fTCW)/fTW };
			float[] fTexV = new float[4] { fTCH/fTH, (fTH*0.5f)/fTH, (fTH*0.5f)/fTH, (fTH-fTCH)/fTH };
			float[] afX = new float[4] { fX, fX+fTexRadius, fX+fW-fTexRadius, fX+fW };
			float[] afY = new float[4] { fY, fY+fTexRadius, fY+fH-fTexRadius, fY+fH };
			// When the box is smaller than two radii, the inner lines cross and both are set to
			// their midpoint: fY 0, fH 40 and radius 32 give 32 and 8, both becoming 20, so the
			// middle row has zero size.
			if (afY[2] < afY[1])
			{
				afY[1] = afY[2] = 0.5f*(afY[1]+afY[2]);
			}
			if (afX[2] < afX[1])
			{
				afX[1] = afX[2] = 0.5f*(afX[1]+afX[2]);
			}

			CRenderBuffer buf = CRender.Get2DRenderBuffer();
			// Nine quads of six vertices, two triangles each; -1 means no batch was begun and
			// nothing is drawn.
			int iBatch = buf.BeginBatch(pMat, EPrimitiveType.QuadList, 10.0f, 9*6);
			// ix and iy give a cell's four corners in the order top-left, top-right, bottom-left,
			// bottom-right.
			int[] ix = new int[] { 0, 1, 0, 1};
			int[] iy = new int[] { 0, 0, 1, 1};

			// The current 2D transform's world matrix is applied by hand to each vertex, so
			// callers such as Button can draw a box centred on 0,0 and place it with Set2DXForm.
			CXForm2D xform = CRender.Get2DXForm();
			SMatrix2D wo = xform.m_mtxWorld;

			if (iBatch != -1)
			{
				for (int j=0; j<3; j++)
				{
					for (int i=0; i<3; i++)
					{
						for (int k=0; k<4; k++)
						{
							float x = afX[i+ix[k]];
							float y = afY[j+iy[k]];
							if (!wo.IsEmpty())
							{
								// Row-vector transform: x' = x*m00 + y*m10 + m20 and y' = x*m01 +
								// y*m11 + m21.
								buf.s_aVerts[k] = new SVertex(x*wo.m00+y*wo.m10+wo.m20, x*wo.m01+y*wo.m11+wo.m21, 0.0f, fU: fTexU[i+ix[k]], fV: fTexV[j+iy[k]], uCol: uCol);
							}
							else
							{
								buf.s_aVerts[k] = new SVertex(x, y, 0.0f, fU: fTexU[i+ix[k]], fV: fTexV[j+iy[k]], uCol: uCol);
							}
						}
						// Triangles 0-1-3 and 0-3-2 split the cell along its top-left to
						// bottom-right diagonal.
						buf.SetVertex(ref buf.s_aVerts[0]);
				        buf.SetVertex(ref buf.s_aVerts[1]);
				        buf.SetVertex(ref buf.s_aVerts[3]);
				        buf.SetVertex(ref buf.s_aVerts[0]);
				        buf.SetVertex(ref buf.s_aVerts[3]);
				        buf.SetVertex(ref buf.s_aVerts[2]);
					}
				}

				buf.EndBatch();
			}
		}

        /// <summary>
        /// False after DisableButtonMaps; ActivateScreen sets it back to true.
        /// </summary>
        bool m_bUseButtonMaps = true;
		/// <summary>
		/// When set, gamepad movement walks this grid instead of probing mapping rectangles.
		/// </summary>
		private CButtonMap[,] m_ButtonGrid;

		/// <summary>
		/// Rectangles of the buttons drawn since the last ActivateScreen, one per CButtonState,
		/// added by Button.
		/// </summary>
		private List<CButtonMap> m_ButtonMappings;
		/// <summary>
		/// Bounding box of all mapping rectangles, rebuilt by BuildMinMax; it limits the probe
		/// walk.
		/// </summary>
		private SVector2D m_ButtonMin;
		private SVector2D m_ButtonMax;
		
		/// <summary>
		/// Linear search that compares button states by reference.
		/// </summary>
		bool ContainsButton(CButtonState state)
		{
			for (int i=0; i<m_ButtonMappings.Count; i++)
			{
				if (m_ButtonMappings[i].buttonState == state)
				{
					return true;
				}
			}
			
			return false;
		}
		
		CButtonMap GetButtonByState(CButtonState state)
		{
			for (int i=0; i<m_ButtonMappings.Count; i++)
			{
				if (m_ButtonMappings[i].buttonState == state)
				{
					return m_ButtonMappings[i];
				}
			}
			
			return null;
		}

		/// <summary>
		/// Recomputes the bounds from scratch; with no mappings the minimum stays at float.MaxValue
		/// and the maximum at float.MinValue, so the probe loop never runs.
		/// </summary>
		public void BuildMinMax()
		{
			m_ButtonMin.fX = float.MaxValue;
			m_ButtonMin.fY = float.MaxValue;
			m_ButtonMax.fX = float.MinValue;
			m_ButtonMax.fY = float.MinValue;
			
			for (int i=0; i<m_ButtonMappings.Count; i++)
			{
				SVector2D tl = new SVector2D(m_ButtonMappings[i].aPosition.fX-m_ButtonMappings[i].aDimensions.fX/2, m_ButtonMappings[i].aPosition.fY-m_ButtonMappings[i].aDimensions.fY/2);
				SVector2D br = new SVector2D(m_ButtonMappings[i].aPosition.fX+m_ButtonMappings[i].aDimensions.fX/2, m_ButtonMappings[i].aPosition.fY+m_ButtonMappings[i].aDimensions.fY/2);
				
				if (tl.fX < m_ButtonMin.fX)
				{
					m_ButtonMin.fX = tl.fX;
				}
				
				if (tl.fY < m_ButtonMin.fY)
				{
					m_ButtonMin.fY = tl.fY;
				}
				
				if (br.fX > m_ButtonMax.fX)
				{
					m_ButtonMax.fX = br.fX;
				}
				
				if (br.fY > m_ButtonMax.fY)
				{
					m_ButtonMax.fY = br.fY;
				}
			}
		}

		/// <summary>
		/// Immediate-mode button, called by a screen every frame: it records the button for gamepad
		/// navigation, handles touch and key presses, animates the press and draws a nine-slice box
		/// with centred text. It returns true on the activating frame: on the press itself, or with
		/// AnimBeforePress on the frame the press animation ends.
		/// </summary>
		public bool Button(CButtonState pState, string szText, float fX, float fY, float fW, float fH, float fA, uint uButtonFlags = 0)
		{
			// SmallText selects the Normal font size and the navigate sound; YellowText selects
			// the TitleText colour.
			bool bForceLeftJustify  = (uButtonFlags & ((uint)EUIButtonFlags.SmallText)) > 0;
			bool bUseTitleTextSize  = (uButtonFlags & ((uint)EUIButtonFlags.YellowText)) > 0;
			bool bActivated = false;

            CUIScreen pScr = (CUIScreen)m_pUISystem.GetCurrentScreen();
            bool bCanTouch = false;
            if ( pScr != null )
            {
                bCanTouch = pScr.CanAcceptInput() && !pState.bGreyed;
            }
            
			if (m_bUseButtonMaps)
			{
				// Only the first call for a state after ActivateScreen records it, so the
				// position, size and enabled flag stay as they were on that frame.
				if (!ContainsButton(pState))
				{
					CButtonMap newButtonMap = new CButtonMap();
					newButtonMap.bEnabled = bCanTouch;
					newButtonMap.buttonState = pState;
					newButtonMap.aPosition = new SVector2D(fX,fY);
					newButtonMap.aDimensions = new SVector2D(fW,fH);

					m_ButtonMappings.Add(newButtonMap);
					BuildMinMax();
				}
			}
            
            float fFontSize = bForceLeftJustify ? GetFontSize(EUIFontSize.Normal) : GetFontSize(EUIFontSize.Button);
            if ((uButtonFlags & ((uint)EUIButtonFlags.YesNoFont)) != 0)
            {
                // YesNoFont sets the size to 60 before the fit below, so it can still shrink.
                fFontSize = 60.0f;
            }
            
            SVector vCol = bUseTitleTextSize ? GetColour(EUIColour.TitleText) : GetColour(EUIColour.PlainText); ;
			SVector vSel = GetColour(EUIColour.SelectedText);

			vCol.fW = vSel.fW = fA;
						
			float fStringLength = m_pMainFont.GetStringLength(szText, fFontSize);
			// Text shrinks to fit the width minus a margin: 110 when an icon shares the button, 25
			// otherwise. With fW 300 and a 330-wide string the margin is 275, the scale 1.2 and
			// the font size is divided by 1.2; narrower strings keep their size.
			float fWidthMargin = 1000;
			if ((uButtonFlags & ((uint)(EUIButtonFlags.GCIconLeft|EUIButtonFlags.GCIconRight|EUIButtonFlags.AcornIcon))) != 0)
			{
				fWidthMargin = fW - 110;
			}
			else
			{
				fWidthMargin = fW - 25;
			}
			
			float fScale = fStringLength / fWidthMargin;
			
			if (fScale > 1)
			{
				fFontSize /= fScale;
			}
						
			if (pState.bGreyed)
			{	
				vCol = GetColour(EUIColour.GreyedText);
			}
			
			if (pState.bPressed)
			{
				// fPressAnim falls by 4 per second, so a press animation takes a quarter second to
				// go from 1 to 0; with AnimBeforePress that is when the button activates.
				pState.fPressAnim -= CBase.GetTimeStep()*4;
				if (pState.fPressAnim <= 0)
				{
					pState.fPressAnim = 0;
					pState.bPressed = false;
					
					if ( (uButtonFlags & ((uint)EUIButtonFlags.AnimBeforePress)) != 0 )
					{
						bActivated = true;
					}
				}
			}
			
			float fAdditionalMarginR = (uButtonFlags & ((uint)EUIButtonFlags.ExtendRight)) > 0 ? 40.0f : 0.0f;
			float fAdditionalMarginL = (uButtonFlags & ((uint)EUIButtonFlags.ExtendLeft)) > 0 ? 40.0f : 0.0f;
			float fAdditionalMarginT = (uButtonFlags & ((uint)EUIButtonFlags.ExtendUp)) > 0 ? 40.0f : 0.0f;
			float fAdditionalMarginB = (uButtonFlags & ((uint)EUIButtonFlags.ExtendDown)) > 0 ? 40.0f : 0.0f;
			

			// i = -1 passes an empty touch so key presses are checked without touch, and i = 0
			// reads the first touch; the loop breaks as soon as one of them hits this button.
			for (int i=-1; i<1; i++)
			{
				STouch pTap;
				if (i>=0)
				{
					pTap = CInput.GetTouch(i);
				}
				else
				{
					pTap = new STouch();
				}
				
				bool bPressed = false;
				// Back buttons respond to ActionBack, and the gamepad-focused button to ActionA.
				if ((uButtonFlags & ((uint)EUIButtonFlags.BackButton)) != 0)
				{
					bPressed = CInput.KeyPressed(EKeys.ActionBack);
				}
                
				if (m_bUseButtonMaps)
				{
					if (m_CurrentButton == pState)
					{
						bPressed |= CInput.KeyPressed(EKeys.ActionA);
					}
				}
                
				if ((bPressed || pTap.bTap) && bCanTouch)
				{
					// Touch hit test on the box widened by 5 on each side plus 40 on any Extend
					// side, with open bounds: fX 480 and fW 300 accept x strictly between 325 and
					// 635, or up to 675 with ExtendRight.
					const float t=5.0f;
					bool bHoldingThis = false;

					// A key press counts as holding this button, since only this button's flags or
					// focus can set it.
					if (!pTap.bTap)
					{
						bHoldingThis = true;
					}
					else
					{
						if (pTap.vCurrPos.fX > (fX-fW*0.5f-t-fAdditionalMarginL) && pTap.vCurrPos.fX < (fX+fW*0.5f+t+fAdditionalMarginR))
						{
							if (pTap.vCurrPos.fY > (fY-fH*0.5f-t-fAdditionalMarginT) && pTap.vCurrPos.fY < (fY+fH*0.5f+t+fAdditionalMarginB))
							{
								bHoldingThis = true;
							}
						}
					}
					
					if (bHoldingThis)
					{
						bool bSetButton = true;
						if ((uButtonFlags & ((uint)EUIButtonFlags.AnimBeforePress)) == 0)
						{
							bActivated = true;
						}
						else
						{
							// With AnimBeforePress, a press while the animation is running neither
							// restarts it nor replays the sound.
							if (pState.bPressed)
								bSetButton = false;
						}
						
						if (bSetButton)
						{
							pState.bPressed = true;
							pState.fPressAnim = 1.0f;
					
							// Play button sound...
							bool bBackSound = false;
							// Text containing Back or Cancel gets the navigate sound; a
							// non-negative iOverrideSFX replaces either sound.
							if (szText.Contains("Back") || szText.Contains("Cancel")) bBackSound = true;
							if (pState.iOverrideSFX >= 0)
							{
								CGameSounds.Play( (EGameSound)pState.iOverrideSFX );
							}
							else
							{
								if ( bForceLeftJustify || (uButtonFlags&((uint)EUIButtonFlags.NavigateSFX)) > 0 || bBackSound)
									CGameSounds.Play( EGameSound.Navigate );
								else
									CGameSounds.Play( EGameSound.Select );
							}
						}

						break;
					}
				}
			}

			float fS = 1.0f;
			// Press bulge: sin(pi * fPressAnim) peaks at 0.5, giving fS 1.1 and fS2 0.9, so the
			// button grows on one axis and shrinks on the other.
			fS += CMath.Sin(pState.fPressAnim*CMath.Pi)*0.1f;
			
			float fS2 = 1.0f+(1.0f-fS);
			
			// The colour moves towards SelectedText as fPressAnim rises and back as it falls.
			vCol = vCol.Lerp(vSel, pState.fPressAnim);
			
			float fBorderSize = 0;
			uint uCornerCol = uint.MaxValue;
			if (pState.bGreyed)
			{
				uCornerCol = 0xFF606060;
			}
			
			bool bFlash = false;
			float fFlashOff = 0;
			if (m_bUseButtonMaps)
			{
				if (m_CurrentButton == pState)
				{
					bFlash = true;
					// m_fAnimTimer wraps each second, so the focused button pulses twice a second
					// by up to 0.015 in height and half that in width.
					fFlashOff = CMath.Sin(m_fAnimTimer*4*CMath.Pi)*0.015f;
				}
			}

			CXForm2D pX = new CXForm2D();
			// The box takes the flashing transform; the text and icons below use the plain press
			// transform.
			pX.Set(0, fS2+fFlashOff*0.5f, fS+fFlashOff, fX, fY, 0);

			CRender.Set2DXForm(pX);			
			// Drawn in local space centred on 0,0 with a corner radius of 32; DrawBox applies the
			// transform set just above.
			DrawBox(bFlash ? EUITexture.ButtonRectLit : EUITexture.ButtonRect, -(fW+fBorderSize)*0.5f, -(fH+fBorderSize)*0.5f, fW+fBorderSize, fH+fBorderSize, 32, CRender.ReplaceAlpha(uCornerCol, fA));
			pX.Set(0, fS2, fS, fX, fY, 0);
			CRender.Set2DXForm(pX);
			if ((uButtonFlags & (((uint)(EUIButtonFlags.GCIconRight|EUIButtonFlags.GCIconLeft)))) != 0)
			{
				float fDir = -1.0f;
				if ((uButtonFlags & ((uint)EUIButtonFlags.GCIconRight)) != 0)
				{
					fDir = 1.0f;
				}
				
				fDir *= fS2;
				
				uint iconCol = pState.bGreyed ? 0xFF404040 : 0xFFFFFFFF;
				float fAlpha = pState.bGreyed ? fA*0.25f : fA;
				
				CRenderBuffer buf = CRender.Get2DRenderBuffer();
				
				// The arrow icon sits 48 in from the left or right edge, chosen by fDir, and the
				// text shifts 36 the other way.
				pX.Set(0, fS2, fS, fX+fDir*(fW*0.5f-48), fY, 0);
				
				buf.DrawSprite(pX, GetIcon((int)EUIIcon.Arrow), CRender.ReplaceAlpha(iconCol, fAlpha));
				
				pX.Set(0, fS2, fS, fX-fDir*36, fY, 0);
				CRender.Set2DXForm(pX);
				
			}
			
			if ((uButtonFlags & ((uint)EUIButtonFlags.AcornIcon)) != 0)
			{
				float fDir = -fS2;
				
				uint iconCol = pState.bGreyed ? 0xFF404040 : 0xFFFFFFFF;
				float fAlpha = pState.bGreyed ? fA*0.25f : fA;
				
				CRenderBuffer buf = CRender.Get2DRenderBuffer();

				float fStarW = m_pMainFont.GetStringLength(szText, fFontSize);
				float fStarBuffer = 14.5f;
				float fStarOffset = 10.0f;

				// The acorn goes left of the text by half the text width plus 14.5, minus 10, and
				// the text moves right to make room.
				pX.Set(0, fS2, fS, fX-fS2*(fStarW*0.5f+fStarBuffer-fStarOffset), fY, 0);
				
				buf.DrawSprite(pX, GetIcon((int)EUIIcon.BigAcorn), CRender.ReplaceAlpha(iconCol, fAlpha));
				
				pX.Set(0, fS2, fS, fX-fDir*fStarBuffer+fStarOffset, fY, 0);
				CRender.Set2DXForm(pX);
			}

			m_pMainFont.RenderString(szText, 0, 0, fFontSize, (int)ETextAlign.Centre, ref vCol);
			
			// Clears the 2D transform so later drawing is not affected by this button's transform.
			CRender.Set2DXForm(null);
			
			return bActivated;
		}
		
		/// <summary>
		/// Round icon button, hit by distance from its centre. SkipVideo, HelpButton, ShopButton
		/// and BuyButton report a press only when the press animation finishes, a quarter second
		/// after the tap; other icons report on the tap itself. New taps are ignored until the
		/// previous animation has fully run out.
		/// </summary>
		public bool ArrowButton(CButtonState pState, float fX, float fY, bool bFlip, bool bGreyed, int iIcon = (int)(EUIIcon.GameCtr))
		{
			float fXOffset = 0;
			bool bPressed = false;
			bool bAllowNonPress = iIcon == (int)EUIIcon.SkipVideo || iIcon == (int)EUIIcon.HelpButton || iIcon == (int)EUIIcon.ShopButton || iIcon == (int)EUIIcon.BuyButton;
            CUIScreen pScr = (CUIScreen)m_pUISystem.GetCurrentScreen();
            bool bCanTouch = false;
            if ( pScr != null )
            {
                bCanTouch = pScr.CanAcceptInput();
            }

			SVector vCol = GetColour(EUIColour.PlainText);
			SVector vSel = GetColour(EUIColour.SelectedText);

			if (pState.bPressed)
			{
				pState.fPressAnim -= CBase.GetTimeStep()*4;
				if (pState.fPressAnim <= 0)
				{
					pState.fPressAnim = 0;
					pState.bPressed = false;
					
					if ( bAllowNonPress )
					{
						bPressed = true;
					}
				}
			}

			if (pState.fPressAnim <= 0 && !bPressed)
			{
				for (int i=-1; i<1; i++)
				{
					STouch pTap;
					if (i>=0)
					{
						pTap = CInput.GetTouch(i);
					}
					else
					{
						pTap = new STouch();
					}
					
					bool bClikyTik = false;
					
					// Only SkipVideo also responds to ActionA, on the pass without touch, where it
					// counts as distance 0.
					if (i<0 && iIcon == (int)EUIIcon.SkipVideo)
					{
						bClikyTik = CInput.KeyPressed(EKeys.ActionA);
					}

					if ((bClikyTik || pTap.bTap) && bCanTouch && !bGreyed)
					{
						// Touch radius of 67, or 120 for SkipVideo; a tap exactly on the radius
						// misses.
						float tapDist = 67.0f;
						if (iIcon == (int)EUIIcon.SkipVideo)
						{
							tapDist = 120.0f;
						}
						
						float fDistance;
						if (!pTap.bTap)
						{
							fDistance = bClikyTik ? 0.0f : float.MaxValue;
						}
						else
						{
							SVector2D vDist = new SVector2D(fX, fY);
                        	vDist -= pTap.vCurrPos;
							fDistance = vDist.Magnitude();
						}
				
						if (fDistance < tapDist)
						{							
							if (!bAllowNonPress)
							{
								bPressed = true;
								CGameSounds.Play( EGameSound.Navigate );
							}
							else
							{
								CGameSounds.Play( EGameSound.Select );
							}
							pState.bPressed = true;
							pState.fPressAnim = 1.0f;

							break;
						}
					}
				}
			}

			float fS = 1.0f;
			fS += CMath.Sin(pState.fPressAnim*CMath.Pi)*0.1f;
			vCol = vCol.Lerp(vSel, pState.fPressAnim);
			if (iIcon == (int)EUIIcon.ShopButton)
			{
				// The shop button's scale dips by up to 0.15 and fXOffset swings by up to 10
				// either way with the backdrop scroll; fXOffset is passed as the first argument of
				// Set.
				fS -= (CMath.Sin(m_fBGScroll*75.0f)*0.5f+0.5f)*0.15f;

				fXOffset = 10.0f * CMath.Sin(m_fBGScroll*25.0f);
			}
			if ( iIcon == (int)EUIIcon.BuyButton )
			{
				// The buy button starts from 0.9 and ignores the press bulge, so its scale ranges
				// from 0.75 to 0.9.
				fS = 0.9f;
				fS -= ( CMath.Sin( m_fBGScroll*75.0f ) * 0.5f + 0.5f ) * 0.15f;

				fXOffset = 10.0f * CMath.Sin(m_fBGScroll*25.0f);

			}
			
			if (bGreyed)
			{
				// Greyed icons have their colour and alpha multiplied by 0.2, rising towards 1
				// only while a press animation runs.
				float fA = CMath.Lerp(0.2f, 1.0f, pState.fPressAnim);
				vCol.fW = fA;
				vCol.fX = vCol.fX*fA;
				vCol.fY = vCol.fY*fA;
				vCol.fZ = vCol.fZ*fA;
			}
			
			CRenderBuffer buf = CRender.Get2DRenderBuffer();

			CXForm2D pX = new CXForm2D();
			// bFlip mirrors the icon with a negative x scale.
			pX.Set(fXOffset, bFlip ? -fS : fS, fS, fX, fY, 0);
			buf.DrawSprite(pX, GetIcon(iIcon), vCol.ToARGB());
			
			return bPressed;
		}
		
		/// <summary>
		/// Centres the text horizontally on the screen, with the title font at the Large size.
		/// </summary>
		public void Title(string szText, float fY)
		{
            SVector vCol = GetColour(EUIColour.PlainText);

			float fCentreX = CRender.Get2DCentreX();

			m_pTitleFont.RenderString(szText, fCentreX, fY, GetFontSize(EUIFontSize.Large), (int)ETextAlign.Centre, ref vCol);
		}
		
		public void TitleEx(string szText, float fX, float fY, int eAlign)
		{
		    SVector vCol = GetColour(EUIColour.PlainText);

	        m_pTitleFont.RenderString(szText, fX, fY, GetFontSize(EUIFontSize.Large), eAlign, ref vCol);
		}
		
		/// <summary>
		/// Draws a squirrel hanging from a rope that swings about vPosA, and returns true when a
		/// tap lands within 150 units of the rope's end.
		/// </summary>
		public bool UpdateAndRenderSwingingSquirrel(float fTimer, SVector2D vPosA, float fLen, float fSwingScale = 1.0f, float fTapMeAlpha = 0.0f)
		{
			bool bHit = false;
			
			CRenderBuffer buf = CRender.Get2DRenderBuffer();

			float t = CMath.Sin(fTimer*3);
			
			// length 150 -> 0.267
			
			float fMaxAngle = 0.2670342f*fSwingScale*(150.0f/fLen);
			
			// fMaxAngle is inversely proportional to fLen, so a rope of 300 at scale 1 swings by
			// 0.134; the angle follows sin(3 * fTimer).
			float fAng = t*fMaxAngle;
			
			float dx = CMath.Sin(fAng);
			float dy = CMath.Cos(fAng);
			
			CSquirrelRenderInfo Squirrel = new CSquirrelRenderInfo();
			
			// The rope end hangs fLen below vPosA at rest and moves sideways by fLen * sin(angle),
			// against the sign of the angle.
			SVector2D vPosB = new SVector2D(vPosA.fX-fLen*dx, vPosA.fY+fLen*dy);
			
			CXForm2D X = new CXForm2D();
			X.Set(fTimer*45.0f, 1.5f, 1.5f, vPosB.fX, vPosB.fY, 0);
			uint uBlinkCol = CRender.RGBA(1.0f, 0.5f, 0.0f, 0.3f);
			buf.DrawSprite(X, GetIcon((int)EUIIcon.MiniRays), uBlinkCol, 12.0f);
			
			// 16 rope points interpolated from the anchor to the end, each pushed down by up to 10
			// at the middle so the rope sags.
			SVector2D[] aKP = new SVector2D[16];
			float fKPJump = 10.0f;
			for (int i=0; i<16; i++)
			{
				float f = i/15.0f;
				aKP[i] = vPosA.Lerp(vPosB, f);
				aKP[i].fY += fKPJump*CMath.Sin(f*CMath.Pi);
			}
			
			CMaterial mat = CGame.GetInstance().GetEntityManager().GetRopeMaterial();
			
			buf.DrawThickLine(mat, aKP, 16, 18.0f, 12.5f, 0xffffffff, 
				0.075f, 0.425f, 0.0f, fLen*0.035f);
	
			// The squirrel is placed 35 below the rope end and given a centre offset of -35.
			SVector2D vPos = new SVector2D(vPosB.fX, vPosB.fY+35.0f);

			Squirrel.vRenderPos = vPos;
			Squirrel.fTailJumpOffset = CMath.Cos(fTimer*3)*0.5f;
			Squirrel.vCentreOffset = new SVector2D(0.0f, -35);
			Squirrel.fOverallScaleX = Squirrel.fOverallScaleY = 0.9f;
			Squirrel.fOverallRotation = (12.0f+t*18.0f)*fSwingScale;
			Squirrel.vLookDir = new SVector2D(CMath.Sin(fTimer*0.7f), 1.0f);
			
			CGame.GetInstance().GetCustomSquirrel().Render(buf, Squirrel);
		
			if (fTapMeAlpha > 0)
			{
				// The tap-me sprite is drawn only for the en-GB and en-US languages.
				if (CLocaliser.CurrentLang == "en-GB" ||
					CLocaliser.CurrentLang == "en-US")
				{
					uint uA = CRender.RGBA(fTapMeAlpha, fTapMeAlpha, fTapMeAlpha, fTapMeAlpha);
					X.Set(0.0f, 1.0f, 1.0f, Squirrel.vRenderPos.fX+8, Squirrel.vRenderPos.fY-70, 0);
					buf.DrawSprite(X, GetIcon((int)EUIIcon.TapMe), uA);
				}
			}

			// Only touch 0 is checked.
			for (int i=0; i<1; i++)
			{
				STouch pTap = CInput.GetTouch(i);
				
				if ( pTap.bTap )
				{
					SVector2D vDist = vPosB - pTap.vCurrPos;
					
					// Compares the squared distance with 150 squared, which avoids a square root.
					if (vDist.MagnitudeSquared() < 150*150)
					{
						bHit = true;
					}
				}
			}
			
			return bHit;
		}
        #endregion //Single Screen Methods
	}
}
