/*
 * Drives an enemy that stays at its placed position and throws conkers on a timer. The constructor
 * derives the throw interval from the placed speed and staggers the first throw by the placed
 * phase. Each active Update resets the position to the base and dies on a KillJumpOn or KillInvuln
 * player collision. Otherwise it runs the throw cycle: it spawns a CConkerEntity beside itself,
 * plays a shove pulse, and calls Shove on that conker partway through. Render sways the head, body
 * and arms with time-based sines plus the shove amount.
 */
using Sce.PlayStation.Core;
using TwoDeePSM;

namespace MiraFen
{
	// -----------------------------------------------------------------------
	public class CConkerRaccoonEntity : CEntity
	{
		private static SSpriteFrame[] g_aConkerRaccoonFrames = new SSpriteFrame[] {
			new SSpriteFrame( 64,  0, 64, 84, 33, 82),	// body
			new SSpriteFrame(  0,  0, 64, 58, 25, 32),	// head
			new SSpriteFrame( 30, 96, 18, 24,  9,  1),	// throw arm
			new SSpriteFrame(  4, 96, 22, 24, 14, 12),	// other arm
			new SSpriteFrame( 86,100, 20,  8, 10,  4),	// eyes open
			new SSpriteFrame( 81,112, 30,  7, 14,  4)	// eyes closed
		};

		/// <summary>
		/// The root transform is offset by -32 in Y so the death spin pivots mid-body, and the body
		/// transform adds it back.
		/// </summary>
		private const float	g_fConkerRaccoonHalfHeight	= 32.0f;

		protected SVector2D	m_vBasePos;
		protected float		m_fDirection;
		protected CSpriteSet	m_xSprites;
		protected float		m_fXOfs;

		protected float		m_fShotTimer;
		protected float		m_fShotDelay;
		protected float		m_fShootAnim;
		protected float		m_fShove;

		protected CConkerEntity	m_pCurrentConker;

		public CConkerRaccoonEntity( CEntityManager mgr, CEntityInstanceData inst )
			:
			base( mgr, inst )
		{
			SetCollisionBounds( 24.0f, 24.0f, 68.0f, 0.0f );
			m_fVisCheckRadius = 64.0f;
			// For example, speed 3 exceeds 1.75 and 2.75 but not 3.75, which gives 3.00 s. Speeds
			// of 1.75 or less keep 4.5 s.
			float fSpeed = m_InstanceData.GetSpeed();
			m_fShotDelay = 4.5f;
			if( fSpeed > 1.75f ) m_fShotDelay = 3.75f;
			if( fSpeed > 2.75f ) m_fShotDelay = 3.00f;
			if( fSpeed > 3.75f ) m_fShotDelay = 2.25f;
			if( fSpeed > 4.75f ) m_fShotDelay = 1.50f;
			m_fShotTimer = m_fShotDelay;
			// The phase shortens the first wait; for example, a delay of 3 with phase 0.5 starts
			// the timer at 1.5 s.
			m_fShotTimer -= m_fShotDelay*m_InstanceData.GetPhase();
			m_fShootAnim = 0.0f;
			m_pCurrentConker = null;

			m_Enemy = new CEnemy();
		}

		override public void Init()
		{
			m_Enemy.Init( this );

			m_xSprites = new CSpriteSet();
			m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.EnemyRaccoon ), g_aConkerRaccoonFrames, 6 );
			m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? 1.0f : -1.0f;

			m_vBasePos = m_vPos;
			m_fXOfs = 0.0f;

			m_fShove = 0.0f;
		}
		override public bool Update( float fTimeStep )
		{
			if( !m_Enemy.InternalUpdate( fTimeStep ) )	return false;

			if( m_Enemy.GetState() == EnemyState.Active )
			{
				// The position is rebuilt from the base on every active frame, so the shove offset
				// never accumulates.
				m_vPos = m_vBasePos;

				// Collision
				EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest( this, true, true );
				if( eCollision == EPlayerEnemyCollision.KillJumpOn || eCollision == EPlayerEnemyCollision.KillInvuln)
				{
					m_Enemy.SetDead( false );
				}
				else
				{
					m_fShotTimer = CMath.Max( 0.0f, m_fShotTimer - fTimeStep );
					if( m_fShotTimer <= 0.0f )
					{
						// A conker is spawned only once the previous animation has finished, but
						// the timer restarts either way.
						if( m_fShootAnim <= 0.0f )
						{
							m_fShootAnim = 1.0f;

							// The conker is placed 30 units along the facing and 4 units along Y.
							// Its constructor calls Init itself.
							SVector2D vConkerPos = m_vBasePos + new SVector2D( m_fDirection * 30.0f, 4.0f );
							m_pCurrentConker = new CConkerEntity( m_Manager, vConkerPos );

						}
						m_fShotTimer = m_fShotDelay;
					}

					if( m_fShootAnim >= 0.0f )
					{
						float fOldAnimTimer = m_fShootAnim;
						// At 1.05 per second the animation lasts about 0.95 s, and it is clamped
						// at zero.
						m_fShootAnim = CMath.Max( 0.0f, m_fShootAnim - fTimeStep * 1.05f );

						if( m_pCurrentConker != null )
						{
							// A conker that died before its shove is dropped, so Shove is not
							// called on it.
							if( m_pCurrentConker.m_Enemy.IsDead() )
							{
								m_pCurrentConker = null;
							}
						}

						if( m_fShootAnim < 0.5f )
						{
							// A raised-cosine pulse over the final half of the animation gives a
							// shove of 0 at 0.5, 1 at 0.25 and 0 again at 0.
							m_fShove = 1.0f - (CMath.Cos( (m_fShootAnim/0.5f)*2.0f*CMath.Pi )+1.0f)*0.5f;
						}
						else m_fShove = 0.0f;

						// This fires once, on the frame the animation crosses 0.425 going down,
						// early in the shove pulse.
						if( m_fShootAnim < 0.425f && fOldAnimTimer >= 0.425f && m_pCurrentConker != null )
						{
							m_pCurrentConker.Shove( m_fDirection );
						}

						m_vPos.fX = m_vBasePos.fX + m_fDirection*m_fShove*30.0f;
					}

				}
			}

			return true;
		} // Update()
    
		override public void Render()
		{
			CRenderBuffer pSceneBuffer = m_Manager.GetSceneRenderBuffer(0);

			CXForm2D xBodyClimbXForm = CXForm2D.GetTempInstance();
			CXForm2D xBodyXForm = CXForm2D.GetTempInstance();
			CXForm2D xHeadXForm = CXForm2D.GetTempInstance();
			CXForm2D xArmUXForm = CXForm2D.GetTempInstance();
			CXForm2D xArmDXForm = CXForm2D.GetTempInstance();
			CXForm2D xEyesXForm = CXForm2D.GetTempInstance();

			bool bBlink = m_Enemy.m_xBlinker.Blink();

			float fHeadAng = CMath.Sin( GetAbsoluteTime() * 8.0f ) * 4.0f;
			// The head's drift is held at 0 while blinking.
			float fHeadOfs = bBlink ? 0.0f : CMath.Sin( GetAbsoluteTime() * 2.5f ) * 4.0f;
			float fAngle = CMath.Sin( GetAbsoluteTime() * 3.0f ) * 10.0f;
			float fSx = CMath.Sin( GetAbsoluteTime() * 4.0f ) * 0.045f;
			// Each unit of shove adds 0.07 to the squash. The body scales by 1+fSx on one axis and
			// 1-fSx on the other.
			fSx += m_fShove*0.07f;
			float fSy = 1.0f + fSx;
			float fSx2 = 1.0f - fSx;

			// transform
			xBodyClimbXForm.Set( m_Enemy.m_fDeathSpin, -m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY - g_fConkerRaccoonHalfHeight, 0.0f );
			xBodyXForm.Set( 0.0f, fSy, fSx2,  0.0f, g_fConkerRaccoonHalfHeight, 0.0f, xBodyClimbXForm );
			xHeadXForm.Set( fHeadAng, 1.0f, 1.0f,  26.0f, 10.0f, 0.0f, xBodyClimbXForm );

			xEyesXForm.Set( 0.0f, 1.0f, 1.0f,  (fHeadOfs-12.0f), -59.0f, 0.0f, xBodyXForm );
			// The arm anchors scale with fSx2 so they follow the squash. The shove adds up to 120
			// to the first arm's rotation and up to 75 to the second's.
			xArmUXForm.Set( m_fShove*120.0f, 1.0f, 1.0f, -22.0f - m_fShove*2.0f, g_fConkerRaccoonHalfHeight - fSx2*35.0f ,0.0f, xBodyClimbXForm );
			xArmDXForm.Set( -15.0f + fAngle*0.65f + m_fShove*75.0f, 1.0f, 1.0f, 12.0f - m_fShove*4.0f, g_fConkerRaccoonHalfHeight - fSx2*37.0f ,0.0f, xBodyClimbXForm );

			//-----------------------------------------------------------------------
			// Draw
			//-----------------------------------------------------------------------

			// Arm D
			pSceneBuffer.DrawSprite( xArmUXForm, m_xSprites.Get( (int)EConkerRaccoonSprite.Arm ), m_Enemy.m_uCol, 10.0f );
			// Head
			pSceneBuffer.DrawSprite( xHeadXForm, m_xSprites.Get( (int)EConkerRaccoonSprite.Tail ), m_Enemy.m_uCol, 10.0f );

			// Body
			pSceneBuffer.DrawSprite( xBodyXForm, m_xSprites.Get( (int)EConkerRaccoonSprite.Body ), m_Enemy.m_uCol, 10.0f );

			// Arm U
			pSceneBuffer.DrawSprite( xArmDXForm, m_xSprites.Get( (int)EConkerRaccoonSprite.Arm ), m_Enemy.m_uCol, 10.0f );

			// Eyes
			EConkerRaccoonSprite eSpr = bBlink ? EConkerRaccoonSprite.BlinkEyes : EConkerRaccoonSprite.Eyes;
			pSceneBuffer.DrawSprite( xEyesXForm, m_xSprites.Get( (int)eSpr ), m_Enemy.m_uCol, 10.0f );
			
		}
	}







} // namespace

// *** EOF ***
