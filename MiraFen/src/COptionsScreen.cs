/*
 * Runs the options screen. The constructor builds a fixed three-column button grid that Enter
 * hands to CUI through SetButtonGrid and Exit clears. Enter loads or resets the settings depending
 * on the result of the last popup, and UpdateAndRender draws the rows and reacts to presses every
 * frame. Volume edits live in working fields and are previewed through CGameSounds as they change;
 * they reach the game data only when OK or the replay button saves them. The reset button only
 * opens an OK/Cancel popup, and the reset itself happens in the next Enter, when the dialog result
 * comes back as OK.
 */
using System;
using System.Text;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using TwoDeePSM;

namespace MiraFen
{
	public class COptionsScreen : CUIScreen
	{
		// Some buttons that we need to control our EUIScreen
		private CButtonState	m_xOKButton;
		private CButtonState	m_xCancelButton;
		
		private CButtonState	m_xResetButton;
		private CButtonState	m_xScreenFormatButton;
		private CButtonState	m_xDebugButton;
		private CButtonState	m_xUnlockButton;
		private CButtonState	m_xAcckButton;
		private CButtonState	m_xLangButton;
		private CButtonState	m_xViewIntroButton;

		/// <summary>
		/// Music uses indices 0 (&lt;) and 1 (&gt;), and SFX uses 2 and 3; UpdateAndRender picks
		/// them as j * 2 and j * 2 + 1, where j is 0 for music and 1 for SFX.
		/// </summary>
		private CButtonState[]	m_axVolumeButtons;

		/// <summary>
		/// Working copies in the range 0..10, loaded in Enter and written back only by OK or
		/// replay; a value of 0 is shown as the localised off text.
		/// </summary>
		private int				m_iMusicVolume;
		private int				m_iSFXVolume;
		/// <summary>
		/// Loaded in Enter and saved with the volumes; nothing on this screen changes it.
		/// </summary>
		private bool			m_bLetterboxed;
		
		private float			m_fYOffset;
		
		/// <summary>
		/// Indexed [column, row]. Column 0 holds the left-hand control of a row and columns 1 and 2
		/// both hold the right-hand one, so every row fills all three columns even when it has a
		/// single button.
		/// </summary>
		CButtonMap[,]			m_ButtonGrid;
		
		public COptionsScreen( CUI pUI )
			: base( pUI )
		{
			m_xOKButton = new CButtonState();
			m_xCancelButton = new CButtonState();
			
			m_xResetButton = new CButtonState();
			m_xScreenFormatButton = new CButtonState();
			m_xDebugButton = new CButtonState();
			m_xUnlockButton = new CButtonState();
			m_xAcckButton = new CButtonState();
			m_xLangButton = new CButtonState();
			m_xViewIntroButton = new CButtonState();
			m_axVolumeButtons = new CButtonState[ 4 ];
			for( int i = 0 ; i < m_axVolumeButtons.Length ; i++ )
			{
				m_axVolumeButtons[i] = new CButtonState();
			}

			bool bReplay = CBase.FeatureSupported( EDeviceFeature.Video );
			// The reset row follows the replay row when video is supported. That gives music, SFX,
			// replay, reset and bottom (5 rows), or music, SFX, reset and bottom (4 rows).
			int iResetRow = bReplay ? 3 : 2;
			m_ButtonGrid = new CButtonMap[3, iResetRow + 2];
			m_ButtonGrid[0, 0] = new CButtonMap();
			m_ButtonGrid[0, 0].buttonState = m_axVolumeButtons[0];
			m_ButtonGrid[0, 0].bEnabled = true;
			
			m_ButtonGrid[1, 0] = new CButtonMap();
			m_ButtonGrid[1, 0].buttonState = m_axVolumeButtons[1];
			m_ButtonGrid[1, 0].bEnabled = true;
			
			m_ButtonGrid[2, 0] = new CButtonMap();
			// Columns 1 and 2 both point at the SFX-row-independent > button of this row, so the
			// right-hand side of the grid maps to one control.
			m_ButtonGrid[2, 0].buttonState = m_axVolumeButtons[1];
			m_ButtonGrid[2, 0].bEnabled = true;

			m_ButtonGrid[0, 1] = new CButtonMap();
			m_ButtonGrid[0, 1].buttonState = m_axVolumeButtons[2];
			m_ButtonGrid[0, 1].bEnabled = true;
			
			m_ButtonGrid[1, 1] = new CButtonMap();
			m_ButtonGrid[1, 1].buttonState = m_axVolumeButtons[3];
			m_ButtonGrid[1, 1].bEnabled = true;
			
			m_ButtonGrid[2, 1] = new CButtonMap();
			m_ButtonGrid[2, 1].buttonState = m_axVolumeButtons[3];
			m_ButtonGrid[2, 1].bEnabled = true;

			// Without video, row 2 is not filled here; the reset row set below uses that index.
			if( bReplay )
			{
				for( int c = 0 ; c < 3 ; c++ )
				{
					m_ButtonGrid[c, 2] = new CButtonMap();
					m_ButtonGrid[c, 2].buttonState = m_xViewIntroButton;
					m_ButtonGrid[c, 2].bEnabled = true;
				}
			}

			m_ButtonGrid[0, iResetRow] = new CButtonMap();
			m_ButtonGrid[0, iResetRow].buttonState = m_xResetButton;
			m_ButtonGrid[0, iResetRow].bEnabled = true;
			
			m_ButtonGrid[1, iResetRow] = new CButtonMap();
			m_ButtonGrid[1, iResetRow].buttonState = m_xResetButton;
			m_ButtonGrid[1, iResetRow].bEnabled = true;
			
			m_ButtonGrid[2, iResetRow] = new CButtonMap();
			m_ButtonGrid[2, iResetRow].buttonState = m_xResetButton;
			m_ButtonGrid[2, iResetRow].bEnabled = true;

			// Bottom Buttons
			m_ButtonGrid[1, iResetRow + 1] = new CButtonMap();
			// Cancel sits in column 0 and OK in columns 1 and 2, matching Cancel drawn on the left
			// and OK on the right in UpdateAndRender.
			m_ButtonGrid[1, iResetRow + 1].buttonState = m_xOKButton;
			m_ButtonGrid[1, iResetRow + 1].bEnabled = true;
			
			m_ButtonGrid[2, iResetRow + 1] = new CButtonMap();
			m_ButtonGrid[2, iResetRow + 1].buttonState = m_xOKButton;
			m_ButtonGrid[2, iResetRow + 1].bEnabled = true;
			
			m_ButtonGrid[0, iResetRow + 1] = new CButtonMap();
			m_ButtonGrid[0, iResetRow + 1].buttonState = m_xCancelButton;
			m_ButtonGrid[0, iResetRow + 1].bEnabled = true;
		}
		
		public override void Enter( )
		{
			m_xOKButton.Reset();
			m_xCancelButton.Reset();
			m_xResetButton.Reset();
			m_xDebugButton.Reset();
			m_xUnlockButton.Reset();
			m_xAcckButton.Reset();
			m_xLangButton.Reset();
			m_xScreenFormatButton.Reset();
			m_xViewIntroButton.Reset();
			
			for( int i = 0 ; i < 4 ; i++ )
			{
				m_axVolumeButtons[i].Reset();
			}
			

			// The reset popup opened in UpdateAndRender is this screen's only popup. An OK result
			// resets, reapplies and saves the game data, and achievements are reset as well only
			// when debug output is shown.
			if( m_pUI.GetDialogResult( ) == EUIDialogResult.OK )
			{
				CAnalytics.LogEvent("Game Data Reset");
				
				if( CBase.ShowDebugOutput() )
				{
					CStats.ResetAchievements();
				}
				
				m_pUI.GetGameData().Reset( true );
				m_pUI.GetGameData().UpdateMasterVolumes();
				m_pUI.GetGameData().Save( );
			}
			// After a Cancel, the working values are kept, so edits made before opening the reset
			// popup survive. Any other result reloads them from the game data, after the reset
			// when the result was OK.
			if( m_pUI.GetDialogResult( ) != EUIDialogResult.Cancel )
			{
				m_iMusicVolume = m_pUI.GetGameData().GetMusicVolume();
				m_iSFXVolume = m_pUI.GetGameData().GetSFXVolume();
				m_bLetterboxed = m_pUI.GetGameData().IsLetterboxed();
			}

			m_pUI.SetButtonGrid( m_ButtonGrid );
			// The initial selection is Cancel.
			m_pUI.SetCurrentButton( m_xCancelButton );
		}

		public override void Exit()
		{
			m_pUI.SetButtonGrid( null );
		}

		public override void UpdateAndRender(float fTimeStep)
		{
		    CRenderBuffer rb = CRender.Get2DRenderBuffer();

			float fCX = CRender.Get2DCentreX();
			float fDelay = 0.0f;

			float RIGHT_STUFF_DX = 230.0f;

			float fY;

			SVector lightGrey = m_pUI.GetColour( EUIColour.PlainText );
			SVector fontColour = m_pUI.GetColour( EUIColour.TitleText );

			fY = m_fYOffset - RIGHT_STUFF_DX * TransitionAnim( 0, 1, 0.0f, false );
			m_pUI.Title(CLocaliser.GetString("UI_OPTIONS_TITLE"), 70.0f + fY);

			// Calc number of options we'll need.
			int iRows = 4;
			bool bReplay = CBase.FeatureSupported( EDeviceFeature.Video );
			if(!bReplay)
				iRows--;

			float fRowH = 78.0f;
			// Centres the rows vertically. With 4 rows the first is at middle - 78 * 1.5 - 10 =
			// middle - 127; with 3 rows it is at middle - 88.
			float fButY = CRender.Get2DMiddleY() - fRowH * ( iRows * 0.5f - 0.5f ) - 10;

			float fItemW = 250.0f;
			float fItemX = fCX + fItemW;

			SVector labelColour = lightGrey;
			// fontColour takes the label alpha, so the values and labels fade together.
			labelColour.fW = TransitionAnim( 2, 1, 0.3f, false, out fDelay );
			fontColour.fW = labelColour.fW;
			
			float BUTTON_H = 70.0f;
			
			for( int i = 0 ; i < iRows ; i++, fButY += fRowH )
			{
				int j;
				String strVal;
				int s;

				float LEFT_RIGHT_BUTTON_W = 80.0f;
				
				// The arrow buttons sit 85 units either side of the value, which is drawn at
				// fItemX = centre + 250.
				float fLeftButtonX = fItemX - LEFT_RIGHT_BUTTON_W * 0.5f - 45;
				float fRightButtonX = fItemX + LEFT_RIGHT_BUTTON_W * 0.5f + 45;

				if( i < 2 )
				{
					j = i;

					strVal = "";
					s = ( j == 0 ) ? m_iMusicVolume : m_iSFXVolume;
					
					fY = m_fYOffset + RIGHT_STUFF_DX * TransitionAnim(0, 1, 0.0f, false, out fDelay);

					bool bPressedM = m_pUI.Button(m_axVolumeButtons[j * 2], "<", fLeftButtonX, fButY, LEFT_RIGHT_BUTTON_W, BUTTON_H, fDelay, CSpriteGroup.FLAG_USEMONOFONT);
					bool bPressedP = m_pUI.Button(m_axVolumeButtons[j * 2 + 1], ">", fRightButtonX, fButY, LEFT_RIGHT_BUTTON_W, BUTTON_H, fDelay, CSpriteGroup.FLAG_USEMONOFONT);

					if( s > 0 )
					{
						strVal = string.Format( "{0}", s );
					}
					else
					{
						strVal = CLocaliser.GetString("UI_OPTIONS_VOL_OFF");
					}

					m_pMainFont.RenderString( strVal, fItemX, fButY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)(ETextAlign.Middle | ETextAlign.Centre), ref fontColour, float.MaxValue );

					if( j == 0 )
					{
						m_pMainFont.RenderString( CLocaliser.GetString("UI_OPTIONS_MUSIC_VOL"), fCX - fItemW - 125.0f, fButY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Middle, ref labelColour, float.MaxValue);

						// Each press steps the volume by one within 0..10 and applies both volumes
						// at once as a preview. At a limit the press is ignored and nothing is
						// reapplied.
						if( bPressedP )
						{
							if( m_iMusicVolume < 10 )
							{
								m_iMusicVolume++;
								CGameSounds.SetMasterVolumes( m_iMusicVolume, m_iSFXVolume );
							}
						}
						if( bPressedM )
						{
							if( m_iMusicVolume > 0 )
							{
								m_iMusicVolume--;
								CGameSounds.SetMasterVolumes( m_iMusicVolume, m_iSFXVolume );
							}
						}
					}
					else
					{
						m_pMainFont.RenderString( CLocaliser.GetString("UI_OPTIONS_SFX_VOL"), fCX - fItemW - 125.0f, fButY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Middle, ref labelColour, float.MaxValue );
					
						if( bPressedP )
						{
							if( m_iSFXVolume < 10 )
							{
								m_iSFXVolume++;
								CGameSounds.SetMasterVolumes( m_iMusicVolume, m_iSFXVolume );
							}
						}
						if( bPressedM )
						{
							if( m_iSFXVolume > 0 )
							{
								m_iSFXVolume--;
								CGameSounds.SetMasterVolumes( m_iMusicVolume, m_iSFXVolume );
							}
						}
					}
				
				}
				else 
				{
					j = i - 2;
					
				// Without video iRows is 3, so i = 2 lands here and the replay branch is never
				// taken.
				if( i == iRows-1 )					// Last index!
				{
					m_pMainFont.RenderString( CLocaliser.GetString("UI_OPTIONS_RESET"), fCX - fItemW - 125.0f, fButY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Middle, ref labelColour, float.MaxValue);

					bool bPressed = m_pUI.Button( m_xResetButton, CLocaliser.GetString("UI_OPTIONS_RESET_BUTTON"), fItemX, fButY, fItemW, 70.0f, fDelay, CSpriteGroup.FLAG_USEMONOFONT );
					if( bPressed )
					{
						m_pUI.PopupDialog(CLocaliser.GetString("UI_OPTIONS_POPUP_TITLE"), CLocaliser.GetString("UI_OPTIONS_POPUP_MESSAGE"), CLocaliser.GetString("UI_OPTIONS_POPUP_DETAIL"), EButtonType.OkCancel);
					}
				}
				else if( ( i == iRows-2 ) && bReplay )
				{
					m_pMainFont.RenderString( CLocaliser.GetString("UI_OPTIONS_REPLAY"), fCX - fItemW - 125.0f, fButY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Middle, ref labelColour, float.MaxValue);
					
					bool bPressed = m_pUI.Button( m_xViewIntroButton, CLocaliser.GetString("UI_OPTIONS_REPLAY_BUTTON"), fItemX, fButY, fItemW, 70.0f, fDelay, CSpriteGroup.FLAG_USEMONOFONT );
					
					// play camcorder cutscene
					if( bPressed )
					{
						// The edited settings are saved before the screen exits to the intro, the
						// same way OK saves them.
						m_pUI.GetGameData().SetMusicVolume( m_iMusicVolume );
						m_pUI.GetGameData().SetSFXVolume( m_iSFXVolume );
						m_pUI.GetGameData().UpdateMasterVolumes();
						m_pUI.GetGameData().SetLetterboxed( m_bLetterboxed );
						m_pUI.GetGameData().Save( );

						m_pUI.SetExitCode( EUIExitCode.StartIntroFromOptions );
						m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
					}
				}
				else
				{
					m_pMainFont.RenderString( "Screen Format", fCX - fItemW - 125.0f, fButY, m_pUI.GetFontSize(EUIFontSize.Normal), (int)ETextAlign.Middle, ref labelColour, float.MaxValue );

					String str = "Full";

					bool bPressed = m_pUI.Button( m_xScreenFormatButton, str, fItemX, fButY, fItemW, 70.0f, fDelay, CSpriteGroup.FLAG_USEMONOFONT );

					if( bPressed )
					{
					}
				}

				}
			}

			float fBotButY = 260.0f;
			BUTTON_H = 80.0f;

			float fBX = CRender.Get2DBottomY( ) - 70.0f;

			// fBotButY serves as the button width here. Each 260-wide button is centred 135 units
			// from the middle, leaving a 10-unit gap between them.
			float fLX1 = fCX - ( fBotButY + 10.0f ) / 2;
			float fLX2 = fCX + ( fBotButY + 10.0f ) / 2;
			
			fY = m_fYOffset + RIGHT_STUFF_DX * TransitionAnim( 0, 1, 0.0f, false, out fDelay );
			bool bOK = m_pUI.Button( m_xOKButton, CLocaliser.GetString( "UI_GENERAL_OK" ), fLX2, fBX + fY, fBotButY, BUTTON_H, fDelay, CSpriteGroup.FLAG_USEMONOFONT | CUI.BUTTON_RIGHT );
		    bool bCancel = m_pUI.Button( m_xCancelButton, CLocaliser.GetString( "UI_GENERAL_CANCEL" ), fLX1, fBX + fY, fBotButY, BUTTON_H, fDelay, CSpriteGroup.FLAG_USEMONOFONT | CUI.BUTTON_LEFT );
			
			// If both buttons report a press in the same frame, OK wins.
			if( bOK )
			{
				m_pUI.GetGameData().SetMusicVolume( m_iMusicVolume );
				m_pUI.GetGameData().SetSFXVolume( m_iSFXVolume );
				m_pUI.GetGameData().UpdateMasterVolumes();
				m_pUI.GetGameData().SetLetterboxed( m_bLetterboxed );
				m_pUI.GetGameData().Save( );

				m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.PopScreen );
			}
			else if( bCancel )
			{
				// Cancel writes nothing back. It only calls UpdateMasterVolumes on the unchanged
				// game data before popping the screen.
				m_pUI.GetGameData().UpdateMasterVolumes();
				m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.PopScreen );
				
			}
		}
	}
}
