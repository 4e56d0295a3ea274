/*
 * Drives a crocodile that acts as a moving platform and periodically dives under to chomp. Update
 * runs a beat clock built from absolute time, speed and phase. On each beat an idle croc goes
 * through Opening, Chomp and Rising, then back to Idle, with m_fStateTimer counting from 1 down to
 * 0 in each state. PreUpdate turns that state and timer into the vertical position. It also
 * detects a player newly landing on the head, which starts a four second stun that blocks chomps.
 * Render rebuilds a chain of parented transforms from the same state each frame.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{
    public class CCrocEntity : CMovingPlatformEntity
    {
        protected CBlinker m_xBlinker;
        protected ECrocState m_eCrocState;
        protected float m_fDirection;
        protected float m_fStateTimer;
        protected CSpriteSet m_xSprites;

        /// <summary>
        /// Beat clock in seconds, recomputed from absolute time on every Update rather than
        /// accumulated.
        /// </summary>
        protected float m_fCycleTime;
        protected float m_fChompsPerCycle;
        /// <summary>
        /// Clock value at which the next beat fires; it starts at 0, so the first crossing only
        /// schedules a beat and does not fire one.
        /// </summary>
        protected float m_fNextTrigger;
        /// <summary>
        /// How far the croc sinks during Chomp; Init sets it to 128.
        /// </summary>
        protected float m_fDescendAmount;
        protected SVector2D m_vBasePos;

        /// <summary>
        /// Seconds of stun left; while above 0 an idle croc ignores beats, shakes and shows frame
        /// 4.
        /// </summary>
        protected float m_fStunTimer;
        /// <summary>
        /// Whether the player stood on this croc in the previous PreUpdate, so a landing is
        /// detected only on the frame it starts.
        /// </summary>
        protected bool m_bPlayerOn;

        public CCrocEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            m_xSprites = new CSpriteSet();
            // The five frames come from the static table below, which is initialized before any
            // instance constructor runs.
            m_xSprites.Init(mgr.GetEntityMaterial(EEntityTexture.EnemyCroc), s_aCrocFrames, 5);
            m_xBlinker = new CBlinker();
        }

        static SSpriteFrame[] s_aCrocFrames = {
            // X, Y, WIDTH, HEIGHT, CX, CY
            new SSpriteFrame(   0,  60,		128,    68,		64,  -8 ),	// 0 BODY
            new SSpriteFrame(   0,  28,		128,    24,		110, 21 ),	// 1 MOUTH
            new SSpriteFrame(   0,   0,		37,     9,		18, 4  ),	// 2 TEETH
            new SSpriteFrame(   0,  20,		100,    10,		100, 5 ),	// 3 SHIELD
            new SSpriteFrame(  56,   2,		58,    16,		54, 16 ),	// 4 DAMAGE
        };

        public override void Init()
        {
            base.Init();

            SetCollisionBounds(55, 55, 0, 24);

            m_fStateTimer = 0;
            m_eCrocState = ECrocState.Idle;
            m_fDescendAmount = 128;

            m_vBasePos = m_vPos;
            m_fStateTimer = 0;
            // A negative X scale on the placed instance turns the croc the other way; Render uses
            // m_fDirection as the base X scale.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? -1.0f : 1.0f;
            m_fCycleTime = 0.0f;
            m_fNextTrigger = 0.0f;
            m_fChompsPerCycle = 1;
            m_fStunTimer = 0;
            m_bPlayerOn = false;

            // Optional extra data sets chomps per cycle; a value outside the open range 0 to 100
            // keeps the default of 1, and a non-numeric string makes Convert.ToSingle throw.
            string sABeat = m_InstanceData.GetExtraData();
            if (sABeat.Length > 0)
            {
                float extra = Convert.ToSingle(sABeat);
                if (extra > 0 && extra < 100)
                {
                    m_fChompsPerCycle = extra;
                }
            }
        }

        public override void PreUpdate(float fTimeStep)
        {
            base.PreUpdate(fTimeStep);

            // Idle bob keeps Y between base Y and base Y plus 16, with m_fDeSync offsetting the
            // phase between crocs.
            m_vPos.fY = m_vBasePos.fY + 8.0f + CMath.Sin((m_Manager.GetAbsoluteTime() + m_fDeSync) * 2.5f) * 8.0f;
            
            // The Rising timer runs from 1 to 0, so the sink offset eases from 128 back to 0 over
            // the two seconds of Rising.
            if (m_eCrocState == ECrocState.Rising)
                m_vPos.fY += CMath.SmoothStep(m_fStateTimer) * m_fDescendAmount;

            m_bActive = true;
            if (m_eCrocState == ECrocState.Chomp)
            {
                // The Chomp timer also runs from 1 to 0, so 1 - timer eases the croc from 0 to the
                // full 128 offset, and m_bActive stays cleared for the whole dive.
                m_vPos.fY += CMath.SmoothStep(1 - m_fStateTimer) * m_fDescendAmount;          
                m_bActive = false;
            }

            CMovingPlatformEntity platform = m_Manager.GetPlayer().GetCurrentMovingPlatform();
            bool isPlayerOnCrocodileHead = (platform == this);
            // A landing counts only while idle or in the last quarter of Rising (timer at most
            // 0.25, where SmoothStep leaves about 20 of the 128 units). It also counts only if any
            // earlier stun has under half a second left.
            if (m_eCrocState == ECrocState.Idle
            ||  (m_eCrocState == ECrocState.Rising && m_fStateTimer <= 0.25f))
            {
                if (m_fStunTimer <= 0.5f)
                {
                    // Edge check: the player must have been off last frame and on now, so standing
                    // still on the head does not restart the stun.
                    if (!m_bPlayerOn && isPlayerOnCrocodileHead)
                    {
                        m_fStunTimer = 4.0f;
                        SVector2D pos = m_Manager.GetPlayer().GetPosition();
                        CParticleEmitterEntity emit1 = new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.EnemyKill), pos);
                        CGameSounds.Play(EGameSound.EnemyPop, 1.0f, 1.0f);
                    }
                }
            }
            // Stored after the check so the next frame compares against this one.
            m_bPlayerOn = isPlayerOnCrocodileHead;            
        }

        public override bool Update(float fTimeStep)
        {
            float time = m_Manager.GetAbsoluteTime();

            float maxBeatInterval = 4.0f;
            // Beat period in seconds; for example m_fSpeed 2 gives 2 seconds, and with
            // m_fChompsPerCycle 2 a beat fires every second.
            float beatsPerCycle = maxBeatInterval / m_fSpeed;

            // m_fPhase shifts the clock by a fraction of a period, so crocs with the same speed
            // can chomp out of step; the 2/3 is the same offset for every croc.
            m_fCycleTime = (m_fPhase * beatsPerCycle + time) + 2.0f / 3.0f;
            bool trigger = false;
            // The next trigger advances by at most one interval per frame.
            if (m_fCycleTime > m_fNextTrigger)
            {
                if (m_fNextTrigger > 0)
                    trigger = true;
                if (beatsPerCycle > 0)
                    m_fNextTrigger += beatsPerCycle / m_fChompsPerCycle;
            }

            base.Update(fTimeStep);

            switch (m_eCrocState)
            {
                case ECrocState.Opening:
                    {
                        // Opening lasts about 0.67 s at rate 1.5. It then enters Chomp with a
                        // splash placed 35 units along m_fDirection and 50 units in Y.
                        m_fStateTimer -= fTimeStep * 1.5f;
                        if (m_fStateTimer <= 0)
                        {
                            m_fStateTimer = 1.0f;
                            m_eCrocState = ECrocState.Chomp;
                            CGameSounds.Play(EGameSound.SmallSplash, 1.0f, 1.0f, m_vPos);
                            SVector2D pos = m_vPos + new SVector2D(35 * m_fDirection, 50);
                            new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.SmallSplash), pos);
                        }
                    }
                    break;
                case ECrocState.Chomp:
                    {
                        // Chomp lasts about 0.83 s at rate 1.2.
                        m_fStateTimer -= fTimeStep * 1.2f;
                        if (m_fStateTimer <= 0)
                        {
                            m_fStateTimer = 1.0f;
                            m_eCrocState = ECrocState.Rising;
                            // Facing is reset from horizontal motion at the end of the dive.
                            // Moving toward +X sets -1 and toward -X sets 1; near-still motion
                            // keeps the current value.
                            if (m_vPos.fX > m_vPrevPos.fX + 0.1f)
                                m_fDirection = -1;
                            if (m_vPos.fX < m_vPrevPos.fX - 0.1f)
                                m_fDirection = 1;
                        }
                    }
                    break;
                case ECrocState.Rising:
                    {
                        // Rising lasts two seconds at rate 0.5.
                        m_fStateTimer -= fTimeStep * 0.5f;
                        if (m_fStateTimer <= 0)
                        {
                            m_fStateTimer = 1.0f;
                            m_eCrocState = ECrocState.Idle;
                        }
                    }
                    break;
                case ECrocState.Idle:
                default:
                    {
                        // Beats that arrive in any other state, or while stunned, are dropped
                        // rather than queued.
                        if (trigger && m_fStunTimer <= 0.0f)
                        {
                            m_fStateTimer = 1.0f;
                            m_eCrocState = ECrocState.Opening;
                        }
                    }
                    break;
            }
            // The stun counts down after the state switch, so the Idle check above sees this
            // frame's value before the decrement.
            m_fStunTimer = CMath.Max(0, m_fStunTimer - fTimeStep);

            m_xBlinker.Update(fTimeStep);
            
            return true;
        }

        public override void Render()
        {
            CRenderBuffer buf = m_Manager.GetSceneRenderBuffer(1);

            CXForm2D xFormBase = CXForm2D.GetTempInstance();
            CXForm2D xFormBody = CXForm2D.GetTempInstance();
            CXForm2D xFormMouth = CXForm2D.GetTempInstance();
            CXForm2D xFormTeeth = CXForm2D.GetTempInstance();
            CXForm2D xFormDamage = CXForm2D.GetTempInstance();

            uint col = 0xffffffff;
            
            float lungeAngle = 0;
            float yOffs = 0;
            float jawOpen = 0;           

            if (m_eCrocState == ECrocState.Opening)
            {
                // Opening widens the jaw from 0 to 0.3.
                jawOpen = CMath.SmoothStep(1 - m_fStateTimer) * 0.3f;
            }
            if (m_eCrocState == ECrocState.Chomp)
            {
                // bitePos runs from 0.25 to 1.5 as the timer falls. At timer 1 the bite is
                // sin(0.25 pi) = 0.71, giving jawOpen 0.80; it peaks at 1.0 near timer 0.857. It
                // is back at 0.3 near 0.571 and ends at -0.4 at timer 0.
                float bitePos = CMath.Clamp(2.0f - m_fStateTimer * 1.75f, 0.0f, 1.5f);
                float bite = CMath.Sin(bitePos * CMath.Pi);
                // The lunge reaches its full 50 after the first third of the chomp and then holds.
                lungeAngle = CMath.SmoothStep(CMath.Clamp((1 - m_fStateTimer) * 3, 0, 1)) * 50;
                yOffs = CMath.SmoothStep(1 - m_fStateTimer) * m_fDescendAmount;
                jawOpen = 0.3f + bite * 0.7f;
            }
            if (m_eCrocState == ECrocState.Rising)
            {
                yOffs = CMath.SmoothStep(m_fStateTimer) * m_fDescendAmount;
            }

            float lungeJiggle = CMath.Sin((m_Manager.GetAbsoluteTime() + m_fDeSync) * 3.0f);
            // Stun shake amplitude is about 1.5 times the seconds left, so it fades out and is 0
            // once the stun ends.
            float rattleJiggle = CMath.Sin(m_fStunTimer * CMath.Pi * 3.0f) * m_fStunTimer * 1.5f;

            // The base carries facing as X scale and lunge plus shake as rotation. The sink yOffs
            // is added to a position PreUpdate has already moved.
            xFormBase.Set(m_fDirection * lungeAngle + rattleJiggle, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY - 16.0f + yOffs);
            // The mouth, teeth and damage transforms are children of this one, so the jaw rotation
            // (jawOpen times 40) carries frames 1 to 4 with it.
            xFormBody.Set(jawOpen * 40, 1, 1, 46, 14, 0.0f, xFormBase);
            // The mouth transform slides in X with a 6.5 unit sine jiggle.
            xFormMouth.Set(0, 1, 1, -25 + 6.5f * lungeJiggle, -10, 0.0f, xFormBody);
            xFormTeeth.Set(0, 1, 1, -15, 4, 0.0f, xFormBody);
            xFormDamage.Set(0, 1, 1, 0, -4, 0.0f, xFormBody);

            buf.DrawSprite(xFormTeeth, m_xSprites.Get(3), col, 7.85f);
            buf.DrawSprite(xFormBase, m_xSprites.Get(0), col, 7.85f);
            buf.DrawSprite(xFormBody, m_xSprites.Get(1), col, 7.85f);
            buf.DrawSprite(xFormMouth, m_xSprites.Get(2), col, 7.85f);
            // Frame 4 shows while the blinker is on, or for the whole stun.
            if (m_xBlinker.Blink() || m_fStunTimer > 0)
            {
                buf.DrawSprite(xFormDamage, m_xSprites.Get(4), col, 7.85f);
            }
        }
    };

}
