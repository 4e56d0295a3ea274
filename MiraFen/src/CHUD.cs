/*
 * Draws and animates the in-game heads-up display: the countdown timer, the collectible counters,
 * the boss race bar, the on-screen move and jump buttons, a compass arrow toward the closest
 * remaining collectable, a queue of popup messages and the level intro card. Update advances
 * fades, pulses, the compass and the popup queue each frame, and Render draws from that state.
 * RenderButtons and RenderScore also rebuild the hit rectangles that PointInButton tests, so touch
 * tests use the layout of the last rendered frame. RenderScore also drives gameplay effects from
 * the timer: warning popups, tick sounds, music ducking and locking the exit at zero. Reset reads
 * the current level's data, so level data must be loaded before construction or Reset.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{
	/// <summary>
	/// Holds one CGame reference and reads game, level, entity and UI data through it each frame,
	/// and never stores copies of counts except the previous values it uses to detect changes.
	/// </summary>
	public class CHUD
	{
		/// <summary>
		/// Level-info timer value below which the intro card fades out; SkipLevelInfo jumps
		/// straight to it. RenderScore also uses it to enlarge the timer font by up to 20 percent
		/// during a time count-up.
		/// </summary>
		public const float	LevelIntroFadeoutTime = 0.2f;
		/// <summary>
		/// The popup timer falls from 1 to 0 at 1/PopupDuration per second, so each popup stays up
		/// for 3.5 seconds.
		/// </summary>
		public const float	PopupDuration = 3.5f;
		/// <summary>
		/// Capacity of m_aPopups, counting the popup on screen; TriggerPopup drops messages once it
		/// is full.
		/// </summary>
		public const int	MaxQueuedPopups = 3;
        /// <summary>
        /// Popup and sparkle height before m_fYMargin is added. UpdateCompass also compares the
        /// player's speed against this value.
        /// </summary>
        public const float  PopupY = 50f;
        /// <summary>
        /// Popup height used on boss levels instead of PopupY.
        /// </summary>
        public const float PopupYBoss = 95f;

        /// <summary>
        /// Both materials take their textures from the HUD asset group, which Dispose flushes.
        /// </summary>
        protected CMaterial   m_ButtonsMaterial = null;
        protected CMaterial   m_PanelsMaterial = null;

		/// <summary>
		/// Sprite table used by the render methods: 0 is both move arrows (mirrored for left), 1
		/// the jump button, 2 the time panel, 3 and 5 the acorn and fruit panels, 4 the baby
		/// squirrel panel, 7 the mark drawn beside a full counter, 8 to 10 the boss bar pieces, 12
		/// the compass arrow and 13 to 16 the compass icons.
		/// </summary>
		protected CSpriteDef[]	m_aElementSprites = new CSpriteDef[17];

		protected CGame	m_Game;

		/// <summary>
		/// Current HUD fade, 0 hidden to 1 shown, moved by m_fFadeDir at 2 per second.
		/// </summary>
		protected float	m_fFade;
		protected float	m_fFadeDir;
		/// <summary>
		/// EaseIn of m_fFade; it slides the score panels and buttons in from off-screen.
		/// </summary>
		protected float	m_fFadeSmoothed;
		/// <summary>
		/// Horizontal inset, half of 20 percent of the 2D right X; for a right X of 1280 this is
		/// (1280 - 1024) * 0.5 = 128.
		/// </summary>
		protected float	m_fXMargin;
		protected float	m_fYMargin;

		/// <summary>
		/// Set to 1 by TriggerLevelInfo and reduced by 0.4 per second, so the intro card lasts 2.5
		/// seconds; while above zero the HUD fade is held still.
		/// </summary>
		protected float	m_fLevelInfoTimer;

		protected bool	m_bTouch;
		/// <summary>
		/// 0 to 1 visibility of the touch buttons, eased toward m_bTouch at 2 per second.
		/// </summary>
		protected float	m_fTouchButtonFade;

		/// <summary>
		/// Indices 0 to 2 are the left, right and jump touch areas set in RenderButtons; 3 and 4
		/// are the top corner areas set in RenderScore. They stay zero-sized until the first
		/// Render.
		/// </summary>
		protected SRect[]	m_aButtonRects = new SRect[5];

		/// <summary>
		/// Last collected count shown on the acorn or fruit counter; any change starts
		/// m_fAcornPulse.
		/// </summary>
		protected int	m_iPrevAcorns;
		protected float	m_fAcornPulse;
		protected int	m_iPrevBabySquirrels;
		protected float	m_fBabySquirrelPulse;

		/// <summary>
		/// Half-second tick count from the previous frame; a drop in it triggers the countdown
		/// sounds.
		/// </summary>
		protected int	m_iPrevTicks;
		/// <summary>
		/// Each bool is a one-frame press flag from SetButtonsPressed; the paired float is a 0 to 1
		/// press animation.
		/// </summary>
		protected bool	m_bLeftArrowPressed;
		protected float	m_fLeftArrowPressed;
		protected bool	m_bRightArrowPressed;
		protected float	m_fRightArrowPressed;
		protected bool	m_bJumpArrowPressed;
		protected float	m_fJumpArrowPressed;

		/// <summary>
		/// Keeps the Hurry Up popup to once per Reset.
		/// </summary>
		protected bool	m_bHurryUpDone;

		protected float	m_fCompassAlpha;
		/// <summary>
		/// Target kind the compass currently shows (0 to 3), or -1 while it is hidden.
		/// </summary>
		protected int	m_iCompassTargetType;
		protected SVector2D	m_vCompassDir;
		protected SVector2D	m_vCompassTarget;
		protected int	m_iCompassSprite;
		/// <summary>
		/// Seconds the lock-on condition has held; the compass only commits after 0.25 seconds.
		/// </summary>
		protected float	m_fCompassLockOn;

		/// <summary>
		/// Indexed by casting EHUDMessage to int, so entry order must match the enum values; the
		/// last field decides whether the popup starts a particle burst.
		/// </summary>
		public static SHUDPopup[] s_aPopupMessages =
		{
			new SHUDPopup( "HUD_POPUP_ACORNSCLEARED",	EUIColour.TitleText,	true	),
			new SHUDPopup( "HUD_POPUP_BABIESCLEARED",	EUIColour.TitleText,	true	),
			new SHUDPopup( "HUD_POPUP_FRUITCLEARED",	EUIColour.TitleText,	true	),
			new SHUDPopup( "HUD_POPUP_HURRYUP",			EUIColour.HUDWarning,	false	),
			new SHUDPopup( "HUD_POPUP_SUPERSPEED",		EUIColour.TitleText,	true	),
			new SHUDPopup( "HUD_POPUP_SUPERJUMP",		EUIColour.TitleText,	true	),
			new SHUDPopup( "HUD_POPUP_TOUGHNUT",		EUIColour.TitleText,	true	),
			new SHUDPopup( "HUD_POPUP_EXTRATIME",		EUIColour.TitleText,	true	),
			new SHUDPopup( "HUD_POPUP_TIMEWARNING",		EUIColour.HUDWarning,	false	),
			new SHUDPopup( "HUD_POPUP_MOREACORNS",		EUIColour.HUDWarning,	false	),
		};

		/// <summary>
		/// Number of queued popups; m_aPopups[0] is the one shown while m_fPopupTimer is above
		/// zero.
		/// </summary>
		protected int	m_iPopupCount;
		protected float	m_fPopupTimer;
		protected EHUDMessage[]		m_aPopups = new EHUDMessage[MaxQueuedPopups];
		protected CParticleEmitter	m_PopupParticles;

		/// <summary>
		/// Seconds left for the tutorial pulse on the buttons; Reset sets 8 until level 1 is
		/// unlocked.
		/// </summary>
		protected float	m_fTutorialPulseTimer;
		/// <summary>
		/// Seconds of added time still being counted onto the displayed timer; the shown time is
		/// the real timer minus this, drained at 10 per second.
		/// </summary>
		protected float	m_fTimeCountUp;
		protected float	m_fTimeCountUpPulse;

		/// <summary>
		/// Remaining time at which the warning popup fires; set to -1 once it has fired.
		/// </summary>
		protected float		m_fTimeWarningTime;
		protected string	m_strTimeWarning;

        /// <summary>
        /// Builders reused every frame for the timer, counters and popup text instead of new
        /// strings.
        /// </summary>
        NTStringBuilder m_strbScore = new NTStringBuilder(32);
        NTStringBuilder m_strbScore2 = new NTStringBuilder(32);
        NTStringBuilder m_strbMsg = new NTStringBuilder(80);

		/// <summary>
		/// Parent must already supply an entity manager, game data, level data and UI, since the
		/// constructor and Reset read them.
		/// </summary>
		public CHUD( CGame parent )
		{
			m_Game = parent;

			//
			// Set up fonts and sprite defs
			//


			m_ButtonsMaterial = CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
			m_ButtonsMaterial.m_eBlendMode = EBlendMode.Standard;
			// Loads into the HUD asset group, which Dispose releases as a whole.
			m_ButtonsMaterial.m_Texture = CTexture.LoadTexture( EAssetGroup.HUD, "textures\\hudbuttons.png", true );
            m_ButtonsMaterial.m_fMipBias = CBase.GetUIMipBias();

			m_PanelsMaterial = CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
			m_PanelsMaterial.m_eBlendMode = EBlendMode.Standard;
			m_PanelsMaterial.m_Texture = CTexture.LoadTexture( EAssetGroup.HUD, "textures\\hudpanels.png", true );
            m_PanelsMaterial.m_fMipBias = CBase.GetUIMipBias();

			m_aElementSprites[0]	= new CSpriteDef( m_ButtonsMaterial,	0, 0,		160,128,		80, 64	);
			m_aElementSprites[1]	= new CSpriteDef( m_ButtonsMaterial,	0, 128,		160,128,		80, 192	);

			m_aElementSprites[2]	= new CSpriteDef( m_PanelsMaterial,		0, 0,		204, 96,		132,48	);
			m_aElementSprites[3]	= new CSpriteDef( m_PanelsMaterial,		0, 96,		204, 96,		72, 144	);
			m_aElementSprites[4]	= new CSpriteDef( m_PanelsMaterial,		0, 192,		204, 96,		72, 240	);
			m_aElementSprites[5]	= new CSpriteDef( m_PanelsMaterial,		0, 288,		204, 96,		72, 336	);
			m_aElementSprites[6]	= new CSpriteDef( m_PanelsMaterial,		226,  4,	28,  24,		230, 16	);
			m_aElementSprites[7]	= new CSpriteDef( m_PanelsMaterial,		196, 454,	56,  56,		225, 482	);
			
			m_aElementSprites[8]	= new CSpriteDef( m_PanelsMaterial,		16,  416,	16,	 32,		32, 432	);	// left-end
			m_aElementSprites[9]	= new CSpriteDef( m_PanelsMaterial,		32,  416,	64,	 32,		32, 432	);	// mid-segment, non-passed
			m_aElementSprites[10]	= new CSpriteDef( m_PanelsMaterial,		96,  416,	16,	 32,		96, 432	);	// right-end
			m_aElementSprites[11]	= new CSpriteDef( m_PanelsMaterial,		210, 36,	46,	 42,		233, 56	);
			m_aElementSprites[12]	= new CSpriteDef( m_PanelsMaterial,		196, 378,	56,	 72,		223, 422);
            // Indices 13 to 16 are the compass icons that UpdateCompass picks by target type; the
            // order of these assignments does not matter.
            m_aElementSprites[16] = new CSpriteDef(m_PanelsMaterial,        0, 462,     42, 42,        21, 483);
			m_aElementSprites[14]	= new CSpriteDef( m_PanelsMaterial,		42, 462,	42, 42,		63, 483	);
			m_aElementSprites[13]	= new CSpriteDef( m_PanelsMaterial,		84, 462,	42, 42,		105, 483	);
			m_aElementSprites[15]	= new CSpriteDef( m_PanelsMaterial,	    126, 462,	42,  42,	147, 483);

            SVector2D	vPos = new SVector2D(0,0);
			// The emitter starts at the origin; UpdatePopups moves it to the popup position before
			// each burst.
			m_PopupParticles = new CParticleEmitter( m_Game.GetEntityManager(), m_Game.GetEntityManager().GetParticleDef( EParticleDef.HUDPopup ), vPos );

			m_bTouch = true;
			// m_bTouch is set just above, so the buttons start fully visible.
			m_fTouchButtonFade = m_bTouch ? 1 : 0;

			Reset();
		}

		/// <summary>
		/// Flushes the whole HUD asset group, both HUD textures included.
		/// </summary>
		public void Dispose()
		{
			CAssetManager.FlushGroup( EAssetGroup.HUD );
		}

		/// <summary>
		/// Restores per-level state; called from the constructor and when a level restarts or
		/// changes.
		/// </summary>
		public void Reset()
		{
			m_fLeftArrowPressed = m_fRightArrowPressed = m_fJumpArrowPressed = 0;
			m_fFade = m_fFadeDir = m_fFadeSmoothed = 0;
			m_fLevelInfoTimer = 0;

			for( int i = 0;  i < 5;  ++i )
			{
				m_aButtonRects[i] = new SRect( 0,0,0,0 );
			}

			m_fTutorialPulseTimer = 0;
			// Players who have not unlocked level 1 get 8 seconds of pulsing buttons.
			if( !m_Game.GetGameData().LevelUnlocked( 1 ) )	// ie. have not accomplished first level
			{
				m_fTutorialPulseTimer = 8;
			}
			//
			m_iPrevAcorns = 0;
			m_fAcornPulse = 0;
			//
			m_iPrevBabySquirrels = 0;
			m_fBabySquirrelPulse = 0;


			//
			m_fXMargin = CRender.Get2DRightX() - (CRender.Get2DRightX()*0.8f);
			m_fXMargin *= 0.5f;
			m_fYMargin = CRender.Get2DBottomY() - (CRender.Get2DBottomY()*0.8f);
			m_fYMargin *= 0.5f;

			m_iPopupCount = 0;
			m_fPopupTimer = 0;





			m_fTimeCountUp = 0;
			m_fTimeCountUpPulse = 0;


			m_bHurryUpDone = false;

			m_fCompassAlpha = 0;
			m_iCompassTargetType = -1;
			m_fCompassLockOn = 0;
			m_vCompassDir = new SVector2D( 0, 1 );

			// Warning threshold by time limit: 79 or less gives 20 seconds, up to 119 gives 30,
			// otherwise 45; for a 90 second level the warning fires at 30 seconds. The text is
			// formatted once here and shown by RenderPopups.
			float	fTimeLimit = m_Game.GetLevelData().GetTimer();
			     if( fTimeLimit <= 79  )	m_fTimeWarningTime = 20;
			else if( fTimeLimit <= 119 )	m_fTimeWarningTime = 30;
			else							m_fTimeWarningTime = 45;
			m_strTimeWarning = String.Format( CLocaliser.GetString( "HUD_POPUP_TIMEWARNING" ), ((int)(m_fTimeWarningTime)).ToString() );
		}

		/// <summary>
		/// The compass, the touch-button fade and the HUD fade advance even when paused; timers,
		/// pulses and popups below the early return stay frozen.
		/// </summary>
		public void Update( float fTimeStep, bool bPaused = false )
		{
			UpdateCompass( fTimeStep );

			if( m_bTouch )
			{
				// Full button fade in or out takes 0.5 seconds.
				m_fTouchButtonFade = CMath.Min( m_fTouchButtonFade + fTimeStep*2, 1 );
			}
			else
			{
				m_fTouchButtonFade = CMath.Max( m_fTouchButtonFade - fTimeStep*2, 0 );
			}

			// The HUD fade holds while the game itself fades or the intro card shows, then takes
			// 0.5 seconds to complete.
			if(  !m_Game.IsFading() && m_fLevelInfoTimer <= 0 )
			{
				m_fFade += m_fFadeDir * fTimeStep * 2;
				m_fFade = CMath.Clamp( m_fFade, 0, 1 );
				m_fFadeSmoothed = CMath.EaseIn( m_fFade );
			}

			if( bPaused )
			{
				return;
			}

	
			if( m_fTutorialPulseTimer > 0 )
			{
				m_fTutorialPulseTimer = CMath.Max( 0, m_fTutorialPulseTimer - fTimeStep );
			}

			if( m_fTimeCountUp > 0 )
			{
				m_fTimeCountUp = CMath.Max( m_fTimeCountUp - fTimeStep*10, 0 );
				m_fTimeCountUpPulse = CMath.Min( 1, m_fTimeCountUpPulse + fTimeStep*5 );
			}
			else
			{
				m_fTimeCountUpPulse = CMath.Max( 0, m_fTimeCountUpPulse - fTimeStep*5 );
			}

			//
			// Level-info persistence timer
			//
			if( m_fLevelInfoTimer > 0 )
			{
				// From 1 at 0.4 per second the intro card lasts 2.5 seconds.
				m_fLevelInfoTimer -= fTimeStep * 0.4f;
				if( m_fLevelInfoTimer < 0 )
				{
					m_fLevelInfoTimer = 0;
				}
			}

			//
			// Button pressed feedback
			//
			if( m_bLeftArrowPressed )
			{
				// The flag is cleared right after use, so the caller must call SetButtonsPressed
				// every frame a button is held; the animation reaches 1 in 0.2 seconds and falls
				// back just as fast.
				m_fLeftArrowPressed = CMath.Min( 1, m_fLeftArrowPressed + fTimeStep*5 );
				m_bLeftArrowPressed = false;
			}
			else
			if( m_fLeftArrowPressed > 0 )
				m_fLeftArrowPressed = CMath.Max( 0, m_fLeftArrowPressed - fTimeStep*5 );
			//
			if( m_bRightArrowPressed )
			{
				m_fRightArrowPressed = CMath.Min( 1, m_fRightArrowPressed + fTimeStep*5 );
				m_bRightArrowPressed = false;
			}
			else
			if( m_fRightArrowPressed > 0 )
				m_fRightArrowPressed = CMath.Max( 0, m_fRightArrowPressed - fTimeStep*5 );
			//
			if( m_bJumpArrowPressed )
			{
				m_fJumpArrowPressed = CMath.Min( 1, m_fJumpArrowPressed + fTimeStep*5 );
				m_bJumpArrowPressed = false;
			}
			else
			if( m_fJumpArrowPressed > 0 )
				m_fJumpArrowPressed = CMath.Max( 0, m_fJumpArrowPressed - fTimeStep*5 );

			//
			// Score element pulse
			//

			if( m_fAcornPulse > 0 )
			{
				// A pulse set to 1 dies out in about 0.22 seconds.
				m_fAcornPulse = CMath.Max( 0, m_fAcornPulse - fTimeStep*4.5f );
			}

			if( m_fBabySquirrelPulse > 0 )
			{
				m_fBabySquirrelPulse = CMath.Max( 0, m_fBabySquirrelPulse - fTimeStep*4.5f );
			}

			//
			// HUD popups (stuff like "Hurry Up!")
			//
			UpdatePopups( fTimeStep );
		}

		/// <summary>
		/// Draw order is score, buttons, popups, intro card, then the compass on top. RenderScore
		/// also fires timer popups, sounds and exit locking, so skipping Render skips those
		/// effects.
		/// </summary>
		public void Render()
		{
			RenderScore();
			RenderButtons();
            RenderPopups();
            RenderLevelInfo();

			if( m_fFade > 0 && m_fCompassAlpha > 0 )
			{
				// Combined alpha of the HUD fade and the compass fade; all four colour channels
				// get 45 percent of it.
				float fAlpha = m_fFade * m_fCompassAlpha;
				float fC = fAlpha * 0.45f;

				CRenderBuffer rb = CRender.Get2DRenderBuffer();

				uint uCol = CRender.RGBA( fC, fC, fC, fC );

				// The compass rides an ellipse of radius 300 by 220 centred 44 percent of the way
				// down the screen.
				float fY = CMath.Lerp( CRender.Get2DTopY(), CRender.Get2DBottomY(), 0.44f ),
					  fX = CRender.Get2DCentreX(),
					  fRadX = 300,
					  fRadY = 220;

				CXForm2D	xform = CXForm2D.GetTempInstance();

				// Direction to degrees via ATan2(x, -y): (0, -1) gives 0 and (1, 0) gives 90.
				float	fRot = CMath.ATan2( m_vCompassDir.fX, -m_vCompassDir.fY ) * 180 / CMath.Pi;
				xform.Set( fRot, 1, 1, fX + fRadX*m_vCompassDir.fX, fY + fRadY*m_vCompassDir.fY, 0, null );
				// Only the arrow is rotated; the icon at the same spot is drawn upright at depth
				// 14.
				rb.DrawSprite( xform, m_aElementSprites[12], uCol, 15 );

				xform.Set( 0, 1, 1, fX + fRadX*m_vCompassDir.fX, fY + fRadY*m_vCompassDir.fY, 0, null );
				rb.DrawSprite( xform, m_aElementSprites[m_iCompassSprite], uCol, 14 );
			}
		}

		protected void RenderButtons()
		{
			CRenderBuffer	rb = CRender.Get2DRenderBuffer();

			// Default button colour at equal partial intensity in every channel.
			uint uCol = 0x60606060;

			if( m_fTutorialPulseTimer > 0 )
			{
				float fMin = 0.375f;
				// (1 - cos(8t)) / 2 swings between 0 and 1 about every 0.79 seconds, so brightness
				// runs between 0.375 and 1.
				float fWave = (1-CMath.Cos( m_fTutorialPulseTimer*8 )) * 0.5f;
				float fVal = fMin + (1-fMin)*fWave;
				uCol = CRender.RGBA( fVal, fVal, fVal, fVal );
			}

			float fScale = 1.0f;
			// Buttons sit 150 units lower when hidden and reach their place only when both the HUD
			// fade and the touch fade are 1.
			float fOfsAmt = (1-m_fFadeSmoothed*m_fTouchButtonFade) * fScale * 150;
			float fLX = CRender.Get2DLeftX() + m_fXMargin + fScale*72,
				  fRX = fLX + fScale*160,
				  fRX2 = CRender.Get2DRightX() - m_fXMargin - fScale*72,
				  fY = CRender.Get2DBottomY() - m_fYMargin - fScale*54 + fOfsAmt;


			float fButScale;

			CXForm2D	xform = CXForm2D.GetTempInstance();

			// A fully pressed button is drawn 15 percent larger.
			fButScale = fScale * (1+CMath.SmoothStep( m_fLeftArrowPressed )*0.15f);
			// Negative x scale mirrors the right-arrow sprite to make the left arrow.
			xform.Set( 0, -fButScale, fButScale, fLX, fY, 0, null );
			rb.DrawSprite( xform, m_aElementSprites[0], uCol, 0 );

			fButScale = fScale * (1+CMath.SmoothStep( m_fRightArrowPressed )*0.15f);
			xform.Set( 0, fButScale, fButScale, fRX, fY, 0, null );
			rb.DrawSprite( xform, m_aElementSprites[0], uCol, 0 );

			fButScale = fScale * (1+CMath.SmoothStep( m_fJumpArrowPressed )*0.15f);
			xform.Set( 0, fButScale, fButScale, fRX2, fY, 0, null );
			rb.DrawSprite( xform, m_aElementSprites[1], uCol, 0 );


			//
			// Updating touch-button rectangles
			//
			float	fRectY0 = fY - fScale*54*4.5f,
					fRectY1 = CRender.Get2DBottomY();


			float	fRectX0 = CRender.Get2DLeftX();

			// fMidX, the midpoint of the two arrows, splits the left and right touch areas.
			float	fMidX = (fLX + fRX) * 0.5f;
			float	fRectX1 = fMidX + (fMidX-fRectX0) + fMidX;
			float	fRectX2 = CRender.Get2DRightX() - fMidX*2.5f,
					fRectX3 = CRender.Get2DRightX();

			// Left runs from x 0 to fMidX, right from fMidX to 3 * fMidX - leftX, jump from rightX
			// - 2.5 * fMidX to the right edge.
			m_aButtonRects[0].Set( 0,       fRectY0, fMidX,    fRectY1 );
			m_aButtonRects[1].Set( fMidX,   fRectY0, fRectX1,  fRectY1 );
			m_aButtonRects[2].Set( fRectX2, fRectY0, fRectX3, fRectY1 );
		}

		protected void RenderScore()
		{
			float	fLX, fRX, fY, fY2;

			//

			CRenderBuffer		rb = CRender.Get2DRenderBuffer();
            CGameData gd = m_Game.GetGameData();
			CLevelData			ld = m_Game.GetLevelData();
			CUI					ui = m_Game.GetUI();
            CFont               font = ui.GetFont();
            uint        col = 0xffffffff;
			// Panels sit 208 units above their place when the HUD is hidden.
			float		fOfs = (1-m_fFadeSmoothed)*208;


			//

			fY = m_fYMargin + 35 - fOfs;

			fLX = CRender.Get2DLeftX() + 113 + m_fXMargin;
			fRX = CRender.Get2DRightX() - 113 - m_fXMargin;

			CXForm2D xform = CXForm2D.GetTempInstance();

			//
			// Time
			//
            SVector		textCol = ui.GetColour(EUIColour.HUDText);
			float		fFontSize;
			int			iTime;
			// Subtracting the pending count-up makes added time tick onto the display rather than
			// jump.
			float		fCurTime = ld.GetTimer() - m_fTimeCountUp;

			// Scale pulse between 1 and 1.1 once per timer second, used only in the last 10
			// seconds.
			float		fAmt = (CMath.Sin( (fCurTime + 0.25f) * CMath.TwoPi ) + 1) * 0.05f;
			float		fScale = 1 + fAmt;

			int			iLevel = m_Game.GetGameData().GetCurrentLevel();
            SLevelInfo  li = gd.GetLevelInfo(iLevel);

			// Time used so far, limit minus (remaining minus added): limit 120, 40 remaining and
			// 10 added gives 90, and at or above par the timer switches to plain text colour.
			if( gd.GetLevelTimeLimit(iLevel) - (fCurTime - m_Game.GetLevelData().GetAddedTime()) >= li.fParTime )
			{
				textCol = ui.GetColour(EUIColour.PlainText);
			}

			iTime = (int)(System.Math.Ceiling( fCurTime ));


			CGameData.FormatTime( ref m_strbScore, fCurTime, false );
			fFontSize = 1;
			SVector		fontCol = textCol;

			// Fires once, since the threshold then drops to -1.
			if( fCurTime <= m_fTimeWarningTime )
			{
				TriggerPopup( EHUDMessage.TimeWarning );
				m_fTimeWarningTime = -1;
			}
			// Half-seconds left, rounded up: 9.7 seconds gives 20. Each drop at or below 20, the
			// last 10 seconds, ducks the music and plays tick or tock by parity; reaching 0 sounds
			// the alarm and locks the exit once.
			int iTicks = (int)(System.Math.Ceiling( fCurTime*2 ));
			if( iTicks <= 20 &&	iTicks < m_iPrevTicks )
			{
				CGameSounds.DuckMusic( 0.65f, 0.55f );
				if( !m_bHurryUpDone )
				{
					TriggerPopup( EHUDMessage.HurryUp );
					m_bHurryUpDone = true;
				}
				if( iTicks == 0 )
				{
					CGameSounds.Play( EGameSound.Alarm, 1, 1 );
					m_Game.GetEntityManager().GetExit().Lock();
				}
				else
				{
					if( (iTicks&1) > 0 )
					{
						CGameSounds.Play( EGameSound.Tock, 1, 1 );
					}
					else
					{
						CGameSounds.Play( EGameSound.Tick, 1, 1 );
					}
				}
			}
			m_iPrevTicks = iTicks;

			// At 10 displayed seconds or fewer the timer pulses in size and turns the warning
			// colour.
			if( !(iTime > 10) )
			{
				fFontSize *= fScale;
				fontCol = ui.GetColour(EUIColour.HUDWarning);
			}

			if( m_fTimeCountUpPulse > 0 )
			{
				fFontSize *= (1f + m_fTimeCountUpPulse * LevelIntroFadeoutTime);
				fontCol = fontCol.Lerp( ui.GetColour(EUIColour.HUDText_Fruit), m_fTimeCountUpPulse );
			}
			xform.Set( 0,  1, 1, fLX, fY, 0, null );
			rb.DrawSprite( xform, m_aElementSprites[2], col, 0 );
			font.RenderString( m_strbScore, fLX, fY, fFontSize * 41, 17, ref fontCol, Single.MaxValue );

			//
			// Acorns/fruit counter
			//
			bool		bCollectingFruit = ld.GetCollectedFruit() > 0 || ld.GetTotalAcorns() == 0;

			int			iCollected, iTotal;

			if( bCollectingFruit )
			{
				textCol = ui.GetColour(EUIColour.HUDText_Fruit);
				iCollected = ld.GetCollectedFruit();
				iTotal = ld.GetTotalFruit();
			}
			else
			{
				textCol = ui.GetColour(EUIColour.HUDText);
				iCollected = ld.GetCollectedAcorns();
				iTotal = ld.GetTotalAcorns();
			}

			// Any change, including the switch to fruit mode, restarts the pulse.
			if( iCollected != m_iPrevAcorns )
			{
				m_iPrevAcorns = iCollected;
				m_fAcornPulse = 1;
			}

			xform.Set( 0,  1, 1, fRX, fY, 0, null );
			rb.DrawSprite( xform, m_aElementSprites[bCollectingFruit?5:3], col, 0 );

			// sin(pulse * pi) grows the digits to 1.15 times at mid-pulse and back to 1.
			fScale = 1.0f + CMath.Sin( m_fAcornPulse*CMath.Pi ) * 0.15f;

			if( iCollected >= iTotal )
			{
				xform.Set( 0,  1, 1, fRX+77.5f, fY, 0, null );
				rb.DrawSprite( xform, m_aElementSprites[7], col, 0 );
				textCol = ui.GetColour(EUIColour.HUDText_Success);
			}
			m_strbScore.Clear();
			m_strbScore.AppendNumber( iCollected );

			m_strbScore2.Clear();
			m_strbScore2.Append( "/" );
			m_strbScore2.AppendNumber( iTotal );

    		float	    fSlashesSize = 41;
            float       fNumSize = fSlashesSize*fScale;
            float		fSmallSize = fNumSize*0.8f;

			// The count and the smaller "/total" sit either side of fRX, each offset by half their
			// combined width.
			float fStrLen = font.GetStringLength( m_strbScore, fNumSize );
			float fStrLen2 = font.GetStringLength( m_strbScore2, fSmallSize );

			float fTotalSize = (fStrLen+fStrLen2) * 0.5f;

			font.RenderString( m_strbScore, fRX-fTotalSize, fY, fSlashesSize*fScale, 16, ref textCol, Single.MaxValue );
			font.RenderString( m_strbScore2, fRX+fTotalSize+1, fY+3, 41*0.8f*fScale, 18, ref textCol, Single.MaxValue );

			textCol = ui.GetColour(EUIColour.HUDText);


			// The baby squirrel row sits 85 units below and is drawn only when the level has any.
			fY += 85;

			iTotal = ld.GetTotalBabySquirrels();
			if( iTotal > 0 )
			{
				iCollected = ld.GetCollectedBabySquirrels();


				// Unlike the acorn counter, only an increase pulses here.
				if( iCollected > m_iPrevBabySquirrels )
				{
					m_iPrevBabySquirrels = iCollected;
					m_fBabySquirrelPulse = 1;
				}


				xform.Set( 0,  1, 1, fRX, fY, 0, null );
				rb.DrawSprite( xform, m_aElementSprites[4], col, 0 );

				fScale = 1.0f + CMath.Sin( m_fBabySquirrelPulse*CMath.Pi ) * 0.15f;

				if( iCollected >= iTotal )
				{
					xform.Set( 0,  1, 1, fRX+77.5f, fY, 0, null );
					rb.DrawSprite( xform, m_aElementSprites[7], col, 0 );
					textCol = ui.GetColour(EUIColour.HUDText_Success);
				}

				m_strbScore.Clear();
				m_strbScore.AppendNumber( iCollected );

				m_strbScore2.Clear();
				m_strbScore2.Append( "/" );
				m_strbScore2.AppendNumber( iTotal );

				fSlashesSize = 41;
				fNumSize = fSlashesSize*fScale;
				fSmallSize = fNumSize*0.8f;

				fStrLen = font.GetStringLength( m_strbScore, fNumSize );
				fStrLen2 = font.GetStringLength( m_strbScore2, fSmallSize );

				fTotalSize = (fStrLen+fStrLen2) * 0.5f;

				font.RenderString( m_strbScore, fRX-fTotalSize, fY, fSlashesSize*fScale, 16, ref textCol, Single.MaxValue );
				font.RenderString( m_strbScore2, fRX+fTotalSize+1, fY+3, 41*0.8f*fScale, 18, ref textCol, Single.MaxValue );
			}

			//
			// Boss bars
			//
			fLX = CRender.Get2DLeftX();
			fRX = CRender.Get2DRightX();
			fY2 = CRender.Get2DTopY();
			float fX2 = 165 + m_fXMargin*2,
				  fY3 = 70 +  m_fYMargin*2;
			// Corner touch areas are set every frame, on boss levels or not.
			m_aButtonRects[3].Set( fLX,    fY2, fLX+fX2, fY2+fY3 );
			m_aButtonRects[4].Set( fRX-fX2, fY2, fRX,    fY2+fY3 );
			if( m_Game.GetGameData().CurrentLevelIsBoss() )
			{

				fY = m_fYMargin + 35 - fOfs;

				// Aspect ratios above 1.45 get 8 bar segments, others 6; at 64 units each the bar
				// is 512 or 384 wide, centred.
				bool bSmall = CRender.GetVirtualWidth() / (float)CRender.GetVirtualHeight() > 1.45f;

				int   iSegments = bSmall ? 8 : 6;
				float fWidth    = 64;
				float fLX2 = CRender.Get2DCentreX() - (iSegments * fWidth)/2,
					  fRX2 = (iSegments * fWidth) + fLX2,
					  fX = fLX2;


				//
				// Back
				//
				xform.Set( 0,  1, 1, fLX2, fY, 0, null );
				rb.DrawSprite( xform, m_aElementSprites[8], col, 1 );

				for( int i = 0;  i < iSegments;  ++i )
				{
					xform.Set( 0,  1, 1, fX, fY, 0, null );
					rb.DrawSprite( xform, m_aElementSprites[9], col, 1 );
					fX += fWidth;
				}

				xform.Set( 0,  1, 1, fX, fY, 0, null );
				rb.DrawSprite( xform, m_aElementSprites[10], col, 1 );				



				//
				// Icons
				//
				CEntityManager   em = m_Game.GetEntityManager();

				float		playerProgress = 0;
				float		bossProgress = 0;

				// A missing player or boss counts as progress 0.
				if( em.GetPlayer() != null )
				{
					playerProgress = em.CalcBossRaceProgress( em.GetPlayer().GetPosition() );
				}
				if( em.GetBoss() != null )
				{
					bossProgress = em.CalcBossRaceProgress( em.GetBoss().GetPosition() );
				}

				// The boss reaching the end of the race locks the exit.
				if( bossProgress >= 1 )
				{
					em.GetExit().Lock();
				}

				//
				// Disgruntled squirrel icon
				//
				xform.Set( 0,  1, 1, CMath.Lerp(fLX2, fRX2, playerProgress), fY, 0.5f, null );
				rb.DrawSprite( xform, ui.GetIcon(6), col, 0 );

				//
				// Boss icon
				//
				xform.Set( 0,  1, 1, CMath.Lerp(fLX2, fRX2, bossProgress), fY, bossProgress>playerProgress ? 0.4f : 0.6f, null );
				rb.DrawSprite( xform, ui.GetIcon(4), col, 0 );
			}
		}

		protected void RenderLevelInfo()
		{
			CRenderBuffer	rb = CRender.Get2DRenderBuffer();
			CUI	ui = m_Game.GetUI();
			CFont	font = ui.GetFont();

			if( m_fLevelInfoTimer > 0 )
			{
				SVector	col = ui.GetColour(EUIColour.TitleText);
				SVector	col2 = ui.GetColour(EUIColour.PlainText);


				CXForm2D	xform = CXForm2D.GetTempInstance();

				float	fX = CRender.Get2DCentreX();
				float	fY = 210;
				float	fFade = 1;

				// Fade runs over the last 0.2 of the timer, 0.5 seconds at the 0.4 per second
				// decrease.
				if( m_fLevelInfoTimer < LevelIntroFadeoutTime )
				{
					float	fFrac = m_fLevelInfoTimer / LevelIntroFadeoutTime;
					fFade = fFrac;
				}

				xform.Set( 0, 1, 1, fX, fY, 0, null );
				CRender.Set2DXForm( xform );

				// The level name and info slide in from opposite sides, up to 800 units out.
				float	fPos = (1 - CMath.EaseIn(fFade)) * 800;
				font.RenderString( ui.GetGameData().GetCurrentLevelName(), fPos, -40, ui.GetFontSize(EUIFontSize.Normal), 17, ref col, Single.MaxValue );
				font.RenderString( ui.GetGameData().GetCurrentLevelInfoString(), -fPos, -0, ui.GetFontSize(EUIFontSize.Normal), 17, ref col2, Single.MaxValue );

				fPos = fFade;
				xform.Set( 0, fPos, fPos, fX, fY+230, 0, null );

				// The lower block scales with fFade but stays invisible until fFade passes 0.5,
				// then alpha runs 0 to 1.
				col2.fW = col.fW = CMath.Max( 0, fPos*2-1 );

				CRender.Set2DXForm( xform );

				String	status = null,
						collected = null,
						extra = null;

				fPos = 0;
				ui.GetGameData().GetLevelInfoStrings( ui.GetGameData().GetCurrentLevel(), ref status, ref collected, ref extra );
				font.RenderString( status, fPos, -40, ui.GetFontSize(EUIFontSize.Normal), 17, ref col, Single.MaxValue );
				font.RenderString( collected, -fPos, 0, ui.GetFontSize(EUIFontSize.Normal), 17, ref col2, Single.MaxValue );
				font.RenderString( extra, -fPos, 40, ui.GetFontSize(EUIFontSize.Normal), 17, ref col2, Single.MaxValue );

				CRender.Set2DXForm( null );

				float	fLeftMargin = CRender.Get2DLeftX(),
						fRightMargin = CRender.Get2DRightX(),
						fTopMargin = CRender.Get2DTopY(),
						fBottomMargin = CRender.Get2DBottomY();

				fRightMargin += 1;
				fBottomMargin += 1;

				// Black strips of 15 percent of screen height top and bottom shrink with the fade;
				// the bottom one uses a negative height to grow upward.
				float	fStripHeight = (fBottomMargin-fTopMargin) * 0.15f;

				fStripHeight *= CMath.SmoothStep( fFade );
				rb.DrawRect( null, fLeftMargin, fTopMargin, fRightMargin-fLeftMargin, fStripHeight, 0xff000000, -20 );
				rb.DrawRect( null, fLeftMargin, fBottomMargin, fRightMargin-fLeftMargin, -fStripHeight, 0xff000000, -20 );
			}
		}

		/// <summary>
		/// Picks which collectable kind the compass tracks, decides whether it shows, and turns
		/// m_vCompassDir toward the target as seen from a fixed point on screen.
		/// </summary>
		public void UpdateCompass( float fTimeStep )
		{
			CPlayerEntity	cPlayer = m_Game.GetEntityManager().GetPlayer();
			if( cPlayer == null )
			{
				return;
			}

			bool	bMoveSmoothly = true,
					bEnabled = true;

			SVector2D	vTargetPos;

            CLevelData  ld = m_Game.GetLevelData();
            int			iNewType = 0;

            // Priority: remaining baby squirrels give 2; with all acorns in, partly collected
            // fruit gives 1 and anything else 3; otherwise 0. The value is cast to EPlayerLookAt.
            if (ld.GetTotalBabySquirrels() > ld.GetCollectedBabySquirrels())
			{
				iNewType = 2;
			}
			// If the player has collected all the acorns
			else if ( ld.GetCollectedAcorns() >= ld.GetTotalAcorns() )
			{
				if ( ld.GetCollectedFruit() > 0 && ld.GetCollectedFruit() < ld.GetTotalFruit() )
				{
					iNewType = 1;
				}
				else
				{
					iNewType = 3;
				}
			}


			// Boss levels and an inactive player disable it; fDist then becomes MaxValue so only
			// the fade-out branch runs.
			if( m_Game.GetGameData().CurrentLevelIsBoss()
				||
				!cPlayer.IsActive() )
			{
				bEnabled = false;
			}



			SVector2D	vMin = CRender.GetTwoDeeMin(),
						vMax = CRender.GetTwoDeeMax();

			// Reference point halfway across and 55 percent of the way from max Y toward min Y.
			SVector2D	vHomePos = new SVector2D( (vMax.fX+vMin.fX)*0.5f,  (vMax.fY)*0.45f + (vMin.fY)*0.55f );


			// vDelta is the offset from player to target; vHomeDelta is the target seen from the
			// reference point.
			SVector2D	vDelta = cPlayer.GetClosestCollectableOfs( (EPlayerLookAt)(iNewType) ),
						vHomeDelta = vDelta + cPlayer.GetPosition() - vHomePos;


			float		fDist = vHomeDelta.Magnitude();

			vTargetPos = vDelta + cPlayer.GetPosition();



			if( !bEnabled )
			{
				fDist = Single.MaxValue;
			}




			//
			// Updating logic
			//


			float	fActivationRange;
			// Hysteresis: a hidden compass needs 550 units to appear, a visible one stays past
			// 400.
			if( m_fCompassAlpha <= 0 )	fActivationRange = 550;
			else						fActivationRange = 400;


			SVector2D	vTargetDiff = vTargetPos - m_vCompassTarget;
			float		fTargetDiffSqr = vTargetDiff.MagnitudeSquared();


			// Show or keep it when the target is far enough and either the kind is unchanged with
			// the target moved under 128 units, or the compass is hidden.
			if(  fDist > fActivationRange  &&  fDist < Single.MaxValue
				 &&  ((m_iCompassTargetType == iNewType && fTargetDiffSqr < 128*128)  ||  m_fCompassAlpha <= 0)  )
			{
				// Lock-on needs 0.25 seconds and restarts while the player moves faster than
				// PopupY.
				if( m_fCompassLockOn < 0.25f )
				{
					if( cPlayer.GetVelocity().Magnitude() > CHUD.PopupY )
					{
						m_fCompassLockOn = 0;
					}

					m_fCompassLockOn += fTimeStep;
				}
				else
				{
					// A new kind snaps the direction instead of easing and picks its icon.
					if( iNewType != m_iCompassTargetType )
					{
						bMoveSmoothly = false;
						m_iCompassTargetType = iNewType;

						if( iNewType == 0 )		m_iCompassSprite = 13;
						if( iNewType == 2 )		m_iCompassSprite = 14;
						if( iNewType == 3 )		m_iCompassSprite = 16;
						if( iNewType == 1 )		m_iCompassSprite = 15;
					}

					m_fCompassAlpha = Math.Min( 1, m_fCompassAlpha + fTimeStep*2 );

					m_vCompassTarget = vDelta + cPlayer.GetPosition();
				}
			}
			else
			{
				// Losing the condition resets lock-on and fades out over 0.5 seconds; when fully
				// hidden the kind is forgotten so the next showing snaps.
				m_fCompassLockOn = 0;
				m_fCompassAlpha = Math.Max( 0, m_fCompassAlpha - fTimeStep*2 );
				if( m_fCompassAlpha <= 0 )
					m_iCompassTargetType = -1;
			}



			// Aims at the stored target, which only updates after lock-on, not at the fresh one.
			SVector2D	vDirTo = m_vCompassTarget - vHomePos;
			vDirTo.Normalize();

			if( bMoveSmoothly )
			{
				// Easing rate runs from 0.5 to 3 per second with alignment, so a reversed target
				// turns slowest.
				float	fDirMatch = m_vCompassDir.Dot2( vDirTo );
				if( fDirMatch < 0 )		fDirMatch = 0;

				m_vCompassDir = m_vCompassDir.Lerp( vDirTo, fTimeStep * (0.5f + fDirMatch*2.5f) );
			}
			else
			{
				m_vCompassDir = vDirTo;
			}

			// Lerping two unit vectors gives a shorter one, so it is normalised again.
			m_vCompassDir.Normalize();
		}

		/// <summary>
		/// Inclusive bounds test against rectangles from the last Render; before any render only
		/// the point (0, 0) matches.
		/// </summary>
		public bool PointInButton( SVector2D vP, EHUDButton eButton )
		{
			return ( vP.fX >= m_aButtonRects[(int)eButton].fX0  &&  vP.fY >= m_aButtonRects[(int)eButton].fY0  &&
						vP.fX <= m_aButtonRects[(int)eButton].fX1  &&  vP.fY <= m_aButtonRects[(int)eButton].fY1 );
		}

		/// <summary>
		/// The head popup's timer runs 1 to 0; at zero the queue shifts left. The next popup starts
		/// on the following call, which sets the timer to 1, bursts particles if flagged, and plays
		/// a sound for the time warning.
		/// </summary>
		public void UpdatePopups( float fTimeStep )
		{
			if( m_fPopupTimer > 0 )
			{
				m_fPopupTimer -= fTimeStep / PopupDuration;
				if( m_fPopupTimer <= 0 )
				{
					m_fPopupTimer = 0;
					m_iPopupCount--;
					for( int i = 0;  i < m_iPopupCount;  i++ )
					{
						m_aPopups[i] = m_aPopups[i+1];
					}
				}
			}
			else
			{
				if( m_iPopupCount > 0 )
				{
					m_fPopupTimer = 1;
					if( s_aPopupMessages[(int)m_aPopups[0]].bSparkles )
					{
                        float fY = m_Game.GetGameData().CurrentLevelIsBoss() ? CHUD.PopupYBoss : CHUD.PopupY;
                        fY += m_fYMargin;
                        SVector2D pos = new SVector2D(CRender.Get2DCentreX(), fY);
						m_PopupParticles.SetPosition( pos );
						m_PopupParticles.Trigger();
					}
					if( m_aPopups[0] == EHUDMessage.TimeWarning )
					{
						CGameSounds.Play( EGameSound.TimeWarning, 1, 1 );
					}
				}
			}

			// Particles update every call so bursts finish after their popup ends.
			m_PopupParticles.Update( fTimeStep, 1 );
		}

		protected void RenderPopups()
		{
			CRenderBuffer	rb = CRender.Get2DRenderBuffer();

			if( m_fPopupTimer > 0 )
			{
				EHUDMessage	popup = m_aPopups[0];

				CUI	ui = m_Game.GetUI();
				CFont	font = ui.GetFont();
                SVector col = ui.GetColour(s_aPopupMessages[(int)popup].eColour);


				float	fX = CRender.Get2DCentreX();
                float fY = m_Game.GetGameData().CurrentLevelIsBoss() ? CHUD.PopupYBoss : CHUD.PopupY;
                fY += m_fYMargin;
				float	fFade = 1;

				// The first 15 percent (about 0.5 seconds) bounces in and the last 10 percent
				// (0.35 seconds) eases out.
				if( m_fPopupTimer > 1 - 0.15f )
				{
					float	fFrac = (1 - m_fPopupTimer) / 0.15f;
					fFade = CMath.BounceIn( fFrac );
				}

				if( m_fPopupTimer < 0.1f )
				{
					float	fFrac = m_fPopupTimer / 0.1f;
					fFade = CMath.EaseIn( fFrac );
				}

				CXForm2D	xform = CXForm2D.GetTempInstance();
				xform.Set( 0, fFade, fFade, fX, fY, 0, null );
				CRender.Set2DXForm( xform );

                //
                // Handle replacing strings
                //
                m_strbMsg.Clear();

                // Exit-closed text names remaining baby squirrels first, else remaining acorns,
                // with a separate string for exactly one.
                if( popup == EHUDMessage.ExitClosed )
                {
                    CLevelData levelData = m_Game.GetLevelData();
                    int morebabies = levelData.GetTotalBabySquirrels() - levelData.GetCollectedBabySquirrels();
                    int moreacorns = levelData.GetTotalAcorns() - levelData.GetCollectedAcorns();
                    if( morebabies > 0 )
                    {
                        if( morebabies != 1 )	m_strbMsg.StringBuilder.AppendFormat( CLocaliser.GetString( "HUD_POPUP_MOREBABIES" ), morebabies );
                        else					m_strbMsg.Append( CLocaliser.GetString( "HUD_POPUP_ONEMOREBABY" ) );
                    }
                    else
                    {
                        if( moreacorns != 1 )	m_strbMsg.StringBuilder.AppendFormat( CLocaliser.GetString( "HUD_POPUP_MOREACORNS" ), moreacorns );
                        else					m_strbMsg.Append( CLocaliser.GetString( "HUD_POPUP_ONEMOREACORN" ) );
                    }
                }
                else if( popup == EHUDMessage.TimeWarning )
                {
                    m_strbMsg.Append( m_strTimeWarning );
                }
                else
                {
                    m_strbMsg.Append( s_aPopupMessages[(int)popup].strText );
                }



                font.RenderString( m_strbMsg, 0, 0, ui.GetFontSize(EUIFontSize.Normal), 17, ref col, Single.MaxValue );
				CRender.Set2DXForm( null );
			}

			// Rendered even with no popup showing, so a burst can finish.
			m_PopupParticles.Render( rb );
		}

		/// <summary>
		/// Capacity counts the popup on screen; duplicates are queued, and overflow is dropped.
		/// </summary>
		public void TriggerPopup( EHUDMessage eMessage )
		{
			if( m_iPopupCount < MaxQueuedPopups )
				m_aPopups[m_iPopupCount++] = eMessage;
		}

		/// <summary>
		/// Calls add up, and all of it drains at 10 seconds per second in Update.
		/// </summary>
		public void AddTimeCountUp( float fSeconds )
		{
			m_fTimeCountUp += fSeconds;
		}

		public void SetInputType( bool bTouch, bool bKey )
		{
		}

		/// <summary>
		/// Must be called every frame a button is held, since Update clears the flags.
		/// </summary>
		public void SetButtonsPressed( bool bLeft, bool bRight, bool bJump )
		{
			m_bLeftArrowPressed = bLeft;
			m_bRightArrowPressed = bRight;
			m_bJumpArrowPressed = bJump;
		}

		public void FadeIn()
		{
			m_fFadeDir = 1;
		}

		public void FadeOut()
		{
			m_fFadeDir = -1;
		}

		/// <summary>
		/// Starts the 2.5 second intro card and holds the HUD fade until it ends.
		/// </summary>
		public void TriggerLevelInfo()
		{
			m_fLevelInfoTimer = 1.0f;
		}

		public bool IsInLevelIntro()
		{
			return m_fLevelInfoTimer > 0;
		}

		/// <summary>
		/// Jumps to the fade-out portion so the last 0.5 seconds still play; does nothing once
		/// fading or when not running.
		/// </summary>
		public void SkipLevelInfo()
		{
			if( m_fLevelInfoTimer > LevelIntroFadeoutTime )
			{
				m_fLevelInfoTimer = LevelIntroFadeoutTime;
			}
		}

	}
}
