/*
 * Holds the enemy-side state of an entity and builds each enemy type from its instance type ID. It
 * plays a death arc and spin after a kill, and makes living enemies sink on contact with water. An
 * enemy entity calls Init once with itself, which registers it in a static fixed-size list of
 * active enemies. It then calls InternalUpdate every frame and removes itself when that returns
 * false. SetDead and the water check move the state to Dying and unregister the entity, so
 * GetNumActiveEnemies and GetActiveEnemy walk only living ones.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CEnemy
    {
        public const int MAX_ACTIVE_ENEMIES = 128;
        /// <summary>
        /// Shared by all enemies; only the first s_iNumActiveEnemies slots are current, and later
        /// slots may hold stale references.
        /// </summary>
        private static CEntity[] s_aActiveEnemies = new CEntity[MAX_ACTIVE_ENEMIES];

        CEntity m_Entity;
        EnemyState m_eState;
        public float m_fStateTimer;
        public CBlinker m_xBlinker;
        public SVector2D m_vDeathPos;
        public float m_fDeathSpin;
        public uint m_uCol;
        public bool m_bDeadInWater;
        public bool m_bIsABoss;

        private static int s_iNumActiveEnemies;

        public bool IsABoss()
        {
            return m_bIsABoss;
        }

        public EnemyState GetState() { return m_eState; }
        public CEntity GetEntity() { return m_Entity; }
        /// <summary>
        /// Dying covers both the death arc and sinking in water.
        /// </summary>
        public bool IsDead() { return m_eState == EnemyState.Dying; }

        public CEnemy()
        {
            m_Entity = null;
            m_eState = EnemyState.Active;
            // The death arc reuses this timer, running it from 1 down past 0.
            m_fStateTimer = 1.0f;
            m_bIsABoss = false;
            m_xBlinker = new CBlinker();
        }

        public static CEntity Create(CEntityManager pMgr, CEntityInstanceData pEntityInst)
        {
            CEntity pEntity = null;

            // Unknown type IDs return null, and nothing is marked as an enemy.
            switch ((EEntityTypeID)pEntityInst.GetTypeID())
            {
                case EEntityTypeID.EnemyBee: pEntity = new CBeeEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemySpider: pEntity = new CSpiderEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyHedgehog: pEntity = new CHedgehogEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyBird: pEntity = new CBirdEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyBat: pEntity = new CBatEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyRaccoon: pEntity = new CRaccoonEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyGhost: pEntity = new CGhostEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyCaterpillar: pEntity = new CCaterpillarEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyFish: pEntity = new CFishEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyConkerRaccoon: pEntity = new CConkerRaccoonEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyFrog: pEntity = new CFrogEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyCroc: pEntity = new CCrocEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyWreckingBall: pEntity = new CWreckingBallEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.EnemyMole: pEntity = new CMoleEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.Boss1: pEntity = new CBossBeeEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.Boss2: pEntity = new CBossSpiderEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.Boss3: pEntity = new CBossBatEntity(pMgr, pEntityInst); break;
                case EEntityTypeID.Boss4: pEntity = new CBossSwarmEntity(pMgr, pEntityInst); break;
                // Creating a baby squirrel also raises the level's total count.
                case EEntityTypeID.BabySquirrel: pEntity = new CBabySquirrelEntity(pMgr, pEntityInst); pMgr.GetLevelData().IncTotalBabySquirrels(); break;
                default: break;
            }

            if (pEntity != null)
            {
                pEntity.SetEnemy(true);
            }

            return pEntity;
        }

        public void Init ( CEntity pEnt )
        {
            m_Entity = pEnt;
            m_fDeathSpin = 0.0f;
            m_uCol = CRender.RGBA8( 255, 255, 255, 255);
            m_bDeadInWater = false;

            // Registration is silently skipped once 128 entities are listed.
            AddToActiveList();
        }

        /// <summary>
        /// Returns false when the owning entity should be removed: after the death arc finishes, or
        /// on the update after it entered water.
        /// </summary>
        public bool InternalUpdate(float fTimeStep)
        {
            if (m_eState == EnemyState.Dying)
            {
                m_xBlinker.SetBlink ( true );
                SVector2D curPos = m_Entity.GetPosition();
                float f = 1 - m_fStateTimer;
                float height = 500.0f;
                float yscale = -0.4f;
                // Death arc with f = 1 - timer: Y = death Y - (cos(f pi - 0.4) - cos(-0.4)) * 500.
                // Y first dips by about 40 near f = 0.13, then grows to about 921 past its start
                // value at f = 1.
                curPos.fY = m_vDeathPos.fY - ( CMath.Cos ( f * CMath.Pi + yscale ) - CMath.Cos ( yscale ) ) * height;
                m_Entity.SetPosition ( curPos );
                // Two full turns (720 degrees) over the arc, which lasts about 1.8 s at rate 0.55.
                m_fDeathSpin = ( 1.0f - m_fStateTimer ) * 720.0f;
                m_fStateTimer -= fTimeStep * 0.55f;
                if ( m_fStateTimer < 0.0 || m_bDeadInWater )
                {
                    m_fStateTimer = 0.0f;
                    return false;
                }
            }
            
            // For any living enemies, check if they are in the water and if so change their state to dying!
            // (Sink)
            if ( m_eState != EnemyState.Dying )
            {
                m_xBlinker.Update ( fTimeStep );
                
                SVector2D curPos = m_Entity.GetPosition();
                // The water probe is 40 units lower in Y than the entity position.
                curPos.fY -= 40.0f;
                if ( CWaterEntity.PointInWater(curPos) )
                {
                    CGameSounds.Play(EGameSound.SmallSplash, 1.0f, 1.0f, curPos);
                    new CParticleEmitterEntity(m_Entity.GetManager(), m_Entity.GetManager().GetParticleDef(EParticleDef.SmallSplash), curPos);
                    m_eState = EnemyState.Dying;
                    // This flag makes the Dying branch end the enemy on the next update instead of
                    // playing the arc.
                    m_bDeadInWater = true;
                    RemoveFromActiveList();
                }
            }

            return true;
        }

        public void SetDead(bool bPoison = false)
        {
            // Acts only on an active non-boss, so repeated calls and calls on bosses do nothing.
            if (m_eState == EnemyState.Active && m_bIsABoss == false)
            {
                m_eState = EnemyState.Dying;
                m_fStateTimer = 1.0f;
                m_vDeathPos = m_Entity.GetPosition();
                if (bPoison)
                {
                    m_uCol = CRender.RGBA8(0, 255, 0, 255);
                    SVector2D pos = m_Entity.GetPosition();
                    CCollisionRect rect = m_Entity.GetCollisionBounds();
                    // Poison particles start at the centre of the collision rect, offset from the
                    // entity position.
                    pos.fX += 0.5f * (rect.fX0 + rect.fX1);
                    pos.fY += 0.5f * (rect.fY0 + rect.fY1);
                    CEntityManager pMgr = m_Entity.GetManager();
                    new CParticleEmitterEntity(pMgr, pMgr.GetParticleDef(EParticleDef.Poison), pos);
                }
                CGameSounds.Play(EGameSound.EnemyPop, 1.0f, 1.0f, m_vDeathPos);
                RemoveFromActiveList();
            }
        }

        public void AddToActiveList()
        {
            if (s_iNumActiveEnemies < MAX_ACTIVE_ENEMIES)
            {
                s_aActiveEnemies[s_iNumActiveEnemies] = m_Entity;
                ++s_iNumActiveEnemies;
            }
        }

        public void RemoveFromActiveList()
        {
            int iIdxMax = s_iNumActiveEnemies - 1;
            bool bShift = false;
            // Entries after the match shift down one place. The loop stops before the last slot,
            // so removing the last entry needs no shift and the decrement drops it.
            for (int i = 0; i < iIdxMax; ++i)
            {
                if (s_aActiveEnemies[i] == m_Entity)
                {
                    bShift = true;
                }
                if (bShift)
                {
                    s_aActiveEnemies[i] = s_aActiveEnemies[i + 1];
                }
            }
            --s_iNumActiveEnemies;
        }

        public static void Reset()
        {
            // Only the count is cleared; old references stay in the array until overwritten.
            s_iNumActiveEnemies = 0;
        }

        public static int GetNumActiveEnemies()
        {
            return s_iNumActiveEnemies;
        }

        public static CEnemy GetActiveEnemy(int iActiveIdx)
        {
            // Indices at or above GetNumActiveEnemies read stale slots, and indices of 128 or more
            // are out of range.
            return s_aActiveEnemies[iActiveIdx].m_Enemy;
        }

    }

}
