/*
 * Drives and draws a wrecking ball enemy moved by the pathed-entity base update and tied by a rope
 * to a pivot. While the ball is active, a player test point within 72 units either kills it, if
 * the player is invincible, or is pushed out to that radius and damaged. While dying, the rope and
 * pivot fade out. Render draws the pivot, the ball rotated along the rope, and an eight-point
 * sagging rope.
 */
using System;
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
	public class CWreckingBallEntity : CPathedEntity
	{
		public CWreckingBallEntity (CEntityManager rMgr, CEntityInstanceData rInstance) : base( rMgr, rInstance )
		{
			SetCollisionBounds (28, 28, 28, 28);
			m_fVisCheckRadius = 64;

			m_Enemy = new CEnemy ();
		}

		public override void Init ()
		{
			m_Enemy.Init (this);
			Init (false);

			m_xSprites.Init (m_Manager.GetEntityMaterial (EEntityTexture.EnemyWreckingBall), g_aWreckingBallFrames, 2);

			// The pivot comes from the linked entity if there is one, otherwise from this entity's
			// own position, read before m_vPos is reset to the instance position.
			CEntity rLinkEnt = m_LinkTarget != null ? m_LinkTarget : this;

			m_vPivot = rLinkEnt.GetPosition ();

			m_vPos = m_InstanceData.GetPos ();

			m_xfPivot.Set (0, 1, 1, m_vPivot.fX, m_vPivot.fY, 0, null);
			m_xfBall.Set (0, 1, 1, m_vPos.fX, m_vPos.fY, 0, null);

			CMaterial pMat = m_Manager.GetRopeMaterial ();

			m_xRopeMtl = pMat.Clone (); // Must be safe from being changed by others
			m_xRopeMtl.m_Texture = m_Manager.GetEntityMaterial (EEntityTexture.Rope).m_Texture;
			m_fRopeFade = 1.0f;

			// Since the position can be changed post instantiation, a creation time radius doesn't work.
			m_fVisCheckRadius = 64 + (m_vPos - m_vPivot).Magnitude ();
		}

		public override bool Update (float fTimeStep)
		{
			if (!m_Enemy.InternalUpdate (fTimeStep))
			{
				return false;
			}

			if (m_Enemy.GetState () == EnemyState.Active)
			{
				base.Update (fTimeStep);

				if (m_bVisCheck)
				{					
					float fRadius = 72;
					float fRadiusHit = fRadius;
					
					SVector2D vOffset = new SVector2D( 0, -40 );
					SVector2D vBallTest = m_Manager.GetPlayer().GetPosition() + vOffset;
					
					float fDist = (m_vPos - vBallTest).Magnitude();

					if (fDist < fRadius)
					{
						// Test it!
						if (m_Manager.GetPlayer().IsInvincible())
						{
							m_Enemy.SetDead(false);
						}
						else
						{
							// The push moves the test point to the edge of the radius. At 50 units
							// away, the player is shifted 22 units straight away from the ball.
							SVector2D vDir = vBallTest - m_vPos;
							vDir.Normalize();

							SVector2D vDirAtRadius = m_vPos + (vDir * fRadius);
							vDir = vDirAtRadius - vBallTest;

							m_Manager.GetPlayer().AddMovingPlatformDelta(vDir);
							m_Manager.GetPlayer().TakeDamage(this);						
						}
					}
				}
			}

			if (m_Enemy.GetState () == EnemyState.Dying)
			{			
				// The fade drops by 4 per second, so a full rope vanishes in 0.25 seconds. Render
				// skips the rope once it reaches 0.
				m_fRopeFade = CMath.Max (0, m_fRopeFade - 4.0f * fTimeStep);
			}

			return true;
		}

		public override void Render ()
		{
			CRenderBuffer rRend = m_Manager.GetSceneRenderBuffer( 1 );

			float fRopeFade = m_fRopeFade;
			uint uCol = CRender.RGBA (fRopeFade, fRopeFade, fRopeFade, fRopeFade);

			rRend.DrawSprite (m_xfPivot, m_xSprites.Get (0), uCol, -1.0f);

			// Angle in degrees between the pivot-to-ball line and the +Y axis. A ball straight
			// along +Y from the pivot gives 0, and the angle is negated for the sprite rotation.
			float fAngle = 180.0f * (CMath.ATan2 (m_vPos.fX - m_vPivot.fX, m_vPos.fY - m_vPivot.fY) / CMath.Pi);
			
			m_xfBall.Set (-fAngle + m_Enemy.m_fDeathSpin, 1, 1, m_vPos.fX, m_vPos.fY, 0, null);

			uCol = uint.MaxValue;

			rRend.DrawSprite (m_xfBall, m_xSprites.Get (1), uCol, -1.0f);

			if (m_fRopeFade > 0)
			{
				float fTimeStep = CBase.GetTimeStep ();
				
				SVector2D vStart = m_vPos;
				SVector2D vEnd = m_vPivot;

				SVector2D vLine = vEnd - vStart;
				float fLineLen = vLine.Magnitude ();

				// The sag is 5% of the horizontal span times a half sine, so it is zero at both
				// ends. A 200 unit span offsets the two middle points by about 9.7 units.
				float fNatXAmp = 0.05f * CMath.FAbs (vLine.fX);

				for (int i = 0; i < k_iNumPoints; ++i)
				{
					float fFrac = (float)i / (float)(k_iNumPoints - 1);

					m_avPoints [i] = vStart.Lerp (vEnd, fFrac);
					m_avPoints [i].fY += fNatXAmp * CMath.Sin (fFrac * CMath.Pi);
				}

				uCol = CRender.RGBA (fRopeFade, fRopeFade * 0.6f, fRopeFade * 0.5f, fRopeFade);

				rRend.DrawThickLine (m_xRopeMtl, m_avPoints, k_iNumPoints, 15, -0.9f, uCol, 0.075f, 0.425f, 0.0f, (fLineLen * 0.0325f));
			}
		}

		private const int k_iNumPoints = 8;

		protected SVector2D m_vPivot;
		protected CMaterial m_xRopeMtl = new CMaterial ();
		protected float m_fRopeFade = 1;

		protected CSpriteSet m_xSprites = new CSpriteSet ();

		protected CXForm2D m_xfPivot = new CXForm2D ();
		protected CXForm2D m_xfBall = new CXForm2D ();

		/// <summary>
		/// The size must stay equal to k_iNumPoints, which the rope loop indexes up to.
		/// </summary>
		private SVector2D[] m_avPoints = new SVector2D[ 8 ];

		/// <summary>
		/// Frame 0 is drawn at the pivot and frame 1 as the ball, matching the count 2 passed to
		/// Init.
		/// </summary>
		private static SSpriteFrame[] g_aWreckingBallFrames =
		{
			new SSpriteFrame (0, 103, 25, 25, 12, 12),
			new SSpriteFrame (5, 2, 115, 100, 58, 45)
		};
	}
}
