/*
 * Adds hedgehog specifics on top of CGroundEnemyEntity's ground movement: a player collision that
 * can kill it, landing dust and a layered sprite drawing. Update first runs the shared CEnemy,
 * which can end the entity, then the base movement, then the kill test and dust trigger. Render
 * builds parented transforms from the base class's walk, jump and stretch values and shifts frame
 * 3 toward the player.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{
    public class CHedgehogEntity : CGroundEnemyEntity
    {
        protected CSpriteSet m_xSprites;

        protected CParticleEmitter m_pDustParticles;

        public CHedgehogEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            // Init replaces these bounds with 28, 28, 58, 0.
            SetCollisionBounds(28, 28, 28, 28);
            m_fVisCheckRadius = 64;
            m_pDustParticles = new CParticleEmitter(m_Manager, m_Manager.GetParticleDef(EParticleDef.LandingDust), m_vPos);
            m_fSpeed = inst.GetSpeed();
            m_xSprites = new CSpriteSet();
        }

        public override void Init()
        {
            m_Enemy.Init(this);
            base.Init();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyHedgehog), g_aHedgehogFrames, 4);
            // The mapping is the reverse of the croc and fish: a negative X scale gives +1, and
            // Render uses -m_fDirection as the X scale.
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? 1.0f : -1.0f;
            SetCollisionBounds(28, 28, 58, 0);
        }
        
        public override bool Update(float fTimeStep)
        {
            if (!m_Enemy.InternalUpdate(fTimeStep))
            {
                return false;
            }

            base.Update(fTimeStep);

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                if (m_bVisCheck)
                {
                    EPlayerEnemyCollision pec = m_Manager.GetPlayer().EnemyCollisionTest(this, false, true);
                    if (pec == EPlayerEnemyCollision.KillJumpOn
                    ||  pec == EPlayerEnemyCollision.KillInvuln)
                    {
                        m_Enemy.SetDead();
                    }
                }

                // Dust fires while on the ground with m_fTimeAirborne still above 0.1, so very
                // short hops raise none.
                if (m_bOnGround && m_fTimeAirborne > 0.1f)
                {
                    m_pDustParticles.SetPosition(m_vPos);
                    m_pDustParticles.Trigger();
                }
            }

            // The emitter keeps updating while dying, so dust already spawned finishes.
            m_pDustParticles.Update(fTimeStep, 1.0f);

            return true;
        }

        public override void Render()
        {
            CRenderBuffer buf = m_Manager.GetSceneRenderBuffer(1);

            CXForm2D xFormBase = CXForm2D.GetTempInstance();
            CXForm2D xFormSkew = CXForm2D.GetTempInstance();
            CXForm2D xFormBody = CXForm2D.GetTempInstance();
            CXForm2D xFormHead = CXForm2D.GetTempInstance();
            CXForm2D xFormParticles = CXForm2D.GetTempInstance();

            float spawnHeight = 40;
            // One full spin over the base class's jump timer, against the facing direction.
            float angle = -m_fDirection * CMath.SmoothStep(m_fJumpTimer) * 360.0f;
            float cycleJiggle = 0.05f * m_fWalkCycleBlend * CMath.Sin(m_fWalkCycle * CMath.Pi * 4.0f);
            float cycleBounce = 2.0f * m_fWalkCycleBlend * CMath.Sin(m_fWalkCycle * CMath.Pi * 4.0f);

            // Positive m_fBodyStretch narrows the body by 15% and lengthens it by 30% per unit,
            // and m_fWalkCycleBlend scales the walk wobble.
            float bodyStretchX = 1.0f - m_fBodyStretch * 0.15f - cycleJiggle * 0.5f;
            float bodyStretchY = 1.0f + m_fBodyStretch * 0.3f + cycleJiggle;
            
            SVector2D plrDir = m_Manager.GetPlayer().GetPosition() - m_vPos;
            plrDir.fX *= 2.0f;
            plrDir.Normalize();
            // X is doubled before normalizing, so the horizontal offset dominates. With the player
            // far off along +X, angDir is 5. It is negated when facing positive because the base X
            // scale is then -1, so frame 3 shifts up to 5 units toward the player in X.
            float angDir = plrDir.fX * 5;
            if (m_fDirection > 0)
                angDir = -angDir;
            
            // The base sits 40 units lower in Y and its child moves back by 40, so spins pivot
            // about a point 40 units from the entity position.
            xFormBase.Set(m_Enemy.m_fDeathSpin + angle, -m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY - spawnHeight);
            xFormSkew.Set(0, 1, 1, 0, spawnHeight, 0.0f, xFormBase);
            xFormBody.Set(0, bodyStretchX, bodyStretchY, 0, 0, 0.0f, xFormSkew);
            xFormHead.Set(0, 1, 1, -12, cycleBounce - 18, 0.0f, xFormSkew);
            xFormParticles.Set(0, 1, 1, angDir, 3, 0.0f, xFormHead);

            buf.DrawSprite(xFormBody, m_xSprites.Get(0), m_Enemy.m_uCol, 10.0f);
            
            // While blinking, frame 2 replaces the head and frame 3 is hidden.
            if (m_Enemy.m_xBlinker.Blink())
            {
                buf.DrawSprite(xFormHead, m_xSprites.Get(2), m_Enemy.m_uCol, 10.0f);
            }
            else
            {
                buf.DrawSprite(xFormHead, m_xSprites.Get(1), m_Enemy.m_uCol, 10.0f);
                buf.DrawSprite(xFormParticles, m_xSprites.Get(3), m_Enemy.m_uCol, 10.0f);
            }

            m_pDustParticles.Render(buf);
        }

        static SSpriteFrame[] g_aHedgehogFrames = {
            // X, Y, WIDTH, HEIGHT, CX, CY
            new SSpriteFrame(   2,  2,		80,     75,  		36, 73	),	// 0 BODY
            new SSpriteFrame(   0,  80,		48,     20,  		24, 10	),	// 1 HEAD
            new SSpriteFrame(   48, 80,		48,     20,  		24, 10	),	// 2 HEAD
            new SSpriteFrame(   8,  104,	32,     8,  		16, 4	),	// 3
        };

    }

}
