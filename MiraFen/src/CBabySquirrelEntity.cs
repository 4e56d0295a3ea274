/*
 * A collectible baby squirrel that walks like a ground enemy, hops at random intervals while
 * grounded, and is collected when it touches the player. The CGroundEnemyEntity base handles
 * motion, wall turning and the squash, stretch and walk-cycle values. On collection it bumps the
 * level's collected count, plays a sound, spawns a particle burst and removes itself from the
 * enemy active list. It also shows a HUD popup once every baby is collected. Render chains
 * parented transforms so the tail, eyes and pupils follow the body's tilt, squash and walk wobble.
 */
using TwoDeePSM;
using Sce.PlayStation.Core;

namespace MiraFen{
	/////////////////////////////////////////////////////////////////////
	// CBabySquirrelEntity
	public class CBabySquirrelEntity : CGroundEnemyEntity{
		protected CSpriteSet m_xSprites;
		protected CParticleEmitter m_pDustParticles;
		protected bool m_bNoJump;
        protected bool m_bFemale;
        protected bool m_bShades;

		//////////////////////////////////////////////////////////////
		// construct

		public CBabySquirrelEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst ){
			m_fVisCheckRadius = 64;
			m_fJumpVelocity = -750;
			m_pDustParticles = new CParticleEmitter( m_Manager,
				m_Manager.GetParticleDef(EParticleDef.LandingDust), m_vPos
				);
			m_fSpeed = inst.GetSpeed();
			// Initial hop delay is 2 + 6×RandomFloat(); after each expiry Update re-arms it as 1 +
			// 2×RandomFloat() instead.
			m_fJumpDelay = 2.0f+CMath.RandomFloat()*6;
			m_bNoJump = false;
			m_vSensorOfs = new SVector2D( 14,-10 );
            // The look is picked from the low bits of the level total read at construction: 5
            // gives female, 6 gives shades, 7 gives female. An odd total can never also satisfy
            // (n&3)==2, so female and shades never combine.
            int iBabyCount = m_Manager.GetLevelData().GetTotalBabySquirrels();
            m_bFemale = ((iBabyCount&1)==1);
            m_bShades = ((iBabyCount&3)==2);
            m_xSprites = new CSpriteSet();
		}

		/////////////////////////////////////////////////
		// Init
		public override void Init(){
			// m_Enemy was created in the base constructor and is set up before base.Init moves the
			// position 4 units up (negative Y, since gravity adds to Y).
			m_Enemy.Init( this );

			base.Init();

			//setup sprite
			m_xSprites.Init( m_Manager.GetEntityMaterial(EEntityTexture.BabySquirrel),g_aBabySquirrelFrames,(int)EBabySquirrelSprite.Count );
			
			// A mirrored placement (negative X scale) starts the squirrel moving with direction
			// +1, otherwise -1.
			m_fDirection = m_InstanceData.GetXForm().m_fXScale<0?1.0f:-1.0f;
			SetCollisionBounds( 18,18,40,0 );
			
			// "nojump" only blocks the random hops; command tiles in the base class can still make
			// it jump because m_fJumpVelocity stays nonzero.
			if( m_InstanceData.ExtraData.Contains( "nojump" ) ){
				m_bNoJump = true;
			}
		}

		//////////////////////////////////////////////////////////////
		// Update
		public override bool Update( float fTimeStep ){
			//initial enemy setup
			if( !m_Enemy.InternalUpdate( fTimeStep ) ) return false;

			//jump at random intervals
			if( m_bOnGround )
			{
				// The countdown only runs while grounded, and it is re-armed even when hopping is
				// disabled, so the timer keeps cycling.
				m_fJumpDelay -= fTimeStep;
				if( m_fJumpDelay<=0 )
				{
					if( !m_bNoJump ){
						m_vVel.fY = m_fJumpVelocity;
						// A jump timer of 1 drives the 360° spin in Render and stops the base
						// class turning around on wall hits mid-hop.
						m_fJumpTimer=1;
					}
					m_fJumpDelay = 1+CMath.RandomFloat()*2;
				}
			}

			// The base update runs after the hop is set, so the new upward velocity moves the
			// squirrel this same frame.
			base.Update( fTimeStep );

			if( m_Enemy.GetState()==EnemyState.Active ){
				m_Manager.GetPlayer().LookAtTarget(m_vPos,EPlayerLookAt.Baby);

				if( m_bVisCheck ){//do collecting
					if( CollisionTest(m_Manager.GetPlayer())){
						//tell game we got one
						m_Manager.GetLevelData().IncCollectedBabySquirrels();

						CGameSounds.Play( EGameSound.BabyGet );

                        new CParticleEmitterEntity(m_Manager,
                                                    m_Manager.GetParticleDef(EParticleDef.Baby),m_vPos);

                        var ld = m_Manager.GetLevelData();
                        // This is checked after the increment, so the popup fires on the
                        // collection that reaches the total.
                        if( ld.GetCollectedBabySquirrels() >=
                            ld.GetTotalBabySquirrels() ){
                            m_Manager.GetHUD().TriggerPopup(EHUDMessage.BabiesCleared);
                        }

                        // The achievement counts only when both the baby and the player are
                        // airborne at the moment of collection.
                        if(!m_bOnGround && !m_Manager.GetPlayer().IsOnGround()){
                            CAchievements.ReportProgress(EAchievement.EAchi_NiceCatch,1,false);
                        }

						m_Enemy.RemoveFromActiveList();

						// Returning false skips the landing dust and particle update for this
						// frame.
						return false; //were finished
					}
				}

				// On the landing frame the base update has refreshed m_bOnGround but only zeroes
				// m_fTimeAirborne on the next frame, so dust triggers once per landing after more
				// than 0.1 s in the air.
				if( m_bOnGround && m_fTimeAirborne>0.1f ){
					//land
					m_pDustParticles.SetPosition( m_vPos );
					m_pDustParticles.Trigger();
				}
			}

			//update dust effects
			m_pDustParticles.Update( fTimeStep );

            return true;
		}

		//////////////////////////////////////////////////////////////
		// Render
		public override void Render(){

			CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);

			CXForm2D x0 = CXForm2D.GetTempInstance();
			CXForm2D x1 = CXForm2D.GetTempInstance();
			CXForm2D x2 = CXForm2D.GetTempInstance();
			CXForm2D x3 = CXForm2D.GetTempInstance();
			CXForm2D x4 = CXForm2D.GetTempInstance();

			float Z_DEPTH= 10.0f;

            // x4 lifts the squirrel 19 units and applies tilt and facing flip, and x0 shifts the
            // body back down 19, so the tilt pivots about a point above m_vPos.
            float fSpriteYOfs = 19;
			// The jump timer falls from 1 to 0 in about 0.77 s, so SmoothStep turns it into one
			// full flip, spun against the facing direction.
			float fTilt = -m_fDirection*CMath.SmoothStep(m_fJumpTimer)*360;
			float fWalk = 0.05f*m_fWalkCycleBlend * CMath.Sin(m_fWalkCycle*CMath.Pi*4);
			float fWalkY = 2.0f*m_fWalkCycleBlend * CMath.Sin(m_fWalkCycle*CMath.Pi*4);
			float fWalkRot = 6.0f*m_fWalkCycleBlend * CMath.Sin(m_fWalkCycle*CMath.Pi*2);

			// Full stretch (1.0) narrows X to 0.85 and lengthens Y to 1.3, and negative stretch
			// squashes the other way.
			float fSX = 1.0f-m_fBodyStretch*0.15f-fWalk*0.5f;
			float fSY = 1.0f+m_fBodyStretch*0.3f+fWalk;

			//eyebrow stuff - point at player on LOS
			SVector2D vPlrOfs = m_Manager.GetPlayer().GetPosition()-m_vPos;
			vPlrOfs.Normalize();
			float fPointX=vPlrOfs.fX*2.5f,fPointY=vPlrOfs.fY*2.5f;
			// x4 flips X by -m_fDirection, so the pupil offset is mirrored back to keep pointing
			// at the player.
			if( m_fDirection>0 ) fPointX=-fPointX;

			//xform for whole squirrel
			x4.Set( fTilt, -m_fDirection,1,m_vPos.fX,m_vPos.fY-fSpriteYOfs, 0,null );

			//xform for head (walk stuff)
			x0.Set( 0, fSX,fSY,0,fSpriteYOfs,0,x4 );

			//xform for tail (walk stuff)
			x1.Set( fWalkRot, 1,1,12,-10,0,x0 );

			//xform for eyes (walk stuff)
			x2.Set( 0, 1,1,-6,-32,0,x0);

			//tail and eye look at stuff
			x3.Set( 0, 1,1,fPointX,fPointY+1,0,x2 );

			// Sprite 2 is the tail, drawn first at the same depth so the body covers it; the order
			// of draws sets the layering.
			rb.DrawSprite( x1, m_xSprites.Get(2),m_Enemy.m_uCol,Z_DEPTH );
			rb.DrawSprite( x0, m_xSprites.Get(m_bFemale?(int)EBabySquirrelSprite.BodyF:(int)EBabySquirrelSprite.Body),m_Enemy.m_uCol,Z_DEPTH );
			if( m_bShades )
				rb.DrawSprite( x2, m_xSprites.Get((int)EBabySquirrelSprite.Shades),m_Enemy.m_uCol,Z_DEPTH );
			else{
				// Shades hide the eyes entirely; otherwise a blink swaps the player-tracking
				// pupils (x3) for the Eyes sprite on the untracked x2.
				if(m_Enemy.m_xBlinker.Blink()){
					rb.DrawSprite( x2, m_xSprites.Get((int)EBabySquirrelSprite.Eyes),m_Enemy.m_uCol,Z_DEPTH );
				}else{
					rb.DrawSprite( x3, m_xSprites.Get((int)EBabySquirrelSprite.Pupils),m_Enemy.m_uCol,Z_DEPTH );
				}
			}

            //update particles
            m_pDustParticles.Render(rb);
		}

		#region data
        /// <summary>
        /// Frames are indexed by EBabySquirrelSprite, and Render also uses raw index 2 for the
        /// tail, so entry order must match those indices.
        /// </summary>
        static SSpriteFrame[] g_aBabySquirrelFrames = new SSpriteFrame[]{
            new SSpriteFrame(2,2,34,50,18,47),
            new SSpriteFrame(92,2,34,50,18,47),
            new SSpriteFrame(36,26,36,30,15,19),
            new SSpriteFrame(36,10,24,16,12,6),
            new SSpriteFrame(59,10,31,16,11,6),
            new SSpriteFrame(38,2,20,8,10,3),
        };
		#endregion
	}
}
