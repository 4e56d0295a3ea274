/*
 * Runs a stationary gunner enemy. It waits until the player is level with it and in front, raises
 * its weapon, fires a burst of peas, then lowers the weapon and rests before looking again. Update
 * steps the states Idle, Acquired, Shooting and Cooldown using m_Enemy.m_fStateTimer, and each
 * state counts that timer down at its own rate. Shots push m_fRecoilTarget up, and the position is
 * rebuilt every frame from m_vBasePos plus the eased recoil, following a link target if one is
 * set. Render builds a hierarchy of transforms from the weapon angle, the throb scale and
 * time-based wobbles.
 */
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
    public class CRaccoonEntity : CEntity
    {
        // Constants
        private const float g_fRaccoonHalfHeight = 32;
        /// <summary>
        /// A player counts as level only within 48 units above or below, and within 640 units
        /// horizontally.
        /// </summary>
        private const float g_fRaccoonShootYThreshold = 48;
        private const float g_fRaccoonShootMaxXDist = 640;
        /// <summary>
        /// Recoil is a 0..1 amount mapped onto at most 32 units of backward shift.
        /// </summary>
        private const float g_fTotalRecoil = 32;

        // Data:
        protected SVector2D m_vBasePos;
        /// <summary>
        /// Offset from the link target, taken once in Init; Update adds it back to the target's
        /// position each frame.
        /// </summary>
        protected SVector2D m_vLinkOffset;
        /// <summary>
        /// +1 faces and shoots toward positive X. Init sets it to +1 when the instance X scale is
        /// negative, and Render uses -m_fDirection as the X scale, so the drawn flip matches the
        /// placed instance.
        /// </summary>
        protected float m_fDirection;
        protected CSpriteSet m_xSprites;
        protected ERaccoonState m_eRacoonState;
        /// <summary>
        /// 0 means lowered and 1 means raised; it drives the eyebrow and helmet poses and the
        /// weapon position in Render.
        /// </summary>
        protected float m_fWeaponAngle;    // Angle of the bazooka
        /// <summary>
        /// Barrel X scale while shooting, ranging from 0.6 up to about 1.05.
        /// </summary>
        protected float m_fWeaponScale;    // Scale factor of the bazooka "throbb"
        /// <summary>
        /// Rises by 0.333 per shot; Cooldown then eases it back to 0.
        /// </summary>
        protected float m_fRecoilTarget;   // Value the recoil is interpolated towards
        protected float m_fRecoil;         // Current recoil amount

        // Animation frames (these are unique to this enemy):
        private static SSpriteFrame[] g_aRaccoonFrames = new SSpriteFrame[] {
                new SSpriteFrame( 64,   0,   64, 84,   33, 82 ),      // Main body
                new SSpriteFrame(  0,   0,   64, 58,   25, 32 ),      // Helmet
                new SSpriteFrame( 30,  96,   18, 24,    9,  1 ),      // Weapon Base
                new SSpriteFrame(  4,  96,   22, 24,   14, 12 ),      // Weapon Mount (external)
                new SSpriteFrame( 86, 100,   20,  8,   10,  4 ),      // Weapon Mount (internal)
                new SSpriteFrame( 81, 112,   30,  7,   14,  4 ),      // Barrel
                new SSpriteFrame(  0,  66,   48, 12,   45,  6 ),      // Eyebrow
            };


        // CONSTRUCTION:
        public CRaccoonEntity(CEntityManager mgr, CEntityInstanceData inst)
            :base(mgr, inst)
        {
            SetCollisionBounds(24, 24, 68, 0);
            m_fVisCheckRadius = 64;          // Short visibility radius.
            m_Enemy = new CEnemy();
        }

        // INITIALIZATION:
        public override void Init()
        {
            m_Enemy.Init(this);
            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyRaccoon), g_aRaccoonFrames, 7);

            // Determine facing direction from the instance data:
            m_fDirection = (m_InstanceData.GetXForm().m_fXScale < 0 ? 1 : -1);

            // Save the original position.
            m_vBasePos = m_vPos;

            // Init the state machine:
            m_eRacoonState = ERaccoonState.Idle;

            // Init the weapon animations:
            m_fWeaponAngle = 0;
            m_fWeaponScale = 1;
            m_fRecoilTarget = 0;
            m_fRecoil = 0;

            // If we have a link target, compute our link offset:
            if (m_LinkTarget != null)
            {
                m_vLinkOffset = m_vBasePos - m_LinkTarget.GetPosition();
            }
        }

        // SIMULATION:
        public override bool Update(float fTimeStep)
        {
            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            // Nothing below runs unless the state is Active, including the stomp check.
            if (m_Enemy.GetState() == EnemyState.Active)
            {
                // If we're linked to another entity, follow it:
                if (m_LinkTarget != null)
                {
                    // Following a link moves m_vBasePos, the anchor that the recoil offset is
                    // applied to below.
                    m_vBasePos = m_LinkTarget.GetPosition() + m_vLinkOffset;
                    m_vPos.fX = m_vBasePos.fX;
                    m_vPos.fY = m_vBasePos.fY;
                }

                switch (m_eRacoonState)
                {
                case ERaccoonState.Idle:
                    // Check for a target:
                    CPlayerEntity pTarget = m_Manager.GetPlayer();
                    bool bFoundTarget = false;

                    // A target needs an active player within 48 units vertically, within 640
                    // horizontally, and on the facing side. With m_fDirection at 1, a player 100
                    // units to the left gives -100 and is ignored.
                    if (pTarget.IsActive())
                    {
                        SVector2D vDelta = pTarget.GetPosition();
                        if (vDelta.fY > m_vPos.fY - g_fRaccoonShootYThreshold && vDelta.fY < m_vPos.fY + g_fRaccoonShootYThreshold)
                        {
                            float fDeltaX = vDelta.fX - m_vPos.fX;
                            if (CMath.FAbs(fDeltaX) < g_fRaccoonShootMaxXDist)
                            {
                                if (m_fDirection * fDeltaX > 0)
                                {
                                    bFoundTarget = true;
                                }
                            }
                        }
                    }

                    if (bFoundTarget)
                    {
                        m_eRacoonState = ERaccoonState.Acquired;
                        // Acquired lasts about 0.33 s, since the timer starts at 1 and drops at 3
                        // per second. Meanwhile the weapon angle rises at 4 per second and is
                        // fully up after 0.25 s.
                        m_Enemy.m_fStateTimer = 1.0f;
                    }
                    break;
                case ERaccoonState.Acquired:
                    m_Enemy.m_fStateTimer -= fTimeStep * 3.0f;
                    // Raise up the bazooka:
                    m_fWeaponAngle = CMath.Min(1.0f, m_fWeaponAngle + fTimeStep * 4.0f);
                    if (m_Enemy.m_fStateTimer <= 0)
                    {
                        m_eRacoonState = ERaccoonState.Shooting;
                        // Shooting runs 0.6 s: 3 units of timer at 5 per second, giving three
                        // cycles of the fractional part.
                        m_Enemy.m_fStateTimer = 3.0f;
                    }
                    break;
                case ERaccoonState.Shooting:
                    // Shots and barrel throb are timed from the fractional part of the timer,
                    // which falls from 1 to 0 in each cycle.
                    float fOldInterval = CMath.FMod(m_Enemy.m_fStateTimer, 1.0f);
                    m_Enemy.m_fStateTimer -= fTimeStep * 5.0f;
                    float fNewInterval = CMath.FMod(m_Enemy.m_fStateTimer, 1.0f);

                    // Update the shoot-animation:
                    if (fNewInterval > 0.3f)
                    {
                        // Close interval (post-shoot):
                        float fScale = (fNewInterval - 0.3f) / 0.7f;
                        // From fraction 1 down to 0.3, the barrel shrinks from scale 1 to 0.6.
                        m_fWeaponScale = 0.6f + CMath.SmoothStep(fScale) * 0.4f;
                    }
                    else
                    {
                        // Open interval (pre-shoot):
                        float fScale = 1 - (fNewInterval / 0.3f);
                        m_fWeaponScale = 0.6f + CMath.SmoothStep(fScale) * 0.4f;
                        // Below 0.3, the barrel grows back to 1 while a sine bump adds up to 0.25.
                        // At fraction 0.15 the scale is 0.6 + 0.2 + 0.25 = 1.05.
                        m_fWeaponScale += CMath.Sin(fScale * CMath.Pi) * 0.25f;
                    }

                    // Create projectiles if we're creating a bullet:
                    if (fNewInterval < 0.25f && fOldInterval >= 0.25f)
                    {
                        // A shot fires when the fraction crosses 0.25 on the way down, once per
                        // cycle near timer values 2.25, 1.25 and 0.25; a step from 2.30 to 2.22,
                        // for example, fires. The pea starts 40 units above the position, travels
                        // at 425 units/s along the facing, and names this raccoon as its spawner.
                        CGameSounds.Play(EGameSound.Peashooter, 1.0f, 1.0f);
                        SVector2D vStart = m_vPos + new SVector2D(0, -40);
                        SVector2D vVel = new SVector2D(425 * m_fDirection, 0);
                        new CProjectileEntity(m_Manager, EProjectileType.Peashooter, vStart, vVel, this);
                        // Three shots bring the recoil target to about 1.
                        m_fRecoilTarget += 0.333f;
                    }
                    if (m_Enemy.m_fStateTimer <= 0)
                    {
                        m_eRacoonState = ERaccoonState.Cooldown;
                        // Cooldown lasts 2 s at half a unit per second.
                        m_Enemy.m_fStateTimer = 1.0f;
                    }
                    break;
                case ERaccoonState.Cooldown:
                    m_Enemy.m_fStateTimer -= fTimeStep * 0.5f;
                    // Lower off the bazooka:
                    m_fWeaponAngle = CMath.Max(0, m_fWeaponAngle - fTimeStep * 4.0f);
                    if (m_Enemy.m_fStateTimer <= 0)
                    {
                        m_eRacoonState = ERaccoonState.Idle;
                        m_Enemy.m_fStateTimer = 0;
                    }
                    // The recoil target follows the smoothed timer, easing from 1 back to 0 across
                    // the cooldown.
                    m_fRecoilTarget = CMath.SmoothStep(m_Enemy.m_fStateTimer);
                    break;
                }

                // Update the recoil interpolator:
                m_fRecoil = CMath.Lerp(m_fRecoil, m_fRecoilTarget, fTimeStep * 20);
                // Using 20 x fTimeStep as the blend, a 1/60 s step closes about a third of the
                // gap. The position is rebuilt from the base every frame, so recoil never
                // accumulates; full recoil shifts 32 units opposite to the facing.
                m_vPos = m_vBasePos;
                m_vPos.fX += -m_fRecoil * m_fDirection * g_fTotalRecoil;

                // Check for the player jumping on me:
                EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
                // A stomp or an invincible touch calls SetDead(false), whereas the projectile
                // passes true.
                if(eCollision == EPlayerEnemyCollision.KillJumpOn || eCollision == EPlayerEnemyCollision.KillInvuln)
                {
                    m_Enemy.SetDead(false);
                }
            }

            // Returns true whenever the shared enemy update did.
            return true;
        }

        /// <summary>
        /// Every part is placed through a transform parented to pMain, directly or through pBody,
        /// so the death spin and the facing flip apply to the whole figure.
        /// </summary>
        public override void Render()
        {
            // screen-space render buffer
            CRenderBuffer pScene = m_Manager.GetSceneRenderBuffer(0);

            // Transformation matrices:
            CXForm2D pMain = CXForm2D.GetTempInstance();
            CXForm2D pBody = CXForm2D.GetTempInstance();
            CXForm2D pHelmet = CXForm2D.GetTempInstance();
            // The mount's Y is 32 - scaleH * (32 - height + 3), which keeps it on the squashing
            // body; with height 0 and scale 1 it sits at -3. The base uses 32 - scaleH * 37 in the
            // same way.
            CXForm2D pWeaponBase = CXForm2D.GetTempInstance();
            // The barrel transform is a child of the mount and takes m_fWeaponScale as its X
            // scale, so the shooting throb stretches it along its length.
            CXForm2D pWeaponMountIn = CXForm2D.GetTempInstance();
            CXForm2D pWeaponMountOut = CXForm2D.GetTempInstance();
            // The eyebrow hangs from pMain, not pBody, so it does not squash with the body; the
            // helmet hangs from pBody and does.
            CXForm2D pEyebrow = CXForm2D.GetTempInstance();

            // Figure out the blink state:
            bool bBlink = m_Enemy.m_xBlinker.Blink();

            // Hat jiggle animation:
            float fEyebrowRot = CMath.Sin(GetAbsoluteTime() * 4.0f) * 10.0f;
            // Blinking freezes the helmet's sway. This value later feeds the helmet's X position
            // rather than its rotation.
            float fHelmetRot = bBlink ? 0 : CMath.Sin(GetAbsoluteTime() * 2.5f) * 4.0f;

            // Weapon wiggle animation:
            float fWeaponWiggle = CMath.Sin(GetAbsoluteTime() * 3.0f) * 10.0f;
            // Raising the weapon pulls the helmet offset toward -4 and tilts the eyebrow by up to
            // -25.
            fHelmetRot = CMath.Lerp(fHelmetRot, -4, m_fWeaponAngle);
            fEyebrowRot += m_fWeaponAngle * (-25);

            // Weapon position:
            float fWeaponOffset = CMath.Lerp(0, -25 + fWeaponWiggle, CMath.SmoothStep(1 - m_fWeaponAngle));
            // With the weapon down (angle 0), the mount is rotated by -25 plus a ±10 wiggle and
            // lowered 15 units. Fully raised, it sits at rotation 0 and height 0.
            float fWeaponHeight = CMath.SmoothStep(1 - m_fWeaponAngle) * 15;

            // Weapon throb animation with squash-n-stretch:
            float fRacSize = CMath.Sin(GetAbsoluteTime() * 4.0f) * 0.045f;
            // Width and height change in opposite directions by up to 0.045, so the body squashes
            // and stretches at 4 rad/s.
            float fRacScaleW = 1.0f + fRacSize;
            float fRacScaleH = 1.0f - fRacSize;

            // Main body:
            pMain.Set(m_Enemy.m_fDeathSpin,                         // Rotation (death spin)
                       -m_fDirection,                               // X scale (sign is direction)
                       1,                                           // Y scale (uniform)
                       m_vPos.fX,                                   // X position
                       m_vPos.fY - g_fRaccoonHalfHeight,            // Y position
                       0,
                       null);
            // Body:
            pBody.Set(0,                                                // Rotation
                      fRacScaleW,                                       // X scale
                      fRacScaleH,                                       // Y scale
                      0,                                                // X position
                      g_fRaccoonHalfHeight,                             // Y position
                      0,
                      pMain);
            // Eyebrow:
            pEyebrow.Set( 0 + fEyebrowRot,                              // Rotation
                         1,                                             // X scale
                         1,                                             // Y scale
                         26,                                            // X position
                         10,
                         0,
                         pMain);
            // Helmet:
            pHelmet.Set(0,                                              // Rotation
                      1,                                                // X scale
                      1,                                                // Y scale
                      fHelmetRot - 12,                                  // X position
                      0 - 59,
                      0,
                      pBody);
            // Weapon mount:
            pWeaponMountOut.Set(fWeaponOffset,                              // Rotation
                      1,                                                // X scale
                      1,                                                // Y scale
                      -26,                                              // X position
                      g_fRaccoonHalfHeight - fRacScaleH * (g_fRaccoonHalfHeight - fWeaponHeight + 3), // Y position
                      0,
                      pMain);
            // Weapon barrel
            pWeaponMountIn.Set(0,                                       // Rotation
                      m_fWeaponScale,                                   // X scale
                      1,                                                // Y scale
                      12,                                               // X position
                      - 7,                                              // Y position
                      0,
                      pWeaponMountOut);
            // Weapon base
            pWeaponBase.Set( -15 + fWeaponWiggle * 0.65f,               // Rotation
                      1,                                                // X scale
                      1,                                                // Y scale
                      12,                                               // X position
                      g_fRaccoonHalfHeight - fRacScaleH * 37,           // Y position
                      0,
                      pMain);

            // Render the body stack (flipping along the Y axis):
            pScene.DrawSprite(pWeaponMountOut, m_xSprites.Get((int)ERaccoonSprite.FrontArm), m_Enemy.m_uCol, 10);
            // Draw order sets the stacking: the mount is drawn first, then the eyebrow, body,
            // barrel and base, and the helmet last.
            pScene.DrawSprite(pEyebrow, m_xSprites.Get((int)ERaccoonSprite.Tail), m_Enemy.m_uCol, 10);
            pScene.DrawSprite(pBody, m_xSprites.Get((int)ERaccoonSprite.Body), m_Enemy.m_uCol, 10);
            pScene.DrawSprite(pWeaponMountIn, m_xSprites.Get((int)ERaccoonSprite.Peashooter), m_Enemy.m_uCol, 10);
            pScene.DrawSprite(pWeaponBase, m_xSprites.Get((int)ERaccoonSprite.Arm), m_Enemy.m_uCol, 10);

            // Render the larger "head" on top:
            ERaccoonSprite eHelmetSprite = (bBlink ? ERaccoonSprite.BlinkEyes : ERaccoonSprite.Eyes);
            // The helmet sprite switches with the same blink state that froze its sway.
            pScene.DrawSprite(pHelmet, m_xSprites.Get((int)eHelmetSprite), m_Enemy.m_uCol, 10);
        }
    };
};
