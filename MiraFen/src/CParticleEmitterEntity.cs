/*
 * Wraps a particle emitter as an entity. It fires the emitter once on creation, keeps it at the
 * entity's position on each update, and stays alive until the emitter reports itself inactive.
 */
using TwoDeePSM;

namespace MiraFen
{
	public class CParticleEmitterEntity : CEntity
	{
		protected CParticleEmitter m_Emitter;


		public CParticleEmitterEntity( CEntityManager mgr, SParticleEmitterDef def, SVector2D vPos ) : base( mgr, null )
		{
			m_vPos		= vPos;
			m_Emitter	= new CParticleEmitter( mgr, def, vPos );
			// Trigger spawns particles only for burst definitions; non-burst emitters start
			// spawning in Update instead.
			m_Emitter.Trigger();
			Init();
		}



		public override void Init()
		{
		}



		public override bool Update( float fTimeStep )
		{
			m_Emitter.SetPosition( m_vPos );
			m_Emitter.Update( fTimeStep );

			// This turns false once the emitter has spent 0.15 seconds in total with no live
			// particles.
			return m_Emitter.IsActive();		// stay active while emitter is still active
		}



		public override void Render()
		{
			int iRBLayer = 0;
			// Layer 1 draws the particles over the tilemap.
			if ( m_Emitter.ParticlesOverTilemap() )
				iRBLayer = 1;

			m_Emitter.Render( m_Manager.GetSceneRenderBuffer(iRBLayer) );
		}



		public override int GetUpdatePriority()
		{
			return 2;
		}
	};
}
