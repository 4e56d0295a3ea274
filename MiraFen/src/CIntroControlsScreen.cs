/*
 * Shows the loading-screen artwork as a controls screen with a single skip arrow in the
 * bottom-right corner. Pressing the arrow exits the UI with QuitToTitleScreen when the intro was
 * opened from the options screen, and with StartLevel otherwise.
 */
using System.Linq;

using TwoDeePSM;

namespace MiraFen
{
    public class CIntroControlsScreen : CUIScreen
    {
        private CMaterial m_BGMaterial;
        CButtonState m_xOKButton;
		
		public CIntroControlsScreen( CUI pUI ) : base(pUI)
        {
            m_xOKButton = new CButtonState();
        }

        public override void Enter()
        {
            m_xOKButton.Reset();
        }

        public override void UpdateAndRender(float fTimeStep)
        {
            float fCX = CRender.Get2DCentreX();

            float fSX, fA;
            float SLIDIN_SPEED = 230.0f;


            SVector vSecondaryColour = m_pUI.GetColour(EUIColour.PlainText);
            SVector vMainColour = m_pUI.GetColour(EUIColour.TitleText);

            // Slide title in from top
            fSX = (- SLIDIN_SPEED ) * TransitionAnim(0, 1, 0.0f, false);


            // Draw controls background
            m_BGMaterial = CGame.GetInstance().GetLoadingScreenMaterial();
            // The background's brightness follows the fade value while its alpha stays at 1.
            fA = GetFadeValue();
            CGame.GetInstance().RenderLoadingScreen(m_BGMaterial, CRender.RGBA(fA, fA, fA, 1));

            float fBarY = CRender.Get2DBottomY() - 80;                  //  Go back button and height

            //  Draw back butotn
            fSX = ( SLIDIN_SPEED ) * TransitionAnim(0, 1, 0.0f, false , out fA);
			float fSize = 80;
			// The arrow sits 80 units in from the right and bottom edges and is offset downward by
			// fSX during the transition.
			bool bExit = m_pUI.ArrowButton(m_xOKButton,
					CRender.Get2DRightX() - fSize,
					CRender.Get2DBottomY() - fSize + fSX,
                    false,
                    false,
			        (int)EUIIcon.SkipVideo );
            
            if (bExit )
            {
                // Only the exit code differs between the two paths; both exit the whole UI.
                if(CGame.GetInstance().WasIntroFromOptionsScreen())
				{
					m_pUI.SetExitCode( EUIExitCode.QuitToTitleScreen );	            
                    m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
				}
				else
				{
					m_pUI.SetExitCode( EUIExitCode.StartLevel );	            
					m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.Exit);
                }
            }
        }
    
	} // class CIntroControlScreen

} // namespace MiraFen
