/*
 * Wraps a CSeasonalFX particle system as an entity, forwarding Update and Render to it each frame.
 * The constructor calls Init right away, and Init picks the effect style from the current level's
 * style. It also centres the starting particle field on the player's position at that moment.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CSeasonalFXEntity : CEntity
    {
        CSeasonalFX m_FX = null;

        public CSeasonalFXEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
        {
            m_FX = new CSeasonalFX();
            // Init reads the game data and the player, so both must already exist when this entity
            // is built.
            Init();
        }
		public override void Init()
		{
            CGameData gd = m_Manager.GetGameData();
            int level = gd.GetCurrentLevel();
            int iStyle = gd.GetLevelStyle( level );

            // Centre the effect on the player.
            SVector2D vPos = m_Manager.GetPlayer().GetPosition();

            // The player position only seeds where the particles start; after that CSeasonalFX
            // follows the camera centre on its own.
            m_FX.Init( m_Manager.GetSceneRenderBuffer( 0 ), iStyle, vPos );
        }
        public override bool Update( float fTimeStep )
        {
            m_FX.Update( fTimeStep );
            return true;
        }
        public override void Render()
        {
            m_FX.Render();
        }
    }
}
