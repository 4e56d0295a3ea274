/*
 * Runs a boss that is made of bee entities. The boss keeps a fixed array of bees, each orbiting
 * the boss on a large circle with a smaller circle added on top. A shared timer sends one randomly
 * chosen bee to swoop at the player's position, and a looping buzz follows the boss-to-player
 * distance. Init creates every bee and rolls its orbit parameters. Update repositions the bees
 * only while the boss is Active. RemoveBee replaces a given bee with a fresh one that flies in
 * from far to the boss's left. The boss itself draws nothing.
 */
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
    public class CBossSwarmEntity : CPathedEntity
    {
        /// <summary>
        /// Sets the array size, the loop bounds and the range of the random attacker index.
        /// </summary>
        protected const int NUM_SWARM_BEES = 18;

        protected float m_fBuzzVolume;

        protected float m_fDirection;

        /// <summary>
        /// The first attack is issued after 5 s; after that the timer is reset to 2 s each time it
        /// runs out.
        /// </summary>
        protected float m_fAttackTimer = 5.0f;

        protected CSpriteSet m_xSprites;

        /// <summary>
        /// Per-bee orbit radii, speeds and phases, the attack and spawn timers, and the point a bee
        /// blends toward while attacking or spawning.
        /// </summary>
        protected SSwarmBee[] m_aBees = new SSwarmBee[NUM_SWARM_BEES];

        public CBossSwarmEntity(CEntityManager mgr, CEntityInstanceData inst)
            : base(mgr, inst)
        {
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
            m_fBuzzVolume = 0;

            m_Manager.GetLevelData().SetBoss(this);

            for (int i = 0; i < NUM_SWARM_BEES; i++)
            {
                m_aBees[i].m_rBee = new CBeeEntity(m_Manager, null);
                // Each bee is linked back to this boss with a random value between 0.7 and 1.0.
                m_aBees[i].m_rBee.SetSwarm(this, 0.7f + (CMath.RandomFloat() * 0.3f));                
                m_aBees[i].m_rBee.Init();
                
                // Large orbit radius 64–200 and small orbit radius 24–56. The speeds give the
                // large orbit a slow one-way spin (0.25–0.75) and the small orbit either direction
                // (−3 to 3). Start angles are spread over about ±π.
                m_aBees[i].m_fMajorRadius = CMath.Lerp(64, 200, CMath.RandomFloat());
                m_aBees[i].m_fMinorRadius = CMath.Lerp(24, 56, CMath.RandomFloat());

                m_aBees[i].m_fMajorAngleSpeed = CMath.Lerp(0.25f, 0.75f, CMath.RandomFloat());                
                m_aBees[i].m_fMinorAngleSpeed = CMath.Lerp(-3, 3, CMath.RandomFloat());

                m_aBees[i].m_fMajorAngle = CMath.Lerp(-3.14f, 3.14f, CMath.RandomFloat());
                m_aBees[i].m_fMinorAngle = CMath.Lerp(-3.14f, 3.14f, CMath.RandomFloat());

                m_aBees[i].m_fSpawnTimer = 0; 
                m_aBees[i].m_fAttackTimer = 0; 
            }
        }

        public override bool Update(float fTimeStep)
        {
            float fTargetVolume = 0.0f;

            if (!m_Enemy.InternalUpdate(fTimeStep))
            {
                return false;
            }

            bool bIssueAttack = false;
            // The countdown runs whenever InternalUpdate succeeds, even outside Active; attacks
            // are only acted on in the Active branch.
            m_fAttackTimer -= fTimeStep;
            int iAttacker = 0;
            if (m_fAttackTimer < 0)
            {
                m_fAttackTimer = 2;
                bIssueAttack = true;
                // At most one bee is picked per issued attack. It swoops only if it is neither
                // spawning nor already attacking, and the boss is within 600 units of the player.
                iAttacker = CMath.RandomInt() % NUM_SWARM_BEES;
            }

            if(m_Enemy.GetState() == EnemyState.Active)
            {
                base.Update(fTimeStep);

                SVector2D vPlayerPos = m_Manager.GetPlayer().GetPosition();
                SVector2D vToPlayer = m_vPos - vPlayerPos;

                // update bee positions
                for (int i = 0; i < NUM_SWARM_BEES; i++)
                {
                    if (m_aBees[i].m_rBee != null)
                    {
                        float fOffset = (6.283158f * i) / NUM_SWARM_BEES;

                        float fMajorAngle = m_Manager.GetAbsoluteTime() * m_aBees[i].m_fMajorAngleSpeed + m_aBees[i].m_fMajorAngle;
                        float fMinorAngle = m_Manager.GetAbsoluteTime() * m_aBees[i].m_fMinorAngleSpeed + m_aBees[i].m_fMinorAngle;

                        float fMajorRadius = m_aBees[i].m_fMajorRadius;
                        float fMinorRadius = m_aBees[i].m_fMinorRadius;

                        SVector2D vMajorOffset = new SVector2D(CMath.Sin(fMajorAngle) * fMajorRadius, CMath.Cos(fMajorAngle) * fMajorRadius);
                        SVector2D vMinorOffset = new SVector2D(CMath.Sin(fMinorAngle) * fMinorRadius, CMath.Cos(fMinorAngle) * fMinorRadius);

                        // The target is the boss position plus both circular offsets, so each bee
                        // loops a small circle while that circle travels around a larger one.
                        vMajorOffset += vMinorOffset;

                        SVector2D vTargetPos = m_vPos;
                        vTargetPos += vMajorOffset;

                        if (bIssueAttack && i == iAttacker)
                        {
                            if (m_aBees[i].m_fSpawnTimer <= 0)
                            {
                                if (m_aBees[i].m_fAttackTimer <= 0)
                                {
                                    if(vToPlayer.Magnitude() < 600)
                                    {
                                        m_aBees[i].m_fAttackTimer = 1.0f;
                                        // The player's position is captured once here, so the bee
                                        // swoops to where the player was, not where the player
                                        // moves to.
                                        m_aBees[i].m_vLerpPos = vPlayerPos;
                                    }
                                }
                            }
                        }

                        if (m_aBees[i].m_fAttackTimer > 0)
                        {
                            float fSLerp = m_aBees[i].m_fAttackTimer;
                            float fMix = 0;
                            if (fSLerp < 0.5)
                            {
                                fMix = CMath.SmoothStep(fSLerp * 2.0f);
                            }
                            else
                            {
                                // The attack timer falls from 1 to 0 at 0.25 per second, over 4 s.
                                // From 1 to 0.5, the SmoothStep input rises 0→1, so the bee moves
                                // out; from 0.5 to 0, the input falls 1→0, so it returns. For
                                // example, timer 0.75 gives input 0.5.
                                fMix = CMath.SmoothStep(1.0f - ((fSLerp - 0.5f) * 2.0f));
                            }

                            // The small-orbit offset is added to the captured point, so the bee
                            // keeps circling while it is over the player's old position.
                            SVector2D vFinalPos = m_aBees[i].m_vLerpPos + vMinorOffset;
                            vTargetPos = vTargetPos.Lerp(vFinalPos, fMix);

                            m_aBees[i].m_fAttackTimer -= fTimeStep * 0.25f;
                        }

                        if (m_aBees[i].m_fSpawnTimer > 0)
                        {
                            // Applied after the attack blend, so it overrides it. The spawn timer
                            // falls from 1 at 0.25 per second, moving the bee over 4 s from its
                            // entry point into its orbit.
                            float fMix = CMath.SmoothStep(m_aBees[i].m_fSpawnTimer);
                            vTargetPos = vTargetPos.Lerp(m_aBees[i].m_vLerpPos, fMix);
                            m_aBees[i].m_fSpawnTimer -= fTimeStep * 0.25f;
                        }

                        m_aBees[i].m_rBee.SetPosition(vTargetPos);
                    }

                    float fDist = vToPlayer.Magnitude();
                    // Same distance ramp as the other bosses: full volume within 128 units, silent
                    // beyond 640.
                    fTargetVolume = CMath.Clamp(1.0f - (fDist - 128) / 512.0f, 0, 1);
                }
            }

            // fade fx volume towards target
            if(m_fBuzzVolume > fTargetVolume)
            {
                // Falls at 8 per second and rises at 4 per second, each step stopping at the
                // target.
                m_fBuzzVolume = CMath.Max(fTargetVolume, m_fBuzzVolume - fTimeStep * 8.0f);
            }
            else
            {
                m_fBuzzVolume = CMath.Min(fTargetVolume, m_fBuzzVolume + fTimeStep * 4.0f);
            }

            if(m_fBuzzVolume > 0)
            {
                CGameSounds.Loop(EGameSound.Bee, (uint) GetHashCode(), m_fBuzzVolume, 1f);
            }

            return true;
        }

        /// <summary>
        /// Finds the slot holding the given bee and puts a new, initialised bee in its place. The
        /// new bee starts 1200 units to the left of the boss, with a spawn timer of 1 so Update
        /// flies it into orbit.
        /// </summary>
        public void  RemoveBee(CEntity rBee)
        {
            for (int i = 0; i < NUM_SWARM_BEES; i++)
            {
                // The casts to object make this a reference comparison, whatever equality
                // operators the entity types define.
                if ((object)m_aBees[i].m_rBee == (object)rBee)
                {
                    m_aBees[i].m_rBee = new CBeeEntity(m_Manager, null);
                    m_aBees[i].m_rBee.SetSwarm(this, 0.7f + (CMath.RandomFloat() * 0.3f));

                    m_aBees[i].m_rBee.Init();

                    SVector2D vOffset = new SVector2D(1200f, 0);
                    m_aBees[i].m_vLerpPos = m_vPos - vOffset;
                    m_aBees[i].m_fSpawnTimer = 1.0f;
                }
            }
        }

        /// <summary>
        /// Draws nothing itself; Update only places the bee entities through SetPosition.
        /// </summary>
        public override void Render()
        {           
        }
    }
}
