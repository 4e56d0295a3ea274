/*
 * Frog enemy with no movement of its own. Init ties its shared enemy record to this entity, so
 * Init must run before Update. Each frame the record runs the shared death hop and water check
 * first. While the frog is alive and has passed the visibility check, a player jump-on or
 * invulnerable hit kills it. Render draws a single sprite turned by the death spin.
 */
using TwoDeePSM;

namespace MiraFen
{
    /// <summary>
    /// Frog that kills the player on contact and dies when jumped on or hit while invulnerable.
    /// </summary>
    public class CFrogEntity : CEntity
    {
        protected float m_fDirection;
        protected CSpriteSet m_xSprites;

        public CFrogEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            SetCollisionBounds(28, 28, 28, 28);
            m_Enemy = new CEnemy();
        }

        public override void Init()
        {
            // Adds this entity to the shared active enemy list; InternalUpdate later reads this
            // entity's position.
            m_Enemy.Init(this);

            m_xSprites = new CSpriteSet();
            // Uses the bee texture; five frames are requested though only one is defined here.
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBee), g_aFrogFrames, 1);
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? -1.0f : 1.0f;
        }

        public override bool Update(float fTimeStep)
        {
            // False means the death hop ended or the frog sank, so the owner drops it.
            if (!m_Enemy.InternalUpdate(fTimeStep))
            {
                return false;
            }

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                if (m_bVisCheck)
                {
                    EPlayerEnemyCollision pec = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
                    // Any other collision result leaves the frog alive and active.
                    if (pec == EPlayerEnemyCollision.KillJumpOn
                    ||  pec == EPlayerEnemyCollision.KillInvuln)
                    {
                        m_Enemy.SetDead();
                    }
                }
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer buf = m_Manager.GetSceneRenderBuffer(1);

            CXForm2D xFormBase = CXForm2D.GetTempInstance();
            CXForm2D xFormBody = CXForm2D.GetTempInstance();

            // The death spin is zero while alive and reaches 720 degrees as the death timer runs
            // out.
            xFormBase.Set(m_Enemy.m_fDeathSpin, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY);

            xFormBody.Set(0, 1, 1, 0, 0, 0.0f, xFormBase);
            // Drawn in plain white, so the enemy record's colour, such as poison green, is not
            // applied.
            buf.DrawSprite(xFormBody, m_xSprites.Get(0), 0xffffffff, 10.01f);
        }

        static SSpriteFrame[] g_aFrogFrames = {
            // X, Y, WIDTH, HEIGHT, CX, CY
            new SSpriteFrame(   0,  0,		74,     76,		        37, 38	),	// 0 BODY
        };

    }

}
