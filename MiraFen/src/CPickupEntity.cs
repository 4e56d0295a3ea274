/*
 * Runs one collectable pickup (acorn, fruit or power-up) as a small state machine. The states
 * cycle Active → CollectEffect → WaitingForSpawn → Spawning → Active. Init sets the type flags and
 * starting state. Update moves the bob animation, tests for collection against the player, and
 * runs the timed fade, respawn and spawn-in effects. Render draws the sprite and sets m_xf.
 * RenderLate draws a glow relative to that m_xf, so it relies on Render having run first in the
 * same frame. Two static fields hold a pitch chain for pickup sounds that is shared across all
 * pickups.
 */
using TwoDeePSM;

namespace MiraFen
{
	class CPickupEntity : CEntity
	{
		public CPickupEntity(CEntityManager mgr, CEntityInstanceData inst, EPickup eType)
			: base(mgr, inst)
		{
			m_eType = eType;
		}
		/// <summary>
		/// Higher enum values give lower numbers, for example an enum value of 9 gives 90.
		/// </summary>
		public override int GetUpdatePriority()
		{
			return 99 - (int)m_eType;
		}
		public override void Init()
		{
			SetCollisionBounds(22.0f, 22.0f, 22.0f, 22.0f);
			m_fVisCheckRadius = 40.0f;

			// The resting origin is shifted by -6 in Y from the spawn position and is also kept as
			// m_vInitialPos, so unlinked pickups can snap back to it when they respawn.
			m_vInitialPos = m_vOrigin = m_vPos - new SVector2D(0.0f, 6.0f);

			m_Sprites = new CSpriteSheet();
			m_GlowSprite = new CSpriteDef();
			m_PowerupGlow = new CSpriteDef();
			m_Sprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Pickups), 16, 64, 64, -1, -1);
			m_GlowSprite.Init(m_Manager.GetEntityMaterial(EEntityTexture.Glow), 0.0f, 0.0f, 32.0f, 32.0f, 16.0f, 16.0f);
			m_PowerupGlow.Init(m_Manager.GetEntityMaterial(EEntityTexture.PowerupGlow), 0.0f, 0.0f, 128.0f, 128.0f, 64.0f, 64.0f);

			// Starts the bob phase from the position so that nearby pickups are out of step, for
			// example (100,60) gives 160/400 = 0.4, and (300,500) gives 800/400 wrapped to 0.
			m_fTimer = CMath.FMod((m_vPos.fX + m_vPos.fY) / 400.0f, 1.0f);
			m_eState = EPickupState.Active;
			m_fStateTimer = 0.0f;
			m_uCol = 0xffffffff;
			m_uGlowCol = CRender.RGBA(s_fPickupGlowStrength, s_fPickupGlowStrength, s_fPickupGlowStrength, 1.0f);
			m_fScale = m_fBaseScale = 0.9f;
			m_fAngle = 0.0f;
			// Only Time pickups fly to the HUD time meter when collected.
			m_bAnimToHUD = m_eType == EPickup.Time;
			
			m_xf = new CXForm2D();

			// Each pickup's Init resets the shared pitch chain.
			s_fLastPickupTime = -10000.0f;
			s_fPickupSoundPitch = 1.0f;

			m_bLinkedToEnemy = false;
			if (m_LinkTarget!=null)
			{
				// Stores the offset from the link target so the pickup follows the target while
				// keeping its relative place.
				m_vLinkOffset = m_vOrigin-m_LinkTarget.GetPosition();
			}
			
			if (m_eType == EPickup.Speed ||
				m_eType == EPickup.Jump ||
				m_eType == EPickup.Invincibility ||
				m_eType == EPickup.Time)
			{
				m_bPowerUp = true;
				m_bFruit = false;
				// Time is a power-up but is the one power-up that does not respawn.
				m_bRespawns = m_eType != EPickup.Time;
				m_fRespawnTimer = s_fPowerupRespawnDelay;
				m_bRespawnHold = false;
			}
			else if (m_eType>=EPickup.Fruit1 && m_eType<=EPickup.Fruit5)
			{
				m_bPowerUp = false;
				m_bFruit = true;
				m_bRespawns = false;
				m_fRespawnTimer = 0.0f;
				m_bRespawnHold = true;
				// Fruit begins hidden and held until the hold is released in WaitingForSpawn. It
				// then waits a random 0 to 0.5 seconds before spawning in.
				m_eState = EPickupState.WaitingForSpawn;
				m_fRespawnTimer = CMath.RandomFloat() * 0.5f;
			}
			else
			{
				m_bPowerUp = false;
				m_bFruit = false;
				m_bRespawns = false;
				m_bRespawnHold = false;
				m_fRespawnTimer = 0.0f;
			}
		}
		public override bool Update(float fTimeStep)
		{
			// One bob cycle takes 2.5 seconds, since the timer gains 0.4 per second and wraps at
			// 1.
			m_fTimer += fTimeStep * 0.4f;
			if (m_fTimer>1.0f) m_fTimer -= 1.0f;

			switch (m_eState)
			{
				case EPickupState.Active:
					if (m_LinkTarget!=null)
					{
						m_bLinkedToEnemy = false;
						m_vOrigin = m_LinkTarget.GetPosition() + m_vLinkOffset;
						m_vPos.fX = m_vOrigin.fX;
						m_vPos.fY = m_vOrigin.fY;
						if (m_LinkTarget.IsEnemy()) m_bLinkedToEnemy = true;
					}
					if (!m_bPowerUp)
					{
						if (m_bFruit)
						{
							// Non-power-ups make the player look toward them on every frame while
							// they are active.
							m_Manager.GetPlayer().LookAtTarget(m_vOrigin, EPlayerLookAt.Fruit);
						}
						else
						{
							m_Manager.GetPlayer().LookAtTarget(m_vOrigin, EPlayerLookAt.Acorn);
						}
					}

					if (m_bVisCheck)
					{
						// Tilt swings ±8 once per cycle, while the vertical offset swings ±3 twice
						// per cycle.
						m_fAngle = CMath.Sin(m_fTimer * CMath.TwoPi) * 8.0f;
						float fOffset = -CMath.Sin(m_fTimer * CMath.Pi * 4.0f) * 3.0f;
						
						m_vPos.fX = m_vOrigin.fX;
						m_vPos.fY = m_vOrigin.fY + fOffset;

						if (m_LinkTarget != null)
						{
							// The link target may rewrite both position and angle before the
							// collision test uses them.
							m_LinkTarget.AdjustAttachedPickup(ref m_vPos, ref m_fAngle);
						}

						if (m_Manager.GetPlayer().CollisionTest(this))
						{
							m_eState = EPickupState.CollectEffect;
							m_fStateTimer = 1.0f;
							// Freezes the origin at the touched position so the collect effect
							// starts from there.
							m_vOrigin = m_vPos;
							float fNowTime = m_Manager.GetAbsoluteTime();
							if (!m_bPowerUp)
							{
								float fWindow = 1.0f;
								// A non-power-up collected within 1 second of the previous one
								// raises the pitch 5%, so a third in a chain plays at 1.1025. Only
								// the acorn sound uses this pitch.
								if (fNowTime<s_fLastPickupTime+fWindow)
								{
									s_fPickupSoundPitch *= 1.05f;
								}
								else
								{
									s_fPickupSoundPitch = 1.0f;
								}
								s_fLastPickupTime = fNowTime;
							}
							
							CLevelData Data = m_Manager.GetLevelData();
							// Counts every pickup type, not only acorns.
							Data.IncCollectedCollectables();
							
							if (m_eType==EPickup.Acorn)
							{
								m_Manager.GetPlayer().SpawnAcornParticles(m_vPos);
								Data.IncCollectedAcorns();
								if (Data.GetCollectedAcorns()>=Data.GetTotalAcorns()) m_Manager.GetHUD().TriggerPopup(EHUDMessage.AcornsCleared);
							}
							if (m_bPowerUp)
							{
								CPlayerEntity Player = m_Manager.GetPlayer();
								if (m_eType==EPickup.Invincibility) Player.TriggerPowerUp(EPlayerPowerUp.Invincibility);
								if (m_eType==EPickup.Speed) Player.TriggerPowerUp(EPlayerPowerUp.Speed);
								if (m_eType==EPickup.Jump) Player.TriggerPowerUp(EPlayerPowerUp.Jump);
								if (m_eType==EPickup.Time) Player.TriggerPowerUp(EPlayerPowerUp.Time);
							}
							else if (m_bFruit)
							{
								m_Manager.GetLevelData().IncCollectedFruit();
								CGameSounds.Play(EGameSound.Fruit, 1.0f, 1.0f);
								new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.Fruit), m_vPos);

								// Uses equality so the exit sound and popup fire only for the
								// exact last fruit.
								if (m_Manager.GetLevelData().GetCollectedFruit()==m_Manager.GetLevelData().GetTotalFruit())
								{
									CGameSounds.Play(EGameSound.ExitOpen, 1.0f, 1.0f);
									m_Manager.GetHUD().TriggerPopup(EHUDMessage.FruitCleared);
								}
								CAchievements.ReportProgress(EAchievement.EAchi_FruitFrenzy, 1, false);
							}
							else
							{
								CGameSounds.Play(EGameSound.Acorn, 1.0f, s_fPickupSoundPitch);
							}
						}
					}
					break;
				case EPickupState.CollectEffect:
					// The effect lengths are about 0.83 s for HUD flights, 0.4 s for power-ups and
					// about 0.67 s for other pickups.
					if (m_bAnimToHUD)
					{
						m_fStateTimer -= fTimeStep * 1.2f;
					}
					else if (m_bPowerUp)
					{
						m_fStateTimer -= fTimeStep * 2.5f;
					}
					else
					{
						m_fStateTimer -= fTimeStep * 1.5f;
					}
					if (m_fStateTimer<=0.0f)
					{
						if (m_bRespawns)
						{
							m_fStateTimer = m_fRespawnTimer;
							m_eState = EPickupState.WaitingForSpawn;
							m_uCol = m_uGlowCol = 0;
						}
						else
						{
							// This is the only path where Update returns false, reached when a
							// collected pickup does not respawn.
							return false;
						}
					}
					else
					{
						if( m_bAnimToHUD )
						{
							SVector2D vScreenMin = CRender.GetTwoDeeMin();
							// The target sits at a fixed (100,60) from the screen minimum. Y uses
							// a double smoothstep, so the path curves rather than running in a
							// straight line.
							SVector2D vTimeMeterPos = vScreenMin + new SVector2D(100, 60);

							m_vPos.fX = CMath.Lerp(m_vOrigin.fX, vTimeMeterPos.fX, 1.0f - m_fStateTimer);
							m_vPos.fY = CMath.Lerp(m_vOrigin.fY, vTimeMeterPos.fY, CMath.SmoothStep(CMath.SmoothStep(1.0f - m_fStateTimer)));
							// Scale shrinks from about 0.92 to 0.72 with the 0.9 base.
							m_fScale = m_fBaseScale*(1.0f-0.2f) + 0.2f*m_fStateTimer;
						}
						else if (m_bPowerUp)
						{
							m_vPos = m_vOrigin;
							// Power-ups grow from the base scale to base + 1.5 (2.4).
							m_fScale = m_fBaseScale + (1.0f - m_fStateTimer) * 1.5f;
						}
						else
						{
							m_vPos = m_vOrigin;
							// Other pickups arc up to 85 units at the midpoint of the timer and
							// spin one full turn.
							m_vPos.fY -= 85.0f * CMath.Sin(m_fStateTimer * CMath.Pi);
							m_fScale = m_fBaseScale*(1.0f-0.2f) + 0.2f*m_fStateTimer;
							m_fAngle = (1.0f-m_fStateTimer)*360.0f;
						}
						// In the first half, alpha fades from 1 to 0 and the glow fades with it.
						// In the second half, RGB darkens with alpha kept at 0, and the glow is
						// left as it was.
						if (m_fStateTimer>0.5f)
						{
							float fCol = (m_fStateTimer-0.5f) * 2.0f;
							m_uCol = CRender.ReplaceAlpha(m_uCol, fCol);
							m_uGlowCol = CRender.RGBA(fCol*s_fPickupGlowStrength, fCol*s_fPickupGlowStrength, fCol*s_fPickupGlowStrength, 1.0f);
						}
						else
						{
							float fCol = m_fStateTimer;
							m_uCol = CRender.RGBA(fCol, fCol, fCol, 0.0f);
						}
					}
					break;
				case EPickupState.WaitingForSpawn:
					if (!m_bRespawnHold)
					{
						m_fStateTimer -= fTimeStep;
						if (m_fStateTimer<=0.0f)
						{
							m_fStateTimer = 1.0f;
							m_eState = EPickupState.Spawning;
							m_uCol = 0;
							m_uGlowCol = 0;
						}
					}
					else
					{
						if (m_bFruit)
						{
							CLevelData Data = m_Manager.GetLevelData();
							// Fruit is released only once every acorn is collected and
							// LevelUnlocked(1) reports true.
							if (Data.GetCollectedAcorns()>=Data.GetTotalAcorns())
							{
								if (CGame.GetInstance().GetGameData().LevelUnlocked(1))
								{
									m_bRespawnHold = false;
								}
							}
						}
					}
					break;
				case EPickupState.Spawning:
					m_fStateTimer -= fTimeStep * 2.0f;
					if (m_LinkTarget!=null)
					{
						m_vOrigin = m_LinkTarget.GetPosition() + m_vLinkOffset;
						m_vPos.fX = m_vOrigin.fX;
						m_vPos.fY = m_vOrigin.fY;
					}
					if (m_fStateTimer<=0.0f)
					{
						m_fTimer = 0.0f;
						m_fScale = m_fBaseScale;
						m_eState = EPickupState.Active;
						m_uCol = 0xffffffff;
						m_uGlowCol = CRender.RGBA(s_fPickupGlowStrength, s_fPickupGlowStrength, s_fPickupGlowStrength, 1.0f);
					}
					else
					{
						// fCol rises from 0 to 1 over the 0.5-second spawn, which drives the
						// bounce scale and the fade-in.
						float fCol = 1.0f - m_fStateTimer;
						m_fScale = m_fBaseScale * CMath.BounceIn(fCol);
						m_fAngle = 0.0f;
						if (m_LinkTarget==null)
						{
							m_vOrigin = m_vInitialPos;
						}
						m_vPos = m_vOrigin;
						m_uCol = CRender.RGBA(fCol, fCol, fCol, fCol);
						m_uGlowCol = CRender.RGBA(fCol*s_fPickupGlowStrength, fCol*s_fPickupGlowStrength, fCol*s_fPickupGlowStrength, 1.0f);
					}
					break;
			}
			return true;
		}
		public override void Render()
		{
			if (m_eState != EPickupState.WaitingForSpawn)
			{
				int iFrame = s_aPickupTypeToFrame[(int)m_eType];
				
				// A pickup linked to an enemy draws 4.5 layers lower, at 10.5 instead of 15.
				float fLayer = m_bLinkedToEnemy ? 15.0f - 4.5f : 15.0f;

				CRenderBuffer Dest;
				if (m_bAnimToHUD && m_eState == EPickupState.CollectEffect)
				{
					fLayer = -0.5f;
					Dest = m_Manager.GetSceneRenderBuffer(1);
				}
				else
				{
					Dest = m_Manager.GetSceneRenderBuffer(0);
				}

				if (m_bPowerUp)
				{
					// The power-up halo turns 30 degrees per second of absolute time, independent
					// of the bob.
					float fAngle = m_Manager.GetAbsoluteTime() * 30.0f;
					m_xf.Set(fAngle, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY, 0.0f);
					Dest.DrawSprite(m_xf, m_PowerupGlow, m_uGlowCol, fLayer+0.25f);
				}
				
				m_xf.Set(m_fAngle, m_fScale, m_fScale, m_vPos.fX, m_vPos.fY, 0.0f);
				Dest.DrawSprite(m_xf, m_Sprites, iFrame, m_uCol, fLayer);
			}
		}
		public override void RenderLate()
		{
			if (m_eState != EPickupState.WaitingForSpawn)
			{
				CRenderBuffer Dest = m_Manager.GetSceneRenderBuffer(0);
				int iFrame = s_aPickupTypeToFrame[(int)m_eType];
				// The glow transform is built relative to m_xf, which Render set this frame.
				CXForm2D xfCopy = CXForm2D.GetTempInstance();

				float fLayer = m_bLinkedToEnemy ? 15.0f - 4.5f : 15.0f;

				if (m_bAnimToHUD && m_eState == EPickupState.CollectEffect)
				{
					fLayer = -0.5f;
					Dest = m_Manager.GetSceneRenderBuffer(1);
				}
				else
				{
					Dest = m_Manager.GetSceneRenderBuffer(0);
				}
				
				if (m_eType == EPickup.Jump)
					xfCopy.Set(-m_fAngle*2.0f, 1.4f, 1.4f, -10.0f, -4.0f, 0.0f, m_xf);
				else
					xfCopy.Set(-m_fAngle*2.0f, 1.4f, 1.4f, -10.0f, -8.0f, 0.0f, m_xf);

				Dest.DrawSprite(xfCopy, m_GlowSprite, m_uGlowCol, fLayer-0.25f);
			}
		}
		private EPickup m_eType;
		/// <summary>
		/// Statics are shared by all pickups, so the sound chain spans pickup types.
		/// </summary>
		private static float s_fLastPickupTime = -10000.0f;
		private static float s_fPickupSoundPitch = 1.0f;
		private SVector2D m_vOrigin;
		private SVector2D m_vLinkOffset;
		private SVector2D m_vInitialPos;
		private float m_fTimer;
		private bool m_bFruit;
		private bool m_bPowerUp;
		private bool m_bRespawns;
		private bool m_bRespawnHold;
		private float m_fRespawnTimer;
		private bool m_bAnimToHUD;
		private CSpriteSheet m_Sprites;
		private CSpriteDef m_GlowSprite;
		private CSpriteDef m_PowerupGlow;
		private static float s_fPowerupRespawnDelay = 15.0f;
		private static float s_fPickupGlowStrength = 0.7f;
		private EPickupState m_eState;
		private float m_fStateTimer;
		private uint m_uCol;
		private uint m_uGlowCol;
		private bool m_bLinkedToEnemy;
		/// <summary>
		/// Indexed by (int)m_eType, so its order must follow EPickup's order.
		/// </summary>
		private static int[] s_aPickupTypeToFrame = {
			0, // Acorn
			1, // Strawberry
			2, // Pumpkin
			3, // Lemon
			4, // Banana
			5, // Pineapple
			8, // Speed
			9, // Jump
			10,// Invincibility
			11 // Time
		};
		private float m_fAngle;
		private float m_fScale;
		private float m_fBaseScale;
		private CXForm2D m_xf;
	}
}
