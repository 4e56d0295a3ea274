/*
 * Moves, sways and draws a boss spider hanging from a web strand. Unlike the bat and bee bosses,
 * it plays no sound. Init builds the six-frame sprite set, takes the facing from placement and
 * registers the entity as the level's boss. Update runs the shared enemy logic and returns false
 * when that logic does. In the Active state it follows its path, and while m_bVisCheck is set it
 * also sways sideways and sets the web angle from the same sine. Render reads that angle to tilt
 * the strand, and draws the legs, body, face and eyes from a root transform at the spider's
 * position.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{
    public class CBossSpiderEntity : CPathedEntity
    {
        /// <summary>
        /// Render uses frame 0 for the body, 1 for the outer leg pair, 2 for the inner leg pair, 3
        /// for the face, 4 for the eyes and 5 for the web strand.
        /// </summary>
        private static SSpriteFrame[] g_aBossSpiderFrames = new SSpriteFrame[] {
            new SSpriteFrame(0,    0,   164, 178, 82, 89 ),
            new SSpriteFrame(164,  0,   90, 195,   16, 75 ),
            new SSpriteFrame(124,  192,   58, 58,   11, 14 ),
            new SSpriteFrame(0,    179, 112, 48,    57, 24 ),
            new SSpriteFrame(26,  226,   78, 26,   39, 13 ),
            new SSpriteFrame(221,  223,   21, 33,  10, 33 ),
        };

        protected float m_fDirection;
        /// <summary>
        /// Written only by Update while visible, and read by Render for the web tilt.
        /// </summary>
        protected float m_fWebAngle;

        protected CSpriteSet m_xSprites;

        public CBossSpiderEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            SetCollisionBounds(70, 70, 74, 76);
            m_bHoldUntilPlayerSpawns = true;

            // enemy data
            m_Enemy = new CEnemy();
            m_Enemy.m_bIsABoss = true;
            // Zeroed here, so a Render before the first visible Update draws the strand untilted.
            m_fWebAngle = 0;
        }

        public override void Init()
        {
            m_Enemy.Init(this);

            base.Init(false);
            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBossSpider), g_aBossSpiderFrames, 6);
            // A negative placement X scale gives -1; every other value gives 1.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0 ? -1 : 1;

            m_Manager.GetLevelData().SetBoss(this);
        }

        public override bool Update(float fTimeStep)
        {
            if (!m_Enemy.InternalUpdate(fTimeStep))
            {
                return false;
            }

            if(m_Enemy.GetState() == EnemyState.Active)
            {
                base.Update(fTimeStep);

                if(m_bVisCheck)
                {
                    // Same 4 rad/s sine as the sideways sway below, with opposite sign, so the
                    // strand tilt (±3) stays in step with the ±35-unit swing.
                    m_fWebAngle = -CMath.Sin(GetAbsoluteTime() * 4.0f) * 3;

                    // wobble back and forth
                    float xoff = 35 * CMath.Sin(GetAbsoluteTime() * 4.0f);
                    m_vPos.fX += xoff;
                
                    EPlayerEnemyCollision res = m_Manager.GetPlayer().EnemyCollisionTest(this, false, false);
                
                    // check direction
                    if(m_vPos.fX > m_vPrevPos.fX + 1)
                        m_fDirection = -1;
                    // Movement of more than 1 unit either way sets the facing; smaller moves keep
                    // it unchanged.
                    if(m_vPos.fX < m_vPrevPos.fX - 1)
                        m_fDirection = 1;
                }
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);
            float fTimeStep = CBase.GetTimeStep();

            m_fDirection = 1;
            float fWibble1 = 5 * CMath.Sin(GetAbsoluteTime() * 2.0f);
            float fWibble2 = 15 * CMath.Sin(GetAbsoluteTime() * 3.0f);

            // "look" towards player
            SVector2D vDirTo = m_Manager.GetPlayer().GetPosition() - m_vPos;
            vDirTo.Normalize();

            float fLookOffsetX = vDirTo.fX * 16.0f;
            // Vertical look is doubled and clamped to ±1 before scaling, so it reaches the full ±9
            // once the direction's Y is ±0.5; X reaches ±16.
            float fLookOffsetY = CMath.Clamp(vDirTo.fY * 2.0f, -1, 1) * 9.0f;
                
            if (m_fDirection < 0)
                fLookOffsetX = -fLookOffsetX;

            float fFlap = (0.05f) * CMath.Sin(GetAbsoluteTime() * 6.0f);

            CXForm2D xfRootXform = CXForm2D.GetTempInstance();
            CXForm2D xfBody = CXForm2D.GetTempInstance();
            CXForm2D xfLWing = CXForm2D.GetTempInstance();
            CXForm2D xfHead = CXForm2D.GetTempInstance();
            CXForm2D xfEyes = CXForm2D.GetTempInstance();
            CXForm2D xfWeb = CXForm2D.GetTempInstance();

            xfRootXform.Set(fWibble1 + m_Enemy.m_fDeathSpin, m_fDirection, 1, m_vPos.fX, m_vPos.fY, 0, null);
            xfBody.Set(0, 1 + fFlap, 1 - fFlap, 0, 0, 0, xfRootXform);
            // Placed 66 units from the root, scaled by 1 − fFlap, so it moves in step with the
            // body's squash; the eyes are parented to it.
            xfLWing.Set(-fWibble1 * 0.3f, 1, 1, 0, 66 * (1 - fFlap), 0, xfRootXform);
            xfEyes.Set(0, 1, 1,   fLookOffsetX, fLookOffsetY, 0, xfLWing);

            float fLFlap = CMath.Sin(GetAbsoluteTime() * 4) * 10;
            
            // Leg transforms hang off xfBody, so they squash and stretch with it. One transform is
            // reused for each leg, with Set called before each draw, and mirrored by an X scale of
            // -1 for the left side.
            xfHead.Set(fLFlap, -1, 1, -56, 0, 0, xfBody);
            rb.DrawSprite(xfHead, m_xSprites.Get(1), m_Enemy.m_uCol, -0.5f);

            xfHead.Set(-fLFlap, 1, 1, 56, 0, 0, xfBody);
            rb.DrawSprite(xfHead, m_xSprites.Get(1), m_Enemy.m_uCol, -0.5f);

            // Negating the swing makes the inner pair move opposite to the outer pair.
            fLFlap = -fLFlap;

            xfHead.Set(fLFlap, -1, 1, -4, 80, 0, xfBody);
            rb.DrawSprite(xfHead, m_xSprites.Get(2), m_Enemy.m_uCol, -0.5f);

            xfHead.Set(-fLFlap, 1, 1, 4, 80, 0, xfBody);
            rb.DrawSprite(xfHead, m_xSprites.Get(2), m_Enemy.m_uCol, -0.5f);

            // Built without a parent and without the root's wobble; it sits 80 above the spider,
            // and its Y scale of 20 stretches frame 5 into a long strand.
            xfWeb.Set(m_fWebAngle, 1, 20, m_vPos.fX, m_vPos.fY - 80, 0, null);
            rb.DrawSprite(xfWeb, m_xSprites.Get(5), m_Enemy.m_uCol, -0.5f);

            rb.DrawSprite(xfBody, m_xSprites.Get(0), m_Enemy.m_uCol, -0.5f);

            // While the blinker is on, the face is drawn in opaque black and the eyes are omitted.
            if (m_Enemy.m_xBlinker.Blink())
            {
                rb.DrawSprite(xfLWing, m_xSprites.Get(3), 0xff000000u, -0.5f);
            }
            else
            {
                rb.DrawSprite(xfLWing, m_xSprites.Get(3), m_Enemy.m_uCol, -0.5f);
                rb.DrawSprite(xfEyes, m_xSprites.Get(4), m_Enemy.m_uCol, -0.5f);
            }
        }
    }
}
