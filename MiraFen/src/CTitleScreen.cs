/*
 * Draws the animated title menu: a logo with rotating rays and sparkles, a grid of menu buttons
 * whose layout depends on stats support and full-version status, a help arrow, an optional
 * customization squirrel, and it routes each press to another screen or an exit code. Enter resets
 * every button state, caches per-visit values such as the acorn total and feature flags, and hands
 * the shared button grid to the UI, which Exit then clears. UpdateAndRender runs each frame,
 * laying out and drawing everything before handling at most one press. The sparkle and ray helpers
 * share m_fTimer and the sparkle array with it.
 */
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using TwoDeePSM;

namespace MiraFen
{
    #region CTitleScreen
    /// <summary>
    /// A CUIScreen whose per-frame work is done in UpdateAndRender, with Enter and Exit bracketing
    /// each visit.
    /// </summary>
    public class CTitleScreen : CUIScreen
    {
        /// <summary>
        /// InitSparkles reads g_aiSparklePos[i,0] and [i,1] for every i below this count, so it
        /// must not exceed the 32 rows of that table.
        /// </summary>
        public const int NUM_SPARKLES             = 32;
        
        /// <summary>
        /// Per-button press and grey state, passed into m_pUI.Button each frame; all of them are
        /// reset in Enter.
        /// </summary>
        private CButtonState m_xStartButton       = null;
        private CButtonState m_xOptionsButton     = null;
        private CButtonState m_xCreditsButton     = null;
        private CButtonState m_xLeaderboardsButton= null;
        private CButtonState m_xAchievementsButton= null;
        private CButtonState m_xAcornsButton      = null;
        private CButtonState m_xHelpButton        = null;
        private CButtonState m_xShopButton        = null;

        /// <summary>
        /// Shared by both cells of the middle grid row, so either cell refers to the same buy
        /// button.
        /// </summary>
        private CButtonState m_xBuyButton = null;

        /// <summary>
        /// Seconds since Enter; it drives the ray rotation and is passed to the swinging squirrel.
        /// </summary>
        private float m_fTimer                    = 0.0f;
        /// <summary>
        /// Ray opacity from 0 to 1; it also scales the inner radius of the rays in RenderLogoRays.
        /// </summary>
        private float m_fRayAlpha                 = 0.0f;
        /// <summary>
        /// Formatted once in Enter, so the label is not rebuilt every frame.
        /// </summary>
        private string m_szAcornCount             = "";

        /// <summary>
        /// Countdown in seconds for the customization hint; it is set to 4.5 in Enter when the hint
        /// is wanted and drops to 0.
        /// </summary>
        private float m_fCustomizationBubbleFade  = 0.0f;

        /// <summary>
        /// Cached in Enter; it decides whether the squirrel customization button is shown.
        /// </summary>
        private bool m_bCustomizationUnlocked     = false;
        
        private CSparkle[] m_aSparkles            = null;
        /// <summary>
        /// Cached in Enter; it chooses between the two button layouts in UpdateAndRender.
        /// </summary>
        private bool m_bStatsAvailable            = false;

        /// <summary>
        /// The first index is the column and the second the row, matching the cells filled in the
        /// constructor.
        /// </summary>
        private CButtonMap[,] m_ButtonGrid = null;

        /// <summary>
        /// Creates each button state and sparkle once, then links the states into the navigation
        /// grid so the grid and the Button calls share the same objects.
        /// </summary>
        public CTitleScreen(CUI pUI) : base(pUI)
        {
            m_xStartButton        = new CButtonState();
            m_xOptionsButton      = new CButtonState();
            m_xCreditsButton      = new CButtonState();
            m_xLeaderboardsButton = new CButtonState();
            m_xAchievementsButton = new CButtonState();
            m_xAcornsButton       = new CButtonState();
            m_xHelpButton         = new CButtonState();
            m_xShopButton         = new CButtonState();
            m_xBuyButton	      = new CButtonState();
            m_szAcornCount        = "";

            m_aSparkles = new CSparkle[NUM_SPARKLES];
            for (int i = 0; i < NUM_SPARKLES; ++i)
            {
                m_aSparkles[i] = new CSparkle();
            }

            // Two columns by three rows: Start and Acorns on row 0, the buy button on both cells
            // of row 1, and Options and Credits on row 2.
            m_ButtonGrid = new CButtonMap[2,3];

            m_ButtonGrid[0,0] = new CButtonMap();
            m_ButtonGrid[0,0].buttonState = m_xStartButton;
            m_ButtonGrid[0,0].bEnabled = true;

            m_ButtonGrid[1,0] = new CButtonMap();
            m_ButtonGrid[1,0].buttonState = m_xAcornsButton;
            m_ButtonGrid[1,0].bEnabled = true;

            m_ButtonGrid[0,1] = new CButtonMap();
            m_ButtonGrid[0,1].buttonState = m_xBuyButton;
            // Enter recomputes this flag and the one for cell [1,1], so the grid matches the
            // full-version state on every entry, not just at construction.
            m_ButtonGrid[0,1].bEnabled = !( m_pUI.GetGameData().IsFullVersion() ); //  Only show this button if they don't have the full version.

            m_ButtonGrid[1,1] = new CButtonMap();
            m_ButtonGrid[1,1].buttonState = m_xBuyButton;
            m_ButtonGrid[1,1].bEnabled = !( m_pUI.GetGameData().IsFullVersion() ); //  Only show this button if they don't have the full version.

            m_ButtonGrid[0,2] = new CButtonMap();
            m_ButtonGrid[0,2].buttonState = m_xOptionsButton;
            m_ButtonGrid[0,2].bEnabled = true;

            m_ButtonGrid[1,2] = new CButtonMap();
            m_ButtonGrid[1,2].buttonState = m_xCreditsButton;
            m_ButtonGrid[1,2].bEnabled = true;
            
        }

        /// <summary>
        /// Passes the game data's full-version flag to the base screen unchanged.
        /// </summary>
        public override bool ShowIAPIcon() 
        {
            CGameData gd = m_pUI.GetGameData();
            return ( gd.IsFullVersion() ); 
        }

        // --------------------------------------------------------------------------------------------------
        //
        //  Description: Documented in CGameObject.cs, same as all these functions.
        //
        // --------------------------------------------------------------------------------------------------
        public override void Enter()
        {
            // All nine states are cleared, so no pressed flag, press animation, grey state or
            // sound override carries over from an earlier visit.
            m_xStartButton.Reset();
            m_xOptionsButton.Reset();
            m_xCreditsButton.Reset();
            m_xAchievementsButton.Reset();
            m_xLeaderboardsButton.Reset();
            m_xAcornsButton.Reset();
            m_xHelpButton.Reset();
            m_xShopButton.Reset();
            m_xBuyButton.Reset();
 
            // Restarting these makes the rays fade in from nothing and the ray rotation start
            // again from the same angle on each visit.
            m_fTimer = 0.0f;
            m_fRayAlpha = 0.0f;
            m_fCustomizationBubbleFade = 0.0f;
            
            // The hint lasts 4.5 seconds; UpdateAndRender only counts it down while customization
            // is unlocked.
            if ( m_pUI.GetGameData().ShowCustomizationHintBubble() )
            {
                m_fCustomizationBubbleFade = 4.5f;
            }

            //  Collate all the acorns we've found and put them in a string ready for the Acorns button.
            //
            int acornCount = 0;
            // Sums the collected acorns for indices 0, 1 and 2; totals of 10, 5 and 0 give the
            // label "15".
            for ( int i = 0; i < 3; ++i )
            {
                acornCount += m_pUI.GetGameData().GetTotalCollectedAcorns( i );
            }
            m_szAcornCount = string.Format( "{0}", acornCount );


            //  Set up the sparkles to hover around the logo.
            //
            InitSparkles();

            // Debug output forces the squirrel customization button on, whatever the game data
            // says.
            m_bCustomizationUnlocked = CBase.ShowDebugOutput() || m_pUI.GetGameData().CustomizationUnlocked();
            // Without stats the layout drops the achievements and leaderboards buttons and moves
            // the logo and menu down.
            m_bStatsAvailable = CBase.FeatureSupported( EDeviceFeature.Stats ); 

            m_ButtonGrid[0,1].bEnabled = !( m_pUI.GetGameData().IsFullVersion() ); //  Only show this button if they don't have the full version.
            m_ButtonGrid[1,1].bEnabled = !( m_pUI.GetGameData().IsFullVersion() ); //  Only show this button if they don't have the full version.

            // The grid must be set before the current button so the UI has the layout that
            // contains Start.
            m_pUI.SetButtonGrid( m_ButtonGrid );
            m_pUI.SetCurrentButton( m_xStartButton );
        }
        
        // --------------------------------------------------------------------------------------------------
        //
        //  Description: Documented in CGameObject.cs, same as all these functions.
        //
        // --------------------------------------------------------------------------------------------------
        public override void Exit()
        {
            // Clears the grid that Enter installed, so the next screen does not navigate this
            // screen's buttons.
            m_pUI.SetButtonGrid( null );
        }

        // --------------------------------------------------------------------------------------------------
        //
        //  Description: Documented in CGameObject.cs, same as all these functions.
        //
        // --------------------------------------------------------------------------------------------------
        public override void UpdateAndRender( float fTimeStep )
        {
            // diff moves elements during transitions: 350 pixels scaled by TransitionAnim,
            // negative here for the logo and recomputed positive later for the buttons, so the two
            // move in opposite directions.
            float logoX     = CRender.Get2DCentreX();
            float diff      = 0.0f;
            float has_anim  = 0.0f;

            SVector textColour  = m_pUI.GetColour(EUIColour.TitleText);
            SVector plainColour = m_pUI.GetColour(EUIColour.PlainText);

            float anim  = 350.0f;
            diff        = -anim * TransitionAnim( 0, 1, 0.0f, false, out has_anim );

            //
            //  Render the game logo.
            //
            
            CMaterial logoText = m_pUI.GetMaterial(EUITexture.Logo);
            CSpriteDef logo = new CSpriteDef();
            // A 402x288 region with its origin at the centre (201,144); InitSparkles uses the same
            // half sizes so sparkle offsets are relative to the logo centre.
            logo.Init( logoText, 0, 0, 402, 288, 201, 144 );

            CRenderBuffer rb = CRender.Get2DRenderBuffer();
            CXForm2D xform = new CXForm2D();

            //  If player download stats isn't available, scoot the squirrel down slightly to make room for the star menu.
            const float NO_STATS_LOGO_OFFSET = 35.0f; 
            // Without stats the logo drops by 35 pixels and the menu by 80, using the space left
            // by the missing star-menu buttons.
            float noStatsLogo = m_bStatsAvailable? 0.0f :  NO_STATS_LOGO_OFFSET;

            const float NO_STATS_MENU_OFFSET = 80.0f; 
            float noStatsMenu = m_bStatsAvailable? 0.0f : NO_STATS_MENU_OFFSET;

            //  The buy bubble isn't cropping up anymore, but if it ever reappears, we need to make sure the
            //  squirrel doesn't fall behind it, either.
            float logoOffset = 175.0f;
            
            // When the buy button is shown the logo rises by 20 pixels; for example with no stats,
            // the buy button shown and diff at 0, the logo centre is at 175 - 20 + 35 = 190.
            bool show_buy_button = !(m_pUI.GetGameData().IsFullVersion()) ; 
               
            if ( show_buy_button ) 
            {
                logoOffset -= 20.0f;
            }
            
            // Advanced before drawing, so the rays rotate this frame by the updated time.
            m_fTimer += fTimeStep; 

            xform.Set( 0.0f, 1.0f, 1.0f, logoX, logoOffset + diff + noStatsLogo, 0.0f, null );            
            rb.DrawSprite( xform, logo, uint.MaxValue );

            // While exiting, the alpha can only fall to track the screen fade; while entering it
            // is frozen, normally at 0 from Enter; otherwise it rises by 0.7 per second and
            // reaches 1 in about 1.43 seconds.
            if (GetState() == EUIScreenState.Exiting)
            {
                m_fRayAlpha = CMath.Min(m_fRayAlpha, GetUnsmoothedFadeValue() );
            }
            else if ( GetState() != EUIScreenState.Entering )
            {
                m_fRayAlpha = CMath.Min( 1.0f, m_fRayAlpha + fTimeStep * 0.7f );
            }
            // Uses the same centre as the logo sprite so the rays spread from behind it.
            RenderLogoRays(logoX, logoOffset + diff + noStatsLogo, m_fRayAlpha);

            //
            //  Render the sparkles.
            //
            UpdateAndRenderSparkles(fTimeStep, logoX, logoOffset + diff + noStatsLogo) ;

            // Button widths: the top row pairs 410 and 210, the star row pairs 210 and 410, and
            // the bottom rows use two 310s; each pair adds up to 620.
            float leftStarButtonX   = 210.0f;
            float rightStarButtonX  = 410.0f;

            float nonStarButtonsL   = 310.0f;
            float nonStarButtonHt   = 86.0f;
            float buttonsY          = 90.0f; // buttons below logo

            // The menu is anchored 270 pixels above the bottom edge, plus 80 without stats.
            float buttonsOffset     = CRender.Get2DBottomY() - 270.0f + noStatsMenu;
            
            // The total width is 210 + 410 + 4 = 624, so outerL and outerR sit 312 pixels either
            // side of the logo centre and leave a 4-pixel gap between paired buttons.
            float outerL            = logoX - ( leftStarButtonX + rightStarButtonX + 4.0f ) * 0.5f; // 4 is because of the spacing on the buttons.
            float outerR            = logoX + ( leftStarButtonX + rightStarButtonX + 4.0f ) * 0.5f;
            float outerW            = outerR - outerL;

            // Shrinks button height and row spacing and raises the menu 28 pixels to fit the extra
            // buy row.
            if ( show_buy_button )
            {
                nonStarButtonHt -= 12.0f;
                buttonsY        -= 12.0f;
                buttonsOffset   -= 28.0f;
            }

            // Don't let us choose leaderboards/achievements stuff when we're not authenticated....
            m_xLeaderboardsButton.bGreyed = m_xAchievementsButton.bGreyed = ( !CStats.IsAuthenticated() );

            // Recomputed with the opposite sign for the buttons; has_anim is passed on to each
            // Button call.
            diff = anim * TransitionAnim( 0, 1, 0.0f, false, out has_anim );

            bool start_pressed = false;
            bool achievements_pressed = false;
            bool leaderboards_pressed = false;
            bool options_pressed = false;
            bool credits_pressed = false;
            bool acorns_pressed = false;
            bool show_buy_pressed = false;

            //  If the player hasn't played any levels yet, the button will be "START", so we skip 
            //  the level select screen and just go straight into the first cutscene and level. This
            //  is to skip having two un-needed 'start' screens in a row for existing iOS and iAndroid
            //  players.
            bool level_unlocked = m_pUI.GetGameData().LevelUnlocked(1);
            // A player with no level beyond the first unlocked sees START, and pressing it later
            // skips level select.
            string start_button_str = level_unlocked ? CLocaliser.GetString( "UI_TITLESCREEN_CONTINUE" ) : CLocaliser.GetString( "UI_TITLESCREEN_START" ); 

            // Row 0 (buttonsY * 0): Start is centred half its 410 width right of outerL, and
            // Acorns half its 210 width left of outerR, with the 4-pixel gap between them.
            start_pressed = m_pUI.Button( m_xStartButton, start_button_str,
                                          outerL + rightStarButtonX * 0.5f, buttonsY * 0.0f + buttonsOffset + diff,
                                          rightStarButtonX, nonStarButtonHt, has_anim,
                                          4418u );

            acorns_pressed = m_pUI.Button( m_xAcornsButton, m_szAcornCount,
                                           outerR - leftStarButtonX * 0.5f, buttonsY * 0.0f + buttonsOffset + diff,
                                           leftStarButtonX, nonStarButtonHt, has_anim,
                                           594u );

            // With stats, styleOffset moves the options/achievements row and the
            // leaderboards/credits row down by one row when the buy button is shown, leaving row 1
            // free for it.
            if ( m_bStatsAvailable )
            {
                float styleOffset = show_buy_button ? 1.0f : 0.0f; 

                options_pressed    = m_pUI.Button( m_xOptionsButton, CLocaliser.GetString( "UI_TITLESCREEN_OPTIONS" ),
                                                   outerL + leftStarButtonX * 0.5f, buttonsY * (1.0f+styleOffset) + buttonsOffset + diff,
                                                   leftStarButtonX, nonStarButtonHt, has_anim,
                                                   256u );

                achievements_pressed = m_pUI.Button( m_xAchievementsButton, CLocaliser.GetString( "UI_TITLESCREEN_ACHIEVEMENTS" ),
                                                     outerR - rightStarButtonX * 0.5f, buttonsY * (1.0f+styleOffset) + buttonsOffset + diff,
                                                     rightStarButtonX, nonStarButtonHt, has_anim,
                                                     512u );

                leaderboards_pressed = m_pUI.Button( m_xLeaderboardsButton, CLocaliser.GetString( "UI_TITLESCREEN_LEADERBOARDS" ),
                                                     outerL + nonStarButtonsL * 0.5f, buttonsY * (2.0f+styleOffset) + buttonsOffset + diff,
                                                     nonStarButtonsL, nonStarButtonHt, has_anim,
                                                     256u );
 
                credits_pressed = m_pUI.Button( m_xCreditsButton, CLocaliser.GetString( "UI_TITLESCREEN_CREDITS" ),
                                                outerR - nonStarButtonsL * 0.5f, buttonsY * (2.0f+styleOffset) + buttonsOffset + diff,
                                                nonStarButtonsL, nonStarButtonHt, has_anim,
                                                512u );
               
                // The buy button spans the full outer width, centred at outerR - outerW/2, which
                // is the logo centre.
                if ( show_buy_button )
                {
                    //
                    //  Adding the IAP option at the bottom for signposting.
                    //
                    show_buy_pressed = m_pUI.Button( m_xBuyButton, CLocaliser.GetString( "UI_BUY_BUTTON_OK" ),
                                                     outerR - outerW * 0.5f, buttonsY * 1.0f + buttonsOffset + diff,
                                                     outerW, nonStarButtonHt, has_anim,
                                                     2u );
                }

            }

            else // No players download/star menu
            {
                // Without stats only options and credits are drawn, side by side at 310 each, on
                // row 1 or on row 2 when the buy button takes row 1.
                float styleOffset = show_buy_button ? 1.0f : 0.0f; 

                if ( show_buy_button )
                {
                    //
                    //  Adding the IAP option at the bottom for signposting.
                    //
                    show_buy_pressed = m_pUI.Button( m_xBuyButton, CLocaliser.GetString( "UI_BUY_BUTTON_OK" ),
                                                     outerR - outerW * 0.5f, buttonsY * 1.0f + buttonsOffset + diff,
                                                     outerW, nonStarButtonHt, has_anim,
                                                     2u );
                }

                options_pressed    = m_pUI.Button( m_xOptionsButton, CLocaliser.GetString( "UI_TITLESCREEN_OPTIONS" ),
                                                   outerL + nonStarButtonsL * 0.5f, buttonsY * (1.0f+styleOffset) + buttonsOffset + diff,
                                                   nonStarButtonsL, nonStarButtonHt, has_anim,
                                                   256u );

                credits_pressed = m_pUI.Button( m_xCreditsButton, CLocaliser.GetString( "UI_TITLESCREEN_CREDITS" ),
                                                outerR - nonStarButtonsL * 0.5f, buttonsY * (1.0f+styleOffset) + buttonsOffset + diff,
                                                nonStarButtonsL, nonStarButtonHt, has_anim,
                                                640u );
            }

            //
            // LegalInfoDialog button.
            //
            const float remove_ads_arrow_len    = 64.0f;
            // Placed 64 pixels in from the top-left corner; subtracting diff slides it sideways
            // during transitions, and pressing it opens the About screen.
            bool about_pressed                  = m_pUI.ArrowButton(m_xHelpButton, CRender.Get2DLeftX() + remove_ads_arrow_len - diff, CRender.Get2DTopY() + remove_ads_arrow_len, false, false, 18 );

            //
            // Render the IAP button if the player hasn't unlocked the whole game yet.
            //
            bool iap_pressed        = m_pUI.IAPButtonPressed();

            //
            //  Render the squirrel customization menu button if they've got the trophy for it.
            //
            bool bSquirrelButtonTapped = false;
            
            if ( m_bCustomizationUnlocked )
            {
                // While the screen is fading the squirrel is lifted by up to 220 pixels; at a fade
                // value of 0.5 it sits 110 pixels higher.
                float fHintOffset = ( 1.0f - GetFadeValue() ) * 220f;
                
                float fHintX = CRender.Get2DRightX() - 120;
                float fHintY = CRender.Get2DTopY() - 40 - fHintOffset;
                SVector2D vPosition = new SVector2D( fHintX, fHintY );
                
                // Counts down in real time and stops at 0.
                m_fCustomizationBubbleFade = CMath.Max( m_fCustomizationBubbleFade - fTimeStep, 0 );
                // Doubling holds full opacity until the last half second; from 4.5 it stays at 1
                // until 0.5 remains, and at 0.25 remaining it is 0.5.
                float fFadeIn = CMath.Clamp( m_fCustomizationBubbleFade * 2, 0, 1 );
                bSquirrelButtonTapped = m_pUI.UpdateAndRenderSwingingSquirrel( m_fTimer, vPosition, 200f, 0.7f, fFadeIn );
            }

            //
            // Check button playback
            //
            
            if ( iap_pressed )
            {
                // The else-if chain acts on at most one press per frame, so when several are
                // reported the earlier branch wins.
                m_pUI.ActivateScreen(EUIScreen.Shop, EUIActivateType.PushScreen);
            }
            else if ( about_pressed )
            {
                m_pUI.ActivateScreen( EUIScreen.About, EUIActivateType.PushScreen );
            }
            else if ( options_pressed )
            {
                m_pUI.ActivateScreen(EUIScreen.Options, EUIActivateType.PushScreen);
            }
            else if ( credits_pressed )
            {
                CAnalytics.LogEvent( "ViewCredits" );
                // Credits, acorns and a first-time Start leave the UI with an exit code instead of
                // pushing a screen.
                m_pUI.SetExitCode( EUIExitCode.CreditsScreen );
                m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
            }
            else if ( start_pressed )
            {
                // A player who has not unlocked past the first level goes straight to the intro;
                // otherwise Start opens level select.
                if ( !level_unlocked )
                {
                    m_pUI.SetExitCode( EUIExitCode.StartIntro );
                    m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
                }
                else
                {
                    m_pUI.ActivateScreen( EUIScreen.LevelSelect, EUIActivateType.PushScreen);
                }
            }
            else if ( achievements_pressed )
            {
                CAnalytics.LogEvent( "ViewAchievements" );
                m_pUI.ActivateScreen( EUIScreen.Achievements, EUIActivateType.PushScreen ); 
            }
            else if ( leaderboards_pressed )
            {
                CAnalytics.LogEvent( "ViewLeaderboards" );
                m_pUI.ActivateScreen( EUIScreen.Leaderboards, EUIActivateType.PushScreen );  
            }
            else if ( acorns_pressed )
            {
                CAnalytics.LogEvent( "ViewGameProgress" );
                m_pUI.SetExitCode( EUIExitCode.ToProgressTree);
                m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
            }
            else if ( bSquirrelButtonTapped )
            {
                // This press plays the select sound here, before the customization screen is
                // pushed.
                CGameSounds.Play(EGameSound.Select);
                CAnalytics.LogEvent( "CustomizeSquirrel" );
                m_pUI.ActivateScreen( EUIScreen.Customization, EUIActivateType.PushScreen );  
            }
            else if ( show_buy_pressed )
            {
                m_pUI.ActivateScreen(EUIScreen.Buy, EUIActivateType.PushScreen);
            }
        }

        //----------------------------------------------------------------------------------
        //  Logo ray rendering
        //----------------------------------------------------------------------------------
        private void RenderLogoRays( float fX, float fY, float fAlpha )
        {    
            // Draws ten quads around (fX, fY), each spanning fPinch = 2π/10 × 0.45, about 0.283
            // radians or 45% of its 36-degree slot, rotating at -0.15 radians per second of
            // m_fTimer.
            CRenderBuffer rb  = CRender.Get2DRenderBuffer();

            // The inner colour is orange at 40% of fAlpha and the outer colour is fully
            // transparent, so each ray fades out toward its tip.
            uint nCol = CRender.RGBA( 1.0f, 0.75f, 0.0f, fAlpha*0.4f );
            uint nCol2 = CRender.RGBA( 1.0f, 0.25f, 0.0f, 0.0f );

            // Scales the cosine (vertical) term, squashing the ray fan to 95% of its height.
            float fCompress = 0.95f;
            float fUVMulV = 20.0f;
            int numRays = 10;

            float fPinch = CMath.Pi * 2.0f / numRays * 0.45f;
            // The inner radius grows with fAlpha, so at alpha 0.5 the rays start 55 pixels out and
            // reach 400.
            float fStartSize = 110;
            fStartSize *= fAlpha;
            
            const float len = 400.0f;

            //
            //  Add a single ray to the buffer, basing it against the angle of the surface.
            //
            for ( int i = 0; i < numRays; ++i )
            {
                float angle = i * CMath.Pi * 2.0f / numRays;
                angle += m_fTimer * -0.15f;
                float angle2 = angle + fPinch;
                
                // A batch index of -1 skips only this ray; six vertices are requested for the two
                // triangles below.
                int base_idx = rb.BeginBatch( m_pUI.GetMaterial(EUITexture.Ray), EPrimitiveType.QuadList, 0.0f, 6 );
                if ( base_idx != (-1) )
                {
                    float s1 = CMath.Sin(angle);
                    float s2 = CMath.Sin(angle2);
                    float c1 = CMath.Cos(angle)*fCompress;
                    float c2 = CMath.Cos(angle2)*fCompress;

                    // The inner corners get V 0 and the outer corners V 20, so the texture repeats
                    // along the ray's length.
                    rb.s_aVerts[ 0 ] = new SVertex( fX + fStartSize * s1, fY + fStartSize * c1, 0.0f, 0.0f, 0.0f, nCol );
                    rb.s_aVerts[ 1 ] = new SVertex( fX + fStartSize * s2, fY + fStartSize * c2, 0.0f, 1.0f, 0.0f, nCol );
                    rb.s_aVerts[ 2 ] = new SVertex( fX + len * s1, fY + len * c1, 0.0f, 0.0f, fUVMulV, nCol2 );
                    rb.s_aVerts[ 3 ] = new SVertex( fX + len * s2, fY + len * c2, 0.0f, 1.0f, fUVMulV, nCol2 );

                    // The corners are submitted as the triangles 0-1-3 and 0-3-2, which together
                    // cover the quad.
                    rb.SetVertex( ref rb.s_aVerts[ 0 ] );
                    rb.SetVertex( ref rb.s_aVerts[ 1 ] );
                    rb.SetVertex( ref rb.s_aVerts[ 3 ] );
                    rb.SetVertex( ref rb.s_aVerts[ 0 ] );
                    rb.SetVertex( ref rb.s_aVerts[ 3 ] );
                    rb.SetVertex( ref rb.s_aVerts[ 2 ] );                
                    
                    rb.EndBatch();
                }
            }
        }

        /// <summary>
        /// Pixel positions within the 402x288 logo, one row per sparkle; there are exactly 32 rows,
        /// matching NUM_SPARKLES.
        /// </summary>
        private int[,] g_aiSparklePos = {  { 13,16 }, { 67,14 }, { 72,112 }, { 77,16 },
                                           { 113,15 }, { 175,13 }, { 258,14 }, { 288,21 },
                                           { 292,113 }, { 372,15 }, { 98,170 }, { 128,155 },
                                           { 128,66 }, { 179,67 }, { 190,151 }, { 240,154 },
                                           { 311,147 }, { 331,165 }, { 366,69 }, { 375,115 },
                                           { 387,171 }, { 16,165 }, { 27,264 }, { 63,256 },
                                           { 101,264 }, { 157,261 }, { 202,262 }, { 245,261 },
                                           { 268,266 }, { 297,258 }, { 329,258 }, { 370,196 } };

        private void InitSparkles()
        {
            // Integer division gives exact half sizes (-201 and -144), moving each table point
            // from the logo's top-left corner to its centre.
            float fX = -402/2; //  The position is relative to the squirrel sprite, which is 402x288.
            float fY = -288/2;

            for ( int i = 0; i < NUM_SPARKLES; ++i )
            {
                m_aSparkles[i].fTimer = 0;
                // A random start delay staggers the sparkles so they do not all flash together
                // after Enter.
                m_aSparkles[i].fDelay = CMath.RandomFloat() * 5.0f;
                m_aSparkles[i].vPos = new SVector2D( g_aiSparklePos[i,0] + fX, g_aiSparklePos[i,1] + fY );
            }
        }

        /// <summary>
        /// Each sparkle alternates between waiting and showing: when fDelay runs out, fTimer is set
        /// to 1 and falls at 0.5 per second, so each flash lasts 2 seconds before a new delay of at
        /// least 1.5 seconds.
        /// </summary>
        private void UpdateAndRenderSparkles( float fTimeStep, float fLogoX, float fLogoY )
        {
            CSpriteDef sSparkle = new CSpriteDef();
            sSparkle.Init( m_pUI.GetMaterial(EUITexture.Sparkle), 0, 0, 64, 64, 32, 32 );

            CRenderBuffer rb  = CRender.Get2DRenderBuffer();

            //  Alpha blend each sparkle in and out, then after two seconds, start the next one.
            for ( int i = 0; i < NUM_SPARKLES; ++i )
            {
                CSparkle sSpark = m_aSparkles[i];
            
                // A sparkle in its delay phase is not drawn, because its fTimer stays at 0.
                if ( sSpark.fDelay > 0 )
                {
                    sSpark.fDelay -= fTimeStep;

                    if ( sSpark.fDelay <= 0 )
                    {
                        sSpark.fDelay = 0;
                        sSpark.fTimer = 1.0f;
                    }
                }
                else
                {
                    sSpark.fTimer -= fTimeStep * 0.5f;

                    if ( sSpark.fTimer <= 0 )
                    {
                        sSpark.fDelay = 1.5f + CMath.RandomFloat() * 5.0f;
                        sSpark.fTimer = 0.0f;
                    }
                }

                // Drawing is skipped when fTimer is 0, so waiting sparkles cost nothing to render.
                if ( sSpark.fTimer > 0 )
                {
                    uint col = CRender.RGBA( 0.8f, 0.4f, 0.0f, 0.4f );

                    float fInter = sSpark.fTimer;
                    
                    CXForm2D xform = new CXForm2D();
                
                    // sin(π·t) is 0 at both ends of the flash and 1 at its middle; at t = 0.75 it
                    // gives about 0.707.
                    float fAlpha = CMath.Sin( fInter * CMath.Pi );
                    col = CRender.ReplaceAlpha( col, fAlpha );

                    fAlpha *= 1.0f;
                    // Both draws use the same point relative to the logo centre; this first layer
                    // uses full fAlpha and a first argument of 50 times fInter.
                    xform.Set( fInter * 50.0f, fAlpha, fAlpha, sSpark.vPos.fX + fLogoX, sSpark.vPos.fY + fLogoY, 0.0f, null );
                    rb.DrawSprite( xform, sSparkle, col, -5.0f );

                    // The second, fainter layer at 45% of the alpha uses 110 times fInter, so the
                    // two layers drift apart as the flash runs.
                    fAlpha *= 0.45f;
                    xform.Set( fInter * 110.0f, fAlpha, fAlpha, sSpark.vPos.fX + fLogoX, sSpark.vPos.fY + fLogoY, 0.0f, null );
                    rb.DrawSprite( xform, sSparkle, col, -5.0f );
                }
            }
        }

    }
    #endregion
}
