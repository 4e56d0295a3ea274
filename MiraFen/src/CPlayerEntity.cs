/*
 * Runs the player character as a state machine (spawning, active, exiting, drowning, dying,
 * cannon, portal, dead), with movement, grappling, power-ups, enemy contact and drawing built on
 * top of it. Each frame PreUpdate resets the look-at and collectable tracking and picks the
 * grapple point to highlight. Update then runs the branch for the current state; in the active
 * state that means physics, then power-up timers, then input, followed by the exit and water
 * tests. SetButtonsPressed moves the current buttons into the previous-button fields before
 * storing new ones, so the jump edge test compares against the last call. Other entities call
 * EnemyCollisionTest, TakeDamage, TriggerPowerUp, TriggerPortal and LookAtTarget, which change the
 * state and timers that Update and Render read. Render packs the state into one render info block
 * for the shared squirrel renderer, then draws the rope, trails, discarded power-ups and particles
 * over it.
 */
using System;
using System.Linq;
using Sce.PlayStation.Core;
using TwoDeePSM;

namespace MiraFen
{
	/// <summary>
	/// Adds player state, input, combos and presentation to the physical entity. All fields are set
	/// in Init rather than in the constructor.
	/// </summary>
	public class CPlayerEntity : CPhysicalEntity
	{
		/// <summary>
		/// One instance is refilled on every Render call and handed to the custom squirrel
		/// renderer.
		/// </summary>
		CSquirrelRenderInfo m_xRenderData;
		
		/// <summary>
		/// Sizes the grapple combo array; reaching this many distinct points in one airborne
		/// stretch reports the GrappleCombo achievement.
		/// </summary>
		public const int 		MaxGrappleCombo = 5;
		/// <summary>
		/// Sizes both the moving platform combo array and the spring combo array.
		/// </summary>
		public const int 		MaxMovingPlatformCombo = 5;
		/// <summary>
		/// Count of points the rope is split into for drawing; RenderRope divides by this minus
		/// one, so it must stay at least two.
		/// </summary>
		private const int		k_iNumRopePoints = 16;
		
		//**** Controls *****
		bool m_bLeft;
		bool m_bPrevLeft;
		bool m_bRight;
		bool m_bPrevRight;
		bool m_bJump;
		/// <summary>
		/// Only the jump's previous state is read here: a grappling player needs a fresh press
		/// (previous false) to let go.
		/// </summary>
		bool m_bPrevJump;
		/// <summary>
		/// Set when a jump fires and cleared only when jump is released, which stops a held jump
		/// from grabbing a grapple point right after take-off.
		/// </summary>
		bool m_bJumpHeld;
		/// <summary>
		/// Seconds jump has been held; a ground jump starts only while this is under 0.125, so
		/// keeping jump held through a landing does not jump again.
		/// </summary>
		float m_fJumpHeldTime;
		/// <summary>
		/// While set, the early-release cut-off in UpdateControls is skipped, so the jump keeps its
		/// full height even after jump is let go.
		/// </summary>
		bool m_bBigJump;
		
		/// <summary>
		/// Recomputed at the start of each UpdateControls from the ground flag and IsOnIce.
		/// </summary>
		bool m_bOnIce;
		
		//**** State *****
		float m_fOverallScale;
		float m_fOverallBrightness;
		/// <summary>
		/// Degrees. UpdateAnimation rebuilds it every frame from swing, back flip and knockback,
		/// except when a cannon or portal sets it.
		/// </summary>
		float m_fOverallRotation;
		/// <summary>
		/// Becomes true once the exit walk-out timer drops below -0.5, half a second after the
		/// walk-out offset has finished.
		/// </summary>
		bool m_bHasExited;
		/// <summary>
		/// Keeps the spawn sequence frozen until TriggerIntro clears it.
		/// </summary>
		bool m_bIntroHold;
		bool m_bDrowned;
		/// <summary>
		/// Drives the fade while drowned: starts at 1 and falls at 3 per second, so the body and
		/// rope become transparent in a third of a second.
		/// </summary>
		float m_fDrownTimer;
		/// <summary>
		/// Rises toward 1 at 0.65 per second while dying.
		/// </summary>
		float m_fDeathTimer;
		/// <summary>
		/// Vertical offset added to the rope's start point in RenderRope.
		/// </summary>
		float m_fDeathYOfs;
		EPlayerState m_eState;
		/// <summary>
		/// Meaning depends on the state: spawn drop progress (1 to 0), exit sequence (2 down past
		/// -0.5), and the drowning and dying countdowns.
		/// </summary>
		float m_fStateTimer;
		/// <summary>
		/// Seconds since leaving the ground. Landing dust and sound need more than 0.05 s so that
		/// small steps stay quiet.
		/// </summary>
		float m_fTimeAirborne;
		/// <summary>
		/// Set during the walk-out phase of the exit; Render then clips the body to a rectangle by
		/// the exit and skips render-to-texture passes.
		/// </summary>
		bool m_bDoExitMask;
		
		//**** Damage *****
		float m_fDamageTimer;
		/// <summary>
		/// Set to 1 on a hit and falls at 2.5 per second, tilting the body by up to 15 degrees.
		/// </summary>
		float m_fKnockBackAnim;
		float m_fKnockBackDirection;
		/// <summary>
		/// min(1, damage timer × 4), so poison stays at full strength until the timer drops to
		/// 0.25. It slows top speed and acceleration and tints the body.
		/// </summary>
		float m_fPoisonStrength;
		/// <summary>
		/// True while the damage timer is above 0.8, about the first 0.57 s after a hit. It blocks
		/// jumping and sets the cough flag for rendering.
		/// </summary>
		bool m_bPoisonJumpLockout;
		/// <summary>
		/// Set to 1/15 s after a jump-on kill; while it runs, further stomps count even though the
		/// player is now moving up or sits below the head margin.
		/// </summary>
		float m_fMultipleJumpOnSlackTimer;
		
		//**** Powerups *****
		SPowerUp[] m_aPowerUps;
		/// <summary>
		/// These three are derived from the power-up timers at the end of every UpdatePowerups.
		/// </summary>
		bool m_bInvincible;
		bool m_bSuperJump;
		/// <summary>
		/// min(1, speed timer × 2), so the speed bonus tapers off over the last half second.
		/// </summary>
		float m_fSuperSpeedLerp;
		
		//**** Render data *****
		float m_fDirection;
		/// <summary>
		/// Stretch and its velocity form a damped spring on the ground and a lerp toward a
		/// jump-based target in the air.
		/// </summary>
		float m_fBodyStretch;
		float m_fBodyStretchVel;
		/// <summary>
		/// Walk phase kept within 0..1 by wrapping after each change.
		/// </summary>
		float m_fWalkCycle;
		float m_fWalkCycleBlend;
		float m_fTailJumpOffset;
		/// <summary>
		/// Set to 1 on landing and on stomps, and falls at 6 per second (about 0.17 s). It keeps
		/// the ground stretch spring running while set.
		/// </summary>
		float m_fSquishTimer;
		CBlinker m_xBlinker;
		CMaterial m_AdditiveMaterial;
		/// <summary>
		/// Untextured material cloned from scene buffer 0 and switched to write the stencil buffer.
		/// </summary>
		CMaterial m_MaskMaterial;
		CSpriteSet m_MainSprites;
		/// <summary>
		/// Hook sprite drawn at the far end of the rope.
		/// </summary>
		CSpriteDef m_xGrappleSprite;
		CSpriteDef m_xPowerupEffectSprite;
		
		//**** Exit *****
		SVector2D m_vExitPos;
		SVector2D m_vExitFromPos;
		/// <summary>
		/// Horizontal offset used only for drawing, moving from 0 to 85 units during the walk-out.
		/// </summary>
		float m_fExitXOfs;
		
		/// <summary>
		/// Point 32 units above m_vPos, used as the body centre for grapple distances, the rope
		/// start and particles.
		/// </summary>
		SVector2D m_vCentreOffset;
		
		//**** Grapple points *****
		CGrapplePointEntity m_ClosestGrapplePoint;
		/// <summary>
		/// Non-null while attached; IsSwinging and most grapple logic test this.
		/// </summary>
		CGrapplePointEntity m_CurrentGrapplePoint;
		/// <summary>
		/// Rope length. It is at least 128 at attach and is pulled toward 256 each physics step
		/// when longer.
		/// </summary>
		float m_fCurrentGrappleDist;
		float m_fGrappleAccScale;
		/// <summary>
		/// Back flip progress, starting at 1 and falling at 1.5 per second (about 0.67 s). While
		/// above 0 it removes air drag, lets contact kill enemies and allows breaking destructable
		/// blocks.
		/// </summary>
		float m_fBackFlip;
		/// <summary>
		/// Number of full turns in the flip; it scales the angle in UpdateAnimation.
		/// </summary>
		float m_fBackFlipCount;
		float m_fBackFlipDir;
		float m_fSwingRotationBlend;
		/// <summary>
		/// Rope extension from 0 to 1. It rises at 7 per second while attached and falls at 3 per
		/// second otherwise; new grapples wait for it to reach 0.
		/// </summary>
		float m_fGrappleAnim;
		/// <summary>
		/// Last position of the attached point, kept so the rope can retract toward it after
		/// letting go.
		/// </summary>
		SVector2D m_vGrapplePos;
		/// <summary>
		/// Sag inputs for the rope curve, computed in RenderRope while the rope is fully extended.
		/// </summary>
		float m_fRopeDropRatio;
		float m_fRopeDropBlend;
		
		CPortalEntity m_CurrentPortal;
		CCannonEntity m_CurrentCannon;
		
		//**** Particles *****
		CParticleEmitter m_CannonSmokeParticles;
		CParticleEmitter m_AcornParticles;
		CParticleEmitter m_PowerUpParticles;
		CParticleEmitter m_DustParticles;
		CParticleEmitter m_SnowParticles;
		
		//**** Combos *****
		int m_iGrappleComboCount;
		int m_iMovingPlatformComboCount;
		int m_iSpringComboCount;
		CEntity[] m_aGrappleCombo;
		CMovingPlatformEntity[] m_aMovingPlatformCombo;
		CMovingPlatformEntity[] m_aSpringCombo;
		
		/// <summary>
		/// Set to 1 on any pickup and falls at 1.5 per second, driving the glow burst in Render.
		/// </summary>
		float m_fPowerUpEffectTimer;
		/// <summary>
		/// Counts contact kills while invincible; reset when invincibility runs out, and the fifth
		/// reports MultiKill.
		/// </summary>
		int m_iInvincibleKillCombo;
		/// <summary>
		/// Counts stomps before the next landing; the third reports ComboKill.
		/// </summary>
		int m_iJumpOnKillCombo;
		float m_fSlideBackwardsDist;
		/// <summary>
		/// Set to 0.35 s by ApplyDestructablockSlowDown and counted down in Update.
		/// </summary>
		float m_fDestructablockCooldown;
		
		//**** Look at *****
		SVector2D m_vLookDir;
		SVector2D m_vLookTarget;
		/// <summary>
		/// Lower is better. It is reset to MaxValue in PreUpdate and lowered by LookAtTarget.
		/// </summary>
		float m_fLookTargetScore;
		
		/// <summary>
		/// True after a super, spring or rope-release jump until the next landing or grapple.
		/// </summary>
		bool m_bSuperJumping;
		
		/// <summary>
		/// Per EPlayerLookAt type: nearest distance and offset reported this frame, reset in
		/// PreUpdate.
		/// </summary>
		float[] m_afClosestCollectable;
		SVector2D[] m_avClosestCollectableOfs;
		/// <summary>
		/// Buffer filled each frame in RenderRope and passed to DrawThickLine.
		/// </summary>
		SVector2D[] m_avRopePoints;
		
		/// <summary>
		/// Transforms kept across frames. m_xfGlow is parented to m_xfRotation so that the glow
		/// follows the body's rotation.
		/// </summary>
		CXForm2D m_xfFlipTrail = new CXForm2D();
		CXForm2D m_xfGlow = new CXForm2D();
		CXForm2D m_xfRotation = new CXForm2D();
		
		/// <summary>
		/// Only forwards to the base; all player state is set up in Init.
		/// </summary>
		public CPlayerEntity( CEntityManager mgr, CEntityInstanceData inst ):
			base( mgr, inst )
		{
		}
		
		public override void Init()
		{	
			// Moves the starting position up 4 units before anything reads it.
			m_vPos.fY -= 4.0f;
			SetCollisionBounds( 23.0f,  23.0f, 66.0f,  0.0f );
			
			m_xRenderData		= new CSquirrelRenderInfo();
			
			m_fVisCheckRadius =  64.0f;
			
			m_vCentreOffset = new SVector2D( 0.0f, -32.0f );
			
			//*** Input ******** 
			m_bPrevLeft = false;
			m_bPrevRight = false;
			m_bPrevJump = false;
			m_bLeft = false;
			m_bRight = false;
			m_bJump = false;
			m_bJumpHeld  = false;
			m_bBigJump	= false;
			
			m_bOnIce		= false;
			
			//*** Game State
			m_eState 					= EPlayerState.Spawning;
			m_fStateTimer 				= 1.0f;
			m_bDoExitMask				= false;
			
			m_bDrowned					= false;
			m_fDrownTimer				= 1.0f;
			
			m_fDeathTimer 				= 0.0f;
			m_bDrowned					= false;
			m_fDeathYOfs 				= 0.0f;

			
			m_fMultipleJumpOnSlackTimer = 0.0f;
			
			m_fDestructablockCooldown	= 0.0f;

			//*** Render data
			m_fOverallBrightness		= 1.0f;
			// Scale 0 keeps the body hidden until the spawn sequence sets it to 1 after the intro
			// hold is released.
			m_fOverallScale				= 0.0f;
			m_fDirection				= 1.0f;
			m_fBodyStretch				= 0.0f;
			m_fBodyStretchVel			= 0.0f;
			m_fWalkCycle				= 0.0f;
			m_fWalkCycleBlend			= 0.0f;
			m_fTailJumpOffset			= 0.0f;
			m_fTimeAirborne				= 0.0f;
			m_fSquishTimer				= 0.0f;
			
			m_MainSprites				= new CSpriteSet();
			// Frame table and count come from s_aSquirrelFrames and EPlayerSprite.Count.
			m_MainSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.Player ), s_aSquirrelFrames, (int) EPlayerSprite.Count );
			
			// Cloned so that the stencil mode change does not affect the shared untextured
			// material.
			m_MaskMaterial				= m_Manager.GetSceneRenderBuffer( 0 ).GetUntexturedMaterial().Clone();
 			m_MaskMaterial.m_eStencilMode = EStencilMode.Write;
			
			m_xGrappleSprite 			= new CSpriteDef();
			m_xGrappleSprite.Init( m_Manager.GetEntityMaterial( EEntityTexture.Rope ), 30.0f, 4.0f, 30.0f, 24.0f, 45.0f, 20.0f  );
			
			m_xPowerupEffectSprite		= new CSpriteDef();
			m_xPowerupEffectSprite.Init( m_Manager.GetEntityMaterial( EEntityTexture.Glow ), 0.0f, 0.0f, 32.0f, 32.0f, 16.0f, 16.0f  );
			
			// The flip trail gets a cloned additive copy of the player material, so additive blending
			// on it leaves the main body material unchanged.
			m_AdditiveMaterial			= m_Manager.GetEntityMaterial( EEntityTexture.Player ).Clone();
			m_AdditiveMaterial.m_eBlendMode = EBlendMode.Add;
			m_MainSprites.Get( (int) EPlayerSprite.FlipTrail ).pMaterial = m_AdditiveMaterial;
			
			m_bHasExited				= false;
			m_fExitXOfs					= 0.0f;
			
			//*** Grapple points
			m_ClosestGrapplePoint		= null;
			m_CurrentGrapplePoint		= null;
			m_fCurrentGrappleDist		= 0.0f;

			m_fGrappleAccScale			= 1.0f;
			m_fBackFlip					= 0.0f;
			m_fBackFlipCount			= 1.0f;
			m_fBackFlipDir				= 0.0f;
			m_fSwingRotationBlend		= 0.0f;
			
			m_fGrappleAnim				= 0.0f;
			m_fRopeDropRatio			= 0.0f;
			m_fRopeDropBlend			= 0.0f;
			
			//*** Damage
			m_fJumpHeldTime				= 0.0f;
			m_fDamageTimer				= 0.0f;
			m_fKnockBackAnim			= 0.0f;
			m_fKnockBackDirection		= 1.0f;
			m_fPoisonStrength			= 0.0f;
			
			//*** Intro
			m_bIntroHold				= true;
			
			//*** Powerups
			m_aPowerUps					= new SPowerUp[ (int) EPlayerPowerUp.Max ];
			for ( int i = 0; i < m_aPowerUps.Length; ++i )
			{
				m_aPowerUps[ i ]				= new SPowerUp();
				m_aPowerUps[ i].fTimer			= 0.0f;
				m_aPowerUps[ i].bVisible		= false;
				m_aPowerUps[ i].fDiscardTimer	= 0.0f;
			}
			
			m_bInvincible				= false;
			m_bSuperJump				= false;
			m_bSuperJumping				= false;
			m_fSuperSpeedLerp			= 0.0f;
			
			m_fPowerUpEffectTimer		= 0.0f;
			
			m_CurrentCannon				= null;
			m_CurrentPortal				= null;
			
			//*** Particles
			m_AcornParticles			= new CParticleEmitter( m_Manager, m_Manager.GetParticleDef( EParticleDef.Acorn ), m_vPos );
			m_DustParticles				= new CParticleEmitter( m_Manager, m_Manager.GetParticleDef( EParticleDef.LandingDust ), m_vPos );
			m_SnowParticles				= new CParticleEmitter( m_Manager, m_Manager.GetParticleDef( EParticleDef.SnowSpray ), m_vPos );
			m_PowerUpParticles			= new CParticleEmitter( m_Manager, m_Manager.GetParticleDef( EParticleDef.PowerUp ), m_vPos );
			m_CannonSmokeParticles		= new CParticleEmitter( m_Manager, m_Manager.GetParticleDef( EParticleDef.PowerUp ), m_vPos );
			
			// The continuous emitters start silent; Update and UpdatePhysics turn them on by
			// setting the spawn rate scale.
			m_SnowParticles.SetSpawnRateScale( 0.0f );
			m_PowerUpParticles.SetSpawnRateScale( 0.0f );
			m_CannonSmokeParticles.SetSpawnRateScale( 0.0f );
			
			//***** Combos ****
			m_iGrappleComboCount		= 0;
			m_iInvincibleKillCombo		= 0;
			m_iJumpOnKillCombo			= 0;
			m_iMovingPlatformComboCount	= 0;
			m_iSpringComboCount			= 0;
			m_fSlideBackwardsDist		= 0.0f;
			
			//***** Look at
			m_vLookDir					= new SVector2D( 0.0f, 0.0f );
			// Placeholder target far away; PreUpdate replaces it before the first Render.
			m_vLookTarget				= new SVector2D( m_vPos + new SVector2D( 10000.0f, 10000.0f ) );
			m_fLookTargetScore			= 0.0f;
			
			//***** Blinking
			m_xBlinker					= new CBlinker();
			
			//*** Collecting
			m_afClosestCollectable		= new float[ (int) EPlayerLookAt.Count ];
			m_avClosestCollectableOfs	= new SVector2D[ (int) EPlayerLookAt.Count ];
			
			//*** Allocations
			m_avRopePoints				= new SVector2D[ k_iNumRopePoints ];
			m_aGrappleCombo 			= new CEntity[ MaxGrappleCombo ];
			m_aMovingPlatformCombo		= new CMovingPlatformEntity[ MaxMovingPlatformCombo ];
			m_aSpringCombo				= new CMovingPlatformEntity[ MaxMovingPlatformCombo ];
		}
		
		public override void PreUpdate( float fTimeStep )
		{
			// The default look target is 100 units ahead in the facing direction. Its MaxValue
			// score means any LookAtTarget call during the frame takes over.
			m_vLookTarget				= m_vPos;
			m_vLookTarget.fX			+= m_fDirection * 100.0f;
			m_fLookTargetScore			= float.MaxValue;
			
			// With MaxValue the first report of each type always wins; the getters return MaxValue
			// if nothing reported that frame.
			for ( int i = 0; i < (int) EPlayerLookAt.Count; ++i )
			{
				m_afClosestCollectable[ i ]		= float.MaxValue;
				m_avClosestCollectableOfs[ i ]	= new SVector2D( 0.0f, 0.0f );
			}
			
			// Runs after the per-frame resets so the base update sees cleared tracking.
			base.PreUpdate( fTimeStep );
			
			// ******** Grapple points ***********
			int iNumGrapplePoints				= CGrapplePointEntity.GetCount();
			
			float fClosestMagSqr				= float.MaxValue;
			CGrapplePointEntity	pClosestPoint	= null;
			
			// Distances are measured from the body centre, not from m_vPos.
			SVector2D vPlayerPos				= this.m_vPos + this.m_vCentreOffset;
			for ( int i = 0; i < iNumGrapplePoints; ++i )
			{
				CGrapplePointEntity pGrapplePoint	= CGrapplePointEntity.Get( i );
									
				// Points from the grapple point to the player, so a positive X means the point
				// lies to the player's left.
				SVector2D vOfs						= vPlayerPos - pGrapplePoint.GetPosition();
				
				float fDistSq						= vOfs.MagnitudeSquared();
				
				// Only points within 298 units are candidates.
				if ( fDistSq < 298.0f * 298.0f )
				{
					// Halving bias: a point 200 units left with left held scores as 100 units, so
					// points in the held direction win over equally distant ones behind.
					if ( vOfs.fX > 0.0f && m_bLeft ) vOfs.fX *= 0.5f;
					if ( vOfs.fX < 0.0f && m_bRight ) vOfs.fX *= 0.5f;
					float fDistWeighted				= vOfs.MagnitudeSquared();
					
					// Also rejects points the player is more than 128 units above (Y grows
					// downward, as gravity adds positive Y).
					if ( vOfs.MagnitudeSquared() < fClosestMagSqr && vOfs.fY > -128.0f )
					{
						fClosestMagSqr					= fDistWeighted;
						pClosestPoint					= pGrapplePoint;
					}
				}
				
				// First pass switches off every point except the one currently held; the closest
				// is switched back on below, so at most two points are active.
				pGrapplePoint.SetActive( pGrapplePoint == m_CurrentGrapplePoint );
			}
			
			if ( pClosestPoint != null )
			{
				pClosestPoint.SetActive( true );
				m_ClosestGrapplePoint					= pClosestPoint;
			}
			else
			{
				m_ClosestGrapplePoint					= null;
			}
		}
		
		public override bool Update( float fTimeStep )
		{
			// Recomputed each frame before any state logic: invincible or mid back flip.
			m_bCanBreakDestructableBlocks = m_bInvincible || m_fBackFlip > 0.0f;
			
			// An inactive player skips every state branch, but the damage timer and particle
			// updates below still run.
			if ( !IsInactive() )
			{
				// Separate ifs in the order Active, Spawning, Exiting, Drowning, Cannon, Portal,
				// Dying. A switch into a later-checked state, such as Active to Drowning, runs
				// that branch in the same frame; Spawning to Active waits a frame.
				if ( m_eState == EPlayerState.Active )
				{
					// Physics runs before controls, so input changes velocity that is integrated
					// on the next frame.
					UpdatePhysics( fTimeStep );
					UpdatePowerups( fTimeStep );
					UpdateControls( fTimeStep );
					
					//********* Level exit test *********
					CExitEntity pExit					= m_Manager.GetExit();
					if ( pExit != null )
					{
						// The exit counts only while it is open and level time remains.
						if ( pExit.IsOpen() && m_Manager.GetLevelData().GetTimer() > 0.0f )
						{
							m_vExitPos					= pExit.GetPosition();
							
							SVector2D vDist				= m_vPos - m_vExitPos;
							// 64 is 8 squared: the player must be within 8 units of the exit
							// position.
							if ( vDist.MagnitudeSquared() < 64.0f )
							{
								CGameSounds.Play( EGameSound.LevelCompleted, 1.0f, 1.0f );
								m_vExitFromPos			= m_vPos;
								m_eState				= EPlayerState.Exiting;
								// The exit sequence runs its timer from 2: first the entry walk,
								// then the walk-out.
								m_fStateTimer			= 2.0f;
							}
						}
					}
					
					//*********** Water test ***************
					SVector2D vDrownTest				= m_vPos + new SVector2D( 0.0f, -30.0f );
					
					if ( !m_bDrowned )
					{
						if ( CWaterEntity.PointInWater( vDrownTest ) )
						{
							m_bDrowned						= true;
							m_fDrownTimer					= 1.0f;
							m_fStateTimer					= 1.0f;
							// Lets go of any rope; the Drowning branch below then runs this same
							// frame.
							m_CurrentGrapplePoint 			= null;
							
							new CParticleEmitterEntity( m_Manager, m_Manager.GetParticleDef( EParticleDef.BigSplashA ), m_vPos );
							new CParticleEmitterEntity( m_Manager, m_Manager.GetParticleDef( EParticleDef.BigSplashB ), m_vPos );

							m_eState						= EPlayerState.Drowning;
							CGameSounds.Play( EGameSound.Splash, 1.0f, 1.0f );
						}
					}
				}
				
				//************************************************************************************************
				if ( m_eState == EPlayerState.Spawning )
				{
					UpdatePhysics( fTimeStep );
					
					// Until TriggerIntro the player sits in Spawning with the timer untouched,
					// still affected by physics.
					if ( !m_bIntroHold )
					{
						// The timer falls at 2 per second, so the drop from above takes half a
						// second.
						m_fStateTimer					-= fTimeStep * 2.0f;
						
						m_fOverallScale					= 1.0f;
						m_fOverallBrightness			= 1.0f;
						
						// Kept false during the drop so that landing effects fire once, at the
						// end.
						m_bOnGround						= false;					
						if ( m_fStateTimer <= 0.0f )
						{
							m_fStateTimer					= 0.0f;
							
							m_eState						= EPlayerState.Active;
							m_bOnGround						= true;
							// A negative stretch velocity starts the landing squash spring.
							m_fBodyStretchVel				= -60.0f;
							m_fSquishTimer					= 1.0f;
							
							CGameSounds.Play( EGameSound.Land, 1.0f, 1.0f );
							m_DustParticles.SetPosition( m_vPos );
							m_DustParticles.Trigger();
						}
					}
				}
				//************************************************************************************************
				if ( m_eState == EPlayerState.Exiting )
				{	
					m_bOnGround			= true;
					
					// Walk cycle keeps advancing so legs move while physics is off.
					m_fWalkCycle		+= fTimeStep;
					if ( m_fWalkCycle > 1.0f ) m_fWalkCycle -= 1.0f;
					if ( m_fWalkCycle < 0.0f ) m_fWalkCycle += 1.0f;
					
					// Timer 2 to 1 at 3 per second (about 0.33 s). fAmt2 maps timer 2..1.5 onto
					// 0..1: at 2 the player is at m_vExitFromPos and from 1.5 on at the exit.
					if ( m_fStateTimer > 1.0f )
					{
						//Going in the door
						float fAmt				= 1.0f - CMath.SmoothStep( m_fStateTimer - 1.0f );
						float fAmt2				= 1.0f - CMath.SmoothStep( CMath.Clamp( ( m_fStateTimer - 1.5f ) * 2.0f, 0.0f, 1.0f ) );
						
						m_vPos					= m_vExitFromPos.Lerp( m_vExitPos, fAmt2 );
						
						m_fStateTimer			-= fTimeStep * 3.0f;
					}
					else
					{
						//Walk to the car
						float fAmt				= 1.0f - CMath.SmoothStep( m_fStateTimer );
						
						m_fDirection			= 1.0f;
						m_fExitXOfs				= CMath.Lerp( 0.0f, 85.0f, fAmt );
							
						m_fStateTimer			-= fTimeStep * 1.0f;
						m_bDoExitMask			= true;
						
						if ( m_fStateTimer < -0.5f )
						{
							m_bHasExited			= true;
						}
					}
					
					// Brightness is timer × 0.5 clamped: 1 at timer 2, 0.5 at timer 1, 0 by timer
					// 0.
					m_fOverallBrightness	= CMath.Clamp( m_fStateTimer * 0.5f, 0.0f, 1.0f );
				}
				//************************************************************************************************
				if ( m_eState == EPlayerState.Drowning )
				{
					UpdatePhysics( fTimeStep );
					
					// Fade alpha reaches 0 in a third of a second; the state timer (1/1.6 ≈ 0.625
					// s) then moves to Dead.
					m_fDrownTimer				= CMath.Max( 0.0f, m_fDrownTimer - 3.0f * fTimeStep );
					m_fStateTimer				= CMath.Max( 0.0f, m_fStateTimer - fTimeStep * 1.6f );
					if ( m_fStateTimer <= 0.0f )
					{
						m_eState					= EPlayerState.Dead;
					}
				}
				//************************************************************************************************
				if ( m_eState == EPlayerState.Cannon )
				{
					//Player gets 'captured' by the cannon, resulting in some small changes and the entity controls the player
					m_CurrentGrapplePoint 			= null; //Detach from grapple point if we're on one
					// The rope retracts at the normal rate while the cannon holds the player.
					m_fGrappleAnim					= CMath.Max( 0.0f, m_fGrappleAnim - fTimeStep * 3.0f );
					m_bInvincible					= true;
					
					//Sqash the player up as they enter the cannon
					m_vTargetPos					= m_CurrentCannon.GetPlayerPos();
					if ( m_CurrentCannon.GetPlayerLanded() )
					{
						// On landing, control returns with the cannon's launch velocity, full
						// scale and invincibility removed.
						m_vVel							= m_CurrentCannon.GetPlayerVelocity();
						m_eState						= EPlayerState.Active;
						m_CurrentCannon					= null;
						m_fOverallScale					= 1.0f;
						m_bInvincible					= false;
					}
					else
					{
						// In flight, velocity is 60% of the cannon's, and facing follows its
						// horizontal sign.
						m_vVel							= m_CurrentCannon.GetPlayerVelocity() * 0.6f;
						m_fOverallScale					= m_CurrentCannon.GetPlayerScale();
						m_fOverallRotation				= m_CurrentCannon.GetPlayerAngle();
						if ( m_vVel.fX > 0.0f ) m_fDirection = 1.0f;
						else m_fDirection = -1.0f;
					}
					
					UpdatePhysics( fTimeStep, true );
				}
				//************************************************************************************************
				if ( m_eState == EPlayerState.Portal )
				{
					//Player is inside a portal, position controled directly by portal
					m_CurrentGrapplePoint 			= null; //Detach from grapple point if we're on one
					m_fGrappleAnim					= CMath.Max( 0.0f, m_fGrappleAnim - fTimeStep * 3.0f );
					m_bInvincible					= true;
					
					// Portal state sets position, scale and rotation directly, with no physics
					// call.
					m_vPos							= m_CurrentPortal.GetPlayerPos();
					m_fOverallScale					= m_CurrentPortal.GetPlayerScale();
					m_fOverallRotation				= m_CurrentPortal.GetPlayerRotation();
				}
				//************************************************************************************************
				if ( m_eState == EPlayerState.Dying )
				{
					//Poison!
					m_fDeathTimer				= CMath.Min( m_fDeathTimer + 0.65f * fTimeStep, 1.0f );
					m_fStateTimer				= CMath.Max( 0.0f, m_fStateTimer - fTimeStep * 0.65f );
					m_fGrappleAnim				= CMath.Max( 0.0f, m_fGrappleAnim - fTimeStep * 3.0f );
					m_bOnGround					= true;
					
					if ( m_fStateTimer <= 0.0f )
					{
						m_eState					= EPlayerState.Dead;
					}
				}
				// Animation runs for every state except Inactive, including Dead.
				UpdateAnimation( fTimeStep );
				
				// Discard timers count down in every state so that falling power-ups finish their
				// animation.
				for ( int i = 0; i < (int) EPlayerPowerUp.Max; ++i )
				{
					if ( m_aPowerUps[i].fDiscardTimer > 0.0f )
					{
						m_aPowerUps[i].fDiscardTimer		= CMath.Max( 0.0f, m_aPowerUps[i].fDiscardTimer - fTimeStep );
					}
				}
			}
			
			// *********** Damage state **************
			if ( m_fDamageTimer > 0.0f )
			{
				// The timer is frozen while dying so the poison tint and cough stay on.
				if ( !IsDying() )
				{
					m_fDamageTimer		=  CMath.Max( m_fDamageTimer - fTimeStep * 0.35f, 0.0f );
				}
				// Example: damage timer 0.1 gives poison strength 0.4.
				m_fPoisonStrength	= CMath.Min( 1.0f, m_fDamageTimer * 4.0f );
					
				m_bPoisonJumpLockout	= m_fDamageTimer > 0.8f;
			}
			else
			{
				m_fPoisonStrength	= 0.0f;
				m_bPoisonJumpLockout	= false;
			}
			
			// *********** Multiple jump on state ***********
			if ( m_fMultipleJumpOnSlackTimer > 0.0f )
			{
				m_fMultipleJumpOnSlackTimer		= CMath.Max( 0.0f, m_fMultipleJumpOnSlackTimer - fTimeStep );
			}
			
			//************* Particle ************
			SVector2D vPos				= m_vPos + m_vCentreOffset;
			
			m_CannonSmokeParticles.SetPosition( vPos );
			// In the Cannon state m_CurrentCannon is set, and smoke follows its in-flight scale;
			// otherwise the emitter is off.
			m_CannonSmokeParticles.SetSpawnRateScale( m_eState == EPlayerState.Cannon ? m_CurrentCannon.GetInFlightScale() : 0.0f );
			m_CannonSmokeParticles.Update( fTimeStep, 1.0f );
			
			// Sparkles need the Active state and at least one of super jump, invincibility or
			// super speed.
			bool bDoParticle			= ( ( m_bSuperJump || m_bInvincible || m_fSuperSpeedLerp > 0.0f ) && IsActive() );
			m_PowerUpParticles.SetPosition( vPos );
			m_PowerUpParticles.SetSpawnRateScale( bDoParticle ?  1.0f : 0.0f );
			m_PowerUpParticles.Update( fTimeStep, 1.0f );
			
			m_DustParticles.Update( fTimeStep, 1.0f );
			
			m_SnowParticles.Update( fTimeStep, 1.0f );
			
			m_AcornParticles.Update( fTimeStep, 1.0f );
			
			// Cooldown floors at 0 rather than going negative.
			m_fDestructablockCooldown = CMath.Max( 0.0f, m_fDestructablockCooldown - fTimeStep );
			
			return true;
		}
		
		//-----------------------------------------------------------
		// UpdateControls
		//-----------------------------------------------------------
		protected void UpdateControls( float fTimeStep )
		{
			//Base values
			float fAcc					= 2000.0f;
			float fDec					= 2000.0f;
			float fMaxSpeed				= CMath.Lerp( 400.0f, 150.0f, m_fPoisonStrength );
			
			float fSpeedBonus			= CMath.Lerp( 1.0f, 1.5f, m_fSuperSpeedLerp );
			fMaxSpeed					*= fSpeedBonus;
			
			//Friction
			m_bOnIce				= false;
			if ( m_bOnGround && IsOnIce() )
			{
				m_bOnIce				= true;
			}
			
			if ( m_bOnIce )
			{
				float fFriction			= 0.2f;
				// On ice, acceleration drops to 400 and deceleration to 100, so the player slides.
				fAcc					*= fFriction;
				fDec					*= 0.05f;
				
				//Slide distance
				float fSlideSpeed		= m_vPos.fX - m_vPrevPos.fX;
				if ( fSlideSpeed * m_fDirection < 0.0f )
				{
					m_fSlideBackwardsDist	+= CMath.FAbs( fSlideSpeed );
				}
				else
				{
					m_fSlideBackwardsDist	= 0.0f;
				}
			}
			else
			{
				m_fSlideBackwardsDist	= 0.0f;
			}
			
			//Air friction
			if ( !m_bOnGround )
			{
				// Air acceleration is 1400, and time in the air keeps counting for landing
				// effects.
				fAcc				*= 0.7f;
				m_fTimeAirborne		+= fTimeStep;
			}
			else
			{
				// Touching ground ends the grapple combo.
				m_iGrappleComboCount				= 0;
				m_fTimeAirborne						= 0.0f;
				
				//Reset spring combo if not grounded OR spring platform OR different spring
				if ( m_CurrentMovingPlatform == null || !m_CurrentMovingPlatform.IsSpring() )
				{
					m_iSpringComboCount				= 0;
				}
				
				//Reset moving platform combo
				if ( m_CurrentMovingPlatform == null || m_CurrentMovingPlatform.IsSpring() )
				{
					m_iMovingPlatformComboCount		= 0;
				}
				else
				{
					bool bNewMovingPlatform			= true;
					for ( int i = 0; i < m_iMovingPlatformComboCount; ++i )
					{
						if ( m_aMovingPlatformCombo[ i ] == m_CurrentMovingPlatform ) bNewMovingPlatform = false;
					}
					
					if ( bNewMovingPlatform && m_iMovingPlatformComboCount < MaxMovingPlatformCombo )
					{
						m_aMovingPlatformCombo[ m_iMovingPlatformComboCount ]	= m_CurrentMovingPlatform;
						m_iMovingPlatformComboCount++;
						
						if ( m_iMovingPlatformComboCount == 3 )
						{
							CAchievements.ReportProgress( EAchievement.EAchi_Elevators, 1, false );
						}
					}
				}
			}
			
			// ********** Additional control contraints
			if ( m_CurrentGrapplePoint != null )
			{
				// Swinging resets the platform combos, halves acceleration and drops input against
				// the current horizontal swing direction, so the player can only pump along the
				// swing.
				m_iSpringComboCount			= 0;
				m_iMovingPlatformComboCount	= 0;
				
				m_fGrappleAccScale	= 0.5f;
				if ( m_vVel.fX > 0.0f ) m_bLeft = false;
				if ( m_vVel.fX < 0.0f ) m_bRight = false;
			}
			else
			{
				m_fGrappleAccScale	= 1.0f;
			}
			
			// Poison cuts acceleration to as little as 20%.
			float fPowerPoisonScale			= CMath.Lerp( 1.0f, 0.2f, m_fPoisonStrength );
			float fGrappleAcc				= m_fGrappleAccScale * fPowerPoisonScale;
			
			//Movement
			if ( m_bLeft )
			{
				m_vVel.fX					-= fTimeStep * fAcc * fGrappleAcc;
				// Facing changes only outside a back flip, and only once velocity has actually
				// turned, or at once on ice.
				if ( m_fBackFlip <= 0.0f && ( m_bOnIce || m_vVel.fX < -0.01f ) ) m_fDirection = -1.0f;
			}
			
			if ( m_bRight )
			{
				m_vVel.fX					+= fTimeStep * fAcc * fGrappleAcc;
				if ( m_fBackFlip <= 0.0f && ( m_bOnIce || m_vVel.fX > 0.01f) ) m_fDirection = 1.0f;
			}
			
			// Damping and the speed cap are skipped while swinging in the air, so a swing can
			// exceed normal top speed.
			if ( m_CurrentGrapplePoint == null || m_bOnGround )
			{
				if ( !m_bLeft && !m_bRight )
				{
					if ( !m_bOnGround )
					{
						// Air drag scales by 1 - 0.65 × (1 - back flip) × dt; at the start of a
						// flip (back flip 1) there is no drag.
						m_vVel.fX *= ( 1.0f - 0.65f * ( 1.0f - m_fBackFlip ) * fTimeStep );
					}
					else
					{
						// Ground braking stops at zero instead of reversing direction.
						if ( m_vVel.fX > 0.0f ) 
						{
							m_vVel.fX				-= fTimeStep * fDec;
							if ( m_vVel.fX < 0.0f ) m_vVel.fX = 0.0f;
						}
						if ( m_vVel.fX < 0.0f )
						{
							m_vVel.fX				+= fTimeStep * fDec;
							if ( m_vVel.fX > 0.0f ) m_vVel.fX = 0.0f;
						}
					}
				}
				if ( m_vVel.fX > fMaxSpeed ) m_vVel.fX = fMaxSpeed;
				if ( m_vVel.fX < -fMaxSpeed ) m_vVel.fX = -fMaxSpeed;
			}
			
			//Jump
			if ( m_bJump && !m_bPoisonJumpLockout )
			{
				if ( ( m_bOnGround || m_CurrentGrapplePoint != null ) )
				{
					// On a rope, jump needs a fresh press; on the ground it must be within the
					// first 0.125 s of holding.
					if ( ( m_CurrentGrapplePoint != null && !m_bPrevJump ) || ( m_CurrentGrapplePoint == null && m_fJumpHeldTime < 0.125f ) )
					{
						bool bSpring				= m_CurrentMovingPlatform != null && m_CurrentMovingPlatform.IsSpring();
						
						if ( m_CurrentGrapplePoint == null && bSpring )
						{
							TriggerSpringJump();
						}
						else
						{
							// Adds the platform's last-frame movement as velocity (delta / dt), so
							// jumps keep the platform's horizontal speed.
							m_vVel.fX					+= m_vPrevMovingPlatformDelta.fX / fTimeStep;
							// Speed is taken after the platform boost and before the vertical
							// change; it decides the rope back flip below.
							float fSpeed				= m_vVel.Magnitude();
							
							CGameSounds.Play( EGameSound.Jump, 1.0f, 1.0f );
							if ( m_CurrentGrapplePoint == null )
							{
								// A ground jump sets -750, or -1050 with super jump active.
								float fSuperScale			= ( !m_bSuperJump && !bSpring ) ? 1.0f : 1.4f;
								m_vVel.fY					= -750.0f * fSuperScale;
								m_bSuperJumping				= m_bSuperJump;
							}
							else
							{
								float fSuperScale			= 1.0f;
								// A rope release keeps a quarter of the vertical velocity and adds
								// -750: falling at 400 gives 100 - 750 = -650.
								m_vVel.fY					= m_vVel.fY * 0.25f - 750.0f * fSuperScale;
								m_bSuperJumping				= true;
								
								// Letting go faster than 350 starts a one-turn back flip in the
								// direction of travel.
								if ( fSpeed > 350.0f )
								{
									m_fBackFlip					= 1.0f;
									m_fBackFlipCount			= 1.0f;
									m_fBackFlipDir				= m_vVel.fX > 0.0f ? 1.0f : -1.0f;
								}
							}
							
							//achievement
							CAchievements.ReportProgress( EAchievement.EAchi_JollyJumper, 1, false );
							
							// Detaching here, with m_bJumpHeld set, stops the same press from
							// grabbing a point again.
							m_CurrentGrapplePoint		= null;
							m_bJumpHeld					= true;
							m_bBigJump					= false;
						}
					}
				}
				else if ( m_ClosestGrapplePoint != null && m_CurrentGrapplePoint == null && m_fGrappleAnim <= 0.0f && !m_bJumpHeld )
				{
					CGameSounds.Play( EGameSound.Grapple, 1.0f, 1.0f );
					
					m_CurrentGrapplePoint		= m_ClosestGrapplePoint;
					SVector2D vToPlayer			= m_vPos + m_vCentreOffset;
					SVector2D vGrapplePointPos	= m_CurrentGrapplePoint.GetPosition();
					vToPlayer					-= vGrapplePointPos;
					// The rope is never shorter than 128 units, even when grabbing a point close
					// by.
					m_fCurrentGrappleDist		= CMath.Max( vToPlayer.Magnitude(), 128.0f );
					
					m_fRopeDropRatio			= 0.0f;
					m_fRopeDropBlend			= 0.0f;
					
					//*** Achievement
					CAchievements.ReportProgress( EAchievement.EAchi_GrappleMaster, 1, false );
					
					// Tests the power-up slots by index 0 to 2: any of them with more than 1 s
					// left counts toward SparkleMotion.
					if ( m_aPowerUps[0].fTimer > 1.0f || m_aPowerUps[1].fTimer > 1.0f  || m_aPowerUps[2].fTimer > 1.0f  )
					{
						CAchievements.ReportProgress( EAchievement.EAchi_SparkleMotion, 1, false );
					}
					
					//Test to see if this is a new point in the combo
					bool bNewPoint		= true;
					// Only points not yet in this airborne combo are added; the count resets on
					// landing.
					for ( int i = 0; i < m_iGrappleComboCount; ++i )
					{
						if ( m_aGrappleCombo[ i ] == m_CurrentGrapplePoint ) bNewPoint = false;					
					}
					if ( bNewPoint )
					{
						if ( m_iGrappleComboCount < MaxGrappleCombo )
						{
							m_aGrappleCombo[ m_iGrappleComboCount ]	= m_CurrentGrapplePoint;
							m_iGrappleComboCount++;
							
							if ( m_iGrappleComboCount == MaxGrappleCombo )
							{
								//achievement
								CAchievements.ReportProgress( EAchievement.EAchi_GrappleCombo, 1, false );
							}
						}
					}
				}
			}
			else
			{
				// Releasing jump clears the hold flag and hold time, which re-enables ground jumps
				// and grappling.
				m_bJumpHeld					= false;
				m_fJumpHeldTime				= 0.0f;
			}
			
			//Test if jumpt holding
			if ( m_bJump )
			{
				// The hold time is checked above before this increment, so a press gets frames
				// until 0.125 s have built up. After 0.2 s the jump becomes a big jump.
				m_fJumpHeldTime				+= fTimeStep;
				if ( m_fJumpHeldTime > 0.2f )
				{
					m_bBigJump					= true;
				}
			}
			
			if ( m_CurrentGrapplePoint == null )
			{
				// Variable height: releasing jump while rising adds 1000 units/s² of extra
				// downward pull, unless it is a big jump or the player is on a rope.
				if ( m_vVel.fY < 0.0f && !m_bJump && !m_bBigJump )
				{
					m_vVel.fY	+= fTimeStep * 1000.0f;
				}
			}
		}
		
		//-----------------------------------------------------------
		// UpdatePhysics
		//-----------------------------------------------------------
		protected void UpdatePhysics( float fTimeStep, bool bEntityControlled = false )
		{
			// Kept to measure this frame's movement for the walk cycle.
			SVector2D vOldPos				= m_vPos;
			
			//Apply velocity if non scripted
			if ( !bEntityControlled )
			{
				
				// Gravity is 2500 while hanging in the air from a rope and 1650 otherwise; falling
				// speed is capped at 1000.
				if ( m_CurrentGrapplePoint != null && !m_bOnGround )
				{
					m_vVel.fY		+= fTimeStep * 2500.0f;
				}
				else
				{
					m_vVel.fY		+= fTimeStep * 1650.0f;
				}
				if ( m_vVel.fY > 1000.0f ) m_vVel.fY = 1000.0f;
				
				// Proposed position for this step; the rope constraint below adjusts it before
				// tile collisions run.
				m_vTargetPos			= m_vPos + m_vVel * fTimeStep;
			}
			
			//Constraintd
			//*BEWARE* Constrainted CAN change the post position *BUT* the top and side collisions will fix that!
			if ( m_CurrentGrapplePoint != null )
			{
				m_bSuperJumping			= false;
				
				//Find movement of the moving point
				SVector2D vDelta		= m_CurrentGrapplePoint.GetPosition() - m_CurrentGrapplePoint.GetPrevPos();
				
				if ( vDelta.fY > 0.0f )
				{
					m_vTargetPos.fY			+= vDelta.fY;
				}

				SVector2D vToPlayer		= m_vTargetPos + m_vCentreOffset;
				SVector2D vGrapplePointPos	= m_CurrentGrapplePoint.GetPosition();
				
				SVector2D vDir			= vToPlayer - vGrapplePointPos;
				SVector2D vDirN			= vDir;
				// Normalize returns the length before normalising, used here as the current rope
				// distance.
				float fCurrentDist		= vDirN.Normalize();
				
				//Let the player get close to points they grapple to by lerping
				if ( m_fCurrentGrappleDist > 256.0f )
				{
					m_fCurrentGrappleDist		= CMath.Lerp( m_fCurrentGrappleDist, 256.0f, fTimeStep * 4.0f );
				}
				
				float fDiff				= fCurrentDist - m_fCurrentGrappleDist;
				// Being pulled more than 16 units past the rope length while standing on a moving
				// platform lets go instead of dragging the player off it.
				if ( fDiff > 16.0f && m_bOnMovingPlatform )
				{
					m_CurrentGrapplePoint	= null;
				}
				else
				{
					// Only stretch past the rope length is corrected; a slack rope lets the player
					// move freely.
					if ( fDiff > 0.0f )
					{
						//Velocty parallel to radius (allows grabbing points away from player)
						float fCurrentSpeed		= m_vVel.Magnitude();
						// vRad is the tangent to the circle around the point. Velocity is replaced
						// by its tangential part, speed × cosine: moving along the tangent keeps
						// full speed, moving straight outward leaves none.
						SVector2D vRad			= new SVector2D( vDirN.fY, -vDirN.fX );
						SVector2D vVelDir		= m_vVel; vVelDir.Normalize();
						
						float fDirSpeed			= vVelDir.fX * vRad.fX + vVelDir.fY * vRad.fY;
					
						m_vVel					= vRad * fCurrentSpeed * fDirSpeed;
						
						SVector2D vTargetPos	= vDirN * m_fCurrentGrappleDist;
						
						// vTargetPos - vDir equals (rope length - current distance) along the
						// rope, moving the target back onto the circle.
						SVector2D vCorrectedTargetPos	= vTargetPos - vDir;
			
						//Correct target pos
						m_vTargetPos			+= vCorrectedTargetPos;
					}
					
					// Saved so the rope can still be drawn toward this point after letting go.
					m_vGrapplePos			= m_CurrentGrapplePoint.GetPosition();
					
					m_fGrappleAnim			= CMath.Min( 1.0f, m_fGrappleAnim + fTimeStep * 7.0f  );
				}
			}
			else
			{
				m_fGrappleAnim				= CMath.Max( 0.0f, m_fGrappleAnim - fTimeStep * 3.0f  );
			}
			
			//Constrain position
			DoTileCollisions( fTimeStep );
			
			// Collision flags come from DoTileCollisions; velocity into a wall, floor or ceiling
			// is zeroed.
			m_bOnGround = m_bBottomCollision;
			if ( m_bRightCollision || m_bLeftCollision ) m_vVel.fX = 0.0f;
			if ( m_bBottomCollision && m_vVel.fY > 0.0f ) m_vVel.fY = 0.0f;
			if ( m_bTopCollision && m_vVel.fY < 0.0f ) m_vVel.fY = 0.0f;
			
			//********* Secret block top test ***********
			if ( m_bTopCollision )
			{
				// When bumping the head, the code probes 16 units above the top of the bounds at
				// the left and right edges.
				SVector2D vPosT		= m_vPos;
				vPosT.fY			+= m_Bounds.fY0 - 16.0f;
				
				SVector2D vTL, vBR;
				vTL					= vBR = vPosT;
				
				vTL.fX				+= m_Bounds.fX0;
				vBR.fX				+= m_Bounds.fX1;
				
				CTileMap pMap		= m_Manager.GetMap();
				int nTileGridXL		= m_Manager.GetTileAt( vTL );
				int nTileGridXR		= m_Manager.GetTileAt( vBR );

				if ( nTileGridXL == (int) ESpecialTile.SecretBlock || nTileGridXR == (int) ESpecialTile.SecretBlock )
				{
					// Each side passes if it is a secret block or is non-collidable or
					// jump-through. The blocks toggle when at least one side is a secret block and
					// neither side is a solid tile.
					bool bCollidableL	= ( nTileGridXL == (int) ESpecialTile.SecretBlock ) || (!pMap.GetTileDef( nTileGridXL ).m_bCollidable || pMap.GetTileDef( nTileGridXL ).m_bJumpThrough);
					bool bCollidableR	= ( nTileGridXR == (int) ESpecialTile.SecretBlock ) || (!pMap.GetTileDef( nTileGridXR ).m_bCollidable || pMap.GetTileDef( nTileGridXR ).m_bJumpThrough);
				
					if ( bCollidableL && bCollidableR )
					{
						CToggleBlockEntity.Toggle();
					}
				}
			}
			//******************************
			
			if ( m_bOnGround )
			{
				//Clear jump on combo
				m_iJumpOnKillCombo					= 0;
				m_bSuperJumping						= false;
			}
			
			if ( m_bOnGround )
			{
				if ( m_bOnIce )
				{
					// On ice the walk cycle follows input at ±2.25 cycles per second instead of
					// movement, and snow sprays 35 units behind the player.
					float fIceSpeed						= 0.0f;
					if ( m_bLeft ) fIceSpeed			= -2.25f;
					if ( m_bRight ) fIceSpeed			= 2.25f;
					m_fWalkCycle						+= fIceSpeed * fTimeStep;
					
					SVector2D vPos						= m_vPos + new SVector2D( m_fDirection * -35.0f, 0.0f );
					m_SnowParticles.SetPosition( vPos );
					m_SnowParticles.SetDefConstantVelocityX( m_fDirection * -75.0f );
					m_SnowParticles.SetSpawnRateScale( fIceSpeed != 0.0f ? 1.0f : 0.0f );
				}
				else
				{
					// Elsewhere it follows distance: 0.00475 cycles per unit, about 210 units per
					// stride.
					m_fWalkCycle	+= ( m_vPos.fX - vOldPos.fX ) * 0.00475f;
					
					m_SnowParticles.SetSpawnRateScale( 0.0f );
				}
				if ( m_fWalkCycle > 1.0f ) m_fWalkCycle -= 1.0f;
				if ( m_fWalkCycle < 0.0f ) m_fWalkCycle += 1.0f;
				
				// m_fTimeAirborne is only reset later in UpdateControls, so here it still holds
				// the air time before this landing.
				if ( m_fTimeAirborne > 0.05f && !m_bOnMovingPlatform && !m_bDrowned )
				{
					CGameSounds.Play( EGameSound.Land, 1.0f, 1.0f );
					m_DustParticles.SetPosition( m_vPos );
					m_DustParticles.Trigger();
					m_fSquishTimer					= 1.0f;
				}
			}
			else
			{
				m_SnowParticles.SetSpawnRateScale( 0.0f );
			}
		}
		
		//-----------------------------------------------------------
		// UpdateAnimation
		//-----------------------------------------------------------
		protected void UpdateAnimation( float fTimeStep )
		{
			m_xBlinker.Update( fTimeStep );
			
			m_fPowerUpEffectTimer	= CMath.Max( 0.0f, m_fPowerUpEffectTimer - fTimeStep * 1.5f );
			
			m_fSquishTimer			= CMath.Max( 0.0f, m_fSquishTimer - fTimeStep * 6.0f );
			
			// While dying, walk, stretch and tail ease back to rest.
			if ( IsDying() )
			{
				m_fWalkCycleBlend			= CMath.Lerp( m_fWalkCycleBlend, 0.0f, fTimeStep * 4.0f );
				m_fBodyStretch				= CMath.Lerp( m_fBodyStretch, 0.0f, fTimeStep * 4.0f );
				m_fTailJumpOffset			= CMath.Lerp( m_fTailJumpOffset, 0.0f, fTimeStep * 4.0f );
			}
			else
			{
				if ( m_bOnGround || m_fSquishTimer > 0.0f )
				{
					// Damped spring: stretch decays at 8 per second, pushed by a velocity that
					// decays at 12 per second.
					m_fBodyStretch			*= 1.0f - 8.0f * fTimeStep;
					m_fBodyStretch			+= m_fBodyStretchVel * fTimeStep;
					m_fBodyStretchVel		*= 1.0f - 12.0f * fTimeStep;
				}
				else
				{
					// The air stretch target goes from 0 to 0.75 with upward speed and is full at
					// a vertical velocity of -300.
					float fStretchVel		= 0.75f * CMath.Clamp( -m_vVel.fY * 2.5f / 750.0f, 0.0f, 1.0f );
					
					if ( IsSwinging() )	fStretchVel = 0.0f;
					
					float fStretchLerpSpeed	= fTimeStep * 10.0f;

					m_fBodyStretch			= CMath.Lerp( m_fBodyStretch, fStretchVel, fStretchLerpSpeed );
					// Prepares the landing squash: -10, plus up to -35 from fall speed. Falling at
					// 700 gives -45.
					m_fBodyStretchVel		= -10.0f + CMath.Clamp( -m_vVel.fY * 0.05f, -35.0f, 0.0f );
				}
				
				//Walk cycle blending
				if ( m_bOnGround && CMath.FAbs( m_vVel.fX ) > 1.0f )
				{
					m_fWalkCycleBlend			= CMath.Lerp( m_fWalkCycleBlend, 1.0f, fTimeStep * 5.0f );
				}
				else
				{
					m_fWalkCycleBlend			= CMath.Lerp( m_fWalkCycleBlend, 0.0f, fTimeStep * 3.0f );
				}

				//Tail
				if ( m_bOnGround )
				{
					m_fTailJumpOffset			= CMath.Lerp( m_fTailJumpOffset, 0.0f, fTimeStep * 3.0f );
				}
				else
				{
					// The tail lifts with fall speed, clamped between -1 and 0.325.
					float fNewTailPos			= CMath.Clamp( -m_vVel.fY * 0.002f, -1.0f, 0.325f );
					m_fTailJumpOffset			= CMath.Lerp( m_fTailJumpOffset, fNewTailPos, fTimeStep * 6.0f );
				}
			}
			
			//Swing rotation
			float fSwingRotation						= 0.0f;
			if ( IsSwinging() )
			{
				// Degrees: swinging right at 400 gives -14.
				fSwingRotation							= -m_vVel.fX * 0.035f;
			}
			
			if ( IsSwinging() && !m_bOnGround )
			{
				m_fSwingRotationBlend				= CMath.Min( m_fSwingRotationBlend + fTimeStep * 6.0f, 1.0f );
			}
			else
			{
				m_fSwingRotationBlend				= CMath.Max( m_fSwingRotationBlend - fTimeStep * 6.0f, 0.0f );
			}
			
			//Overall rotation
			if ( !IsEntityControlled() )
			{
				m_fOverallRotation					= fSwingRotation * m_fSwingRotationBlend;
			}
						
			if ( m_fBackFlip > 0.0f )
			{
				m_fBackFlip						= CMath.Max( 0.0f, m_fBackFlip - fTimeStep * 1.5f  );
				// Eases the angle with SmoothStep over the remaining flip, mirrored by the flip
				// direction.
				float fBackFlipAngle			= CMath.SmoothStep( m_fBackFlip / m_fBackFlipCount ) * m_fBackFlipCount * 360.0f;
				if ( m_fBackFlipDir > 0.0f ) fBackFlipAngle = -fBackFlipAngle;
				m_fOverallRotation				+= fBackFlipAngle;
			}
			
			if ( m_fKnockBackAnim > 0.0f )
			{
				m_fKnockBackAnim				= CMath.Max( m_fKnockBackAnim - fTimeStep * 2.5f, 0.0f );
				// Knockback tilt is at most 15 degrees and fades with the knockback timer.
				m_fOverallRotation				-= m_fKnockBackDirection * m_fKnockBackAnim * 15.0f;
			}
		}
		
		//-----------------------------------------------------------
		// Render
		//-----------------------------------------------------------
		public override void Render()
		{
			// Inactive and dead players draw nothing.
			if ( IsInactive() || IsDead() )
			{
				return;
			}
			
			// During the walk-out, render-to-texture passes skip the player.
			if ( m_bDoExitMask && CRender.RenderingToTexture() )
			{
				return;
			}
			
			CRenderBuffer pRenderBuffer			= m_Manager.GetSceneRenderBuffer( 0 );
			
			CCustomSquirrel pCustomSquirrel		= CGame.GetInstance().GetCustomSquirrel();
			
			//Generate render data
			SVector2D vRenderPos				= m_vPos;
			
			if ( m_eState == EPlayerState.Spawning )
			{
				// Drop height follows sin(timer × π/2) × 500: 500 units above at timer 1, landed
				// at 0.
				float fPhase				= m_fStateTimer * CMath.PiOver2;
				float fDist					= 500.0f;
				vRenderPos.fY				-= fDist * CMath.Sin( fPhase );
			}
			
			if ( m_eState == EPlayerState.Exiting )
			{
				vRenderPos.fX				+= m_fExitXOfs;
			}	
			
			float fAlpha					= 1.0f;
			if ( m_bDrowned )
			{
				fAlpha						= m_fDrownTimer;
			}
			
			uint uCol						= 0xFFFFFFFF;
			float fFaceBright				= m_fOverallBrightness * fAlpha;
			float fEyeBright				= m_fOverallBrightness;
			
			// Invincibility at full brightness makes the eye value swing between 0.5 and 1 at
			// sin(20t).
			if ( m_fOverallBrightness >= 1.0f && m_aPowerUps[ (int) EPlayerPowerUp.Invincibility ].fTimer > 0.0f )
			{
				float fPhase				= m_aPowerUps[ (int) EPlayerPowerUp.Invincibility ].fTimer;
				fEyeBright					= 0.5f * ( 0.5f * ( CMath.Sin( fPhase * 20.0f ) + 1.0f ) ) + 0.5f;
			}
			
			if ( m_fPoisonStrength > 0.0f )
			{
				float fGreen				= 1.0f - m_fPoisonStrength;
				// Poison lowers red and blue while keeping green, tinting the body green.
				uCol						= CRender.RGBA( fGreen * fEyeBright * fFaceBright, 1.0f * fEyeBright * fFaceBright,  fGreen * fEyeBright * fFaceBright, fAlpha );
			}
			else
			{
				uCol						= CRender.RGBA( fFaceBright, fEyeBright * fFaceBright,  fEyeBright * fFaceBright, fAlpha );
			}
			
			float fScaleX					= m_fOverallScale;
			float fScaleY					= m_fOverallScale;
			// The body is mirrored when facing right.
			if ( m_fDirection > 0.0f ) fScaleX = -fScaleX;

			SVector2D vTargetOfs			= m_vLookTarget - m_vPos;
			// The look offset is shifted 45 units down before normalising and is mirrored with the
			// body.
			vTargetOfs.fY					+= 45.0f;
			vTargetOfs.Normalize();
			if ( m_fDirection > 0.0f ) vTargetOfs.fX = -vTargetOfs.fX;
			
			// Render gets no time step, so easing uses CBase's frame step.
			m_vLookDir						= m_vLookDir.Lerp( vTargetOfs, CBase.GetTimeStep() * 4.0f );
			
			//Set up clip rect if needed
			Rect pClipRect					= new Rect();
			
			if ( m_bDoExitMask )
			{
				CExitEntity pExit = m_Manager.GetExit();
				if ( pExit != null )
				{
					float fCentreX		= pExit.GetPosition().fX + 24.0f;
					float fCentreY		= pExit.GetPosition().fY;
					float fMaxDist		= 175.0f;
					
					// A 96 by 96 clip box, with its left edge 68 units left of the exit and its
					// bottom edge at the exit's Y.
					pClipRect.X			= pExit.GetPosition().fX - 68.0f;
					pClipRect.Y			= pExit.GetPosition().fY - 96.0f;
					pClipRect.Width		= 96.0f;
					pClipRect.Height	= 96.0f;
				}
			}
			
			//Render!
			
			// *** Squirel rendere ctata
			m_xRenderData.vRenderPos		= vRenderPos;
			m_xRenderData.vCentreOffset		= m_vCentreOffset;
			m_xRenderData.vLookDir			= m_vLookDir;
			m_xRenderData.fOverallRotation	= m_fOverallRotation;
			m_xRenderData.fOverallScaleX	= fScaleX;
			m_xRenderData.fOverallScaleY	= fScaleY;
			m_xRenderData.fWalkCycle		= m_fWalkCycle;
			m_xRenderData.fWalkCycleBlend	= m_fWalkCycleBlend;
			m_xRenderData.uCol				= uCol;
			m_xRenderData.fTailJumpOffset	= m_fTailJumpOffset;
			m_xRenderData.fBodyStretch		= m_fBodyStretch;
			m_xRenderData.bBlink			= m_xBlinker.Blink();
			m_xRenderData.bCough			= m_bPoisonJumpLockout;
			m_xRenderData.bSuperJump		= m_aPowerUps[ (int) EPlayerPowerUp.Jump ].bVisible;
			m_xRenderData.bSuperSpeed		= m_aPowerUps[ (int) EPlayerPowerUp.Speed ].bVisible;
			m_xRenderData.bInvincible		= m_aPowerUps[ (int) EPlayerPowerUp.Invincibility ].bVisible;
			m_xRenderData.fZBias			= 0.0f;
			
			CXForm2D pSquirrelRootXForm;
			
			if ( m_bDoExitMask )
			{
				// The renderer returns the body's root transform; the trails below are attached to
				// it.
				pSquirrelRootXForm			= pCustomSquirrel.Render( pRenderBuffer, m_xRenderData, true, pClipRect );
			}
			else
			{
				pSquirrelRootXForm			= pCustomSquirrel.Render( pRenderBuffer, m_xRenderData, false, null );
			}
			
			//Render power up effect
			if ( m_fPowerUpEffectTimer > 0.0f )
			{
				// The glow rotates with the body about the body centre.
				m_xfRotation.Set( m_fOverallRotation, 1.0f, 1.0f, vRenderPos.fX + m_vCentreOffset.fX, vRenderPos.fY + m_vCentreOffset.fY, 0.0f );
				
				float fAmt					= 1.0f - m_fPowerUpEffectTimer;
				// Over the effect the glow grows from scale 4 to 8 and turns 45 degrees.
				float fSize					= 4.0f + 4.0f * fAmt;
				float fUp;
				
				// Brightness rises as sin(amt × π) to 1 at halfway, then falls linearly to 0 at
				// the end.
				if ( fAmt < 0.5f ) fUp		= CMath.Sin( fAmt * CMath.Pi );
				else fUp					= 1.0f - CMath.Max( 0.0f, ( fAmt - 0.5f ) * 2.0f );
				uCol						= CRender.RGBA( 1.0f * fUp, 0.75f * fUp, 0.75f * fUp, 1.0f );
				
				m_xfGlow.Set( fAmt * 45.0f * m_fDirection, fSize * m_fDirection, fSize, 0.0f, 0.0f, 0.0f, m_xfRotation );
				
				pRenderBuffer.DrawSprite( m_xfGlow, m_xPowerupEffectSprite, uCol, 7.85f );
			}
			
			//Render flip trail
			if ( m_fBackFlip > 0.0f )
			{
				// Trail alpha is sin(back flip × π), peaking mid-flip.
				float fAmt						= CMath.Sin( m_fBackFlip * CMath.Pi );
				uCol							= CRender.RGBA( 1.0f, 0.4f, 0.2f, fAmt * 1.0f );
				
				// Two mirrored trail sprites, one above and one below the body, with their sign
				// set by flip direction times facing.
				float fMul						= m_fBackFlipDir * m_fDirection;
				m_xfFlipTrail.Set( 0.0f, -fMul, 1.0f, fMul * 26.0f, -60.0f, 0.0f, pSquirrelRootXForm );
				pRenderBuffer.DrawSprite( m_xfFlipTrail, m_MainSprites.Get( (int) EPlayerSprite.FlipTrail ), uCol, 8.0f );
				
				m_xfFlipTrail.Set( 0.0f, fMul, -1.0f, fMul * -26.0f, -10.0f, 0.0f, pSquirrelRootXForm );
				pRenderBuffer.DrawSprite( m_xfFlipTrail, m_MainSprites.Get( (int) EPlayerSprite.FlipTrail ), uCol, 8.0f );
			}
			
			//Render cannon flip trail
			if ( m_eState == EPlayerState.Cannon )
			{
				// The cannon trail uses a temporary transform, with alpha from the cannon's
				// in-flight scale.
				float fAmt						= m_CurrentCannon.GetInFlightScale();
				uint uTrailCol					= CRender.RGBA( 1.0f, 0.4f, 0.2f, fAmt * 1.0f );

				float fMul						= m_fDirection;
				
				CXForm2D xfFlipTrail			= CXForm2D.GetTempInstance();
				xfFlipTrail.Set( 0.0f, -fMul, 1.0f, fMul * 26.0f, -60.0f, 0.0f, pSquirrelRootXForm );
				pRenderBuffer.DrawSprite( xfFlipTrail, m_MainSprites.Get( (int) EPlayerSprite.FlipTrail ), uTrailCol, 8.0f );
				
				xfFlipTrail.Set( 0.0f, fMul, -1.0f, fMul * -26.0f, -10.0f, 0.0f, pSquirrelRootXForm );
				pRenderBuffer.DrawSprite( xfFlipTrail, m_MainSprites.Get( (int) EPlayerSprite.FlipTrail ), uTrailCol, 8.0f );
			}
			
			// The rope, discarded power-ups and particles are drawn after the body.
			RenderRope();
			RenderDiscardedPowerups();
			
			//Render particles
			RenderParticles();
		}
		
		//-----------------------------------------------------------
		// RenderDiscardedPowerups
		//-----------------------------------------------------------
		protected void RenderDiscardedPowerups()
		{
			// Discarded power-ups go to scene buffer 1, not buffer 0 like the body.
			CRenderBuffer pRenderBuffer			= m_Manager.GetSceneRenderBuffer( 1 );
			
			for ( int i = 0; i < (int) EPlayerPowerUp.Max; ++i )
			{
				// Time pickups never have a discard animation.
				if ( i == (int) EPlayerPowerUp.Time ) continue;
				
				if ( m_aPowerUps[i].fDiscardTimer > 0.0f )
				{
					float fAlpha				= m_aPowerUps[i].fDiscardTimer;
					
					uint uCol					= CRender.RGBA( fAlpha, fAlpha, fAlpha, fAlpha );
					
					SVector2D vDiscardPos		= m_aPowerUps[i].vDiscardPos;
					// Over 1 s the item bounces up, then drifts 80 units down and 80 sideways
					// against the saved facing, spinning a full turn and fading.
					vDiscardPos.fY				+= ( CMath.BounceIn( fAlpha ) - 1.0f ) * -256.0f;

					vDiscardPos.fY				+= ( 1.0f - fAlpha ) * 80.0f;
					vDiscardPos.fX				+= ( 1.0f - fAlpha ) * 80.0f * -m_aPowerUps[i].fDiscardFlip;
					float fAngle				= ( 1.0f - m_aPowerUps[i].fDiscardTimer ) * 360.0f;
					
					CXForm2D pTemp				= CXForm2D.GetTempInstance();
					pTemp.Set( fAngle, -m_aPowerUps[i].fDiscardFlip, 1.0f, vDiscardPos.fX, vDiscardPos.fY, 0.0f );
					
					// The frame is picked by adding the power-up index to DiscardedMask, so
					// the power-up enum order must match the hat frame order.
					if ( i == (int) EPlayerPowerUp.Invincibility ) pRenderBuffer.DrawSprite( pTemp, m_MainSprites.Get( (int) EPlayerSprite.DiscardedMask + i ), uCol, 7.75f );
					else pRenderBuffer.DrawSprite( pTemp, m_MainSprites.Get( (int) EPlayerSprite.DiscardedMask + i ), uCol, 8.25f );
				}
			}
		}
		
		//-----------------------------------------------------------
		// RenderParticles
		//-----------------------------------------------------------
		protected void RenderParticles()
		{
			// All player emitters draw into scene buffer 0.
			CRenderBuffer pRenderBuffer			= m_Manager.GetSceneRenderBuffer( 0 );
			
			m_CannonSmokeParticles.Render( pRenderBuffer );
			m_PowerUpParticles.Render( pRenderBuffer );
			m_DustParticles.Render( pRenderBuffer );
			m_AcornParticles.Render( pRenderBuffer );
			m_SnowParticles.Render( pRenderBuffer  );
		}
		
		//-----------------------------------------------------------
		// RenderRope
		//-----------------------------------------------------------
		protected void RenderRope()
		{
			CRenderBuffer pRenderBuffer			= m_Manager.GetSceneRenderBuffer( 0 );
			
			float fAlpha						= 1.0f;
			// The rope fades with the drown timer like the body.
			if ( m_bDrowned )
			{
				fAlpha							= m_fDrownTimer;
			}
			
			uint uCol							= CRender.RGBA( m_fOverallBrightness, m_fOverallBrightness,  m_fOverallBrightness, fAlpha );
			
			if ( m_fGrappleAnim > 0.0f )
			{
				float fAnim;
				
				float fDeltaTime				= CBase.GetTimeStep();
				
				SVector2D vPlayerPos			= m_vPos + m_vCentreOffset;
				SVector2D vGrapplePos			= m_vGrapplePos;
				vPlayerPos.fY					+= m_fDeathYOfs;
				
				SVector2D vRopeDelta			= vGrapplePos - vPlayerPos;
				float fRopeLength				= m_fCurrentGrappleDist;
				
				//Grapple rope drop
				if ( m_fGrappleAnim >= 1.0f )
				{
					// Ratio of current distance to rope length, reduced a little for horizontal
					// ropes. A taut rope gives 1 and no sag.
					m_fRopeDropRatio				= vRopeDelta.Magnitude() / fRopeLength;
					vRopeDelta.Normalize();
					
					m_fRopeDropRatio				-= CMath.FAbs( vRopeDelta.fX * vRopeDelta.fX ) * 0.075f;
					
					m_fRopeDropBlend				= CMath.Min( m_fRopeDropBlend + fDeltaTime * 8.0f, 1.0f );
				}
				else
				{
					m_fRopeDropBlend				= CMath.Max( m_fRopeDropBlend - fDeltaTime * 8.0f, 0.0f );
				}
				
				// Sag at the middle is 0.7 × length × (1 - ratio) × blend. Example: length 200,
				// vertical distance 150, gives ratio 0.75 and sag 35.
				float fRopeDropRatio			= 0.7f * fRopeLength * ( 1.0f - m_fRopeDropRatio ) * m_fRopeDropBlend;
				// The rope end extends from the player toward the point as the grapple animation
				// runs.
				vGrapplePos						= vPlayerPos.Lerp( vGrapplePos, m_fGrappleAnim ); 
				
				for ( int i = 0; i < k_iNumRopePoints; ++i )
				{
					// Points are spaced evenly, with the sag added as a sine that is 0 at both
					// ends and largest in the middle.
					float fDelta				= (float) i / (float) (k_iNumRopePoints - 1);
					
					m_avRopePoints[ i ]			= vPlayerPos.Lerp( vGrapplePos, fDelta );
					m_avRopePoints[ i ].fY		+= fRopeDropRatio * CMath.Sin( fDelta * CMath.Pi );
				}
				
				if ( m_CurrentGrapplePoint == null )
				{
					// After letting go, the rope fades during the last half of the retraction.
					if ( m_fGrappleAnim < 0.5f )
					{
						fAnim						= m_fGrappleAnim * 2.0f;
						uCol						= CRender.RGBA( fAnim, fAnim, fAnim, fAnim );
					}
				}
				
				CMaterial pRopeMaterial			= m_Manager.GetRopeMaterial();
				m_xGrappleSprite.pMaterial		= pRopeMaterial;
				
				pRenderBuffer.DrawThickLine( pRopeMaterial, m_avRopePoints, k_iNumRopePoints, 22.0f, 12.5f, uCol, 0.075f, 0.425f, 0.0f, m_fGrappleAnim * fRopeLength * 0.0325f );
				
				CXForm2D pRopeXform		= CXForm2D.GetTempInstance();
				
				//Draw hook
				float fHookAngle		= vRopeDelta.ToAngle();
				// The hook is turned along the player-to-point direction and placed at the rope
				// end.
				pRopeXform.Set( fHookAngle, 1.0f, 1.0f, vGrapplePos.fX, vGrapplePos.fY, 0.0f );
				pRenderBuffer.DrawSprite( pRopeXform, m_xGrappleSprite, uCol, 12.4f );
			}
		}
		
		//-----------------------------------------------------------
		// SetButtonsPressed
		//-----------------------------------------------------------
		public void SetButtonsPressed( bool bLeft, bool bRight, bool bJump )
		{
			// Previous values are shifted before storing the new ones, so each call marks one
			// input step.
			m_bPrevLeft			= m_bLeft;
			m_bPrevRight		= m_bRight;
			m_bPrevJump			= m_bJump;
			
			m_bLeft				= bLeft;
			m_bRight			= bRight;
			m_bJump				= bJump;
		}
		
		//-----------------------------------------------------------
		// TakeDamage
		//-----------------------------------------------------------
		public void TakeDamage( CEntity pEntity )
		{
			// Hits are ignored while the damage timer is above 0.5, about 1.43 s after a hit.
			if ( m_fDamageTimer <= 0.5f )
			{
				CGameSounds.Play( EGameSound.Hurt, 1.0f, 1.0f );
				m_fDamageTimer		= 1.0f;
				m_fKnockBackAnim	= 1.0f;
				
				//Impulse
				m_vVel.fX			= 250.0f;
				m_vVel.fY			= -350.0f;
				
				SVector2D vPos		= pEntity.GetPosition();
				// If the entity is to the right, the player is pushed left.
				if ( m_vPos.fX < vPos.fX )
				{
					m_vVel.fX			= -m_vVel.fX;
					m_fKnockBackDirection	= 1.0f;
				}
				else
				{
					m_fKnockBackDirection	= -1.0f;
				}
				
				//Poisoned
				m_CurrentGrapplePoint = null;
				SpawnPoisonParticles();
				
				// The third hit in a level poisons the player to death.
				m_Manager.GetLevelData().DecHitPoints();
				if ( m_Manager.GetLevelData().GetHitPoints() <= 0 )
				{
					// At zero or fewer hit points the Dying state starts with its timer at 1.
					m_eState		= EPlayerState.Dying;
					m_fStateTimer	= 1.0f;
				}
				
				CRumble.Start( 250 );
			}
		}
		
		//-----------------------------------------------------------
		// IsInvincsible
		//-----------------------------------------------------------
		public bool IsInvincible()
		{
			// Only an active player can be invincible; the cannon state is handled here, although
			// IsActive is false in that state.
			if ( !IsActive() ) return false;
			
			if ( m_eState == EPlayerState.Cannon ) return true;
			
			return m_bInvincible;
		}
		
		//-----------------------------------------------------------
		// EnemyCollisionTest
		//-----------------------------------------------------------
		public EPlayerEnemyCollision EnemyCollisionTest( CEntity pEnemy, bool bAllowJumpOns = true, bool bAllowInvinciKills = true )
		{
			if ( !IsActive() ) return EPlayerEnemyCollision.None;
			
			bool bCollided					= CollisionTest( pEnemy );
			if ( !bCollided ) return EPlayerEnemyCollision.None;
			
			//Invincible?
			bool bIsCannon					= pEnemy.GetTypeID() == EEntityTypeID.Cannon;
			// A back flip or a cannon allows kills by contact; bosses and projectiles never allow
			// them.
			bool bCanBeer					= m_fBackFlip > 0.0f;
			if ( bIsCannon ) bCanBeer		= true;
			
			CEnemy pAsEnemy					= pEnemy.m_Enemy;
			if ( pAsEnemy != null )
			{
				if ( pAsEnemy.IsABoss() ) bCanBeer	= false;
			}
			
			if ( pEnemy.GetTypeID() == EEntityTypeID.Projectile ) bCanBeer = false;
			
			bool bCanInvincibleOrBeer		= m_bInvincible ? true : bCanBeer;
			
			//Jump on detect
			bool bCanJumpOn					= m_vVel.fY > 0.0f || m_fMultipleJumpOnSlackTimer > 0.0f;
			
			//Test position heights
			float fPlayerFeetPos			= m_vPos.fY + ( m_Bounds.fY1 );
			float fEnemyHeadPos				= pEnemy.GetPosition().fY + pEnemy.GetCollisionBounds().fY0;
			float fErrorMarginOfError		= 28.0f;
			
			// Feet more than 28 units below the enemy's head top cancel a jump-on unless the slack
			// timer runs.
			if ( fPlayerFeetPos > fEnemyHeadPos + fErrorMarginOfError && m_fMultipleJumpOnSlackTimer <= 0.0f )
			{
				//Player is still lower than enemy head pos
				bCanJumpOn						= false;
			}
			
			//Disallow jump on if not allowed, or if invincible against anything but a cannon
			if ( !bAllowJumpOns || !( !bCanInvincibleOrBeer || bIsCannon ) )
			{
				// An invincible or flipping player hitting a normal enemy takes the contact-kill
				// path below instead; cannons still capture.
				bCanJumpOn						= false;
			}
			
			//Jump on?
			if ( bCanJumpOn )
			{
				// Slack of 1/15 s lets enemies stacked close together all be stomped in one
				// bounce.
				m_fMultipleJumpOnSlackTimer		= 1.0f / 15.0f;
				
				// *** Squish body as if triguring jump 
				m_fSquishTimer					= 1.0f;
				
				// *** Cannon entry ***
				if ( bIsCannon )
				{
					m_eState						= EPlayerState.Cannon;
					// Entering the cannon does not bounce; the Cannon branch in Update takes over
					// from the next frame.
					m_CurrentCannon					= pEnemy as CCannonEntity;
				}
				else
				{
					//Kill
					SpawnKillParticles( pEnemy );
					
					//Jump up BigJump the enemy
					m_bBigJump					= true;
					// A stomp bounces up at -600 as a big jump, so releasing jump does not cut it
					// short.
					m_vVel.fY					= -600.0f; 
					
					//Combo kill
					m_iJumpOnKillCombo++;
									
					if ( m_iJumpOnKillCombo == 3 ) CAchievements.ReportProgress( EAchievement.EAchi_ComboKill, 1, false );
				}
				 
				// Cannon entry also returns KillJumpOn.
				return EPlayerEnemyCollision.KillJumpOn;
			}
			else
			{
				//Easy!
				if ( !bCanInvincibleOrBeer )
				{
					// Contact without protection damages the player.
					TakeDamage( pEnemy );
					return EPlayerEnemyCollision.PlayerDamaged;
				}
				else
				{
					//Can kill?
					if ( bAllowInvinciKills )
					{
						// Projectiles can be destroyed but do not count toward the combo.
						if ( pEnemy.GetTypeID() != EEntityTypeID.Projectile )
						{
							m_iInvincibleKillCombo++;
										
							if ( m_iInvincibleKillCombo == 5 ) CAchievements.ReportProgress( EAchievement.EAchi_MultiKill, 1, false );
						}
							
						SpawnKillParticles( pEnemy );
						return EPlayerEnemyCollision.KillInvuln;
					}
					else
					{
						// Protected but kills disallowed: the contact has no effect.
						return EPlayerEnemyCollision.None;
					}
				}
			}
		}
		
		//-----------------------------------------------------------
		// SpawnKillParticles
		//-----------------------------------------------------------
		public void SpawnKillParticles( CEntity enemy )
		{
			SVector2D vPos					= enemy.GetPosition();
			CCollisionRect pRect			= enemy.GetCollisionBounds();
			// Particles spawn at the centre of the enemy's bounds, shifted 8 units up.
			SVector2D vParticlePos			= vPos + new SVector2D( 0.5f * ( pRect.fX0 + pRect.fX1 ), 0.5f * ( pRect.fY0 + pRect.fY1 ) - 8.0f );
			new CParticleEmitterEntity( m_Manager, m_Manager.GetParticleDef( EParticleDef.EnemyKill ), vParticlePos );
		}
		
		//-----------------------------------------------------------
		// SpawnPoisonParticles
		//-----------------------------------------------------------
		public void SpawnPoisonParticles()
		{
			// Poison bursts come from the body centre.
			SVector2D vParticlePos			= m_vPos + m_vCentreOffset;
			new CParticleEmitterEntity( m_Manager, m_Manager.GetParticleDef( EParticleDef.Poison ), vParticlePos );
		}
		
		//-----------------------------------------------------------
		// SpawnAcornParticles
		//-----------------------------------------------------------
		public void SpawnAcornParticles( SVector2D vPos )
		{
			// The reused acorn emitter is moved and fired at the given point.
			m_AcornParticles.SetPosition( vPos );
			m_AcornParticles.Trigger();
		}
		
		//-----------------------------------------------------------
		// TriggerPowerUp
		//-----------------------------------------------------------
		public void TriggerPowerUp( EPlayerPowerUp ePower )
		{
			if (ePower == EPlayerPowerUp.Invincibility) m_Manager.GetHUD().TriggerPopup (EHUDMessage.Invincible);

			if (ePower == EPlayerPowerUp.Speed) m_Manager.GetHUD().TriggerPopup (EHUDMessage.SuperSpeed);

			if (ePower == EPlayerPowerUp.Jump) m_Manager.GetHUD().TriggerPopup (EHUDMessage.SuperJump);

			// Extra time adds 10 s to the level at once; its slot timer stays 0, so there is no
			// discard.
			if ( ePower == EPlayerPowerUp.Time )
			{
				m_Manager.GetHUD().TriggerPopup( EHUDMessage.ExtraTime );
				m_Manager.GetHUD().AddTimeCountUp( 10.0f );
				
				m_Manager.GetLevelData().AddTime( 10.0f );

				CGameSounds.Play( EGameSound.AddTime, 1.0f, 1.0f );

				m_aPowerUps[ (int) ePower ].fTimer			= 0.0f;
				m_fPowerUpEffectTimer						= 1.0f;
			}
			else
			{
				CGameSounds.DuckMusic( 1.5f, 0.6f );
				CGameSounds.Play( EGameSound.PowerUp, 1.0f, 1.0f );
	
				// Other power-ups last 8 s, or 12 s with the cheat; picking one up again restarts
				// the timer.
				m_aPowerUps[ (int) ePower ].fTimer			= 8.0f;
				
				if ( CGame.GetInstance().GetGameData().BigFatCheatActive() )
				{
					m_aPowerUps[ (int) ePower ].fTimer += 4.0f;
				}
				
				m_fPowerUpEffectTimer						= 1.0f;
			}
		}
		
		//-----------------------------------------------------------
		// UpdatePowerups
		//-----------------------------------------------------------
		protected void UpdatePowerups( float fTimeStep )
		{
			for ( int i = 0; i < (int) EPlayerPowerUp.Max; ++i )
			{
				if ( m_aPowerUps[ i ].fTimer > 0.0f )
				{
					float fPrevPowerVal					= m_aPowerUps[ i ].fTimer;
					
					m_aPowerUps[ i ].fTimer					= CMath.Max( 0.0f, m_aPowerUps[ i ].fTimer - fTimeStep );
					
					// Visible above 2 s; the last 2 s hide it and play countdown sounds.
					if ( m_aPowerUps[ i ].fTimer > 2.0f )
					{
						m_aPowerUps[ i ].bVisible			= true;
					}
					else
					{
						//Whirr sound
						float fTestVal					= m_aPowerUps[ i ].fTimer;
						
						// Thresholds are 0, 0.3, …, 1.5. Crossing 1.5 plays at pitch 1.7, and each
						// later crossing is 0.2 lower, down to 0.9 at 0.3. Reaching 0 plays the
						// pop sound.
						for ( int j = 0; j < 6; ++j )
						{
							float fThreshold				= j * 0.3f;
							if ( fTestVal <= fThreshold && fPrevPowerVal > fThreshold )
							{
								if (j == 0)
								{
									CGameSounds.Play( EGameSound.EnemyPop, 1.0f, 0.5f );
								}
								else
								{
									CGameSounds.Play(EGameSound.PowerDown, 1.0f, 0.7f + j * 0.2f );
								}
							}
						}
					}
					
					if ( m_aPowerUps[ i ].fTimer <= 0.0f )
					{
						//Reset invincible kill combo
						if ( i == (int) EPlayerPowerUp.Invincibility )
						{
							m_iInvincibleKillCombo			= 0;
						}
						
						m_aPowerUps[ i ].bVisible			= false;
						
						//Discard particles!
						//Does invincibility as well now... kinda cool!
						if ( i != (int) EPlayerPowerUp.Time )
						{
							// The discarded item starts 55 units above m_vPos and flips away from
							// the current facing.
							m_aPowerUps[ i ].fDiscardTimer	= 1.0f;
							m_aPowerUps[ i ].vDiscardPos	= m_vPos - new SVector2D( 0.0f, 55.0f );
							m_aPowerUps[ i ].fDiscardFlip	= m_fDirection;
						}
					}
				}
			}
			
			m_bSuperJump			= m_aPowerUps[ (int) EPlayerPowerUp.Jump ].fTimer > 0.0f;
			m_fSuperSpeedLerp		= CMath.Min( 1.0f, m_aPowerUps[ (int) EPlayerPowerUp.Speed ].fTimer * 2.0f );
			m_bInvincible			= m_aPowerUps[ (int) EPlayerPowerUp.Invincibility ].fTimer > 0.0f;
		}
		
		//-----------------------------------------------------------
		// IsOnIce
		//-----------------------------------------------------------
		protected bool IsOnIce()
		{
			// Probes 4 units below m_vPos at the centre and at both bounds edges.
			SVector2D vMiddle		= m_vPos;
			vMiddle.fY				+= 4.0f;
			
			SVector2D vBL, vBR;
			vBL						= vBR = vMiddle;
			vBL.fX					+= m_Bounds.fX0;
			vBR.fX					+= m_Bounds.fX1;
			
			bool bBLSolid			= m_Manager.IsTileSolidAt( vBL );
			bool bBRSolid			= m_Manager.IsTileSolidAt( vBR );
			
			// With solid ground under both edges, the centre decides. When one edge hangs over a
			// gap, ice under either edge counts.
			if ( bBLSolid && bBRSolid )
			{
				return CIceEntity.PointInIce( vMiddle );
			}
			else
			{
				bool bIceL			= CIceEntity.PointInIce( vBL );
				bool bISceR			= CIceEntity.PointInIce( vBR );
				
				return bIceL || bISceR;
			}
		}
		
		            //-----------------------------------------------------------
        // TriggerSpringJump
        //-----------------------------------------------------------
        public void TriggerSpringJump()
        {
            CGameSounds.Play( EGameSound.Jump, 1.0f, 1.0f );

            float fSuperScale			= 1.4f;
            // A spring jump sets -1050 and always starts a one-turn flip in the facing direction.
            m_vVel.fY					= -750.0f * fSuperScale;

            m_fBackFlip					= 1.0f;
			m_fBackFlipCount			= 1.0f;
			m_fBackFlipDir				= m_fDirection;

            // Jump hold is cleared so the player can grapple at once; big jump keeps the height
            // from being cut short.
            m_bJumpHeld					= false;
            m_bBigJump					= true;
            
            m_bSuperJumping				= true;
			
			if ( m_CurrentMovingPlatform != null )
			{
				//Spring combo
				bool bNewPoint			= true;
				// Distinct springs only, up to the cap; the third reports Pinball. Landing on
				// anything but a spring resets the count.
				for ( int i = 0; i < m_iSpringComboCount; ++i )
				{
					if ( m_aSpringCombo[ i ] == m_CurrentMovingPlatform ) bNewPoint = false;
				}
				
				if ( bNewPoint && m_iSpringComboCount < MaxMovingPlatformCombo )
				{
					m_aSpringCombo[ m_iSpringComboCount ]	= m_CurrentMovingPlatform;
					m_iSpringComboCount++;
					
					if ( m_iSpringComboCount == 3 )
					{
						CAchievements.ReportProgress( EAchievement.EAchi_Pinball, 1, false );
					}
				}
			}
        }
        
        //-----------------------------------------------------------
        // LookAtTarget
        //-----------------------------------------------------------
        public void LookAtTarget( SVector2D vPos, EPlayerLookAt eType )
        {
        	SVector2D vOfs				= vPos - m_vPos;
			float fDist					= vOfs.Magnitude();
			int n						= (int) eType;
			
			// Keeps the nearest report per type for the collectable getters.
			if ( fDist < m_afClosestCollectable[ n ] )
			{
				m_afClosestCollectable[ n ]			= fDist;
				m_avClosestCollectableOfs[ n ]		= vOfs;
			}
				
			// Score is distance / weight, and the lowest score wins. A hedgehog at 250 scores 100
			// and beats an acorn at 120. The exit's 0.05 weight makes 50 units score 1000.
			float fScore				= fDist / s_afLookAtWeighting[ n ];
				
			if ( fScore < m_fLookTargetScore )
			{
				m_vLookTarget			= vPos;
				m_fLookTargetScore		= fScore;
			}
        }
        
        //-----------------------------------------------------------
        // ApplyDestructablockSlowDown
        //-----------------------------------------------------------
        public void ApplyDestructablockSlowDown()
        {
    		// Cuts velocity by 35% and starts the 0.35 s cooldown.
    		m_vVel					*= 0.65f;
			m_fDestructablockCooldown	= 0.35f;
        }

		//-----------------------------------------------------------
        // TriggerPortal
        //-----------------------------------------------------------
        public bool TriggerPortal( CPortalEntity portal )
        {
        	// A non-null portal captures the player only in the Active state, and only that case
        	// returns true.
        	if ( portal != null )
        	{
        		if ( m_eState == EPlayerState.Active )
        		{
        			m_eState				= EPlayerState.Portal;
        			m_CurrentPortal			= portal;
        			return true;
        		}
        	}
        	else
        	{
        		//Forced exit
        		if ( m_eState == EPlayerState.Portal )
        		{
        			m_eState				= EPlayerState.Active;
        			m_CurrentPortal			= null;
        			m_vVel					= new SVector2D( 0.0f, -300.0f );
					m_fOverallScale			= 1.0f;
					m_bInvincible			= false; //Remove invincibility if it was triggered
        		}
        	}
        	
        	return false;
        }

        //-----------------------------------------------------------
        // Public interfsce
        //-----------------------------------------------------------
        public bool IsActive() { return m_eState == EPlayerState.Active; }
        public bool IsInactive() { return m_eState == EPlayerState.Inactive; }
        public bool IsSpawning() { return m_eState == EPlayerState.Spawning; }
        public bool IsExiting() { return m_eState == EPlayerState.Exiting; }
        public bool IsDrowning() { return m_eState == EPlayerState.Drowning; }
        public bool IsDying() { return m_eState == EPlayerState.Dying; }
        public bool IsDead() { return m_eState == EPlayerState.Dead; }		
        /// <summary>
        /// Swinging means attached to a grapple point, even while standing on the ground.
        /// </summary>
        public bool IsSwinging() { return m_CurrentGrapplePoint != null; }
        public bool IsSuperJumping() { return m_bSuperJumping; }
        public bool IsDrowned() { return m_bDrowned; }
        public bool IsOnGround() { return m_bOnGround; }
        /// <summary>
        /// In the cannon and portal states, an outside entity sets the position or target and the
        /// rotation.
        /// </summary>
        public bool IsEntityControlled() { return m_eState == EPlayerState.Cannon || m_eState == EPlayerState.Portal; }
        public void TriggerIntro() { m_bIntroHold = false; }
        public bool IntroHold() { return m_bIntroHold; }
        /// <summary>
        /// Always true for the player.
        /// </summary>
        public bool CanTriggerSignpost() { return true; }

        public bool OnGround() { return m_bOnGround; }
        public bool HasExited() { return m_bHasExited; }
        
        /// <summary>
        /// MaxValue if nothing of that type was reported since the last PreUpdate.
        /// </summary>
        public float GetClosestCollectableDist( EPlayerLookAt eType ) { return m_afClosestCollectable[ (int) eType ]; }
        public SVector2D GetClosestCollectableOfs( EPlayerLookAt eType ) { return m_avClosestCollectableOfs[ (int) eType ]; }
        
        //-----------------------------------------------------------
        // Private static data
        //-----------------------------------------------------------
		protected static SSpriteFrame[] s_aSquirrelFrames	=
		{
			new SSpriteFrame( 220, 84, 30, 40, 22, 10 ),
			new SSpriteFrame( 112, 0, 56, 31, 28, 22 ),
			new SSpriteFrame( 168, 54, 58, 28, 30, 17 ),
			new SSpriteFrame( 176, 0, 72, 43, 34, 25 ),
		};
		
		/// <summary>
		/// Divisors for LookAtTarget scores, indexed by EPlayerLookAt. A bigger weight makes a type
		/// win from farther away, and the array must cover every EPlayerLookAt value.
		/// </summary>
		static private float[]			s_afLookAtWeighting = 
		{
			1.0f,	//Acorn
			1.0f,	//Signpost
			2.5f,	//Hedgehog
			0.05f,	//Level exit	
		};
	}
}
