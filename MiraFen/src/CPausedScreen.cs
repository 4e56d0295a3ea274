/*
 * Runs the pause menu: each frame it shows the level name and info, three hint lines, and the
 * Exit, Restart and Continue buttons. Continue exits at once with the Resume code. Exit and
 * Restart instead open an OK/Cancel popup and record which one was chosen in m_iButtonPressed.
 * That choice is carried out in Enter, which checks the dialog result against the stored value.
 */
using System;
using System.Text;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using TwoDeePSM;

namespace MiraFen
{
	public class CPausedScreen : CUIScreen
	{
		private CButtonState	m_xResumeButton;
		
		private CButtonState	m_xRetryButton;
		
		private CButtonState	m_xExitButton;

		/// <summary>
		/// 0 means the restart popup was opened, 1 the exit popup, and -1 none. Enter sets it back
		/// to -1 after checking, so a later OK result is not acted on again.
		/// </summary>
		private int	m_iButtonPressed = -1;

		public CPausedScreen( CUI pUI )
			: base( pUI )
		{
			m_xResumeButton = new CButtonState();
			
			m_xRetryButton = new CButtonState();
			
			m_xExitButton = new CButtonState();
		}
		
		public override void Enter( )
		{
			m_xResumeButton.Reset();
			
			m_xRetryButton.Reset();
			
			m_xExitButton.Reset();
			
			m_pUI.SetCurrentButton( m_xResumeButton );
			
			
			if( m_pUI.GetDialogResult() == EUIDialogResult.OK )
			{
				if( m_iButtonPressed == 0 )
				{
					m_pUI.SetExitCode( EUIExitCode.Restart );
					m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
					// The analytics event is logged after the exit code and screen change are set,
					// with the level string read from the game data at that point.
					CAnalytics.LogEventWithParam("PauseRestart", "Level", m_pUI.GetGameData().GetCurrentLevelInfoString());
				}
				else if( m_iButtonPressed == 1 )
				{
					m_pUI.SetExitCode( EUIExitCode.QuitToLevelSelect );
					m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
					CAnalytics.LogEventWithParam("PauseQuit", "Level", m_pUI.GetGameData().GetCurrentLevelInfoString());
				}
			}
			
			m_iButtonPressed = -1;
		}

		public override void Exit()
		{
		}

		public override void UpdateAndRender(float fTimeStep)
		{
			float fCX = CRender.Get2DCentreX();
			
			float fX, fY;

			float RIGHT_STUFF_DX = 230.0f;
		
			SVector lightGrey = m_pUI.GetColour( EUIColour.PlainText );
			SVector fontColour = m_pUI.GetColour( EUIColour.TitleText );
			
			fY = - RIGHT_STUFF_DX * TransitionAnim( 0, 1, 0.0f, false );
			m_pUI.Title(CLocaliser.GetString("UI_PAUSED_TITLE"), 90.0f + fY);			
			
			// level details
			m_pMainFont.RenderString( m_pUI.GetGameData().GetCurrentLevelName( ), fCX, fY + 155.0f, m_pUI.GetFontSize( EUIFontSize.Normal ), (int)(ETextAlign.Middle | ETextAlign.Centre), ref fontColour, float.MaxValue );
			m_pMainFont.RenderString( m_pUI.GetGameData().GetCurrentLevelInfoString( ), fCX, fY + 195.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)(ETextAlign.Middle | ETextAlign.Centre), ref lightGrey, float.MaxValue );

			// Hints!			
			float fHintY = CRender.Get2DMiddleY( ) + 20.0f;
			
			String strL1 = "", strL2 = "", strL3 = "";

			m_pUI.GetGameData().GetLevelInfoStrings( m_pUI.GetGameData().GetCurrentLevel( ), ref strL1, ref strL2, ref strL3 );

			CXForm2D pXForm = new CXForm2D();
			float fXValue = GetUnsmoothedFadeValue();
			pXForm.Set( 0.0f, fXValue, fXValue, fCX, fHintY, 0.0f, null );
			// The hints stay transparent for the first half of the fade: a fade value of 0.5 gives
			// alpha 0, 0.75 gives 0.5, and 1 gives 1. The level details above were already drawn,
			// so this does not affect them.
			lightGrey.fW = fontColour.fW = CMath.Max( 0.0f, GetUnsmoothedFadeValue() * 2.0f - 1.0f );
			// The hint lines are drawn at offsets from (fCX, fHintY) under this transform. It is
			// cleared to null afterwards so the buttons are drawn without it.
			CRender.Set2DXForm( pXForm );
			m_pMainFont.RenderString( strL1, 0.0f, -30.0f /*hint line1 */, m_pUI.GetFontSize(EUIFontSize.Normal), (int)(ETextAlign.Middle | ETextAlign.Centre), ref fontColour, float.MaxValue );
			m_pMainFont.RenderString( strL2, 0.0f, 10.0f, m_pUI.GetFontSize(EUIFontSize.Normal), (int)(ETextAlign.Middle | ETextAlign.Centre), ref lightGrey, float.MaxValue );
			m_pMainFont.RenderString( strL3, 0.0f, 50.0f /* hint line3 */, m_pUI.GetFontSize(EUIFontSize.Normal), (int)(ETextAlign.Middle | ETextAlign.Centre), ref lightGrey, float.MaxValue );
			CRender.Set2DXForm( null );

			float fBaseY = CRender.Get2DBottomY() - 90.0f;

			float fBarX = fCX;
			
			float BUTTON_H = 86.0f;
			const float BUTTON_W = 260.0f;
			
			float fButtonDX = 270.0f;

			// fX receives the delay that is passed to all three buttons.
			fY = RIGHT_STUFF_DX * TransitionAnim( 0, 1, 0.0f, false, out fX );
			bool bExit = m_pUI.Button( m_xExitButton, CLocaliser.GetString( "UI_GENERAL_EXIT" ), fBarX - fButtonDX, fBaseY + fY, BUTTON_W, BUTTON_H, fX, CSpriteGroup.FLAG_ALPHAFADE|CSpriteGroup.FLAG_USEMONOFONT );
			bool bOp = m_pUI.Button( m_xRetryButton, CLocaliser.GetString( "UI_GENERAL_RESTART" ), fBarX, fBaseY + fY, BUTTON_W, BUTTON_H, fX, CSpriteGroup.FLAG_ALPHAFADE | CUI.BUTTON_PURPLE );
	    	bool bResume = m_pUI.Button( m_xResumeButton, CLocaliser.GetString( "UI_GENERAL_CONTINUE" ), fBarX + fButtonDX, fBaseY + fY, BUTTON_W, BUTTON_H, fX, CSpriteGroup.FLAG_ALPHAFADE | CUI.BUTTON_CONTINUE );

			// Only one press is handled per frame, checked in this order.
			if( bOp )
			{
				m_iButtonPressed = 0;
				m_pUI.PopupDialog(CLocaliser.GetString("UI_GENERAL_RESTART").ToUpper(), CLocaliser.GetString("UI_OPTIONS_POPUP_MESSAGE"), CLocaliser.GetString("UI_PAUSE_POPUP_DETAIL"), EButtonType.OkCancel);
			}
			else if( bResume )
			{
				m_pUI.SetExitCode( EUIExitCode.Resume );
				m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
			}
			else if( bExit )
			{
				m_iButtonPressed = 1;
				m_pUI.PopupDialog(CLocaliser.GetString("UI_GENERAL_EXIT").ToUpper(), CLocaliser.GetString("UI_OPTIONS_POPUP_MESSAGE"), CLocaliser.GetString("UI_PAUSE_POPUP_DETAIL"), EButtonType.OkCancel);
			}
		}
	}
}
