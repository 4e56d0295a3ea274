/*
 * Level exit that opens once the collected acorns and baby squirrels reach the level totals. It
 * draws a door sprite and, while its effect is active, a rotating swirl and a ring of spiralling
 * star sprites. Update handles the closed-exit popup hint, the opening test, the player's exit
 * animation and star motion; Render only draws that state. Lock fades the effect out and closes
 * the exit again.
 */
using TwoDeePSM;
using MiraFen;

namespace MiraFen
{
	public class CExitEntity:CEntity
	{		
		/// <summary>
		/// State of one star. fLife runs from 1 down to 0 and sets both the star's orbit radius and
		/// its brightness.
		/// </summary>
		public struct SExitStar
		{
			public float fLife;
			public float fDecay;
			public float fScale;
			public float fAngle;
			public float fRotVel;
			public float fOffset;
			public int iFrame;
			public uint uCol;
			public SVector2D vPos;
		}
		
		protected const int NumExitStars = 20;
		
		protected CSpriteSheet m_Sprites;
		protected CSpriteDef m_SwirlSprite;
		
		protected bool m_bOpen;
		protected bool m_bExitEffect;
		protected float m_fExitEffectFade;
		protected float m_fPlayerExitAnim;
		protected bool m_bLocked;
		
		protected bool m_bPopupDone;
		
		protected SExitStar[] m_aStars;
		
		public CExitEntity( CEntityManager mgr, CEntityInstanceData inst )
				: base( mgr, inst )
		{
			m_Sprites = new CSpriteSheet();
			m_Sprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.Exit ), 2, 128, 128, 64, 122 );

			SetCollisionBounds( 4, 4, 16, 0 );
			
			m_SwirlSprite = new CSpriteDef();
			m_SwirlSprite.Init( m_Manager.GetEntityMaterial( EEntityTexture.ExitSwirl ), 0, 0, 128, 128, 64, 64 );

			// Only the constructor zeroes the fade; Init leaves it as it was.
			m_fExitEffectFade = 0;
		}
		
		public override void Init()
		{
			m_bOpen = false;
			m_bExitEffect = false;
			m_bLocked = false;
			// Starts true, so the closed-exit popup can only fire after the player has first been
			// more than 450 units away.
			m_bPopupDone = true;
			m_fPlayerExitAnim = 0.0f;
			
			m_aStars = new SExitStar[NumExitStars];
			for( int i=0; i<NumExitStars; ++i )
			{
				RespawnStar( i );
				// A random starting life staggers the stars so they do not all respawn together.
				m_aStars[i].fLife = CMath.RandomFloat();
			}
		}
		
		public override bool  Update( float fTimeStep )
		{
			// Popup message if we reach exit without any acorns
			if( !m_bOpen && !m_bLocked )
			{
				// exit pos - player pos
				SVector2D v = m_Manager.GetPlayer().GetPosition();

                v -= m_vPos;
                // Squared distance, compared against the squared thresholds below.
                float fDist = v.MagnitudeSquared();

                const float OPENING_POPUP_DIST = 80.0f;
                const float RESET_POPUP_DIST = 450.0f;

                // button pressing done in HUD.cs, this is a one shot popup
                if ( fDist < OPENING_POPUP_DIST*OPENING_POPUP_DIST && m_bPopupDone == false )
                {
                    m_Manager.GetHUD().TriggerPopup( EHUDMessage.ExitClosed );
                    m_bPopupDone = true;
                }
                // reset trigger
                if ( fDist > RESET_POPUP_DIST*RESET_POPUP_DIST )
                {
                    m_bPopupDone = false;
                }
                
			}
			
			// Open if we collected all the collectables during a timed level
			if( !m_bOpen && !m_bLocked )
			{
				CLevelData Lvl = m_Manager.GetLevelData();
				if( Lvl.GetCollectedAcorns() >= Lvl.GetTotalAcorns() 
				    	&& Lvl.GetCollectedBabySquirrels() >= Lvl.GetTotalBabySquirrels() )
				{
					// A level with no acorns opens on its first update without the sound.
					if( Lvl.GetCollectedAcorns() > 0 )
					{
						CGameSounds.Play( EGameSound.ExitOpen );
					}
					
					m_bOpen = true;
					m_bExitEffect = true;
				}
			}
			
			else
			{
				// This branch runs when the exit is open or locked, turning the player toward it.
				m_Manager.GetPlayer().LookAtTarget( m_vPos, EPlayerLookAt.Exit );
			}
			
			if( m_Manager.GetPlayer().IsExiting() )
			{
				
				float fLastExitAnim = m_fPlayerExitAnim;
				
				// Rises by 0.8 per time unit and reaches 1 after 1.25 units. ExitShut plays only
				// on the step that crosses 1.
				m_fPlayerExitAnim = CMath.Min( 1.0f, m_fPlayerExitAnim + fTimeStep * 0.8f );
				
				//if exit is finished
				if ( m_fPlayerExitAnim >= 1.0f && fLastExitAnim < 1.0f )
				{
					CGameSounds.Play( EGameSound.ExitShut );
				}
			}
			
			if( m_bExitEffect )
			{
				if( !m_bLocked )
				{
					// Fades in at 3 per time unit. When locked it fades out at the same rate, then
					// closes the exit once it reaches 0.
					m_fExitEffectFade = CMath.Min( 1.0f, m_fExitEffectFade + ( fTimeStep * 3.0f ) );
				}
				else
				{
					m_fExitEffectFade = CMath.Min( 1.0f, m_fExitEffectFade - ( fTimeStep * 3.0f ) );
					
					if( m_fExitEffectFade <= 0.0f )
					{
						m_fExitEffectFade = 0.0f;
						m_bExitEffect = false;
						m_bOpen = false;
					}
				}

				// Equals 1 before the player exits and 0 once the exit animation completes, which
				// pulls every star onto the 32-unit inner radius.
				float fStarSeparation = CMath.SmoothStep( 1.0f - m_fPlayerExitAnim );
				
				for( int i=0; i<NumExitStars; ++i )
				{
					m_aStars[i].fLife -= fTimeStep * m_aStars[i].fDecay;
					if( m_aStars[i].fLife <= 0.0f )
					{
						RespawnStar( i );
					}
					
					
					// The radius shrinks from 128 at fLife 1 to 32 at fLife 0 while the angle
					// sweeps 1.25 pi, so each star spirals in around a point 45 units above the
					// exit.
					float dist = 32.0f + ( m_aStars[i].fLife * 96.0f * fStarSeparation );
					float Angle = m_aStars[i].fOffset + ( m_aStars[i].fLife * CMath.Pi * 1.25f );
					m_aStars[i].vPos.fX = m_vPos.fX + ( CMath.Sin(Angle) * dist );
					m_aStars[i].vPos.fY = m_vPos.fY - 45.0f + ( CMath.Cos(Angle) * dist );
					
					m_aStars[i].fAngle += m_aStars[i].fRotVel * fTimeStep;
					
					// The sine of fLife*pi makes a star invisible at spawn and at death, and
					// brightest halfway through.
					float fAlpha = fStarSeparation * m_fExitEffectFade * CMath.Sin( m_aStars[i].fLife * CMath.Pi );
					
					m_aStars[i].uCol = CRender.RGBA( fAlpha, fAlpha, fAlpha, fAlpha * 0.8f );
				}
			}
			
			return true;
		}
		
		public override void Render()
		{
            CXForm2D xForm = CXForm2D.GetTempInstance();

            xForm.Set(0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY, 0.0f);
			
			CRenderBuffer Buf = m_Manager.GetSceneRenderBuffer(0);
			CRenderBuffer Buf2 = m_Manager.GetSceneRenderBuffer(1);
			// Frame 1 is drawn while the exit is open until the player's exit animation finishes;
			// frame 0 otherwise.
			int Frame = ( m_bOpen && m_fPlayerExitAnim < 1.0f )?1:0;
			
			Buf.DrawSprite( xForm, m_Sprites, Frame, 0xFFFFFFFF, 18 );
			
			if( m_bExitEffect )
			{
				// Swirl alpha follows the effect fade and drops to 0 as the player's exit
				// animation completes.
				SVector Col = new SVector( 0.35f, 0.35f, 0.425f, m_fExitEffectFade * ( 1.0f - m_fPlayerExitAnim ) );
				uint uCol = Col.ToARGB();
				
				float fEffectAngle = 60.0f * m_Manager.GetAbsoluteTime();
				
				// The swirl scale grows from 1.65 to 2.4 as the player exits.
				float fEffectScale = 1.65f + ( m_fPlayerExitAnim * 0.75f );
				
				xForm.Set(
					fEffectAngle,
					fEffectScale,fEffectScale,
					m_vPos.fX,m_vPos.fY - 45.0f, 0.0f );

                Buf2.DrawSprite(xForm, m_SwirlSprite, uCol, -4.0f);
				
				CSpriteSheet Spr = m_Manager.GetParticleSprites();
				for( int i=0; i<NumExitStars; ++i )
				{
                    xForm.Set(m_aStars[i].fAngle, m_aStars[i].fScale, m_aStars[i].fScale, m_aStars[i].vPos.fX, m_aStars[i].vPos.fY, 0.0f);

                    Buf2.DrawSprite(xForm, Spr, m_aStars[i].iFrame, m_aStars[i].uCol, -5.0f);
				}
			}
		}
		
		protected void RespawnStar( int i )
		{
			m_aStars[i].fLife = 1.0f;
			// Decay is 0.15–0.25 per time unit for RandomFloat in 0–1, so a star lives about 4 to
			// 6.7 units.
			m_aStars[i].fDecay = 0.25f - ( CMath.RandomFloat() * 0.1f );
			m_aStars[i].fOffset = CMath.RandomFloat() * CMath.TwoPi;
			// Spin rate lies between -40 and 0, in the same angle units as fAngle, which starts in
			// 0–360.
			m_aStars[i].fRotVel = -40.0f + ( CMath.RandomFloat() * 40.0f );
			m_aStars[i].fAngle = CMath.RandomFloat() * 360.0f;
			
			m_aStars[i].iFrame = 5;
			
			m_aStars[i].fScale = 0.25f + ( CMath.RandomFloat() * 0.25f );
			
			m_aStars[i].uCol = 0xFFFFFFFF;
		}
		
		public bool IsOpen()
		{
			return m_bOpen;
		}
		
		/// <summary>
		/// Once locked, Update skips the popup and opening checks and fades any active effect out.
		/// </summary>
		public void Lock()
		{
			m_bLocked = true;
		}
	}
}
