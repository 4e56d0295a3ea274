/*
 * A flying enemy that hangs asleep at its spawn point, drops and chases when the player comes
 * near, then flies home and falls asleep again. Update moves the bat by steering a smoothed target
 * point, and it ramps a looping flap sound by distance to the player. Render draws the bat as
 * layered sprites on a transform hierarchy animated by sine waves. The shared field m_fSleepLerp
 * links the two: Update eases it between asleep (1) and awake (0), and Render turns it into the
 * upside-down flip and the folded wings. Init must run before Update or Render, since it builds
 * the sprite set and records the home position.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{
    public class CBatEntity : CEntity
    {
        /// <summary>
        /// Five frames, matching the count of 5 passed to CSpriteSet.Init; Render selects them by
        /// index 0 to 4.
        /// </summary>
        private static SSpriteFrame[] g_aBatFrames = 
        {
            new SSpriteFrame(   0,  0,  64,  64,  32,  32),
            new SSpriteFrame(   0, 66,  38,  26,  36,  14),
            new SSpriteFrame(  36, 66,  26,  22,  14,   4),
            new SSpriteFrame(   0, 92,  46,  20,  23,   9),
            new SSpriteFrame(   0,114,  46,  12,  23,   6),
        };

        /// <summary>
        /// Distance from the player that wakes a sleeping bat; while flying home the bat also
        /// re-engages within this distance.
        /// </summary>
        private float g_BatWakeDistance = 320.0f;
        /// <summary>
        /// While chasing, the bat keeps chasing whenever the player is closer than this, however
        /// far it is from home.
        /// </summary>
        private float g_ChaseDistance = 224.0f;
        /// <summary>
        /// Leash around home while chasing; while going home only 0.75 of it (480) counts, so the
        /// bat must come back well inside the leash before it turns on the player again.
        /// </summary>
        private float g_fChaseRange = 640.0f;
		/// <summary>
		/// Base flight speed, multiplied by the instance speed in Update.
		/// </summary>
		private float g_fBatSpeed = 352.0f;

        /// <summary>
        /// Starts true; cleared when the player wakes the bat and set again once the bat reaches
        /// home.
        /// </summary>
        protected bool m_bSleeping;
        protected bool m_bGoingHome;
        /// <summary>
        /// Either -1 or 1, taken from the sign of the placed X scale; Update never changes it, and
        /// Render uses it as the X scale.
        /// </summary>
        protected float m_fDirection; 
        /// <summary>
        /// 1 means fully asleep and 0 fully awake; it moves 2 per second, so a full change takes
        /// half a second.
        /// </summary>
        protected float m_fSleepLerp;

        protected CSpriteSet m_xSprites;
        protected SVector2D m_vOrigin;

        protected SVector2D m_vVel;
        /// <summary>
        /// m_vTargetTarget is the goal point; m_vTarget eases toward it each frame and is what the
        /// bat actually steers at, so a jump in the goal gives a smooth turn.
        /// </summary>
        protected SVector2D m_vTarget, m_vTargetTarget;
        /// <summary>
        /// Smoothed flap volume carried between frames so the loop fades instead of cutting.
        /// </summary>
        protected float m_fFlapvolume;

        public CBatEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            SetCollisionBounds(22, 22, 22, 22);
            m_xSprites = new CSpriteSet();
            m_Enemy = new CEnemy();
        }

        public override void Init()
        {
            m_Enemy.Init(this);

            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBat), g_aBatFrames, 5);

            // A negative placed X scale makes the bat face left (-1).
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? -1.0f : 1.0f;

            m_vOrigin = m_vPos;
            // The bat starts fully asleep, so the first frame renders it flipped.
            m_fSleepLerp = 1.0f;
            m_bSleeping = true;
            m_bGoingHome = false;

            m_vVel = new SVector2D(0, 0);
            // Both targets start at the spawn position, so the first eases go nowhere.
            m_vTarget = m_vTargetTarget = m_vPos;
            m_fFlapvolume = 0.0f;
        }

        public override bool Update(float fTimeStep)
        {
            float fFlapVol = 0;

            // When the shared enemy logic returns false, Update returns false at once and neither
            // movement nor sound is updated.
            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                SVector2D vPlayerCenter = m_Manager.GetPlayer().GetPosition();
                vPlayerCenter.fY -= 80; // so our target is about a character height up
                SVector2D vToPlayer = vPlayerCenter - m_vPos;
                float fDistToPlayer = vToPlayer.Magnitude();

                // Collision, waking and drifting back to the perch run only while m_bVisCheck is
                // set; the awake flight below runs either way.
                if (m_bVisCheck)
                {
                    EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
                    if (eCollision == EPlayerEnemyCollision.KillJumpOn || eCollision == EPlayerEnemyCollision.KillInvuln)
                        m_Enemy.SetDead(false);

                    if (m_bSleeping)
                    {
                        // Waking needs an active player as well as distance. The bat is given a
                        // target 100 units below it and a downward speed of 120 so it drops off
                        // the perch before steering.
                        if (fDistToPlayer < g_BatWakeDistance && m_Manager.GetPlayer().IsActive())
                        {
                            m_bGoingHome = false;
                            m_bSleeping = false;
                            m_vTarget = m_vPos + new SVector2D(0, 100);
                            m_vVel = new SVector2D(0.0f, 120.0f);
                        }

                        // While asleep, the sleep blend rises and the position eases back to the
                        // spawn point at 4 times the time step, pulling any leftover drift in.
                        m_fSleepLerp = CMath.Min(1.0f, m_fSleepLerp + fTimeStep * 2.0f);
                        m_vPos = m_vPos.Lerp(m_vOrigin, fTimeStep * 4.0f);
                    }
                }

                if (!m_bSleeping)
                {
                    m_fSleepLerp = CMath.Max(0.0f, m_fSleepLerp - fTimeStep * 2.0f);
                    SVector2D vToHome = m_vPos - m_vOrigin;
                    float fDistToHome = vToHome.Magnitude();

                    bool bPlayerWithinRange = false;
                    // Hysteresis between the two modes. Example: with the bat 500 from home and
                    // the player 200 away, a chasing bat keeps chasing (200 < 224), but a bat
                    // already going home does not turn (500 is not under 480).
                    if (m_bGoingHome)
                    {
                        bPlayerWithinRange = fDistToPlayer < g_BatWakeDistance &&
                                            fDistToHome < g_fChaseRange * 0.75f;
                    }
                    else
                    {
                        bPlayerWithinRange = fDistToPlayer < g_ChaseDistance ||
                                            fDistToHome < g_fChaseRange;
                    }

                    if (bPlayerWithinRange)
                    {
                        m_bGoingHome = false;
                        // The goal is mirrored past the player: the player center plus the offset
                        // from bat to player. Bat at (0,0) and player center at (100,0) gives a
                        // goal of (200,0), so the bat swoops through the player instead of
                        // stopping on them.
                        m_vTargetTarget = vPlayerCenter;
                        SVector2D vFromTarget = vPlayerCenter - m_vPos;
                        m_vTargetTarget += vFromTarget;
                    }
                    else
                    {
                        // head home
                        m_bGoingHome = true;
                        m_vTargetTarget = m_vOrigin;
                    }

                    // The target moves toward the goal by a fraction equal to the time step, about
                    // 1/60 of the gap per frame at 60 Hz.
                    m_vTarget = m_vTarget.Lerp(m_vTargetTarget, fTimeStep);
                    SVector2D vToTarget = m_vTarget - m_vPos;

                    // Normalize, whose result is used as the distance, runs only when both
                    // components are nonzero; otherwise the distance stays 1 and the vector is
                    // left as is.
                    float fTargetTargetDist = 1.0f;
                    if (vToTarget.fX != 0.0f && vToTarget.fY != 0.0f)
                    {
                        fTargetTargetDist = vToTarget.Normalize();
                    }

                    // Within 3 units of the target while heading home the bat sleeps, but it still
                    // finishes this frame's movement.
                    if (fTargetTargetDist < 3.0f && m_bGoingHome)
                    {
                        // we are home
                        m_bSleeping = true;
                    }

                    float BatSpeed = g_fBatSpeed * m_InstanceData.GetSpeed();
                    // Speed falls off linearly inside 16 units: with speed 1 at 8 units it is 352
                    // * 8 / 16 = 176.
                    if (fTargetTargetDist < 16.0f)
                        BatSpeed *= fTargetTargetDist / 16.0f;
                    vToTarget *= BatSpeed;
                    // Velocity eases toward the desired velocity at twice the time step, which
                    // gives the bat inertia.
                    m_vVel = m_vVel.Lerp(vToTarget, fTimeStep * 2.0f);
                    m_vPos += m_vVel * fTimeStep;

                    // volume of flapping sound
                    SVector2D vPlayerPos = m_Manager.GetPlayer().GetPosition();
                    SVector2D vToPlayer1 = m_vPos - vPlayerPos;
                    float fDistToPeak = vToPlayer1.Magnitude();
                    // Volume is 1 within 48 units of the player and reaches 0 at 368. At 208 units
                    // it is 1 - 160/320 = 0.5.
                    fFlapVol = CMath.Clamp(1.0f - (fDistToPeak - 48.0f) / 320.0f, 0, 1);
                }
            }

            // ramp the sound up or down
            if (m_fFlapvolume > fFlapVol)
            {
                // Volume falls at up to 8 per second but never below the new target.
                m_fFlapvolume = CMath.Max(fFlapVol, m_fFlapvolume - fTimeStep * 8.0f);
            }
            else
            {
                // Volume rises at up to 4 per second, so it fades in more slowly than it fades
                // out.
                m_fFlapvolume = CMath.Min(fFlapVol, m_fFlapvolume + fTimeStep * 4.0f);
            }

            // alays call this to make sure it stops at the end of the time step
            if (m_fFlapvolume > 0)
            {
                // The hash code is the loop key, so each bat drives its own flap loop.
                CGameSounds.Loop(EGameSound.BatFlap, (uint)GetHashCode(), m_fFlapvolume, 1.0f);
            }

            return true;
        }

        public override void Render()
        {
            // Dying bats are drawn into scene buffer 0 and all others into buffer 1.
            CRenderBuffer pRB = m_Manager.GetSceneRenderBuffer(m_Enemy.GetState() == EnemyState.Dying ? 0 : 1);

            float flapAmount = 5.0f * CMath.Sin(GetAbsoluteTime() * 3.0f);
            float bodyBob = 15.0f * CMath.Sin(GetAbsoluteTime() * 5.0f);
            float wingBob = 2.0f * CMath.Sin(GetAbsoluteTime() * 1.5f);
            CXForm2D pXlatedXForm = CXForm2D.GetTempInstance();
            CXForm2D pWings = CXForm2D.GetTempInstance();
            CXForm2D pWingsBones = CXForm2D.GetTempInstance();
            CXForm2D pEyes = CXForm2D.GetTempInstance();
            CXForm2D pBody = CXForm2D.GetTempInstance();
            CXForm2D pBodyBones = CXForm2D.GetTempInstance();
            // At full sleep this adds 180 degrees, hanging the bat upside down; SmoothStep eases
            // the flip.
            float fSleepAngle = CMath.SmoothStep(m_fSleepLerp) * 180.0f;

            // The root rotation sums the flap wobble, the death spin and the sleep flip; every
            // part below is parented to it.
            pXlatedXForm.Set(flapAmount + m_Enemy.m_fDeathSpin + fSleepAngle, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY);

            // make him kind of look where hes going
            SVector2D vTargetDelta = m_vTarget - m_vPos;
            vTargetDelta = vTargetDelta.Lerp(new SVector2D(0, 1.0f), m_fSleepLerp); // return to upright
            // Horizontal offset is doubled so sideways motion dominates the lean, and the head
            // shift is capped at 6 units either way.
            vTargetDelta.fX = vTargetDelta.fX * 2.0f;
            float fHeadBobAmount = CMath.Clamp(vTargetDelta.fX * 0.06f, -6.0f, 6.0f);
            vTargetDelta.Normalize();
            vTargetDelta = vTargetDelta.Lerp(new SVector2D(0, 1.0f), m_fSleepLerp); // while sleeping always return to upright
            // Eyes shift up to 5 units sideways and 4 vertically toward the target.
            float fEyesX = CMath.Clamp(vTargetDelta.fX * 2.0f, -1.0f, 1.0f) * 5.0f;
            float fEyesY = CMath.Clamp(vTargetDelta.fY * 2.0f, -1.0f, 1.0f) * 4.0f;
            // The parent transform mirrors X when facing left, so the eye offset is negated there
            // to keep it on the side the bat looks toward.
            if (m_fDirection < 0)
                fEyesX = -fEyesX;

            // body bobble (w/ some fancy squash and stretch :) )
            float fBobScale = 0.05f * CMath.Sin(GetAbsoluteTime() * 6.0f);
            // X and Y scale move in opposite directions by up to 5% for squash and stretch.
            pBodyBones.Set(0, 1.0f - fBobScale, 1.0f + fBobScale, 0, 0, 0, pXlatedXForm);

            // Eyes and wing bones are children of the body, so they follow the body's offset and
            // counter-rotation.
            pBody.Set(-flapAmount * 0.5f, 1, 1, fHeadBobAmount, 10, 0, pXlatedXForm);
            pEyes.Set(0, 1, 1, fEyesX, fEyesY, 0, pBody);
            pWingsBones.Set(0, 1, 1, 0, 4, 0, pBody);

            float fWingX = 10;

            // Wings flap at half speed while sleeping, and as the sleep blend nears 1 they settle
            // at a fixed 70 degrees.
            float fSleepFlapSpeed = m_bSleeping ? 20.0f : 40.0f;
            float fSleepLerpWingFlap = CMath.Sin(GetAbsoluteTime() * fSleepFlapSpeed) * 35.0f;
            fSleepLerpWingFlap = CMath.Lerp(fSleepLerpWingFlap, 70.0f, m_fSleepLerp);

            // Draw them less forward when sleeping
            pWings.Set(fSleepLerpWingFlap, 1.0f, 1, -22, 1, 0, pXlatedXForm);
            pRB.DrawSprite(pWings, m_xSprites.Get(1), m_Enemy.m_uCol, fWingX);

            // The second wing mirrors the first: opposite angle, X scale -1, and placed at +22
            // instead of -22.
            pWings.Set(-fSleepLerpWingFlap, -1, 1, 22, 1, 0, pXlatedXForm);
            pRB.DrawSprite(pWings, m_xSprites.Get(1), m_Enemy.m_uCol, fWingX);

            pRB.DrawSprite(pBodyBones, m_xSprites.Get(0), m_Enemy.m_uCol, fWingX);
            pRB.DrawSprite(pWingsBones, m_xSprites.Get(2), m_Enemy.m_uCol, fWingX);
            // While sleeping, the body uses a fixed color constant instead of the enemy tint.
            pRB.DrawSprite(pBody, m_xSprites.Get(3), m_bSleeping ? 0xFF000000 : m_Enemy.m_uCol, fWingX);
            pRB.DrawSprite(pEyes, m_xSprites.Get(4), m_Enemy.m_uCol, fWingX);
        }
    }
}
