/*
 * Keeps the static achievement table and drives achievement progress, server sync and on-screen
 * unlock popups. ReportProgress updates per-achievement state held in CGameData and marks it out
 * of sync when its whole-number percentage rises. Update later posts one out-of-sync achievement
 * at a time through CStats, marking it in sync and saving on success, or waiting 15 seconds on
 * failure. Completions are queued as indices that RenderPopups shows one after another. Init must
 * supply the game data before any method reads achievement state, and the table is indexed by
 * EAchievement value.
 */
using TwoDeePSM;

namespace MiraFen
{
	public class CAchievements
	{
		public const int NumAchievements = (int)EAchievement.NUM_ACHIEVEMENTS;
		// ====================================================================
		// Init
		public static void Init( CGameData pGameData )
		{
			s_pGameData     = pGameData;
		}

		public static CAchievementDef GetAchievementDef( EAchievement eAchi )
		{
			// Indexes the table directly by enum value with no range check, so an out-of-range
			// value throws.
			return s_aAchiDefs[ (int) eAchi ];
		}

		public static int GetTotalPoints()
		{
			int	iTotal = 0;
			// Sums points over every definition, earned or not; the current table has 20 entries
			// of 10 points, giving 200.
			for( int i = 0; i < s_aAchiDefs.Length; i++ )
			{
				iTotal += s_aAchiDefs[ i ].iPoints;
			}

			return iTotal;
		}

		public static int GetAwardedPoints()
		{
			int	iTotal = 0;
			for( int i = 0; i < s_aAchiDefs.Length; i++ )
			{
				// Casting the loop index back to EAchievement relies on the table order matching
				// the enum order.
				CAchievementState	pState	= s_pGameData.GetAchievementState( (EAchievement) i );
				// An achievement counts as earned once local progress reaches its target, and bOut
				// is true while it is still short: Perfectionist at 60 of 60 adds 10 points, at 59
				// it adds none.
				bool				bOut	= pState.iLocalProgress < s_aAchiDefs[ i ].iTargetProgress;

				if( !bOut )
				{
					iTotal += s_aAchiDefs[ i ].iPoints;
				}
			}

			return iTotal;
		}

		// ====================================================================
		// Update
		public static void Update( float fTimeStep, bool bAllowPosting )
		{
			// Process the retry timer.
			s_fRetryTimer = CMath.Max( 0.0f, s_fRetryTimer - fTimeStep );

			// While a post is in flight, this waits for CStats to go idle; the result applies to
			// s_eCurrentAchievement, the entry recorded when the post started.
			if( s_bPosting )
			{
				if( !CStats.IsBusy() )
				{
					s_bPosting = false;
					// A failure leaves bInSync false, so the scan below picks the same achievement
					// again once the 15-second wait has run out.
					if( CStats.LastOperationSucceeded() )
					{
						// Update our data to nortify that we've sent the latest to the server.
						CAchievementState pState = s_pGameData.GetAchievementState( s_eCurrentAchievement );
						pState.bInSync = true;
						// Writes the in-sync change to save data.
						s_pGameData.Save();
					}
					else
					{
						// Retry again in 15 seconds.
						s_fRetryTimer = 15.0f;
					}
				}
			}
			else if( bAllowPosting )
			{
				// New posts start only in the full version, with CStats idle and no retry wait
				// pending. A post already in flight is still completed by the branch above even
				// when bAllowPosting is false.
				if( s_pGameData.IsFullVersion()
				 && !CStats.IsBusy()
				 && s_fRetryTimer <= 0.0f )
				{
					// Send a single achievement to the server.
					for( int i = 0; i < 20; ++i )
					{
						// Scans 20 indices in table order. The first out-of-sync entry whose
						// report call is accepted sets s_bPosting, which stops the rest of the
						// loop from posting. If ReportAchievementProgress returns false, the scan
						// moves on to the next out-of-sync entry in the same frame.
						CAchievementState	pState			= s_pGameData.GetAchievementState( (EAchievement) i );

						if( !pState.bInSync && !s_bPosting )
						{
							// Send's percentage progress to the server.	(Because the server's targets can't be trusted.)
							int		iTarget		= s_aAchiDefs[ i ].iTargetProgress;
							// Truncating integer percentage: HourPlayed at 1800 of 3600 gives 50,
							// and JollyJumper at 2499 of 2500 gives 99.
							int		iProgress	= ( pState.iLocalProgress * 100 ) / iTarget;
							if( pState.iLocalProgress < iTarget
							 && iProgress == 100 )
							{
								iProgress = 99;
							}

							// Any non-negative percentage is reported; partial progress is capped
							// at 99 above until the target is reached.
							if( iProgress >= 0 )
							{
								if( CStats.ReportAchievementProgress( s_aAchiDefs[ i ].szID, iProgress ) )
								{
									// Recording the index lets the completion branch above mark
									// the right state once CStats finishes.
									s_bPosting				= true;
									s_eCurrentAchievement	= (EAchievement) i;
								}
							}
						}
					}
				}
			}
		}

		// ====================================================================
		// ReportProgress
		public static void ReportProgress( EAchievement eAchi, int iProgressCount = 1, bool bAbsolute = false )
		{
			CAchievementState	pState	= s_pGameData.GetAchievementState( eAchi );
			CAchievementDef		pDef	= s_aAchiDefs[ (int) eAchi ];
        
			// Only track progress in the full version.
			if( !s_pGameData.IsFullVersion() )
			{
				// Outside the full version, progress is neither stored nor flagged for sync, and
				// no popup or analytics event is produced.
				return;
			}

			// Check if our progress is at target already.
			if( pState.iLocalProgress < pDef.iTargetProgress )
			{
    			// Maintain old progress percentage to make sure we don't exceed max but overwriting achievements.
    			// (this also solves the special 100% problem).
                int iOldTarget      = pDef.iTargetProgress;
                // Percentage before the change, computed the same way as in Update, so the
                // comparison below uses the values the server would receive.
                int iOldPercentage  = ( pState.iLocalProgress * 100 ) / iOldTarget;
                if( pState.iLocalProgress < iOldTarget
                 && iOldPercentage == 100 )
                {
                    iOldPercentage = 99;
                }

				if( !bAbsolute )
				{
					// Relative mode adds the count and clamps it to the target: 18 of 20 plus 5
					// becomes 20.
					pState.iLocalProgress = CMath.Min( pState.iLocalProgress + iProgressCount, pDef.iTargetProgress );
				}
				else
				{
					// Absolute mode treats the count as a new total but never lowers progress. At
					// 5 of 20, an absolute 3 leaves 5 and an absolute 12 gives 12, still clamped
					// to the target.
					pState.iLocalProgress = CMath.Min( CMath.Max( pState.iLocalProgress, iProgressCount ), pDef.iTargetProgress );
				}

				// Calculate the percentage of progress.
				int iTarget     = pDef.iTargetProgress;
				int iPercentage = ( pState.iLocalProgress * 100 ) / iTarget;
				if( pState.iLocalProgress < iTarget
				 && iPercentage == 100 )
				{
					iPercentage = 99;
				}

				// If we exceeded the previous percentage then we need to push the acivement award.
				if( iPercentage > iOldPercentage )
				{
					// Flagging only on a rise in whole percent limits posts to one per percent
					// step. For HourPlayed, going from 35 to 36 moves 0% to 1% and flags it, while
					// 36 to 37 stays at 1% and does not. An entry already out of sync stays so
					// until Update posts its latest value.
					pState.bInSync = false;
				}

    			// The outer check requires progress below target beforehand, so this completion
    			// branch runs only in the call that reaches the target.
    			if( pState.iLocalProgress == pDef.iTargetProgress )
				{
    				// Add to the list of popups to show to the screen.
    				if( CBase.FeatureSupported( EDeviceFeature.Video ) )
    				{
        				// Popups are queued only when the Video feature is supported, and at most
        				// 20 at a time; completions arriving while the queue is full get no popup.
        				// The timer is set to 1 only when no popup is running, which starts the
        				// first one; otherwise the new entry waits its turn.
        				if( s_iNumQueuedPopups < 20 )
        				{
            				s_asPopupQueue[ s_iNumQueuedPopups++ ] = (int) eAchi;
            				if( s_fPopupTimer <= 0.0f )
            				{
                				s_fPopupTimer = 1;
            				}
        				}
    				}

        			// Log this to analytics.
                    if( eAchi == EAchievement.EAchi_Year1 )
						CAnalytics.LogEventWithParam( "Year Cleared", "Year", "Year 1" );
                    if( eAchi == EAchievement.EAchi_Year2 )
						CAnalytics.LogEventWithParam( "Year Cleared", "Year", "Year 2" );
                    if( eAchi == EAchievement.EAchi_Year3 )
						CAnalytics.LogEventWithParam( "Year Cleared", "Year", "Year 3" );
                    if( eAchi == EAchievement.EAchi_Year4 )
						CAnalytics.LogEventWithParam( "Year Cleared", "Year", "Year 4" );

                    // Full clears are logged under a separate event name from plain year clears,
                    // with the year as the parameter.
                    if( eAchi == EAchievement.EAchi_Year1FullClear )
						CAnalytics.LogEventWithParam( "Year Fully Cleared", "Year", "Year 1" );
                    if( eAchi == EAchievement.EAchi_Year2FullClear )
						CAnalytics.LogEventWithParam( "Year Fully Cleared", "Year", "Year 2" );
                    if( eAchi == EAchievement.EAchi_Year3FullClear )
						CAnalytics.LogEventWithParam( "Year Fully Cleared", "Year", "Year 3" );
                    if( eAchi == EAchievement.EAchi_Year4FullClear )
						CAnalytics.LogEventWithParam( "Year Fully Cleared", "Year", "Year 4" );
				}
			}
		}

		// ====================================================================
		// Popup Queue.
		public static void RenderPopups()
		{
			// The popup timer only counts down here, so queued popups advance only while this
			// method is called.
			if( s_iNumQueuedPopups == 0 )
				return;

			// Update the timer.
			float	fScaledTimeStep = CBase.GetTimeStep();
			// Each popup's timer falls from 1 to 0 at 0.35 per time-step unit, so one popup lasts
			// about 1 / 0.35 ≈ 2.86 units.
			s_fPopupTimer -= fScaledTimeStep * 0.35f;

			// Build a scale for the popups, so they ease in/out of the screen.
			float	fScale = 0.0f;
			// fScale is 1 at the ends of the display time and 0 in between. A timer of 0.95 gives
			// 0.5, 0.5 gives 0, and 0.05 gives 0.5.
			if( s_fPopupTimer > 0.9f )
			{
				fScale = ( s_fPopupTimer - 0.9f ) / 0.1f;
			}
			if( s_fPopupTimer < 0.1f )
			{
				fScale = ( 0.1f - s_fPopupTimer ) / 0.1f;
			}

			// Move to the next popup, if needed.
			if( s_fPopupTimer <= 0.0f )
			{
				// Drops the finished popup from the front and shifts the rest down, so popups show
				// in completion order.
				s_iNumQueuedPopups--;
				if( s_iNumQueuedPopups == 0 )
				{
					// Zeroing the timer lets the next completion in ReportProgress restart it at
					// 1.
					s_fPopupTimer = 0.0f;
					return;
				}

				for( int i = 0; i < s_iNumQueuedPopups; i++ )
				{
					s_asPopupQueue[ i ] = s_asPopupQueue[ i + 1 ];
				}

				// The next queued popup gets a full cycle and the achievement sound.
				s_fPopupTimer = 1.0f;

				// Play the sound.
				CGameSounds.Play( EGameSound.Achievement );
			}

			// Render
			int			iPopup		= s_asPopupQueue[ 0 ];

			CUI			pUI			= CGame.GetInstance().GetUI();
			CMaterial	pMaterial;
			CRenderBuffer	pBuffer	= CRender.Get2DRenderBuffer();
			float		fCentreX	= CRender.Get2DCentreX();
			// The resting y is 50, and 120 times SmoothStep of fScale is subtracted from it, so
			// the eased scale drives the slide.
			float		fY			= 50.0f - 120 * CMath.SmoothStep( fScale );

			// Render the sprites.
			pMaterial                   = pUI.GetMaterial( EUITexture.AchievementPopup );
			// s_xPopUpSprite is one shared definition re-initialised before each draw: the 420×64
			// panel here, then the icon, then the rays. The last two values are half the region
			// size.
			s_xPopUpSprite.Init( pMaterial, 0, 0, 420, 64, 210.0f, 32.0f);

			CXForm2D    xXForm = CXForm2D.GetTempInstance();
			xXForm.Set( 0.0f, 1.0f, 1.0f, fCentreX, fY, 0.0f );
			pBuffer.DrawSprite( xXForm,
								s_xPopUpSprite,
								0xffffffff,
								-150.0f );

			// Icon.
			s_xPopUpSprite.Init( pMaterial, 466, 6, 46, 50, 477, 32 );
			SVector	vTextCol = new SVector( 1, 1, 1, 1 );
			CFont	pFont = pUI.GetFont();
			float	fFontSize = pUI.GetFontSize( EUIFontSize.Normal ) - 3.0f;
			string	strText =  s_aAchiDefs[ iPopup ].szShortName;
			float	fTextLen = pFont.GetStringLength( strText, fFontSize );
			float	fIconX = 17.0f;
			pUI.GetFont().RenderString( strText,
									fCentreX + fIconX,
									fY,
									fFontSize,
									17,
									ref vTextCol,
									-155.0f );

			xXForm = CXForm2D.GetTempInstance();
			// The icon sits at centre minus half the text width minus fIconX, so a longer name
			// pushes it further left: text 200 wide puts it 117 left of centre.
			xXForm.Set( 0.0f, 1.0f, 1.0f, fCentreX - fTextLen * 0.5f - fIconX, fY, 0.0f );
			pBuffer.DrawSprite( xXForm,
								s_xPopUpSprite,
								0xffffffff,
								-155.0f );

			// Draw the mini-rays.
			pMaterial                   = pUI.GetMaterial( EUITexture.MiniRays );
			s_xPopUpSprite.Init( pMaterial, 0.0f, 0.0f, 128.0f, 128.0f, 64.0f, 64.0f );
			// The rays reuse the icon's transform, 12 units right of the icon's x. The first Set
			// argument, 0 for the panel and icon, is tied to the timer here, so it changes as the
			// popup plays.
			xXForm.Set( s_fPopupTimer * 300.0f, 1.0f, 1.0f, fCentreX - fTextLen * 0.5f + 12.0f - fIconX, fY, 0.0f );
			pBuffer.DrawSprite( xXForm,
								s_xPopUpSprite,
								0x515151ff,
								-160.0f );
		}

		public static string GetDebugStatusString()
		{
			string strOut;
			int iNumPosting = 0;
			int	iFirstPosting = -1;
			// Counts out-of-sync entries over the same 20 indices Update scans. iFirstPosting
			// stays -1 when all are in sync, giving "0 to sync, first: -1 (Inactive)".
			for( int i = 0; i < 20; i++ )
			{
				CAchievementState pState = s_pGameData.GetAchievementState( (EAchievement) i );

				if( !pState.bInSync )
				{
					iNumPosting++;

					if( iFirstPosting < 0 )
					{
						iFirstPosting = i;
					}
				}
			}

			strOut = string.Format( "{0} to sync, first: {1} {2}", iNumPosting, iFirstPosting, s_bPosting ? "(Posting)" : "(Inactive)" );
			
			return strOut;
		}

		// ====================================================================
		// Static members.
		protected static CGameData		s_pGameData;
		protected static bool			s_bNeedsToSave;
		/// <summary>
		/// The achievement the in-flight post carries; it is only meaningful while s_bPosting is
		/// true.
		/// </summary>
		protected static EAchievement	s_eCurrentAchievement;
		/// <summary>
		/// True from an accepted ReportAchievementProgress call until Update sees CStats idle
		/// again.
		/// </summary>
		protected static bool			s_bPosting;
		/// <summary>
		/// Counts down in Update and is clamped at 0; new posts wait until it reaches 0.
		/// </summary>
		protected static float			s_fRetryTimer;

		/// <summary>
		/// Queue of achievement indices awaiting a popup, with index 0 the one on screen and
		/// s_iNumQueuedPopups its used length.
		/// </summary>
		protected static int[]			s_asPopupQueue = new int[ 20 ];
		protected static int			s_iNumQueuedPopups;
		/// <summary>
		/// Runs from 1 to 0 for the popup at the front of the queue; with an empty queue it rests
		/// at 0.
		/// </summary>
		protected static float			s_fPopupTimer;
		protected static CSpriteDef		s_xPopUpSprite = new CSpriteDef();

		/// <summary>
		/// Indexed by EAchievement value in both directions, so entries must stay in enum order.
		/// The texts are fetched through CLocaliser once, when the class's static fields are
		/// initialised.
		/// </summary>
		protected static CAchievementDef[]	s_aAchiDefs =
		{
			new CAchievementDef
			(
				"Year1",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_9" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_9" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_9" ),
				20,
				10,
				false,
				1
			),
			new CAchievementDef
			(
				"Year2",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_10" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_10" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_10" ),
				20,
				10,
				false,
				1
			),
			new CAchievementDef
			(
				"Year3",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_11" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_11" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_11" ),
				20,
				10,
				false,
				1
			),
			new CAchievementDef
			(
				"Year4",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_12" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_12" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_12" ),
				20,
				10,
				false,
				1
			),
			new CAchievementDef
			(
				"Year1FullClear",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_13" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_13" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_13" ),
				20,
				10,
				false,
				2
			),
			new CAchievementDef
			(
				"Year2FullClear",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_14" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_14" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_14" ),
				20,
				10,
				false,
				2
			),
			new CAchievementDef
			(
				"Year3FullClear",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_15" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_15" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_15" ),
				20,
				10,
				false,
				2
			),
			new CAchievementDef
			(
				"Year4FullClear",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_16" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_16" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_16" ),
				20,
				10,
				false,
				2
			),
			new CAchievementDef
			(
				"Perfectionist",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_17" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_17" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_17" ),
				60,
				10,
				true,
				2
			),
			new CAchievementDef
			(
				"HourPlayed",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_19" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_19" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_19" ),
				3600,
				10,
				false,
				0
			),
			new CAchievementDef
			(
				"GrappleCombo",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_21" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_21" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_21" ),
				1,
				10,
				false,
				2
			),
			new CAchievementDef
			(
				"GrappleMaster",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_22" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_22" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_22" ),
				1000,
				10,
				false,
				2
			),
			new CAchievementDef
			(
				"JollyJumper",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_20" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_20" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_20" ),
				2500,
				10,
				false,
				2
			),
			new CAchievementDef
			(
				"FruitFrenzy",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_23" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_23" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_23" ),
				100,
				10,
				false,
				2
			),
			new CAchievementDef
			(
				"ComboKill",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_24" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_24" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_24" ),
				1,
				10,
				false,
				2
			),
			new CAchievementDef
			(
				"MultiKill",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_25" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_25" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_25" ),
				1,
				10,
				false,
				1
			),
			new CAchievementDef
			(
				"Pinball",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_27" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_27" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_27" ),
				1,
				10,
				false,
				1
			),
			new CAchievementDef
			(
				"Elevators",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_28" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_28" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_28" ),
				1,
				10,
				false,
				1
			),
			new CAchievementDef
			(
				"SparkleMotion",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_30" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_30" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_30" ),
				1,
				10,
				false,
				1
			),
			new CAchievementDef
			(
				"NiceCatch",
				CLocaliser.GetString( "ACHIEVEMENT_NAME_32" ),
				CLocaliser.GetString( "ACHIEVEMENT_DESC_32" ),
				CLocaliser.GetString( "ACHIEVEMENT_LOCKED_DESC_32" ),
				1,
				10,
				false,
				2
			),
		};
	}
}
