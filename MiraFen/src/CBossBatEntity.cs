/*
 * Moves, sways and draws a boss bat, and plays a looping flap sound whose volume depends on how
 * far away the player is. Init must run before Update and Render. It builds the five-frame sprite
 * set, takes the facing from the placement's X scale and registers the entity as the level's boss.
 * Update defers to the shared enemy logic first. Only in the Active state does it run path
 * movement, the sway, the player collision test and the distance-based volume target. Render hangs
 * body, head, eyes, pupils and two wings off one root transform at the bat's position.
 */
using System;
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
    public class CBossBatEntity : CPathedEntity
    {
        /// <summary>
        /// Render indexes these frames: 0 body, 1 wing (drawn twice), 2 head, 3 pupils, 4 eyes; the
        /// count passed to CSpriteSet.Init must match this length.
        /// </summary>
        private static SSpriteFrame[] g_aBossBatFrames = new SSpriteFrame[] {
            new SSpriteFrame(0,    0,   168, 180,  84, 96 ),
            new SSpriteFrame(0,    184, 110, 70,   98, 40 ),
            new SSpriteFrame(122,  182, 124, 46,   62, 23 ),
            new SSpriteFrame(140,  230, 88,  25,   44, 12 ),
            new SSpriteFrame(170,  3,   80,  50,   40, 11 ),
        };

        protected float m_fDirection;
        /// <summary>
        /// Kept between frames so the sound can ease toward its target rather than jump; stays
        /// within 0..1 because both easing steps clamp at the target.
        /// </summary>
        protected float m_fFlapvolume;
        protected CSpriteSet m_xSprites;

        public CBossBatEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            SetCollisionBounds(70, 70, 65, 65);
            m_fVisCheckRadius = 128;
            m_bHoldUntilPlayerSpawns = true;

            // enemy data
            m_Enemy = new CEnemy();
            // Set in the constructor, so it is already in place when Init calls m_Enemy.Init.
            m_Enemy.m_bIsABoss = true;
        }

        public override void Init()
        {
            m_Enemy.Init(this);

            base.Init(false);
            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBossBat), g_aBossBatFrames, 5);
            // A mirrored placement (negative X scale) gives -1; any other scale, zero included,
            // gives 1.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0 ? -1 : 1;
            m_fFlapvolume = 0;

            m_Manager.GetLevelData().SetBoss(this);
        }

        public override bool Update(float fTimeStep)
        {
            float fTargetVolume = 0;

            // A false result here ends Update early, skipping the volume fade and sound, and is
            // passed back to the caller.
            if (!m_Enemy.InternalUpdate(fTimeStep))
            {
                return false;
            }

            if(m_Enemy.GetState() == EnemyState.Active)
            {
                base.Update(fTimeStep);

                if(m_bVisCheck)
                {
                    // wobble back and forth
                    float xoff = 64.0f * CMath.Sin(GetAbsoluteTime() * 2.7f);
                    // The different rates (2.7 and 1.9) keep the two axes drifting in and out of
                    // phase, so the offset wanders up to 64 units each way on top of the path
                    // position.
                    float yoff = 64.0f * CMath.Cos(GetAbsoluteTime() * 1.9f);
                    m_vPos.fX += xoff;
                    m_vPos.fY += yoff;
                
                    EPlayerEnemyCollision res = m_Manager.GetPlayer().EnemyCollisionTest(this, false, false);
                
                    // check direction
                    if(m_vPos.fX > m_vPrevPos.fX + 1)
                        m_fDirection = -1;
                    // A 1-unit dead zone: a move of more than 1 to the right sets -1, more than 1
                    // to the left sets 1, and anything smaller keeps the last facing.
                    if(m_vPos.fX < m_vPrevPos.fX - 1)
                        m_fDirection = 1;
                }

                // check distance to player

                SVector2D vPlayerPos = m_Manager.GetPlayer().GetPosition();
                SVector2D vToPlayer = m_vPos - vPlayerPos;
                float fDist = vToPlayer.Magnitude();
                // For example, a distance of 128 or less gives 1, 384 gives 1 − 256/512 = 0.5, and
                // 640 or more gives 0; outside Active the target stays 0, so the sound fades out.
                fTargetVolume = CMath.Clamp(1.0f - (fDist - 128.0f) / 512.0f, 0, 1);
            }

            // fade fx volume towards target
            if(m_fFlapvolume > fTargetVolume)
            {
                // Fades down at 8 per second, so a full drop from 1 to 0 takes 0.125 s.
                m_fFlapvolume = CMath.Max(fTargetVolume, m_fFlapvolume - fTimeStep * 8.0f);
            }
            else
            {
                // Rises at 4 per second, half the fall rate, so 0 to 1 takes 0.25 s.
                m_fFlapvolume = CMath.Min(fTargetVolume, m_fFlapvolume + fTimeStep * 4.0f);
            }

            if(m_fFlapvolume > 0)
            {
                CGameSounds.Loop(EGameSound.BatFlap, (uint) GetHashCode(), m_fFlapvolume, 1f);
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);

            m_fDirection = 1;
            float fWibble1 = 5.0f * CMath.Sin(GetAbsoluteTime() * 2.0f);
            float fWibble2 = 15.0f * CMath.Sin(GetAbsoluteTime() * 3.0f);

            // "look" towards player
            SVector2D vDirTo = m_Manager.GetPlayer().GetPosition() - m_vPos;
            // After normalising, the look offsets are bounded: X within ±19, and Y saturates at ±5
            // once the vertical component reaches ±0.5.
            vDirTo.Normalize();

            float fLookOffsetX = vDirTo.fX * 19.0f;
            float fLookOffsetY = CMath.Clamp(vDirTo.fY * 2.0f, -1, 1) * 5.0f;
                
            if(m_fDirection < 0)
                fLookOffsetX = -fLookOffsetX;

            float fFlap = (0.05f) * CMath.Sin(GetAbsoluteTime() * 6.0f);

            CXForm2D xfRootXform = CXForm2D.GetTempInstance();
            CXForm2D xfBody = CXForm2D.GetTempInstance();
            CXForm2D xfHead = CXForm2D.GetTempInstance();
            CXForm2D xfLWing = CXForm2D.GetTempInstance();
            CXForm2D xfEyes = CXForm2D.GetTempInstance();
            CXForm2D xfPupils = CXForm2D.GetTempInstance();

            xfRootXform.Set(fWibble1 + m_Enemy.m_fDeathSpin, m_fDirection, 1, m_vPos.fX, m_vPos.fY, 0, null);
            xfBody.Set(0, 1 + fFlap, 1 - fFlap, 0, 0, 0, xfRootXform);
            xfHead.Set(-fWibble1 * 0.3f, 1, 1, fLookOffsetX * 1.5f, 36, 0, xfRootXform);
            xfPupils.Set(0, 1, 1,   fLookOffsetX, fLookOffsetY + 5, 0, xfHead);
            xfEyes.Set(0, 1, 1,   0, 5, 0, xfHead);

            float fLFlap = CMath.Sin(GetAbsoluteTime() * 25) * 40;

            xfLWing.Set(fLFlap, 1, 1, -65, 0, 0, xfRootXform);
            
            rb.DrawSprite(xfLWing, m_xSprites.Get(1), m_Enemy.m_uCol, -0.5f);
            // The same transform object is reused for the opposite wing: it is mirrored by the X
            // scale of -1, placed at +65 and swung the other way; the first wing has already been
            // drawn by this point.
            xfLWing.Set(-fLFlap, -1, 1, 65, 0, 0, xfRootXform);

            rb.DrawSprite(xfLWing, m_xSprites.Get(1), m_Enemy.m_uCol, -0.5f);
            rb.DrawSprite(xfBody, m_xSprites.Get(0), m_Enemy.m_uCol, -0.5f);
            rb.DrawSprite(xfEyes, m_xSprites.Get(4), m_Enemy.m_uCol, -0.5f);
            // While the blinker is on, the head is drawn in opaque black and the pupils are left
            // out.
            if (m_Enemy.m_xBlinker.Blink())
            {
                rb.DrawSprite(xfHead, m_xSprites.Get(2), 0xff000000u, -0.5f);
            }
            else
            {
                rb.DrawSprite(xfHead, m_xSprites.Get(2), m_Enemy.m_uCol, -0.5f);
                rb.DrawSprite(xfPupils, m_xSprites.Get(3), m_Enemy.m_uCol, -0.5f);
            }
        }
    }
}
