/*
 * Moves, bobs and draws a boss bee, with a looping buzz that grows louder as the player comes
 * closer. Init must run first. It builds the six-frame sprite set, takes the facing from the
 * placement's X scale and registers the entity as the level's boss. Update runs the shared enemy
 * logic and returns false as soon as that logic does. Path movement, the vertical bob, the
 * collision test and the volume target happen only in the Active state. Render parents every part
 * to a root transform at the bee's position; the eyes hang off xfLWing, so they follow that part's
 * swing.
 */
using System;
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
    public class CBossBeeEntity : CPathedEntity
    {
        /// <summary>
        /// Render draws frame 0 at xfBody, 1 at xfRWing, 2 twice at xfHead, 3 or 4 at xfLWing
        /// depending on the blink, and 5 at xfEyes; the count 6 in Init must match this length.
        /// </summary>
        private static SSpriteFrame[] g_aBossBeeFrames = new SSpriteFrame[] {
            new SSpriteFrame(0,    0,   162, 148,    80, 72 ),
            new SSpriteFrame(0,    164, 78, 40,      52, 21 ),
            new SSpriteFrame(196,  0,   64, 96,      32, 75 ),
            new SSpriteFrame(92,   192, 102, 32,     51, 16 ),
            new SSpriteFrame(92,   160, 102, 32,     51, 16 ),
            new SSpriteFrame(114,  224, 71, 17,      28, 8  ),
        };

        /// <summary>
        /// Eased toward a target in 0..1 each frame; it starts at 0 in Init, so the buzz fades in
        /// rather than starting at full volume.
        /// </summary>
        protected float m_fBuzzVolume;
        protected float m_fDirection;
        protected CSpriteSet m_xSprites;

        public CBossBeeEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            SetCollisionBounds(70, 70, 60, 60);
            m_fVisCheckRadius = 128.0f;
            m_bHoldUntilPlayerSpawns = true;

            // enemy data
            m_Enemy = new CEnemy();
            m_Enemy.m_bIsABoss = true;
        }

        public override void Init()
        {
            m_Enemy.Init(this);

            base.Init(false);
            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBossBee), g_aBossBeeFrames, 6);
            // A negative placement X scale gives -1; anything else, zero included, gives 1.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0 ? -1 : 1;
            m_fBuzzVolume = 0;

            m_Manager.GetLevelData().SetBoss(this);
        }

        public override bool Update(float fTimeStep)
        {
            float fTargetVolume = 0.0f;

            if (!m_Enemy.InternalUpdate(fTimeStep))
            {
                // Returning here skips the fade below, so the volume keeps its last value while
                // the shared logic reports false.
                return false;
            }

            if(m_Enemy.GetState() == EnemyState.Active)
            {
                base.Update(fTimeStep);

                if(m_bVisCheck)
                {
                    // wobble back and forth

                    float yoff = 32 * CMath.Sin(GetAbsoluteTime() * 2.0f);
                    // Only a vertical bob of up to 32 units at 2 rad/s is added after the path
                    // step; X is left to the path.
                    m_vPos.fY += yoff;
                
                    EPlayerEnemyCollision res = m_Manager.GetPlayer().EnemyCollisionTest(this, false, false);
                
                    // check direction
                    if(m_vPos.fX > m_vPrevPos.fX + 1)
                        m_fDirection = -1;
                    // Motion of more than 1 unit left or right flips the facing; smaller moves
                    // keep it unchanged.
                    if(m_vPos.fX < m_vPrevPos.fX - 1)
                        m_fDirection = 1;
                }

                SVector2D vPlayerPos = m_Manager.GetPlayer().GetPosition();
                SVector2D vToPlayer = m_vPos - vPlayerPos;
                float fDist = vToPlayer.Magnitude();
                // Full volume within 128 units, falling linearly to 0 at 640; for example, at 512
                // the target is 1 − 384/512 = 0.25.
                fTargetVolume = CMath.Clamp(1.0f - (fDist - 128) / 512.0f, 0, 1);
            }

            // fade fx volume towards target
            if(m_fBuzzVolume > fTargetVolume)
            {
                // Drops at 8 per second but rises at 4 per second below; Max and Min stop each
                // step at the target.
                m_fBuzzVolume = CMath.Max(fTargetVolume, m_fBuzzVolume - fTimeStep * 8.0f);
            }
            else
            {
                m_fBuzzVolume = CMath.Min(fTargetVolume, m_fBuzzVolume + fTimeStep * 4.0f);
            }

            if(m_fBuzzVolume > 0)
            {
                // The call is made only while the volume is above zero; the hash code, cast to
                // uint, is passed as the loop's id for this entity.
                CGameSounds.Loop(EGameSound.Bee, (uint) GetHashCode(), m_fBuzzVolume, 1f);
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);

            m_fDirection = 1;
            float fWibble1 = 5 * CMath.Sin(GetAbsoluteTime() * 2.0f);
            float fWibble2 = 15 * CMath.Sin(GetAbsoluteTime() * 3.0f);

            // "look" towards player
            SVector2D vDirTo = m_Manager.GetPlayer().GetPosition() - m_vPos;
            vDirTo.Normalize();

            float fLookOffsetX = vDirTo.fX * 12.0f;
            // The look offset is horizontal only: X reaches at most ±12 and Y is held at 0.
            float fLookOffsetY = 0;
                
            if (m_fDirection < 0)
                fLookOffsetX = -fLookOffsetX;

            float fFlap = (0.05f) * CMath.Sin(GetAbsoluteTime() * 6.0f);

            CXForm2D xfRootXform = CXForm2D.GetTempInstance();
            CXForm2D xfBody = CXForm2D.GetTempInstance();
            CXForm2D xfLWing = CXForm2D.GetTempInstance();
            CXForm2D xfRWing = CXForm2D.GetTempInstance();
            CXForm2D xfHead = CXForm2D.GetTempInstance();
            CXForm2D xfEyes = CXForm2D.GetTempInstance();

            xfRootXform.Set(fWibble1 + m_Enemy.m_fDeathSpin, m_fDirection, 1, m_vPos.fX, m_vPos.fY, 0, null);
            xfBody.Set(0, 1 + fFlap, 1 - fFlap, 0, 0, 0, xfRootXform);
            xfLWing.Set(-fWibble1 * 0.3f, 1, 1, 50, 4, 0, xfRootXform);
            // Parented to xfLWing rather than the root, so the eyes take on its counter-swing and
            // its (50, 4) offset, then shift 8 left plus the look offset.
            xfEyes.Set(0, 1, 1, fLookOffsetX - 8, fLookOffsetY + 0, 0, xfLWing);
            xfRWing.Set(fWibble2, 1, 1, -60, 18, 0, xfRootXform);

            float fLFlap = CMath.Sin(GetAbsoluteTime() * 60) * 20;
            rb.DrawSprite(xfRWing, m_xSprites.Get(1), m_Enemy.m_uCol, 10);

            // The same frame is drawn twice through one transform, at −30 and +30 plus a ±20
            // flutter at 60 rad/s; each Set happens just before its own draw call.
            xfHead.Set(-30 - fLFlap, 1, 1, 8, -65, 0, xfRootXform);
            // Uses a fixed 0x66666666 colour instead of the enemy colour, so this pair does not
            // take on m_uCol.
            rb.DrawSprite(xfHead, m_xSprites.Get(2), 0x66666666u, 10);

            xfHead.Set(30 + fLFlap, 1, 1, 8, -65, 0, xfRootXform);
            rb.DrawSprite(xfHead, m_xSprites.Get(2), 0x66666666u, 10);

            rb.DrawSprite(xfBody, m_xSprites.Get(0), m_Enemy.m_uCol, 10);

            // While the blinker is on, frame 3 replaces frame 4 and the eyes are not drawn.
            if (m_Enemy.m_xBlinker.Blink())
            {
                rb.DrawSprite(xfLWing, m_xSprites.Get(3), m_Enemy.m_uCol, 10);
            }
            else
            {
                rb.DrawSprite(xfLWing, m_xSprites.Get(4), m_Enemy.m_uCol, 10);
                rb.DrawSprite(xfEyes, m_xSprites.Get(5), m_Enemy.m_uCol, 10);
            }
        }
    }
}
