/*
 * Provides shared motion for walking entities: while the enemy state is Active, Update sets
 * horizontal speed from the facing direction, applies gravity and an optional speed cap, then
 * hands a target position to DoTileCollisions. It then turns on wall hits, tracks ground contact
 * and airtime, reacts to special command tiles found by a forward sensor, and updates squash,
 * stretch and walk-cycle values that subclasses read when rendering. Subclasses tune jump
 * velocity, speed and sensor offset and drive m_Enemy, which is created here.
 */
using TwoDeePSM;
using Sce.PlayStation.Core;

namespace MiraFen{
	/////////////////////////////////////////////////////////////////////
	// CGroundEnemyEntity
	public class CGroundEnemyEntity : CPhysicalEntity{
		/// <summary>
		/// Either +1 or -1. Horizontal velocity is direction × m_fSpeed × m_fSpeedScale, so speed 1
		/// moves at 150 units/s.
		/// </summary>
		protected float m_fDirection;
		protected float m_fSpeedScale;
		protected float m_fSpeed;
		/// <summary>
		/// Any value at or below zero (default -1) leaves velocity uncapped.
		/// </summary>
		protected float m_fMaxSpeed;

		protected float m_fGravity;
		/// <summary>
		/// Set to 1 on each jump and decays at 1.3 per second, and wall collisions do not reverse
		/// direction while it is positive.
		/// </summary>
		protected float m_fJumpTimer;
		protected float m_fJumpDelay;
		protected float m_fJumpVelocity;
		protected float m_fTimeAirborne;

		protected float m_fWalkCycle;
		protected float m_fWalkCycleBlend;

		protected float m_fBodyStretch;
		protected float m_fBodyStretchVel;

		protected int m_iTileX;
		protected int m_iTileY;
		/// <summary>
		/// Set to -1 each grounded frame unless the sensor just entered a command tile, in which
		/// case it holds that tile id for that frame only.
		/// </summary>
		protected int m_iCommandTile;

		protected bool m_bUseCommandTiles;

		/// <summary>
		/// Sensor point ahead of the entity: X is mirrored by direction, Y is added as is (negative
		/// is upward).
		/// </summary>
		protected SVector2D m_vSensorOfs;
		/// <summary>
		/// Cooldown in seconds after a turn-around tile, counted down only while grounded.
		/// </summary>
		protected float m_fDontTurnAround;

		public CGroundEnemyEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst ){
			m_fDirection = 1.0f;
			m_fSpeedScale = 150.0f;
            m_fSpeed = 1.0f;
			m_fGravity = 1500.0f;
			m_fJumpTimer = 0.0f;
			m_fJumpDelay = 0.0f;
			m_fJumpVelocity = -600.0f;
			m_fWalkCycle = 0.0f;
			m_fWalkCycleBlend = 1.0f;
            m_fBodyStretch = 0.0f;
            m_fBodyStretchVel = 0.0f;
			m_fTimeAirborne = 0.0f;
			m_fDontTurnAround = 0.0f;

            
			m_iTileX = 0;
			m_iTileY = 0;

			m_vSensorOfs = new SVector2D( 24,-20 );
			m_bUseCommandTiles = true;
			m_iCommandTile = -1;
			m_fMaxSpeed = -1.0f;

			m_Enemy = new CEnemy();
		}

        public override void Init()
        {
            m_vPos.fY -= 4;
        }

		//////////////////////////////////////////////////////////////
		// Update
		public override bool Update( float fTimeStep ){
            // The base update always runs, and the motion below is skipped entirely unless the
            // enemy state is Active.
            base.Update(fTimeStep);

			if( m_Enemy.GetState()==EnemyState.Active ){
				m_vVel.fX = m_fDirection*m_fSpeed*m_fSpeedScale;
				m_vVel.fY += m_fGravity*fTimeStep;

				//cap velocity
				SVector2D v = m_vVel;
				float fMag = m_vVel.Magnitude();
				// The cap applies only to the step used for the target position when both the
				// magnitude and m_fMaxSpeed are positive.
				if( fMag>0 && m_fMaxSpeed>0 ){
					if( fMag>m_fMaxSpeed ) fMag = m_fMaxSpeed;
					v.Normalize();
					v*=fMag;
				}

				m_vTargetPos = m_vPos;
				// DoTileCollisions resolves movement from m_vPos toward this target and sets the
				// side, top and bottom collision flags read below.
				m_vTargetPos = m_vPos+v*fTimeStep;

				DoTileCollisions( fTimeStep );

				//turn around when colliding with wall
				if( (m_bRightCollision || m_bLeftCollision) && m_fJumpTimer<=0.0f )
				{
					m_fDirection = -m_fDirection;
				}

				// Airtime is cleared using last frame's ground flag before it is refreshed, so on
				// the landing frame m_fTimeAirborne still holds the full airtime for subclasses.
				if( m_bOnGround ) m_fTimeAirborne = 0;
				m_bOnGround = m_bBottomCollision;

				if( m_bOnGround ){
					 // Only downward velocity is cancelled on the ground, so a jump velocity set
					 // this frame survives.
					 if( m_vVel.fY>0 ) m_vVel.fY = 0;
				}
				if( m_bTopCollision && m_vVel.fY<0 ){
					m_vVel.fY = 0;
				}
				
				if( !m_bOnGround ) m_fTimeAirborne += fTimeStep;

				if( m_fJumpTimer>0 ){
					m_fJumpTimer = CMath.Max(0.0f,m_fJumpTimer-fTimeStep*1.3f);
				}

				UpdateCommandTiles();

				UpdateAnimation( fTimeStep );
			}

			return true;
		}


		/////////////////////////////////////////////////
		// UpdateCommandTiles
		protected void UpdateCommandTiles(){
			if( m_bOnGround ){
				SVector2D vCheck = m_vPos;
				vCheck.fX+=m_fDirection*m_vSensorOfs.fX;
				vCheck.fY+=m_vSensorOfs.fY;

				CTileMap mp = m_Manager.GetMap();

				int iTileX = 0, iTileY = 0;
				mp.GetTileCoords(ref iTileX, ref iTileY, vCheck);

				if( m_fDontTurnAround > 0 ){
					// Uses CBase.GetTimeStep rather than the Update step passed in.
					m_fDontTurnAround = CMath.Max(m_fDontTurnAround-CBase.GetTimeStep(),0.0f);
				}

				m_iCommandTile = -1;

				// Tiles act only when the sensor crosses into a different tile, so lingering over
				// one command tile triggers it once.
				if( iTileX!=m_iTileX || iTileY!=m_iTileY ){
					m_iTileX = iTileX;
					m_iTileY = iTileY;

					int t = mp.GetTile(iTileX,iTileY);
					if( t==(int)ESpecialTile.EntityControl_TurnAround ||
						t==(int)ESpecialTile.EntityControl_JumpAlways ||
						t==(int)ESpecialTile.EntityControl_JumpIfRight ||
						t==(int)ESpecialTile.EntityControl_JumpIfLeft )
					{
						// The tile is recorded even when m_bUseCommandTiles is false.
						m_iCommandTile = t;
					}
					if( m_bUseCommandTiles ){
						if( t==(int)ESpecialTile.EntityControl_TurnAround &&
							m_fDontTurnAround <= 0.0f ){
								m_fDirection = -m_fDirection;
								//stop it ping-ponging off walls
								m_fDontTurnAround = 0.75f;
						}
						if( t==(int)ESpecialTile.EntityControl_JumpAlways ||
							t==(int)ESpecialTile.EntityControl_JumpIfRight ||
							t==(int)ESpecialTile.EntityControl_JumpIfLeft ){
							bool bJump = true;
							// Jump-if-right fires only when facing right (direction > 0), and
							// jump-if-left only when facing left; a zero jump velocity disables
							// all jump tiles.
							if( t==(int)ESpecialTile.EntityControl_JumpIfRight && m_fDirection<0 ) bJump = false;
							if( t==(int)ESpecialTile.EntityControl_JumpIfLeft && m_fDirection>0 ) bJump = false;
							if( m_fJumpVelocity==0 ) bJump = false;
							if( bJump ){
								m_vVel.fY = m_fJumpVelocity;
								m_fJumpTimer = 1;
							}
						}
					}
				}
			}
		}

		/////////////////////////////////////////////////
		// UpdateAnimation
		protected void UpdateAnimation( float fTimeStep ){

            if (m_bOnGround)
			{
                // On the ground, stretch decays toward 0 while being pushed by the stretch
                // velocity stored during the fall, producing the landing squash and rebound.
                m_fBodyStretch *= 1.0f - 8.0f * fTimeStep;
                m_fBodyStretch += m_fBodyStretchVel * fTimeStep;
                m_fBodyStretchVel *= 1.0f - 12.0f * fTimeStep;
            }
            else
			{
                // Stretch target is the fraction of jump speed still rising, for example vY -375
                // with jump velocity -750 gives 0.5; falling gives 0.
                float yv = CMath.Clamp(-m_vVel.fY / m_fJumpVelocity, 0.0f, 1.0f);
                if(m_fJumpVelocity == 0.0f)
					yv = 0.0f;

                float amt = fTimeStep * 20.0f;
                m_fBodyStretch = CMath.Lerp(m_fBodyStretch, yv, amt);

                // Falling at 600 units/s stores -30, clamped to -45..0, which drives the stretch
                // negative after landing.
                m_fBodyStretchVel = CMath.Clamp(-m_vVel.fY * 0.05f, -45.0f, 0.0f);
            }

			// The walk blend fades in at rate 5 while moving on the ground and fades out more
			// slowly at rate 3 otherwise.
			if( m_bOnGround && CMath.FAbs(m_vVel.fX)>1.0f ){
				m_fWalkCycleBlend = CMath.Lerp(m_fWalkCycleBlend, 1.0f, fTimeStep * 5.0f);
			} else {
				m_fWalkCycleBlend = CMath.Lerp(m_fWalkCycleBlend, 0.0f, fTimeStep * 3.0f);
			}
			
			// The cycle advances 0.00475 per unit moved, one full cycle per about 210 units;
			// moving left runs it backward, and the wrap keeps it within 0..1.
			m_fWalkCycle += (m_vPos.fX-m_vPrevPos.fX)*0.00475f;
			if( m_fWalkCycle > 1.0f ) m_fWalkCycle--;
			if( m_fWalkCycle < 0.0f ) m_fWalkCycle++;

		}


	}
}
