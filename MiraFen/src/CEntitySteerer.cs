using TwoDeePSM;

namespace MiraFen
{
	/*
	 * Helper class to allow entities to follow paths smoothly
	 */

	public class CEntitySteerer
	{
		protected bool m_bInited;
		protected bool m_bAngleInited;
		protected SVector2D m_vPos;						// Output - position to use
		protected float m_fSpeed;							// Output - speed multiplier remaining
		protected float m_fAngle;							// Angle currently aiming towards
		protected float m_fSpeedLerpRate;			// Rate at which respond to speed changes, 1 = 1 second 0.1 = 10 seconds
		protected float m_fAngleLerpRate;			// ... for angle changes
		protected float m_fSpeedScale;				// Overall scale for speed, does not affect relative speeds


		public CEntitySteerer()
		{
			m_bInited		= false;
			m_bAngleInited	= false;

			m_fSpeedLerpRate	= 1.0f;
			m_fAngleLerpRate	= 3.0f;
			m_fSpeedScale	= 128;
		}



		/// <summary>
		/// Moves a smoothed point toward vTarget along a turning heading and returns the distance
		/// to the target measured before this step's move.
		/// </summary>
		public float Update( SVector2D vTarget, float fTargetSpeed, float fTimeStep )
		{
			// Init to target?
			if ( !m_bInited )
			{
				m_vPos		= vTarget;
				m_fSpeed	= fTargetSpeed;
				m_bInited	= true;
			}



			// Adjust speed
			float fLerp	= m_fSpeedLerpRate * fTimeStep;
			// The lerp factor is rate times step, so at rate 1 and a 1/60 step the speed closes
			// 1/60 of the gap each frame.
			m_fSpeed	= CMath.Lerp( m_fSpeed, fTargetSpeed, fLerp );


			// Move to target
			SVector2D vDistVec;
			float fDist;

			vDistVec	= vTarget - m_vPos;
			fDist		= vDistVec.Magnitude();

			if ( fDist > 0 )
			{
				// Calc angle to aim at
				float fAimAngle = CMath.ATan2( vDistVec.fX, vDistVec.fY );

				// First angle needs to be tight
				if ( !m_bAngleInited )
				{
					m_fAngle		= fAimAngle;
					m_bAngleInited	= true;
				}
				else
				{
					// Wraparound if we're facing backwards
					float fPi		= CMath.Pi;
					float fTwoPi	= CMath.TwoPi;

					float fDiffAng	= fAimAngle - m_fAngle;
					if ( fDiffAng<0 ) fDiffAng	+= fTwoPi;
					if ( fDiffAng>fTwoPi ) fDiffAng	-= fTwoPi;

					// Folds the difference into -pi to pi so the heading turns the short way, e.g.
					// a raw difference of 350 degrees becomes -10.
					if ( fDiffAng > fPi )
						fDiffAng	= -(fTwoPi - fDiffAng);

					// Turning scales with speed, so a slow steerer turns slowly and a stopped one
					// does not turn at all.
					m_fAngle += fDiffAng * fTimeStep * m_fSpeed * m_fAngleLerpRate;

					if ( m_fAngle < 0 ) m_fAngle += fTwoPi;
					if ( m_fAngle > fTwoPi ) m_fAngle -= fTwoPi;
				}





				// use angle and time to lerp there!
				m_vPos.fX += CMath.Sin( m_fAngle ) * m_fSpeed * m_fSpeedScale * fTimeStep;
				// Movement is speed times m_fSpeedScale per second along the heading, so speed 1
				// moves 128 units per second.
				m_vPos.fY += CMath.Cos( m_fAngle ) * m_fSpeed * m_fSpeedScale * fTimeStep;
			}

			return fDist;
		}



		public SVector2D GetPos()
		{
			return m_vPos;
		}
	};
}
