/*
 * Implements blocks that switch between two map tiles when a single shared toggle flips. Each
 * block compares the static toggle flag with its own starting state to decide whether it should be
 * on. It then animates m_fState toward 1 or 0 at 3.5 per second. The map tile is set to 19 when
 * the grow-in finishes and to 18 as soon as the shrink-out begins. Enemies overlapping the block
 * when it becomes solid are killed. Render draws only during transitions, scaling tile 19's art
 * about the block centre.
 */
using TwoDeePSM;

namespace MiraFen
{
    class CToggleBlockEntity : CEntity
    {
        /// <summary>
        /// One flag shared by every toggle block, so a single Toggle call flips them all together.
        /// </summary>
        protected static bool s_bToggled;

        SVector2D m_vRenderPos;
        int m_iTileX;
        int m_iTileY;
        bool m_bInitiallyOn;
        bool m_bRender;
        float m_fState;

        public static void Reset()
        {
            // Clearing the flag returns every block's target to its initial state.
            s_bToggled = false;
        }
        public static void Toggle()
        {
            CGameSounds.Play( EGameSound.ToggleBlock, 1.0f, 1.0f );
            s_bToggled = !s_bToggled;
        }
        public CToggleBlockEntity( CEntityManager mgr, CEntityInstanceData inst, int iTX, int iTY, bool bInitiallyOn ) : base( mgr, inst )
        {
            m_iTileX = iTX;
            m_iTileY = iTY;
            m_bInitiallyOn = bInitiallyOn;
            // An initially-on block starts fully grown, so it needs no grow-in when the toggle is
            // clear.
            m_fState = m_bInitiallyOn ? 1.0f : 0.0f;
        }
        public override void Init()
        {
            m_vPos = m_Manager.GetMap().GetTileTopLeftPos( m_iTileX, m_iTileY );
            // The render point is offset 32,24 from the tile's top-left; Render draws the tile
            // back by −32,−24 so scaling happens about this point.
            m_vRenderPos = new SVector2D( m_vPos.fX + 32.0f, m_vPos.fY + 24.0f );
            m_fVisCheckRadius = 80.0f;
            m_bRender = false;
            SetCollisionBounds( 1.0f, 65.0f, 1.0f, 49.0f );
        }
        public override bool Update( float fTimeStep )
        {
            // The block should be on when exactly one of the toggle flag and the initial state is
            // true.
            bool bTarget = (s_bToggled != m_bInitiallyOn);

            m_bRender = false;
            if( bTarget && m_fState < 1.0f )
            {
                // Update the visual state of the tile to become ON
                m_bRender = true;
                // At 3.5 per second, growing from 0 to 1 takes about 0.29 s.
                m_fState += fTimeStep * 3.5f;
                if( m_fState >= 1.0f )
                {
                    m_fState = 1.0f;
                    // The tile only becomes 19 once the grow-in finishes, so the area stays as
                    // before until the animation completes.
                    m_Manager.GetMap().SetTile( m_iTileX, m_iTileY, 19, true );

                    // Tile has finished becoming ON.  Check for enemies that were standing
                    // inside it.
                    //
                    int num = CEnemy.GetNumActiveEnemies();
                    for (int i = 0; i < num; i++)
                    {
                        CEnemy enemy = CEnemy.GetActiveEnemy(i);
                        CEntity enemyEnt = enemy.GetEntity();
                        // Enemies caught inside the block when it turns solid are killed.
                        if (enemyEnt == this) continue;

                        // Each enemy is tested against this block's collision bounds at the moment
                        // the tile is placed.
                        if (CollisionTest(enemyEnt))
                        {
                            enemy.SetDead(false);
                        }
                    }
                }
            }

            if( !bTarget && m_fState > 0.0f )
            {
                // Show 'OFF' state
                if( m_fState >= 1.0f )
                {
                    // The particle burst is spawned only for blocks inside the visibility radius.
                    if( m_bVisCheck )
                    {
                        SParticleEmitterDef def = m_Manager.GetParticleDef( EParticleDef.Toggle );
                        new CParticleEmitterEntity( m_Manager, def, m_vRenderPos );
                    }
                    // Unlike turning on, the tile changes to 18 on the first frame of the
                    // shrink-out, while m_fState is still 1. Later frames skip this branch because
                    // m_fState has dropped below 1.
                    m_Manager.GetMap().SetTile( m_iTileX, m_iTileY, 18, true );
                }
                m_bRender = true;
                m_fState -= fTimeStep * 3.5f;
                // The state is clamped at 0 so the block does not count as mid-transition on later
                // frames.
                if( m_fState <= 0.0f ) m_fState = 0.0f;
            }
            return true;
        }
        public override void Render()
        {
            if( m_bRender )
            {
                CRenderBuffer rbuf = m_Manager.GetSceneRenderBuffer( 1 );
                CTileDef def = m_Manager.GetMap().GetTileDef( 19 );
                CXForm2D xf = CXForm2D.GetTempInstance();

                // m_fState is eased before use as the scale, so it runs from 0 to 1 with the block
                // drawn at full size once the transition finishes.
                float scale = CMath.EaseIn( m_fState );
                xf.Set( 0.0f, scale, scale, m_vRenderPos.fX, m_vRenderPos.fY );
                def.Render( m_Manager.GetMap(), rbuf, -32.0f, -24.0f, xf );
            }
        }
    }
}
