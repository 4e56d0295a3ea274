/*
 * Runs a conker projectile that is built from a position with no instance data and initialises
 * itself in its constructor. Until Shove is called it follows a scripted spawn curve; Shove then
 * turns on ground-enemy physics and gives it a launch velocity. Once moving, it destroys itself
 * together with the first other active enemy it touches (BabySquirrel types excepted). It also
 * breaks on a KillJumpOn or KillInvuln player collision, or when turns push its turn count past
 * one. Render draws a rolling shell while alive and two fading halves flying apart once dead.
 */
using TwoDeePSM;
using Sce.PlayStation.Core;

namespace MiraFen
{
	// -----------------------------------------------------------------------
	public class CConkerEntity : CGroundEnemyEntity
	{
		private static SSpriteFrame[] g_aConkerFrames = new SSpriteFrame[] {
			new SSpriteFrame( 0, 0, 60, 64, 30, 32),	// body
			new SSpriteFrame( 103, 0, 25, 25, 12, 12),	// eyes open
			new SSpriteFrame( 0, 64, 38, 64, 28, 32),	// l eyebrow
			new SSpriteFrame( 38, 64, 36, 64, 12, 32),	// r eyebrow
			new SSpriteFrame( 75, 71, 42, 42, 21, 21)	// eyes closed
		};

		protected CSpriteSet		m_xSprites;

		protected bool m_bPhysicsEnabled;
		protected float m_fSpawnAnim;

		protected SVector2D m_vBasePos;
		protected int m_iTurnCount;
		protected float m_fSepAngle;
		protected float m_fSpawnerSafetyTimer;

		protected CParticleEmitter m_pDustParticles;

		/// <summary>
		/// Init is called here, so the entity is ready when the constructor returns.
		/// </summary>
		public CConkerEntity( CEntityManager mgr, SVector2D vPos ) : base(mgr, null)
		{
			m_fVisCheckRadius = 64.0f;
			m_fJumpVelocity = 0.0f;
			m_fSpeed = 1.0f;
			m_fSpeedScale = 200.0f;
			m_vSensorOfs = new SVector2D( 14.0f, -10.0f );

			m_vPos = vPos;
			m_iTurnCount = 0;
			// Maps the random value onto a range of 140 degrees centred on zero; for example, 0.25
			// gives -35. The result tilts and aims the halves in the death animation.
			m_fSepAngle = CMath.RandomFloat() * 140.0f - 70.0f;
			m_fSpawnerSafetyTimer = 0.25f;
			m_fMaxSpeed = 1100.0f;

            Init();
		}


		override public void Init()
		{
			m_Enemy.Init( this );
			
			base.Init();

			m_xSprites = new CSpriteSet();
			m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.Conker ), g_aConkerFrames, 5 );

            m_fDirection = -1.0f;

			m_bPhysicsEnabled = false;
			m_fSpawnAnim = 1.0f;

			// The base position is recorded before the 42-unit Y offset. The spawn curve in Update
			// starts at that offset and ends on m_vBasePos.
			m_vBasePos = m_vPos;
			m_vPos.fY += 42.0f;

			m_bUseCommandTiles = false;

			m_pDustParticles = new CParticleEmitter( m_Manager, m_Manager.GetParticleDef( EParticleDef.LandingDust ), m_vPos );

			SetCollisionBounds( 16.0f, 16.0f, 34.0f, 0.0f );
		}
		/// <summary>
		/// Switches Update from the spawn curve to the ground-enemy physics, with this facing and a
		/// Y velocity of -300.
		/// </summary>
		public void Shove( float fDir ) {
			m_fDirection = fDir;
			m_bPhysicsEnabled = true;
			m_vVel.fY = -300.0f;
		}
		override public bool Update( float fTimeStep ) {

			// Read before base.Update changes the velocity, so the sign test below detects a
			// horizontal reversal during this step.
			float fLastVx = m_vVel.fX;

			// A non-positive step returns before the enemy helper or the dust emitter advance.
			if( fTimeStep <= 0.0f ) return true; // paused

			if( !m_Enemy.InternalUpdate( fTimeStep ) )	return false;

			if( m_Enemy.GetState() == EnemyState.Active ) { 

				bool bDestroy = false;

				if( m_bPhysicsEnabled ) {
					base.Update( fTimeStep );

					// Enemy hits are ignored for the first 0.25 s of physics time.
					if(m_fSpawnerSafetyTimer>0.0f) {
						m_fSpawnerSafetyTimer-=fTimeStep;
					}
					else {
						// Enemy collision
						int iNumActive = CEnemy.GetNumActiveEnemies();
						// The scan stops after the first kill. Touching a BabySquirrel neither
						// kills it nor breaks the conker.
						for( int i=0; (i<iNumActive)&&(!bDestroy); i++ ) {
							CEnemy pEn = CEnemy.GetActiveEnemy(i);
							CEntity pEnt = pEn.GetEntity();
							if( pEnt == this ) continue;
							if( CollisionTest(pEnt) == true ) {
								if(pEn.GetEntity().GetTypeID() != EEntityTypeID.BabySquirrel) {
									bDestroy = true;
									pEn.SetDead(false);
								}
							}
						}
					}
				}
				// Spawn
				else {
					// Progress falls from 1 to 0 over 0.5 s. At 1 the Y position is base+42, at
					// 0.5 it is base+21-56 = base-35, and at 0 it is the base, so the conker
					// overshoots and settles.
					m_fSpawnAnim = CMath.Max( 0.0f, m_fSpawnAnim - fTimeStep * 2.0f );
					m_vPos.fY = m_vBasePos.fY + m_fSpawnAnim * 42.0f - CMath.Sin( m_fSpawnAnim*CMath.Pi ) * 56.0f;
				}


				// Player collision
				EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest( this, false, true );
				if( eCollision == EPlayerEnemyCollision.KillJumpOn || eCollision == EPlayerEnemyCollision.KillInvuln)
				{
					bDestroy = true;
				}


				if( m_bOnGround )
				{
					// Opposite signs of the old and new X velocity count as a turn while grounded.
					// A second turn breaks the conker, and any airborne frame resets the count.
					if( m_vVel.fX*fLastVx < 0.0f )
					{
						m_iTurnCount++;
						if( m_iTurnCount > 1 ) {
							bDestroy = true;
						}
					}
				}
				else
				{
					m_iTurnCount = 0;
				}
				// This tile bumps the same counter, so once it has counted, a single grounded turn
				// is enough to break the conker.
				if( m_iCommandTile == 21 )
				{
					m_iTurnCount++;
				}

				if( bDestroy )
				{
					m_Enemy.SetDead( false );
				}

				if( m_bOnGround && m_fTimeAirborne > 0.1f )
				{
					m_pDustParticles.SetPosition( m_vPos );
					m_pDustParticles.Trigger();
				}
			}

			m_pDustParticles.Update( fTimeStep, 1.0f );

			return true;
		} // Update()
    
		override public void Render() {
			CRenderBuffer pSceneBuffer = m_Manager.GetSceneRenderBuffer(0);

			if( !m_Enemy.IsDead() )
			{
				CXForm2D xWalkRoot = CXForm2D.GetTempInstance();
				CXForm2D xBodyXForm = CXForm2D.GetTempInstance();
				CXForm2D xEyeBrowXForm = CXForm2D.GetTempInstance();
				// The shell's rotation follows X at 1.7 per unit, so it appears to roll as it
				// moves.
				float fOfs = m_vPos.fX * 1.7f;

				// transform
				xWalkRoot.Set( 0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY - 20.0f, 0.0f );
				xBodyXForm.Set( fOfs, 1.0f, 1.0f,  0.0f, 0.0f, 0.0f, xWalkRoot );
				xEyeBrowXForm.Set( 0.0f, 1.0f, 1.0f, -8.0f, -8.0f, 0.0f, xWalkRoot );


				// Body
				pSceneBuffer.DrawSprite( xBodyXForm, m_xSprites.Get( (int)EConkerSprite.Shell ), m_Enemy.m_uCol, 10.0f );


				// Eyes
				pSceneBuffer.DrawSprite( xEyeBrowXForm, m_xSprites.Get( (int)EConkerSprite.ShellHighlight ), m_Enemy.m_uCol, 10.0f );
			}
			else
			{
				SVector2D vSep = new SVector2D( -CMath.Cos( CMath.DegToRad( m_fSepAngle ) ), -CMath.Sin( CMath.DegToRad( m_fSepAngle ) ) );

				// Alpha rises from 0 at a state timer of 0.4 to 1 at 0.9; for example, 0.65 gives
				// 0.5. The same value is used for all four channels.
				float fA = CMath.Clamp( (m_Enemy.m_fStateTimer + 0.1f) * 2.0f - 1.0f, 0.0f, 1.0f );
				uint uColor = CRender.RGBA( fA, fA, fA, fA );

				CXForm2D xWalkRoot = CXForm2D.GetTempInstance();
				CXForm2D xBodyUXForm = CXForm2D.GetTempInstance();
				CXForm2D xBodyDXForm = CXForm2D.GetTempInstance();
				CXForm2D xRootXForm = CXForm2D.GetTempInstance();

				xWalkRoot.Set( 0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY - 20.0f, 0.0f );

				xRootXForm.Set( m_Enemy.m_fDeathSpin * 0.3f + m_fSepAngle, 1.0f, 1.0f,  0.0f, 0.0f, 0.0f, xWalkRoot );
				pSceneBuffer.DrawSprite( xRootXForm, m_xSprites.Get( (int)EConkerSprite.Conker ), uColor, 10.0f );

				// The halves move in opposite directions along the split angle, 175 units each at
				// a state timer of 0 and not at all at 1.
				vSep *= ( 1.0f - m_Enemy.m_fStateTimer ) * 175.0f;

				xBodyUXForm.Set( -m_Enemy.m_fDeathSpin * 0.3f + m_fSepAngle, 1.0f, 1.0f,  vSep.fX, vSep.fY, 0.0f, xWalkRoot );
				pSceneBuffer.DrawSprite( xBodyUXForm, m_xSprites.Get( (int)EConkerSprite.ShellHalfL ), uColor, 10.0f );

				xBodyDXForm.Set( m_Enemy.m_fDeathSpin * 0.2f + m_fSepAngle, 1.0f, 1.0f,  -vSep.fX, -vSep.fY, 0.0f, xWalkRoot );
				pSceneBuffer.DrawSprite( xBodyDXForm, m_xSprites.Get( (int)EConkerSprite.ShellHalfR ), uColor, 10.0f );
			}

			// Particles
			m_pDustParticles.Render( pSceneBuffer );
		}

	} // class CConkerEntity
}
