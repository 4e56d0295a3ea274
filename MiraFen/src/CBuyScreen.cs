/*
 * Draws an upsell page each frame: a backdrop scaled to the screen, a localised title, four
 * localised hook lines and two buttons. Enter resets the button states and saves game data.
 * UpdateAndRender draws everything and then acts on at most one button result. Buy pops this
 * screen and then asks the game data object to show the marketplace, while Back only pops the
 * screen.
 */
using System.Text;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Environment;

using TwoDeePSM;

namespace MiraFen
{
	/// <summary>
	/// Asks the player to buy the full version or go back. Both choices close the screen.
	/// </summary>
	public class CBuyScreen : CUIScreen
	{
		private CButtonState m_xBuyButton;  
		private CButtonState m_xBackButton;
		private CButtonState m_xExitButton;
		
		
		private CMaterial m_xBackdropMaterial;
		private CSpriteDef m_xBackdropSprite;

		public CBuyScreen(CUI pUI) : base(pUI)
		{
			m_xBuyButton = new CButtonState();
			m_xBackButton = new CButtonState();
			m_xExitButton = new CButtonState();
			
			// Buy screen backdrop
			m_xBackdropMaterial = m_pUI.GetMaterial(EUITexture.UpgradeBackdrop).Clone();
			m_xBackdropSprite = new CSpriteDef();
			m_xBackdropSprite.Init(m_xBackdropMaterial, 0f, 1f, 1024f, 512f, 512f, 256f);
		}

		public override void Enter()
		{
			m_xBuyButton.Reset();
			m_xBackButton.Reset();
			m_xExitButton.Reset();

            // Game data is saved on entry, before the marketplace can be opened.
            m_pUI.GetGameData().Save();

		}

		public override void UpdateAndRender(float fTimeStep)
		{

			// Data
			CRenderBuffer pRB = CRender.Get2DRenderBuffer();
			float fXC = CRender.Get2DCentreX();
			float fY;
			float fYOffset = 230.0f;
			fY = -fYOffset * TransitionAnim (0, 1, 0.0f, false);
			
			// Stretches the backdrop from an 800x480 layout to the current screen size.
			float fFullScreenX = CRender.Get2DRightX() / 800;
			// With a right edge of 960 and a bottom edge of 544, the backdrop is scaled by 1.2
			// across and about 1.13 down.
			float fFullScreenY = CRender.Get2DBottomY() / 480;
			
			CXForm2D pTransform = CXForm2D.GetTempInstance();
			pTransform.Set(0, fFullScreenX, fFullScreenY, CRender.Get2DCentreX(), CRender.Get2DMiddleY(), 0, null);
			pRB.DrawSprite(pTransform, m_xBackdropSprite, 0xffffffff, 25.0f);
		
			// Title
			CFont pFont = m_pMainFont;
			SVector cTitleText = m_pUI.GetColour(EUIColour.TitleText);
			SVector cPlainText = m_pUI.GetColour(EUIColour.PlainText);
			
			// Title text is drawn at 50 instead of 40, and hook lines at 40 instead of 32.
			float fFontMul = 1.25f;

			pFont.RenderString(CLocaliser.GetString("UI_BUY_TITLE"), 
								CRender.Get2DCentreX(),
								CRender.Get2DTopY() + 180.0f,
								40.0f * fFontMul,
								1,
								ref cTitleText,
								float.MaxValue);
			
			
			// Hook lines start 70 pixels below the title and sit 36 apart, so they land at top
			// plus 250, 286, 322 and 358.
			float fHookLinesY = CRender.Get2DTopY() + 180.0f + 70.0f;
			float fHookLinesSpaceY = 36.0f;

			pFont.RenderString(CLocaliser.GetString("UI_BUY_HOOK1A"), CRender.Get2DCentreX(), fHookLinesY, 32.0f * fFontMul, 1, ref cPlainText, float.MaxValue);
			pFont.RenderString(CLocaliser.GetString("UI_BUY_HOOK1B"), CRender.Get2DCentreX(), fHookLinesY + fHookLinesSpaceY, 32.0f * fFontMul, 1, ref cPlainText, float.MaxValue);
			pFont.RenderString(CLocaliser.GetString("UI_BUY_HOOK1C"), CRender.Get2DCentreX(), fHookLinesY + fHookLinesSpaceY * 2.0f, 32.0f * fFontMul, 1, ref cPlainText, float.MaxValue);
			pFont.RenderString(CLocaliser.GetString("UI_BUY_HOOK1D"), CRender.Get2DCentreX(), fHookLinesY + fHookLinesSpaceY * 3.0f, 32.0f * fFontMul, 1, ref cPlainText, float.MaxValue);

			float fBottomY = CRender.Get2DBottomY() - 75;

			// Both buttons take the same fade value, so they appear and disappear together.
			float fFadeAlpha = GetFadeValue();


			float fButtonWidth = 440;
			float fButtonHeight = 100;

			// Buy sits 105 pixels above Back, and both buttons are 100 pixels tall, which leaves 5
			// pixels between them.
			bool bOK = m_pUI.Button(m_xBuyButton, CLocaliser.GetString("UI_BUY_BUTTON_OK"), 
				fXC,
				fBottomY - 105, 
				fButtonWidth, 
				fButtonHeight, 
				fFadeAlpha, 
				(int)ETextAlign.Centre | (int)EUISettingsBits.BUTTON_GREEN);
			
			bool bBack = false;
			bool bExit = false;
			// bExit is never set true, so the quit branch below never runs.
			bBack = m_pUI.Button(m_xBackButton, CLocaliser.GetString("UI_BUY_BUTTON_CANCEL1"), 
				fXC,
				fBottomY, 
				fButtonWidth, 
				fButtonHeight, 
				fFadeAlpha, 
				(int)ETextAlign.Centre | (int)EUISettingsBits.BUTTON_RED);
		
			// The else-if chain runs at most one action per frame, and Buy takes priority if both
			// buttons report a press.
			if( bOK )
			{
				// Closes the screen before opening the marketplace.
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
                m_pUI.GetGameData().ShowMarketplace();
            }
			else if( bBack )
			{
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
			}
			else if (bExit)
			{
				CBase.RequestQuit();
			}
		
		
		
		}

	}
}
