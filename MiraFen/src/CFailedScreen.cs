/*
 * Shown after a failed level. It titles the screen by failure type and plays the failure sound
 * once. It shows the level's info string and name with a sad-family sprite and offers Exit and
 * Retry buttons. Either press sets an exit code on the UI and exits the whole UI: Restart for
 * Retry, LevelComplete for Exit.
 */
using System;
using System.Linq;
using System.Text;

using TwoDeePSM;

namespace MiraFen
{
    public class CFailedScreen : CUIScreen
    {
        //  Menu buttons
        CButtonState m_xReplayButton;
		CButtonState m_xExitButton;

		/// <summary>
		/// This flag is set once the fade reaches 1, so the sound plays a single time per visit.
		/// Enter clears it.
		/// </summary>
		bool m_bSoundPlayed;

        public CFailedScreen( CUI pUI ) : base(pUI)
        {
            m_xReplayButton = new CButtonState();
            m_xExitButton = new CButtonState();
        }

        public override void Enter()
        {
            m_xReplayButton.Reset();
            m_xExitButton.Reset();
			m_bSoundPlayed = false;
			// Focus starts on Retry.
			m_pUI.SetCurrentButton(m_xReplayButton);
        }

        public override void UpdateAndRender(float fTimeStep)
        {
            float fCX = CRender.Get2DCentreX();
            float fCY = CRender.Get2DMiddleY();

            float fA;
            float fSX;
            float SLIDIN_SPEED = 230.0f;

            SVector vSecondaryColour = m_pUI.GetColour(EUIColour.PlainText);
            SVector vMainColour = m_pUI.GetColour(EUIColour.TitleText);

            // Slide title in from top
            fSX = (- SLIDIN_SPEED ) * TransitionAnim(0, 1, 0.0f, false);

            // Any failure other than the three named ones counts as running out of time, worded
            // differently on boss levels.
            if (m_pUI.GetGameData().GetFailureType() == EFailure.Dead)
            {
	            m_pUI.Title(CLocaliser.GetString("UI_FAILED_POISON"), 120 + fSX );
            }
            else if (m_pUI.GetGameData().GetFailureType() == EFailure.Drowned )
            {
                m_pUI.Title(CLocaliser.GetString("UI_FAILED_DROWNED"), 120 + fSX);
            }
            else if (m_pUI.GetGameData().GetFailureType() == EFailure.BossWon)
            {
                m_pUI.Title(CLocaliser.GetString("UI_FAILED_BOSSWON"), 120 + fSX);
            }
            else
            {
                if( m_pUI.GetGameData().CurrentLevelIsBoss() )
	                m_pUI.Title(CLocaliser.GetString("UI_FAILED_TOOSLOW"), 120 + fSX);
                else
	                m_pUI.Title(CLocaliser.GetString("UI_FAILED_TIMEUP"), 120 + fSX);
            }
            
            if ( !m_bSoundPlayed && GetFadeValue() >= 1.0f)
            {
                m_bSoundPlayed = true;
                CGameSounds.Play(EGameSound.Failure );
            }

            // Both text lines use the title's slide offset, so they move together with the title.
            m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelInfoString(), fCX, fSX + 177, m_pUI.GetFontSize(EUIFontSize.Normal), 0x11, ref vMainColour, Single.MaxValue );
            m_pMainFont.RenderString(m_pUI.GetGameData().GetCurrentLevelName(), fCX, fSX + 215, m_pUI.GetFontSize(EUIFontSize.Normal), 0x11, ref vSecondaryColour, Single.MaxValue);

            float fButtonWidth = 260;
            float fButtonHeight = 86 ;
            float fY = CRender.Get2DBottomY() - 110;
            float fButtonOffset = 135;

            // Exit sits on the left and Retry on the right. Their centres are 270 apart, which
            // leaves a 10-unit gap between the 260-wide buttons.
            SVector2D vExitButtonPos = new SVector2D(fCX - fButtonOffset, fY);
            SVector2D vRetryButtonPos = new SVector2D(fCX + fButtonOffset, fY);

            // OK and back buttons
            fSX = SLIDIN_SPEED * TransitionAnim(0, 1, 0.0f, false , out fA);

            // Exit answers to circle, cross and start as well as touch. Retry answers to triangle
            // and square as well as touch.
            bool bExitPressed   = m_pUI.Button(m_xExitButton, CLocaliser.GetString("UI_GENERAL_EXIT"), vExitButtonPos.fX, vExitButtonPos.fY + fSX,    fButtonWidth, fButtonHeight, fA, ((int)PAD_INPUT.TOUCH_DOWN) | (int)PAD_INPUT.CIRCLE | (int)PAD_INPUT.CROSS | (int)PAD_INPUT.START);
            bool bReplayPressed = m_pUI.Button(m_xReplayButton, CLocaliser.GetString("UI_GENERAL_RETRY"), vRetryButtonPos.fX, vRetryButtonPos.fY + fSX, fButtonWidth, fButtonHeight, fA, ((int)PAD_INPUT.TOUCH_DOWN) | PAD_INPUT.TRIANGLE | PAD_INPUT.SQUARE);

            // Render Squirrel Sprite
            {
                CXForm2D m = new CXForm2D();
                CRenderBuffer pBuf = CRender.Get2DRenderBuffer();
                // The 512×256 sprite is pivoted at its centre and drawn 40 units below the screen
                // middle.
                m.Set(0, 1.0f, 1, CRender.Get2DCentreX(), CRender.Get2DMiddleY() + 40, 0, null);
                CSpriteDef spriteDef = new CSpriteDef(m_pUI.GetMaterial(EUITexture.SadFamily), 0, 0, 512, 256, 512 * 0.5f, 256 * 0.5f);
                
                float fAlpha = GetFadeValue();
                // All four channels take the fade value, so colour and alpha fade together.
                uint colourMask = CRender.RGBA(fAlpha, fAlpha, fAlpha, fAlpha );

                pBuf.DrawSprite(m, spriteDef, colourMask, 0.0f );

            }

            // Retry is tested first, so it wins if both buttons fire in the same frame.
            if( bReplayPressed )
            {   //  Restart level
                m_pUI.SetExitCode( EUIExitCode.Restart );
                m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
            }
            else if ( bExitPressed )
            {   //  Go back to Level Complete
                m_pUI.SetExitCode( EUIExitCode.LevelComplete );
                m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
            }
        }
        
    }
}
