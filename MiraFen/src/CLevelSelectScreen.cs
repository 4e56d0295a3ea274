/*
 * Runs the level selection menu, which shows three chapters, each a grid of four seasons by five
 * stages, and slides between neighbouring chapters. Enter resets the buttons, takes the chapter
 * from the game data (using a pending target level when one exists) and builds one summary string
 * per chapter. Each frame, UpdateAndRender advances the timers, handles the arrow and bumper
 * chapter changes, and eases m_fCurrentChapter toward m_iTargetChapter. It then draws Continue and
 * Back and calls UpdateAndRenderSeasonGrid for every chapter within one chapter of the visible
 * position. A second tap on the already selected cell counts as Continue. Every selection change
 * goes through ChangeLevelSelection, which keeps iCurrentLevel and the game data's current level
 * in step.
 */
using System;
using System.Linq;
using System.Text;
using TwoDeePSM;

namespace MiraFen
{
	public class CLevelSelectScreen : CUIScreen
	{
		/// <summary>
		/// Seconds the current level's name replaces the chapter summary line after a selection
		/// change; UpdateAndRender counts it down to zero and the chapter arrows zero it at once.
		/// </summary>
		public const float		LEVEL_NAME_TIME = 3.0f;

		public				CLevelSelectScreen( CUI pUI )
		:	base( pUI )
		{
			m_xContinueButton = new CButtonState();
			m_xBackButton = new CButtonState();
			m_xLeftArrow = new CButtonState();
			m_xRightArrow = new CButtonState();

			CMaterial		pButtonSpriteSheet = pUI.GetMaterial( EUITexture.LevelSelectButtons );
			m_xButtonSprites = new CSpriteSheet();
			// The grid draws frame 0 of this sheet for the selected level, frame 1 for unlocked
			// levels and frame 2 for locked ones, and reuses frame 1 for the flash rings.
			m_xButtonSprites.Init( pButtonSpriteSheet, 3, 128, 80, 64, 40 );

			// One summary line per chapter, indexed by chapter; CreateChapterInfoStrings fills it
			// on each Enter.
			m_aszChapterInfoString = new string[ 3 ];
		}

		/// <summary>
		/// Returns false straight away outside the full version; otherwise returns true as soon as
		/// any of level indices 0 to 59 is still locked.
		/// </summary>
		public override bool ShowIAPIcon()
		{
			CGameData	pData = m_pUI.GetGameData();

			if ( !pData.IsFullVersion() )
				return false;
			
			for ( int i = 0; i < 60; i++ )
			{
				if ( !pData.LevelUnlocked( i ) )
					return true;
			}

			return false;
		}

		public override bool ShowBuyIcon()
		{
			return true;
		}

		public override void	Enter()
		{
			m_xContinueButton.Reset();
			m_xBackButton.Reset();
			m_xLeftArrow.Reset();
			m_xRightArrow.Reset();
			// Setting the slide position equal to the target means no slide animation plays on
			// entry.
			m_iTargetChapter = m_pUI.GetGameData().GetCurrentChapter();
			m_fCurrentChapter = (float)m_iTargetChapter;

			CGameData pGameData = m_pUI.GetGameData( );
			// A negative target means none is pending. Making the target current lets
			// GetCurrentChapter report its chapter; if the level does not exist, the previous
			// current level is restored but m_iTargetChapter keeps the target's chapter.
			int iTargetLevel = pGameData.GetTargetLevel();
			if ( iTargetLevel >= 0 )
			{
				int iCurrLevel = pGameData.GetCurrentLevel();
				pGameData.SetCurrentLevel( iTargetLevel );
				m_iTargetChapter = pGameData.GetCurrentChapter();
				if ( !pGameData.LevelExists( iTargetLevel ) )
				{
					pGameData.SetCurrentLevel( iCurrLevel );
				}
			}
			// The screen keeps its own copy of the selection for the grid's highlight and tap
			// checks.
			iCurrentLevel = pGameData.GetCurrentLevel();
			m_fPulseTimer = 0.0f;
			// The level name is shown for the full time on entry, before the summary line takes
			// over.
			m_fLevelNameTimer = LEVEL_NAME_TIME;

			CreateChapterInfoStrings();
			m_pUI.DisableButtonMaps();
		}
		public override void	Exit()
		{
		}
		public override void	UpdateAndRender( float fTimeStep )
		{
			CRenderBuffer 			p2DRB = CRender.Get2DRenderBuffer();
			SVector					vTextColour = m_pUI.GetColour( EUIColour.PlainText );

			// Wraps within 0 to 1 each second; the flash rings on recently unlocked levels take
			// their phase from it.
			m_fPulseTimer = CMath.FMod( m_fPulseTimer + fTimeStep, 1.0f );
			m_fLevelNameTimer = CMath.Max( 0.0f, m_fLevelNameTimer - fTimeStep );

				
			float			fCenterX = CRender.Get2DCentreX();
			float			fTopX;
			float			fTopFadeX = 230.0f;
			float			fCenterButtonWidth = 260.0f, fSideButtonWidth = 260.0f, fButtonHeight = 86.0f;
			float			fBottomY = CRender.Get2DBottomY() - 88.0f;
			float			fCenterRightX = fCenterX + ( fCenterButtonWidth + 10 ) * 0.5f;
			float			fCenterLeftX = fCenterX - ( fCenterButtonWidth + 10 ) * 0.5f;
			// Negative so the arrow row is offset upward by up to 230 units; the buttons further
			// down use the positive form to move downward.
			fTopX = -fTopFadeX * TransitionAnim( 0, 1, 0.0f );

			// The last argument flags the arrow at an end of the range: left at chapter 0, right
			// at chapter 2.
			bool			bLeftTouch = m_pUI.ArrowButton( m_xLeftArrow, CRender.Get2DCentreX() - 355.0f, 72.0f + m_fYOffset + fTopX, true, ( m_iTargetChapter <= 0 ) );
			bool			bRightTouch = m_pUI.ArrowButton( m_xRightArrow, CRender.Get2DCentreX() + 355.0f, 72.0f + m_fYOffset + fTopX, false, ( m_iTargetChapter >= 2 ) );

			CXForm2D			pXForm = CXForm2D.GetTempInstance();

			// Bumpers only count when a move in that direction is possible, matching the arrow
			// flags.
			if ( m_iTargetChapter > 0 )
			{
				bLeftTouch |= CInput.KeyPressed( EKeys.ActionLBumper );
			}
			if ( m_iTargetChapter < 2 )
			{
				bRightTouch |= CInput.KeyPressed( EKeys.ActionRBumper );
			}
			float			fX = CRender.Get2DRightX() - m_fXOffset - 25.0f;
			float			fY = CRender.Get2DBottomY() - m_fYOffset - 95.0f;
			// When both sides are pressed in one frame, left wins because of the else.
			if ( bLeftTouch )
			{
				if ( m_iTargetChapter > 0 )
				{
					CGameData	pGameData = m_pUI.GetGameData();
					m_iTargetChapter--;
					// Zeroing the timer swaps the level name for the new chapter's summary line
					// straight away.
					m_fLevelNameTimer = 0.0f;
					// The selection moves only if the new chapter's first level is unlocked.
					// Otherwise the view slides to a locked chapter while the selection stays
					// where it was. For example, when moving to chapter 0 with the current level
					// in chapter 1, stage 0 of season 0 of chapter 0 is selected.
					if ( pGameData.LevelUnlocked( pGameData.LevelFromChapterSeasonStage( m_iTargetChapter, 0, 0 ) ) )
					{
						if ( pGameData.GetChapter( pGameData.GetCurrentLevel() ) == m_iTargetChapter )
						{	
							iCurrentLevel = pGameData.GetCurrentLevel();
						}
						else
						{
							iCurrentLevel = pGameData.LevelFromChapterSeasonStage( m_iTargetChapter, 0, 0 );
						}
						ChangeLevelSelection( iCurrentLevel );
					}
				}
			}
			else if ( bRightTouch )
			{
				// In a non-full version, the right arrow opens the Buy screen instead of changing
				// the chapter.
				if ( m_pUI.GetGameData().IsFullVersion() )
				{
					if ( m_iTargetChapter < 2 )
					{
						CGameData	pGameData = m_pUI.GetGameData();
						m_iTargetChapter++;
						m_fLevelNameTimer = 0.0f;
						if ( pGameData.LevelUnlocked( pGameData.LevelFromChapterSeasonStage( m_iTargetChapter, 0, 0 ) ) )
						{
							if ( pGameData.GetChapter( pGameData.GetCurrentLevel() ) == m_iTargetChapter )
							{	
								iCurrentLevel = pGameData.GetCurrentLevel();
							}
							else
							{
								iCurrentLevel = pGameData.LevelFromChapterSeasonStage( m_iTargetChapter, 0, 0 );
							}
							ChangeLevelSelection( iCurrentLevel );
						}
					}
				}
				else
				{
					m_pUI.ActivateScreen( EUIScreen.Buy, EUIActivateType.PushScreen );
				}
			}

			//	SLIDE
			float			fTargetChapter, fRate;

			// The slide waits until the fade value reaches 1. At 1.5 chapters per second it is
			// clamped so it cannot overshoot, so a change from chapter 0 to 1 takes about 0.67 s.
			if( GetFadeValue() >= 1.0f )
			{
				fTargetChapter = m_iTargetChapter;
				fRate = 1.5f;
				if ( m_fCurrentChapter > fTargetChapter )	m_fCurrentChapter = CMath.Max( fTargetChapter, ( m_fCurrentChapter - ( fTimeStep ) * fRate ) );
				if ( m_fCurrentChapter < fTargetChapter )	m_fCurrentChapter = CMath.Min( fTargetChapter, ( m_fCurrentChapter + ( fTimeStep ) * fRate ) );
			}
			/*
				CONTINUE BUTTON
			*/

			float			fAlpha;
			// Also yields fAlpha, which fades both bottom buttons together.
			fTopX = fTopFadeX * TransitionAnim( 0, 1, 0.0f, false, out fAlpha );

			bool			bContinueSelected = m_pUI.Button( m_xContinueButton, CLocaliser.GetString("UI_GENERAL_CONTINUE"), fCenterRightX, fBottomY + fTopX, fCenterButtonWidth, fButtonHeight, fAlpha, 704u );


			/*
				BACK
			*/

			bool			bBackSelected = m_pUI.Button( m_xBackButton, CLocaliser.GetString("UI_GENERAL_BACK"), fCenterLeftX, fBottomY + fTopX, fSideButtonWidth, fButtonHeight, fAlpha, 2496u );


			// The A key acts as Continue and the Y key as Back, in addition to the on-screen
			// buttons.
			bContinueSelected |= CInput.KeyPressed( EKeys.ActionA );
			bBackSelected |= CInput.KeyPressed( EKeys.ActionY );

			// Only chapters less than one chapter from the slide position are drawn. At 0.4,
			// chapter 0 gets offset 0.4 and chapter 1 gets offset -0.6, while chapter 2 (-1.6) is
			// skipped.
			for ( int iChapter = 0; iChapter < 3; iChapter++ )
			{
				float			fChapOffset = m_fCurrentChapter - iChapter;
				if ( fChapOffset > -1.0f && fChapOffset < 1.0f )
				{
					// CanAcceptInput gates touch input for every grid drawn, including one that is
					// sliding out.
					bContinueSelected |= UpdateAndRenderSeasonGrid( iChapter, fChapOffset, CanAcceptInput() );
				}
			}


			// Only one action runs per frame, in the order IAP, Buy, Continue, Back.
			bool bIAPSelected = m_pUI.IAPButtonPressed();
			bool bBuySelected = m_pUI.BuyButtonPressed();
			/*
				IAP
			*/
			if ( bIAPSelected )
			{
				m_pUI.ActivateScreen( EUIScreen.Shop, EUIActivateType.PushScreen );
			}
			else if ( bBuySelected )
			{
				m_pUI.ActivateScreen( EUIScreen.Buy, EUIActivateType.PushScreen );
			}								
			else if ( bContinueSelected )
			{
				// The exit code is set before the exit request, and the recently unlocked list is
				// cleared so those cells stop flashing next time.
				m_pUI.SetExitCode( EUIExitCode.StartLevel );
				m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
				m_pUI.GetGameData().ClearRecentlyUnlockedLevels();
			}
			else if ( bBackSelected )
			{
				m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.PopScreen );
			}
		}
		
		/// <summary>
		/// fOffset is this chapter's distance from the slide position, in (-1, 1); positive slides
		/// the grid left. Returns true only when the already selected level is tapped or reached by
		/// keys.
		/// </summary>
		private bool			UpdateAndRenderSeasonGrid( int iChapter, float fOffset, bool bAcceptInput )
		{
			string[]			aszYear = { CLocaliser.GetString("YEAR_0"), CLocaliser.GetString("YEAR_1"), CLocaliser.GetString("YEAR_2"), CLocaliser.GetString("YEAR_3"), CLocaliser.GetString("YEAR_4") };

			CGameData			pGameData = m_pUI.GetGameData();
			bool				bInputReceived = false;

			SVector				vTitleColour = m_pUI.GetColour( EUIColour.TitleText );
			SVector				vTextColour = m_pUI.GetColour( EUIColour.PlainText );
			SVector				vTintColour = new SVector( 1.0f, 0.0f, 0.0f, 1.0f );

			CRenderBuffer 		p2DRB = CRender.Get2DRenderBuffer( );
			uint				iColour = 0xffffffff;
			bool				bIAPLocking = iChapter >= 3 && !m_pUI.GetGameData().LevelUnlocked( iChapter * CGameData.MAX_LEVELS_PER_CHAPTER );
			// The (-0.5, 0.5] window means exactly one of two neighbouring chapters draws the
			// header. At offsets 0.5 and -0.5, only the one at 0.5 does.
			if ( fOffset > -0.5f && fOffset <= 0.5f )
			{
				int				iTotalAcorns = m_pUI.GetGameData().GetTotalCollectedAcorns( iChapter );
				int				iTotalMaxAcorns = m_pUI.GetGameData().GetMaxAcorns( iChapter );


				float			fTextWidth = 310.0f;
				float			fBallCenterX = 600.0f;
				float			fBallCenterY = 400.0f;
				float			fCenterX = CRender.Get2DCentreX();
				float			fLeftX = CRender.Get2DLeftX();
				float			fRightX = CRender.Get2DRightX();
				float			fTopY;

				fTopY = -fBallCenterY * TransitionAnim( 0, 1, 0.0f );
				if ( bIAPLocking )
				{
					m_pTitleFont.RenderString( CLocaliser.GetString("UI_LEVEL_CONSTRUCTION_TITLE"), ( fCenterX ), ( 78.0f + m_fYOffset + fTopY ), m_pUI.GetFontSize( EUIFontSize.Large ), (int)ETextAlign.Centre, ref vTextColour );
				}
				else
				{
					// The year title is left-aligned 310 units left of centre; the acorn count
					// below is right-aligned the same distance to the right.
					m_pTitleFont.RenderString( aszYear[ iChapter ], fCenterX - fTextWidth, 78.0f + m_fYOffset + fTopY, m_pUI.GetFontSize( EUIFontSize.Large ), (int)ETextAlign.Left, ref vTextColour );
				}
				// While the timer runs, the current level's name replaces the summary line,
				// whichever chapter is in view.
				if ( m_fLevelNameTimer > 0.0f )
				{
					/*
						DISPLAY LEVEL NAME
					*/
					string						szLevelInfo = "";
					int			iCurrentLevel = pGameData.GetCurrentLevel();
					int			iChapter2 = pGameData.GetChapter( iCurrentLevel );
					int			iSeason = pGameData.GetSeason( iCurrentLevel );
					int			iStage = pGameData.GetStage( iCurrentLevel );

					// Indices are shown 1-based, so chapter 0, season 2, stage 4 reads "1.3.5: "
					// followed by the level name.
					szLevelInfo = string.Format("{0}.{1}.{2}: {3}", iChapter2 + 1, iSeason + 1, iStage + 1, pGameData.GetCurrentLevelName());
					m_pMainFont.RenderString( szLevelInfo, ( fCenterX ), ( 145.0f + m_fYOffset + fTopY ), m_pUI.GetFontSize( EUIFontSize.Normal ), (int)ETextAlign.Centre, ref vTextColour );
				}
				else
				{
					m_pMainFont.RenderString( m_aszChapterInfoString[ iChapter ], ( fCenterX ), ( 145.0f + m_fYOffset + fTopY ), m_pUI.GetFontSize( EUIFontSize.Normal ), (int)ETextAlign.Centre, ref vTitleColour );
				}
				if ( !bIAPLocking )
				{
					string						szCollected = "";
					string						szFromTotal = "";
					szCollected = string.Format("{0}", iTotalAcorns );
					szFromTotal = string.Format("/{0}", iTotalMaxAcorns );

					// The text is laid out right to left: "/max" ends at centre+310, the collected
					// count ends where "/max" begins, and the icon sits 30 units left of the
					// count's start. The widths are measured at the same font sizes used to draw.
					float fTotalWidth =  m_pMainFont.GetStringLength( szCollected, m_pUI.GetFontSize( EUIFontSize.Larger ) );
					float fFromTotalWidth =  m_pMainFont.GetStringLength( szFromTotal, m_pUI.GetFontSize( EUIFontSize.Normal ) );
					float fRightPos = ( fCenterX + fTextWidth );
							
					m_pMainFont.RenderString( szCollected, fRightPos - fFromTotalWidth, 79.0f + m_fYOffset + fTopY, m_pUI.GetFontSize( EUIFontSize.Larger ), (int)ETextAlign.Right, ref vTitleColour );
					m_pMainFont.RenderString( szFromTotal, fRightPos, 85.0f + m_fYOffset + fTopY, m_pUI.GetFontSize( EUIFontSize.Normal ), (int)ETextAlign.Right, ref vTitleColour );

					CXForm2D		pXForm = new CXForm2D();
					pXForm.Set( 0.0f, 1.0f, 1.0f, fRightPos - fFromTotalWidth - fTotalWidth - 30.0f, 78.0f + m_fYOffset + fTopY, 0.0f );
					p2DRB.DrawSprite( pXForm, m_pUI.GetIcon(8), vTextColour.ToARGB(), 0.0f );
				}
			}


			// Applies SmoothStep to the magnitude and keeps the sign. The chapter then shifts by
			// that fraction of the screen's right X, so offset +1 pushes the grid fully left.
			float		fSlideAmt = fOffset > 0.0f ? CMath.SmoothStep( fOffset ) : -CMath.SmoothStep( -fOffset );
			float		fChapterX = -fSlideAmt * ( CRender.Get2DRightX() );
			// From here on the amount is used as a fade: full at the centre, zero one chapter away.
			fSlideAmt = 1.0f - Math.Abs( fSlideAmt );
			float		fButtonWidth = 133.0f, fButtonHeight = 72.0f;
			// The five stage columns lie at centre -199.5, -66.5, 66.5, 199.5 and 332.5, and the
			// four season rows at middle -108, -36, 36 and 108, plus the slide and offsets.
			float		fMinX = fChapterX + CRender.Get2DCentreX() - fButtonWidth * 1.5f;
			float		fMinY = CRender.Get2DMiddleY() - 0.0f - fButtonHeight * 1.5f;
			// Season labels are right-aligned 64 units left of centre minus 2.5 button widths.
			// They slide with the chapter but do not fade with fSlideAmt.
			float		fMaxX = CRender.Get2DCentreX() - fButtonWidth * 2.5f;


			string[]		aszSeasons = { CLocaliser.GetString("SEASON_0"), CLocaliser.GetString("SEASON_1"), CLocaliser.GetString("SEASON_2"), CLocaliser.GetString("SEASON_3") };
			STouch			xTouch = CInput.GetTouch( 0 );
			// Without a tap on the first touch, the touch position is ignored; a direction key
			// below can turn input back on for that frame.
			if ( !xTouch.bTap )	bAcceptInput = false;

			if ( bIAPLocking )
			{
				float			fAlpha;

				float			fCenterX = CRender.Get2DCentreX();
				float			fCenterY = CRender.Get2DMiddleY() - 20.0f;
				fCenterY += m_fYOffset;
				fAlpha = 0;
				TransitionAnim( 0, 1, 0.0f, true, out fAlpha );
				vTitleColour.fW = fAlpha;
				vTextColour.fW = fAlpha;
				m_pUI.GetFont().RenderString( CLocaliser.GetString("UI_LEVEL_CONSTRUCTION_1"), ( fChapterX ) + fCenterX, fCenterY - 24.0f, 50.0f, (int)ETextAlign.Centre, ref vTitleColour );
				m_pUI.GetFont().RenderString( CLocaliser.GetString("UI_LEVEL_CONSTRUCTION_2"), ( fChapterX ) + fCenterX, fCenterY + 24.0f, 35.0f, (int)ETextAlign.Centre, ref vTextColour );
			}
			else
			{
				for ( int iSeason = 0; iSeason < 4; iSeason++ )
				{
					float 			fY;
					float			fAlpha;
	
					fY = fMinY + m_fYOffset + (float)iSeason * fButtonHeight;
					fAlpha = 0;
					// The row's title alpha comes from the transition's stagger for this season
					// out of four, with a 0.7 spread.
					TransitionAnim( iSeason, 4, 0.7f, true, out fAlpha );
					vTitleColour.fW = fAlpha;
						m_pUI.GetFont().RenderString( aszSeasons[ iSeason ], ( fChapterX ) + fMaxX - 64.0f, fY, 30.0f, (int)ETextAlign.Right, ref vTitleColour );
	
	
	
					for ( int iStage = 0; iStage < 5; iStage++ )
					{
						CXForm2D			xForm = new CXForm2D();
						bool			bHighlighted = false;
						float 			fLevelAlpha = 1.0f;
						float					fX = fMinX + iStage * fButtonWidth;

						int				iLevel = pGameData.LevelFromChapterSeasonStage( iChapter, iSeason, iStage );
						bool			bLevelExists = pGameData.LevelExists( iLevel );
						bool			bLevelUnlocked = pGameData.LevelUnlocked( iLevel );
						// A level that does not exist is drawn and treated exactly like a locked
						// one.
						if ( !bLevelExists )
							bLevelUnlocked = false;

						int				i;

						// Picks the sprite frame: 2 for locked, 1 for unlocked, and 0 overrides
						// either for the current selection.
						i = 2;
						if ( bLevelUnlocked )
						{
							i = 1;
						}
						else 
						{
							fLevelAlpha *= 0.25f;
						}

						//	CURRENT SELECTION
						if ( iLevel == iCurrentLevel )
						{
							bHighlighted = true;
							i = 0;

							// Stores the selected cell's position for the direction keys. Cells
							// tested earlier in the same loop still see the value from the
							// previous frame.
							fCurrX = fX;
							fCurrY = fY;
						}

						vTextColour.fW = fSlideAmt * fLevelAlpha;
						vTitleColour.fW = fSlideAmt * fLevelAlpha;
						vTintColour.fW = fSlideAmt * fLevelAlpha;
						// The chapter fade is multiplied by 0.25 for locked cells, so a locked
						// cell at full fade draws at 25%.
						iColour = CRender.RGBA( fSlideAmt * fLevelAlpha, fSlideAmt * fLevelAlpha, fSlideAmt * fLevelAlpha, fSlideAmt * fLevelAlpha );

						xForm.Set( 0.0f, 1.0f, 1.0f, fX, fY, 0.0f );
						p2DRB.DrawSprite( xForm, m_xButtonSprites, i, iColour, 9.0f );

						// Three rings, a third of a cycle apart, grow and fade. With a pulse of
						// 0.5, ring 1 has phase 0.8333, brightness 0.6×0.1667≈0.1 times the fade,
						// and scales 1.42 by 1.76 after squaring.
						if ( pGameData.LevelRecentlyUnlocked( iLevel ) && bLevelUnlocked )
						{
							//	FLASH
							for ( int k = 0; k < 3; k++ )
							{
								float	fRate = m_fPulseTimer;
								fRate += (float)k * ( 0.3333f );
								fRate = CMath.FMod( fRate, 1.0f );

								float	fValue = fSlideAmt * ( 0.6f * ( 1.0f - fRate ) );
								fRate = fRate * fRate;

								xForm.Set( 0.0f, 1.0f + fRate*0.6f, 1.0f + fRate*1.1f, fX, fY, 0.0f );
								p2DRB.DrawSprite( xForm, m_xButtonSprites, 1, CRender.RGBA( fValue, fValue, fValue, 0.0f ), 50.0f );
							}
						}

						if ( bLevelExists )
						{
							string						szLevelNumber = "";
							szLevelNumber = string.Format("{0}", iStage + 1 );
							if ( bLevelUnlocked )
							{
								// Stages 0 to 3 show their number. Stage 4 shows icon 5 in seasons
								// 0 to 2 and icon 4 in season 3.
								if ( iStage < 4 )
								{
									if ( bHighlighted )
									{
										m_pUI.GetFont().RenderString( szLevelNumber, ( fX + 32.0f ), ( fY + 1.0f ), m_pUI.GetFontSize( EUIFontSize.Normal ), (int)ETextAlign.Centre, ref vTitleColour );
									}
									else
									{
										m_pUI.GetFont().RenderString( szLevelNumber, ( fX + 32.0f ), ( fY + 1.0f ), m_pUI.GetFontSize( EUIFontSize.Normal ), (int)ETextAlign.Centre, ref vTextColour );
									}
								}
								else
								{
									//	BOSS LEVEL
									SVector				vBossColour = new SVector( fSlideAmt, fSlideAmt, fSlideAmt, fSlideAmt );
									xForm.Set( 0.0f, 1.0f, 1.0f, fX + 32.0f, ( fY + 2.0f ), 0.0f );
									bool		bIsTree = iSeason < 3;
									p2DRB.DrawSprite( xForm, m_pUI.GetIcon( bIsTree ? 5 : 4 ), vBossColour.ToARGB(), -50.0f );
								}
								//	STATS
								SVector				vColour = new SVector( 1.0f, 1.0f, 1.0f, fSlideAmt );
								CXForm2D			xForm2 = new CXForm2D();
								float				fMaxY = fY + 3.0f;
								float				fStatX = fX - 30.0f;
								float				fIncX = 15.0f;
								// Earned stat icons are packed left to right from 30 units left of
								// the cell, 15 units apart, so a missing icon leaves no gap.
								if ( pGameData.LevelCleared( iLevel ) )
								{
									xForm2.Set( 0.0f, fSlideAmt, fSlideAmt, fStatX, fMaxY, 0.0f );
									p2DRB.DrawSprite( xForm2, m_pUI.GetIcon( 1 ), vColour.ToARGB(), -50.0f );
									fStatX += fIncX;
								}
								if ( pGameData.LevelFruitCleared( iLevel ) )
								{
									xForm2.Set( 0.0f, fSlideAmt, fSlideAmt, fStatX, fMaxY, 0.0f );
									p2DRB.DrawSprite( xForm2, m_pUI.GetIcon( 3 ), vColour.ToARGB(), -50.0f );
									fStatX += fIncX;
								}
								if ( pGameData.LevelParred( iLevel ) )
								{
									xForm2.Set( 0.0f, fSlideAmt, fSlideAmt, fStatX, fMaxY, 0.0f );
									p2DRB.DrawSprite( xForm2, m_pUI.GetIcon( 2 ), vColour.ToARGB(), -50.0f );
								}
							}
						}


						//	BUTTON CHECK
						SVector2D			vButtonMove = new SVector2D();
						bool				bMoveButtonPressed = false;

						// The vertical and horizontal keys are read separately, so a diagonal move
						// is possible. Down takes precedence over Up and Right over Left.
						if ( CInput.KeyPressed( EKeys.Down ) )
						{
							bMoveButtonPressed = true;
							vButtonMove.fY = 1.0f;
						}
						else if ( CInput.KeyPressed( EKeys.Up ) )
						{
							bMoveButtonPressed = true;
							vButtonMove.fY = -1.0f;
						}

						if ( CInput.KeyPressed( EKeys.Right ) )
						{
							bMoveButtonPressed = true;
							vButtonMove.fX = 1.0f;
						}
						else if ( CInput.KeyPressed( EKeys.Left ) )
						{
							bMoveButtonPressed = true;
							vButtonMove.fX = -1.0f;
						}

						if ( bMoveButtonPressed )
						{
							bAcceptInput = true;
							// Places a fake touch one cell away from the stored selection, so only
							// the neighbouring cell's hit test below matches.
							xTouch.vCurrPos.fX = fCurrX + vButtonMove.fX * fButtonWidth;
							xTouch.vCurrPos.fY = fCurrY + vButtonMove.fY * ( fButtonHeight );
						}

						// Only existing, unlocked cells react, so a key move onto a locked cell
						// does nothing.
						if ( bAcceptInput && bLevelExists != false && bLevelUnlocked )
						{
							float	fDetectX = fButtonWidth / 2.0f;
							float	fDetectY = fButtonHeight / 2.0f;
							// The hit box extends half a cell each way with strict comparisons, so
							// a point exactly on a shared edge hits neither cell.
							if ( xTouch.vCurrPos.fX > ( fX - fDetectX ) && xTouch.vCurrPos.fX < ( fX + fDetectX ) && 
								 xTouch.vCurrPos.fY > ( fY - fDetectY ) && xTouch.vCurrPos.fY < ( fY + fDetectY ) )
							{
								// A first tap moves the selection, and a tap on the cell already
								// selected confirms it.
								if ( iLevel != iCurrentLevel )
								{
									ChangeLevelSelection( iLevel );
								}
								else
								{
									CGameSounds.Play( EGameSound.Select );
									bInputReceived = true;
								}
							}
						}
					}
				}
			}
			return bInputReceived;
		}

		/// <summary>
		/// Updates the local copy and the game data together and restarts the level name display;
		/// the chapter arrows and the grid both rely on this.
		/// </summary>
		private void	ChangeLevelSelection( int iLevel )
		{
			iCurrentLevel = iLevel;
			m_pUI.GetGameData().SetCurrentLevel( iLevel );
			m_fLevelNameTimer = LEVEL_NAME_TIME;
			CGameSounds.Play( EGameSound.Navigate );
		}

		/// <summary>
		/// A chapter whose first level is locked gets the acorns still needed. An unlocked chapter
		/// gets its total clear time when that is positive, or otherwise its unlocked and cleared
		/// counts.
		/// </summary>
		private void CreateChapterInfoStrings()
		{
			for ( int iChapter = 0; iChapter < 3; iChapter++ )
			{
				CGameData	pGameData = m_pUI.GetGameData();
				int			iLevel = pGameData.LevelFromChapterSeasonStage( iChapter, 0, 0 );
				if ( pGameData.LevelUnlocked( iLevel ) )
				{
					float		fTotalTime = pGameData.GetTotalClearTime( iChapter );
					// A total time of zero or less falls through to the progress counts.
					if ( fTotalTime > 0.0f )
					{
						string		szTime = "";
						CGameData.FormatTime( ref szTime, fTotalTime );

						m_aszChapterInfoString[ iChapter ] = string.Format( CLocaliser.GetString("UI_LEVEL_INFO_1"), szTime);
					}
					else
					{
						// The same total is passed twice, once as the denominator for unlocked
						// levels and once for cleared levels.
						int			iTotalLevels = CGameData.LEVELS_PER_SEASON * CGameData.SEASONS_PER_CHAPTER;
						int			iTotalCleared = 0;
						int			iTotalUnlocked = 0;


						
						for ( int iSeason = 0; iSeason < CGameData.SEASONS_PER_CHAPTER; iSeason++ )
						{
							for ( int iStage = 0; iStage < CGameData.LEVELS_PER_SEASON; iStage++ )
							{
								iLevel = pGameData.LevelFromChapterSeasonStage( iChapter, iSeason, iStage );
								if ( pGameData.LevelCleared( iLevel ) )
									iTotalCleared++;
								if ( pGameData.LevelUnlocked( iLevel ) )
									iTotalUnlocked++;
							}
						}
						m_aszChapterInfoString[ iChapter ] = string.Format( CLocaliser.GetString("UI_LEVEL_INFO_2"), iTotalUnlocked, iTotalLevels, iTotalCleared, iTotalLevels);
					}
				}
				else
				{
					if ( iChapter >= 3 )
					{
						m_aszChapterInfoString[ iChapter ] = "";
					}
					else
					{
						// Chapter 0 needs no acorns. Otherwise the previous chapter's threshold
						// minus the overall total is shown, so a threshold of 120 with 95
						// collected shows 25.
						int		iThreshold = iChapter == 0 ? 0 : pGameData.GetNextChapterUnlockThreshold( iChapter - 1 );
						int		iTotal = pGameData.GetOverallTotalCollectedAcorns();
						m_aszChapterInfoString[ iChapter ] = string.Format( CLocaliser.GetString("UI_LEVEL_INFO_3"), ( iThreshold - iTotal));
					}
				}
			}
		}

		/*	
			Member Variables
		*/


		//	UI
		CButtonState				m_xContinueButton;
		/// <summary>
		/// Each button's state is reset on Enter so no press carries over from a previous visit.
		/// </summary>
		CButtonState				m_xBackButton;
		CButtonState				m_xLeftArrow;
		CButtonState				m_xRightArrow;

		//	SPRITES
		CSpriteSheet				m_xButtonSprites;


		//  GFX
		int							m_iTargetChapter;
		/// <summary>
		/// Eased position between chapters; its fractional part drives the slide and the fade of
		/// the two grids in view.
		/// </summary>
		float						m_fCurrentChapter;
		float						m_fPulseTimer;
		float						m_fLevelNameTimer;
		/// <summary>
		/// Mirrors the game data's current level and is changed only in Enter, the chapter arrows
		/// and ChangeLevelSelection.
		/// </summary>
		int							iCurrentLevel = 0;
		/// <summary>
		/// Screen position of the selected cell, written while the grid draws and read as the
		/// starting point for direction-key moves.
		/// </summary>
		float						fCurrX, fCurrY;

		/// <summary>
		/// Indexed by chapter 0 to 2, matching the draw loop.
		/// </summary>
		string[]					m_aszChapterInfoString;
		/// <summary>
		/// These are added to the positions of the arrows, headers, rows and the fX, fY corner
		/// point.
		/// </summary>
		float						m_fXOffset, m_fYOffset;
	};
};
