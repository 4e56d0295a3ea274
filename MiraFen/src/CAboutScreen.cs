/*
 * Draws the About screen each frame. A localised title and five legal text lines slide in from off
 * screen with the transition. Three stacked buttons open legal documents in an external browser,
 * and a tick button in the bottom-right corner pops the screen. Each button call both draws the
 * button and reports a press in the same frame. The four button states are built once and reset in
 * Enter on every visit.
 */
using System;
using System.Text;
using TwoDeePSM;

namespace MiraFen
{
	public class CAboutScreen : CUIScreen
	{
		public CAboutScreen (CUI pUI) : base( pUI )
		{		
			m_xOKButton = new CButtonState ();
			m_xEULAButton = new CButtonState ();
			m_xTOSButton = new CButtonState ();
			m_xPPButton = new CButtonState ();
		}

		public override void Enter ()
		{
			m_xOKButton.Reset ();
			m_xTOSButton.Reset ();
			m_xEULAButton.Reset ();
			m_xPPButton.Reset ();
		}

		public override void UpdateAndRender( float fTimeStep )
		{
			CRenderBuffer rRend = CRender.Get2DRenderBuffer ();

			float fCenX = CRender.Get2DCentreX();

			float fSlideX, fScreenOffAmount = 230;

			SVector vText = m_pUI.GetColour (EUIColour.PlainText);
			SVector vTitleText = m_pUI.GetColour (EUIColour.TitleText);

			// With one item and zero spread, TransitionAnim yields 1 minus the eased fade, between
			// 0 and 1. Scaled by -230, it lifts the title and top two lines, while the bottom
			// three lines subtract it and drop by the same amount. For example, a factor of 0.5
			// puts the title at 70 - 115 = -45.
			fSlideX = -fScreenOffAmount * TransitionAnim( 0, 1, 0, false );
			m_pUI.Title (CLocaliser.GetString ("UI_ABOUT_TITLE"), 70 + fSlideX);

			string[] asQuotes =
			{
				CLocaliser.GetString( "UI_ABOUT_LEGAL1" ),
				CLocaliser.GetString( "UI_ABOUT_LEGAL2" ),
				
				CLocaliser.GetString( "UI_ABOUT_LEGAL3" ),
				CLocaliser.GetString( "UI_ABOUT_LEGAL4" ),
				CLocaliser.GetString( "UI_ABOUT_LEGAL5" ),
			};

			m_pMainFont.RenderString (asQuotes [0], fCenX, 140 + fSlideX, m_pUI.GetFontSize (EUIFontSize.Small), (int)(ETextAlign.Bottom | ETextAlign.Centre), ref vText, float.MaxValue);
			m_pMainFont.RenderString (asQuotes [1], fCenX, 175 + fSlideX, m_pUI.GetFontSize (EUIFontSize.Small), (int)(ETextAlign.Bottom | ETextAlign.Centre), ref vText, float.MaxValue);
			
			m_pMainFont.RenderString (asQuotes [2], fCenX, 510 - fSlideX, m_pUI.GetFontSize (EUIFontSize.Small), (int)(ETextAlign.Bottom | ETextAlign.Centre), ref vText, float.MaxValue);
			
			m_pMainFont.RenderString (asQuotes [3], fCenX, 545 - fSlideX, m_pUI.GetFontSize (EUIFontSize.Small), (int)(ETextAlign.Bottom | ETextAlign.Centre), ref vText, float.MaxValue);
			m_pMainFont.RenderString (asQuotes [4], fCenX, 580 - fSlideX, m_pUI.GetFontSize (EUIFontSize.Small), (int)(ETextAlign.Bottom | ETextAlign.Centre), ref vText, float.MaxValue);




			// Three 500 by 75 buttons sit around the middle plus 20 in 85 unit steps, which leaves
			// a 10 unit gap between them.
			float fY = CRender.Get2DMiddleY() + 20;
			float fGap = 85;
			
			float fW = 500;
			
			float fH = 75;
			
			float fAlpha = GetFadeValue();

			bool bEULA = m_pUI.Button(m_xEULAButton, CLocaliser.GetString("UI_ABOUT_EULA"), fCenX, fY - fGap, fW, fH, fAlpha, 
				(uint)(EUIButtonSpecialActions.Tick )
				);

			bool bPP = m_pUI.Button(m_xPPButton, CLocaliser.GetString("UI_ABOUT_PP"), fCenX, fY, fW, fH, fAlpha,
				(uint)(EUIButtonSpecialActions.Tick )
				);

			bool bTOS = m_pUI.Button(m_xTOSButton, CLocaliser.GetString("UI_ABOUT_TOS"), fCenX, fY + fGap, fW, fH, fAlpha, 
				(uint)( EUIButtonSpecialActions.Tick)
				);

			// The language code is cut at its first '-', so "en-GB" gives "en", and a code with no
			// '-' is used whole. Each pressed button opens its own page.
			if( bEULA || bPP || bTOS )
			{
				string sLang = CLocaliser.CurrentLang;
				char[] acArray = { '-' };

				string[] asSplit = sLang.Split (acArray);

				string sCountry = "US";

				if( bEULA ) CBase.OpenUrl( "http://legal.example/legalapp/mobileeula/" + sCountry + "/" + asSplit [0] + "/GM/" );
				if( bPP ) CBase.OpenUrl( "http://legal.example/legalapp/WEBPRIVACY/" + sCountry + "/" + asSplit [0] + "/PC/" );

				if( bTOS ) CBase.OpenUrl( "http://legal.example/legalapp/WEBTERMS/" + sCountry + "/" + asSplit [0] + "/PC/" );
			}


			fW = 260;
			fY = CRender.Get2DBottomY() - 70;

			// Bottom button
			float fCenOKX = fCenX - ( fW + 10) * 0.5f;
			float fCenEULAX = fCenX + ( fW + 10) * 0.5f;

			// Here the factor is positive, so the tick button slides down by up to 230 units,
			// opposite to the title.
			fSlideX = fScreenOffAmount * TransitionAnim (0, 1, 0, false, out fAlpha);

			float fIconSize = 80;			
			
			bool bOK = m_pUI.ArrowButton( m_xOKButton, CRender.Get2DRightX() - fIconSize, 
				CRender.Get2DBottomY() - fIconSize + fSlideX, false, false, (int)EUIIcon.SmallTick );
			
			if( bOK )
			{
				// A pop activation with no target screen closes this screen.
				m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.PopScreen );
			}
		}

		private CButtonState m_xOKButton;
		private CButtonState m_xEULAButton;
		private CButtonState m_xTOSButton;
		private CButtonState m_xPPButton;
	}
}
