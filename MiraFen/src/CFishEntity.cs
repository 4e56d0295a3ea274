/*
 * Animates a fish that leaps out of water on a fixed timer and can be killed only while in the
 * air. Init searches in increasing Y for water below the placed position. It derives the jump
 * height and a speed scale from that distance. Update counts a trigger timer and a jump timer
 * down. Each trigger starts a leap from the water line unless one is already running, with
 * splashes at take-off and landing. The shared CEnemy handles death and removal, and Render draws
 * nothing between leaps.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CFishEntity : CEntity
    {
        protected float m_fDirection;
        protected CSpriteSet m_xSprites;

        protected float m_fWaterHeight;
        protected float m_fJumpHeight;
        protected float m_fJumpTimer;
        protected float m_fJumpSpeedScale;
        protected float m_fTriggerTimer;
        protected float m_fJumpFlip;
        protected float m_fTriggerInterval;

        public CFishEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
            SetCollisionBounds(24, 24, 24, 24);
            m_Enemy = new CEnemy();
        }

        public override void Init()
        {
            m_Enemy.Init(this);

            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyFish), g_aFishFrames, 2);
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? -1.0f : 1.0f;
            m_fVisCheckRadius = 80;

            m_fWaterHeight = m_vPos.fY;
            SVector2D waterPos = m_vPos;
            // Snaps to the 24-unit grid, then probes up to 32 steps (768 units) in increasing Y.
            // The first water point plus 40 becomes the water line; with no water it stays at the
            // placed Y, giving a jump height of 0.
            waterPos.fY = 24 * (int)(waterPos.fY / 24);
            for (int i = 0; i < 32; ++i )
            {
                waterPos.fY += 24;
                if ( CWaterEntity.PointInWater(waterPos) )
                {
                    m_fWaterHeight = waterPos.fY + 40;
                    break;
                }
            }

            m_fJumpHeight = m_fWaterHeight - m_vPos.fY;
            m_fJumpTimer = 0;
            m_fTriggerTimer = 0;
            m_fJumpFlip = 0;
            // Leaps come every 4 / speed seconds, and phase delays the first one by that fraction
            // of an interval.
            m_fTriggerInterval = 4.0f / m_InstanceData.GetSpeed();
            m_fTriggerTimer = m_fTriggerInterval * m_InstanceData.GetPhase();

            if (m_fJumpHeight > 0)
            {
                // Higher jumps run slower: a 256-unit jump gives 0.65 (about 1.54 s per leap) and
                // a 128-unit jump gives 1.3 (about 0.77 s).
                m_fJumpSpeedScale = 0.65f / (m_fJumpHeight / 256.0f);
            }
            else
            {
                m_fJumpSpeedScale = 1.0f;
            }
        }

        public override bool Update(float fTimeStep)
        {
            if (!m_Enemy.InternalUpdate(fTimeStep))
            {
                return false;
            }

            if (m_Enemy.GetState() == EnemyState.Active)
            {
				m_fTriggerTimer = CMath.Max(0, m_fTriggerTimer - fTimeStep);

				float prevJumpTimer = m_fJumpTimer;
                m_fJumpTimer = CMath.Max(0, m_fJumpTimer - fTimeStep * m_fJumpSpeedScale);
                // Splashes on landing, on the frame the jump timer reaches 0.
                if (m_fJumpTimer <= 0 && prevJumpTimer > 0)
                    Splash();

                if (m_fTriggerTimer <= 0)
                {
                    m_fTriggerTimer = m_fTriggerInterval;
                    // A trigger that fires mid-leap still resets the interval, so that leap is
                    // skipped rather than delayed.
                    if (m_fJumpTimer <= 0)
                    {
                        m_fJumpTimer = 1.0f;
                        m_vPos.fY = m_fWaterHeight;
                        Splash();
                    }
                }

                if (m_fJumpTimer > 0)
                {
                    float f = CMath.Clamp(1.0f - m_fJumpTimer, 0, 1);
                    // Flips 180 degrees over the leap, turning with the facing direction.
                    m_fJumpFlip = m_fDirection * CMath.SmoothStep(f) * 180.0f;
                    float h = CMath.Sin(m_fJumpTimer * CMath.Pi);
                    // Y is the water line at both ends and the placed Y at the peak, when the
                    // timer is 0.5.
                    m_vPos.fY = m_fWaterHeight - h * m_fJumpHeight;

                    if (m_Enemy.GetState() == EnemyState.Active)
                    {
                        // The player can kill the fish only while it is airborne and passes the
                        // visibility check.
                        if (m_bVisCheck)
                        {
                            EPlayerEnemyCollision pec = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
                            if (pec == EPlayerEnemyCollision.KillJumpOn
                            ||  pec == EPlayerEnemyCollision.KillInvuln)
                            {
                                m_Enemy.SetDead();
                            }
                        }
                    }
                }
            }

            return true;
        }

        protected void Splash()
        {
            CGameSounds.Play(EGameSound.SmallSplash, 1.0f, 1.0f, m_vPos);
            // The sound always plays; particles appear only when visible.
            if (m_bVisCheck)
                new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.SmallSplash), m_vPos);
        }

        public override void Render()
        {
            // The jump timer changes only while Active, so a fish killed mid-leap keeps a positive
            // timer and stays drawn through its death arc.
            if (m_fJumpTimer <= 0)
                return;

            CRenderBuffer buf = m_Manager.GetSceneRenderBuffer(1);

            CXForm2D tempBase = CXForm2D.GetTempInstance();
            CXForm2D tempPosition = CXForm2D.GetTempInstance();
            CXForm2D tempJaw = CXForm2D.GetTempInstance();
            CXForm2D tempTeeth = CXForm2D.GetTempInstance();
            CXForm2D tempTongue = CXForm2D.GetTempInstance();

            // The body trades up to 5% of scale between X and Y, and frame 1 sways and squashes
            // with two faster waves.
            float stretchCycle = 0.05f * CMath.Sin(GetAbsoluteTime() * 8);
            float waveCycle = CMath.Sin(GetAbsoluteTime() * 12);
            float tailWaveCycle = CMath.Sin(GetAbsoluteTime() * 30);

            float stretchFront = 1.0f - stretchCycle;
            float stretchBack = 1.0f + stretchCycle;

            tempBase.Set(m_fJumpFlip + m_Enemy.m_fDeathSpin, m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY);
            tempPosition.Set(0, stretchFront, stretchBack, 0, 0, 0, tempBase);
            tempTongue.Set(waveCycle * 10, 1, 1 - 0.3f * tailWaveCycle, -2, 17 * stretchBack, 0, tempBase);

            buf.DrawSprite(tempTongue, m_xSprites.Get(1), m_Enemy.m_uCol, 10.01f);                        
            buf.DrawSprite(tempPosition, m_xSprites.Get(0), m_Enemy.m_uCol, 10.01f);
        }

        static SSpriteFrame[] g_aFishFrames = {
            // X, Y, WIDTH, HEIGHT, CX, CY
            new SSpriteFrame(   0,  0,		45,     48,		21, 28	),	// 0 BODY
            new SSpriteFrame(   38, 45,		26,     19,		12, 3	),	// 1
        };
    };

}
