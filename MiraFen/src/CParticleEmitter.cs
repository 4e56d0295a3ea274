using TwoDeePSM;
using System;

namespace MiraFen
{
	/// <summary>
	/// Pooled particle system: a fixed array of particles indexed through a free list and an
	/// ordered active list, so spawning and dying never allocate.
	/// </summary>
	public class CParticleEmitter
	{
		private CEntityManager m_Manager;
		private SParticleEmitterDef m_Def;					// Definition of all the emitters properties
		private SVector2D m_vPos;									// Current emitter position
		private int m_iMaxParticles;								// Max number of particles
		private int m_iActiveParticles;							// Number of currently active particles
		/// <summary>
		/// The free list is used as a stack whose top sits at index m_iMaxParticles-1 -
		/// m_iActiveParticles, so free and active counts always sum to m_iMaxParticles.
		/// </summary>
		private int[] m_aiFreeParticles;						// Array of free particle indices
		private int[] m_aiActiveParticles;					// Array of particle indices in use
		private SParticle[] m_Particles;						// Actual array of particles
		private float m_fSpawnRateScale;						// Scalar to spawn rate, can be configured elsewhere
		private float m_fInactiveTimer;							// How long until the emitter should be asleep 
		private float m_fSpawnCounter;							// Stores fractional particles in non-burst mode
		private float m_fAlpha;											// Temporal aliasing



		/*
		 * Public interface
		 */


		public CParticleEmitter(CEntityManager mgr, SParticleEmitterDef defn, SVector2D vPos)
		{
			int iMaxParticles = defn.iMaxParticles;


			m_Manager	= mgr;
			m_Def			= defn;
			m_vPos			= vPos;
			m_Particles	= new SParticle[iMaxParticles];


			// Create / init particle arrays
			m_aiActiveParticles	= new int[iMaxParticles];
			m_aiFreeParticles		= new int[iMaxParticles];
			m_iMaxParticles			= iMaxParticles;



			Reset();
		}


		public void Reset()
		{
			m_iActiveParticles	= 0;
			m_fSpawnCounter			= 0;
			m_fInactiveTimer		= 0;
			m_fSpawnRateScale		= 1;



			// Initial array of unused particles
			for ( int i=0; i<m_iMaxParticles; i++ )
				m_aiFreeParticles[i] = m_iMaxParticles-1 - i;
		}



		public void Update( float fTimeStep, float fAlpha=1 )
		{
			int iParticle = 0;
			m_fAlpha	= fAlpha;



			// Test the spawn rate acculumator
			if ( !m_Def.bBurst )
			{
				// Non-burst emitters accumulate fractional particles, e.g. rate 30 at a 1/60 step
				// adds 0.5 per frame, so one particle spawns every second frame.
				m_fSpawnCounter	+= m_Def.iSpawnRate * m_fSpawnRateScale * fTimeStep;

				// Strictly greater than 1, so an accumulator at exactly 1.0 waits one more frame
				// before spawning.
				if ( m_fSpawnCounter > 1.0f )
				{
					// Flip off that leftovers part, spawn the whole numbers
					int iSpawnAmount = (int)m_fSpawnCounter;
					m_fSpawnCounter -= iSpawnAmount;

					SpawnParticles( iSpawnAmount );
				}
			}


			// Update active particles
			while ( iParticle < m_iActiveParticles )
			{
				// Get actual particle ID
				int iTrueID = m_aiActiveParticles[iParticle];


				// Update it
				if ( !UpdateParticle( ref m_Particles[iTrueID], iTrueID, fTimeStep ) )
				{
					// Particle has died!

					// Shuffle down the array behind it & decrement count
					for ( int i=iParticle; i<m_iActiveParticles-1; i++ )
						m_aiActiveParticles[i]	= m_aiActiveParticles[i+1];

					m_iActiveParticles--;



					// Stick it back on our free list
					m_aiFreeParticles[m_iMaxParticles-1 - m_iActiveParticles] = iTrueID;
				}

				// Next!
				iParticle++;
			}



			// Calc whether this emitter is likely to be not needed anymore
			if ( m_iActiveParticles == 0 )
			{
				// The timer only grows and is never cleared by new spawns, so an emitter that once
				// empties for 0.15 seconds reports inactive for good.
				m_fInactiveTimer	+= fTimeStep;
			}
		}



		/*
		 * Internals
		 */



		protected bool UpdateParticle( ref SParticle ptl, int iIndex, float fTimeStep )
		{
			// Decay!
			ptl.fLife	-= ptl.fDecay * fTimeStep;
			if ( ptl.fLife <= 0 )
				return false;




			// Do Movement
			if ( !m_Def.bPhysical )
			{
				ptl.vPos += m_Particles[iIndex].vVel * fTimeStep;
			}
			else
			{
				// Do vertical movement & collision test
				ptl.vPos.fY += ptl.vVel.fY * fTimeStep;

				if ( CollisionCheck( ref ptl, true ) )
				{
					// Collided!
					ptl.vPos.fY -= ptl.vVel.fY * fTimeStep;
					ptl.vVel.fY = -ptl.vVel.fY * m_Def.fBounce;
					ptl.vVel.fX = 	ptl.vVel.fX * m_Def.fBounce;
					ptl.fRotVel = 	ptl.fRotVel * m_Def.fBounce;
				}




				// Do horizontal movement & collision test
				ptl.vPos.fX += ptl.vVel.fX * fTimeStep;

				if ( CollisionCheck( ref ptl, false ) )
				{
					// Collided!
					ptl.vPos.fX -= ptl.vVel.fX * fTimeStep;
					ptl.vVel.fX = -ptl.vVel.fX * m_Def.fBounce;
					ptl.vVel.fY = 	ptl.vVel.fY * m_Def.fBounce;
					ptl.fRotVel = 	ptl.fRotVel * m_Def.fBounce;
				}
			}



			// Do velocity orientation if requested, otherwise orientate by rotation velocity
			if ( m_Def.bVelOrient )
				m_Particles[iIndex].fRot	= CMath.ATan2( m_Particles[iIndex].vVel.fX, -m_Particles[iIndex].vVel.fY ) * 57.296032f;
			else
				ptl.fRot	+= m_Particles[iIndex].fRotVel * fTimeStep;



			// Size
			ptl.fSize = CMath.Lerp( m_Def.fEndSize, m_Def.fStartSize, ptl.fLife );
			ptl.fSize *= ptl.fSizeScale;



			// Gravity!
			ptl.vVel.fY	+= m_Def.fGravity * fTimeStep;



			// Alpha fade
			if ( ptl.fLife < m_Def.fFadeStart && m_Def.fFadeStart > 0 )
			{
				float fAlpha = m_fAlpha * (ptl.fLife / m_Def.fFadeStart);

				int iA = (int)(fAlpha * 255);
				if ( m_Def.bAdditive )
					ptl.uCol	= CRender.RGBA8( iA, iA, iA, 0 );
				else
					ptl.uCol	= CRender.RGBA8( iA, iA, iA, iA );
			}


			return true;
		}



		protected void SpawnParticles( int iCount )
		{
			for ( int i=0; i<iCount; i++ )
			{
				// Once the pool is full, the rest of this request is dropped rather than reusing
				// live particles.
				if ( m_iActiveParticles >= m_iMaxParticles )
					return;				// ack! array overflow!


				// Get an index onto our free particle list
				int iTrueID = m_aiFreeParticles[m_iMaxParticles-1 - m_iActiveParticles];


				// Stick it on our active list
				m_aiActiveParticles[m_iActiveParticles] = iTrueID;
				m_iActiveParticles++;



				// Init particles parameters
				m_Particles[iTrueID].fLife			= 1;

				// Lifetime is shortened at random by up to fLifeVariation, e.g. life 2 with
				// variation 0.5 gives 1 to 2 seconds, so decay is 0.5 to 1 per second.
				m_Particles[iTrueID].fDecay			= 1 / (m_Def.fLife * (1 - CMath.RandomFloat() * m_Def.fLifeVariation));
				m_Particles[iTrueID].iFrame			= m_Def.iSpriteFirstFrame + CMath.RandomInt() % m_Def.iSpriteNumFrames;

				m_Particles[iTrueID].fRot			= CMath.RandomFloat() * 360;
				m_Particles[iTrueID].fRotVel		= m_Def.fRotVel * (1 - CMath.RandomFloat() * m_Def.fRotVelVariation);

				// Half of the particles spin the other way.
				if ( (CMath.RandomInt() & 1) == 0 )
					m_Particles[iTrueID].fRotVel	= -m_Particles[iTrueID].fRotVel;

				m_Particles[iTrueID].fSize			= 1;
				m_Particles[iTrueID].fSizeScale		= 1 - CMath.RandomFloat() * m_Def.fSizeVariation;



				// Generate a random position inside the emitter and apply it
				SVector2D vRand;

				if ( !m_Def.bEmitterEvenSpread )
				{
					vRand	= GetPointInUnitCircle();
	
					m_Particles[iTrueID].vPos.fX						= m_vPos.fX + vRand.fX * m_Def.fEmitterWidth;
					m_Particles[iTrueID].vPos.fY						= m_vPos.fY + vRand.fY * m_Def.fEmitterHeight;
				}
				else
				{
					// Even spread puts particle i of iCount at an equal step around the ellipse
					// edge, e.g. 4 particles at 0, 90, 180 and 270 degrees.
					float fAngle	= ((float)i / (float)iCount) * CMath.TwoPi;
					vRand	= new SVector2D( 0.5f * CMath.Cos(fAngle), 0.5f * CMath.Sin(fAngle) );

					m_Particles[iTrueID].vPos.fX						= m_vPos.fX + vRand.fX * m_Def.fEmitterWidth;
					m_Particles[iTrueID].vPos.fY						= m_vPos.fY + vRand.fY * m_Def.fEmitterHeight;
				}
				


				// Generate velocity
				vRand.Normalize();
				float fVel	= m_Def.fVelocity * (1 - CMath.RandomFloat() * m_Def.fVelocityVariation);
				m_Particles[iTrueID].vVel	= vRand * fVel;

				// zero off wrong axis if 1D
				if ( m_Def.fEmitterHeight <= 0 )
					m_Particles[iTrueID].vVel.fY	= 0;
				if ( m_Def.fEmitterWidth <= 0 )
					m_Particles[iTrueID].vVel.fX	= 0;


				// Apply constant offset velocity
				m_Particles[iTrueID].vVel		+= m_Def.vConstantVelocity;


				// Init RGBA
				if ( m_Def.bAdditive )
					m_Particles[iTrueID].uCol		= CRender.ReplaceAlpha8( 0xFFFFFFFF, 0 );
				else
					m_Particles[iTrueID].uCol		= 0xFFFFFFFF;
			}
		}



		/// <summary>
		/// Returns true when the particle's point lies in a collidable tile. Empty tile 0 never
		/// collides.
		/// </summary>
		protected bool CollisionCheck( ref SParticle ptl, bool bY )
		{
			CTileMap map = m_Manager.GetMap();

			int iTX = 0, iTY = 0;
			map.GetTileCoords( ref iTX, ref iTY, ptl.vPos );



			// Fetch the tile type
			int iTile				= map.GetTile( iTX, iTY );
			if ( iTile == 0 )
				return false;



			// Get the tile def
			CTileDef pDef			= map.GetTileDef( iTile );
			if ( pDef.m_bCollidable )
			{
				// Do jump through test
				if ( pDef.m_bJumpThrough )
				{
					// Test if point is in is the "slab" at the top of the tile
					if ( ptl.vPos.fY - (iTY * 48) < 20 )
						return true;
					else
						return false;
				}
					
					
				// Collides with this tile!
				return true;
			}


			return false;
		}



		public void SetPosition( SVector2D vPos )
		{
			m_vPos			= vPos;
		}



		public void Render( CRenderBuffer RB )
		{
			// Get a temp xform we can use
			CXForm2D pTX = CXForm2D.GetTempInstance();

			// Insert all particles to viewport with own data
			for ( int i=0; i<m_iActiveParticles; i++ )
			{
				int iParticle = m_aiActiveParticles[i];
				pTX.Set( m_Particles[iParticle].fRot, m_Particles[iParticle].fSize, m_Particles[iParticle].fSize, m_Particles[iParticle].vPos.fX, m_Particles[iParticle].vPos.fY, m_Def.fZDepth );

				RB.DrawSprite( pTX, m_Def.pSprites, m_Particles[iParticle].iFrame, m_Particles[iParticle].uCol, m_Def.fZBias );
			}
		}



		public void SetSpawnRateScale( float fScale )
		{
			m_fSpawnRateScale = fScale;
		}



		public void SetDefConstantVelocityX( float fXV ) { m_Def.vConstantVelocity.fX = fXV; }



		/// <summary>
		/// Taking the square root of the radius gives a uniform spread over the area, not bunched
		/// at the centre. The radius is 0.5, so the point spans unit width and height before the
		/// emitter size scales it.
		/// </summary>
		protected SVector2D GetPointInUnitCircle()
		{
			float fT, fR;
			fT	= CMath.RandomFloat() * CMath.TwoPi;
			fR	= CMath.Sqrt( CMath.RandomFloat() );

			SVector2D vRes;
			vRes.fX = fR * 0.5f * CMath.Cos(fT);
			vRes.fY = fR * 0.5f * CMath.Sin(fT);
			return vRes;
		}






		public bool IsActive() { return m_fInactiveTimer < 0.15f; }



		public void Trigger()
		{
			// Only active for burst mode systems
			if ( m_Def.bBurst )
			{
				// In burst mode, iSpawnRate is the particle count for each trigger, not a rate.
				SpawnParticles( m_Def.iSpawnRate );
			}
		}



		public bool ParticlesOverTilemap() { return m_Def.bParticlesOverTilemap; }
	};
}
