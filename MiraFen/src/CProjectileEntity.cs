/*
 * Moves a single projectile, a pea or an egg, in a straight line or under gravity, and removes it
 * when it hits the player, another enemy or a solid map tile. The constructor sets position,
 * velocity and type, then calls Init itself; Init registers a CEnemy helper and takes it back off
 * the active-enemy list. Each Update integrates motion, tests the player, scans the active enemies
 * while skipping the spawner, and then checks the tile at the new position. Returning false asks
 * the caller to drop the projectile.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CProjectileEntity : CEntity
    {
        // Data:
        protected EProjectileType m_eType;
        protected EProjectileSprite m_eSprite;
        /// <summary>
        /// Entity that fired this projectile; the enemy scan skips it, so a shooter is never hit by
        /// its own shots.
        /// </summary>
        protected CEntity m_pSpawner;
        protected SVector2D m_vVel;
        /// <summary>
        /// Spin angle used as the rotation in Render; it grows each update at m_fRotVel, which is
        /// 440 plus up to 200 times CMath.RandomFloat() per second.
        /// </summary>
        protected float m_fRot;
        protected float m_fRotVel;
        /// <summary>
        /// Indexed by EProjectileSprite; m_eSprite picks which entry is drawn.
        /// </summary>
        protected CSpriteDef[] m_axSprites;

        // Animation frames (these are unique to this class):
        private static SSpriteFrame[] g_aProjectileFrames = new SSpriteFrame[] {
                new SSpriteFrame( 0,  0,     32,  32,  16, 16 ),      // Peashooter Pea
                new SSpriteFrame( 0,  96,    32,  32,  16, 16 ),      // Bird Egg
            };

        // CONSTRUCTION:
        public CProjectileEntity(CEntityManager mgr, EProjectileType eType, SVector2D vPos, SVector2D vVel, CEntity pSpawner)
        : base(mgr, null)
        {
            m_vPos = vPos;
            m_vVel = vVel;
            m_eType = eType;
            m_eSprite = EProjectileSprite.PeaShooter;
            m_fRot = 0;
            m_fRotVel = 440 + CMath.RandomFloat() * 200;
            m_pSpawner = pSpawner;
            m_eEntityType = EEntityTypeID.Projectile;
            m_Enemy = new CEnemy();

            if (eType == EProjectileType.BirdEgg)
            {
                m_eSprite = EProjectileSprite.BirdEgg;
            }

            SetCollisionBounds(4, 4, 4, 4);
            // Init runs from the constructor, so constructing a projectile fully sets it up.
            Init();
        }

        // INITIALIZATION:
        public override void Init()
        {
            // Attach to an enemy:
            m_Enemy.Init(this);
            // Removed from the active list right after registering, so projectiles are absent from
            // the CEnemy.GetActiveEnemy scan in Update.
            m_Enemy.RemoveFromActiveList();

            m_axSprites = new CSpriteDef[2];
            for (int i = 0; i < m_axSprites.Length; i++)
                m_axSprites[i] = new CSpriteDef();

            m_axSprites[(int)EProjectileSprite.PeaShooter].Init(m_Manager.GetEntityMaterial(EEntityTexture.Projectiles), g_aProjectileFrames[(int)EProjectileSprite.PeaShooter]);
            m_axSprites[(int)EProjectileSprite.BirdEgg].Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBird), g_aProjectileFrames[(int)EProjectileSprite.BirdEgg]);
        }

        // SIMULATION:
        public override bool Update(float fTimeStep)
        {
            bool bDestroyMyself = false;

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                SVector2D vOldPos = m_vPos;
                // Position advances before gravity is added, so an egg's new vertical speed takes
                // effect on the next update.
                m_vPos += m_vVel * fTimeStep;
                m_fRot += m_fRotVel * fTimeStep;

                // Bird eggs fall under gravity:
                if (m_eType == EProjectileType.BirdEgg)
                {
                    // Eggs gain 375 units/s of downward speed each second.
                    m_vVel.fY += 375 * fTimeStep;
                }

                if (m_bVisCheck)
                {
                    // Die on contact
                    EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest(this, false, true);

                    // An invincible player still consumes the projectile, but without the splash
                    // sound or particles.
                    if (eCollision == EPlayerEnemyCollision.KillInvuln || eCollision == EPlayerEnemyCollision.PlayerDamaged)
                    {
                        // But skip the sound/particle effects if we hit an invincible player:
                        if (eCollision == EPlayerEnemyCollision.PlayerDamaged)
                        {
                            CGameSounds.Play(EGameSound.ProjectileSplat, 1, 1, m_vPos);
                            new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.PoisonSmall), vOldPos);
                        }

                        bDestroyMyself = true;
                    }

                    // Kill collideable baddies (except this object's creator)
                    int iNumEnemies = CEnemy.GetNumActiveEnemies();
                    // The loop stops at the first hit. Any other enemy it overlaps is killed, but
                    // a baby squirrel is ignored and the projectile flies on.
                    for (int i = 0; i < iNumEnemies && !bDestroyMyself; i++)
                    {
                        CEnemy pEnemy = CEnemy.GetActiveEnemy(i);
                        CEntity pEntity = pEnemy.GetEntity();
                        if (pEntity == m_pSpawner) continue;

                        if (CollisionTest(pEntity))
                        {
                            // skip babies!
                            if (pEntity.GetTypeID() != EEntityTypeID.BabySquirrel)
                            {
                                bDestroyMyself = true;
                                pEnemy.SetDead(true);
                            }
                        }
                    }
                }

                // Collide with the map
                CTileMap pMap = m_Manager.GetMap();
                int iX = 0;     // Tile coordinates within grid
                int iY = 0;

                pMap.GetTileCoords(ref iX, ref iY, m_vPos);

                int iTile = pMap.GetTile(iX, iY);
                CTileDef pDef = pMap.GetTileDef(iTile);

                // Solid tiles stop it; jump-through tiles catch it only while it is falling
                // (positive Y velocity). Effects spawn at the previous position, outside the tile.
                if (pDef.m_bCollidable && (!pDef.m_bJumpThrough || m_vVel.fY > 0))
                {
                    bDestroyMyself = true;
                    CGameSounds.Play(EGameSound.ProjectileSplat, 1, 1, m_vPos);
                    new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.PoisonSmall), vOldPos);
                }
            }

            // Returns false when destroyed. While the state is not Active, nothing moves and the
            // projectile stays alive.
            return !bDestroyMyself;
        }

        public override void Render()
        {
            // screen-space render buffer
            CRenderBuffer pScene = m_Manager.GetSceneRenderBuffer(0);

            // Transformation matrices:
            CXForm2D pMain = CXForm2D.GetTempInstance();
            CXForm2D pChild = CXForm2D.GetTempInstance();

            // Draw the projectile:
            pMain.Set(m_fRot, 1, 1, m_vPos.fX, m_vPos.fY, 0, null);
            // Drawn with the spin angle as rotation, at layer argument 9, one below the 10 that
            // the enemies use.
            pScene.DrawSprite(pMain, m_axSprites[(int)m_eSprite], uint.MaxValue, 9);
        }
    };
};
