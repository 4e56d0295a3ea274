/*
 * Builds six frustum planes from a combined transform matrix and tests bounding shapes against
 * them. FromMatrix must run before either test, because both read m_aPlanes. Calculate2DCullScales
 * must also run before CircleInFrustum, which multiplies the side-plane distances by the two
 * scales it stores. SphereInFrustum checks all six planes. CircleInFrustum turns a transformed 2D
 * circle into a point at a fixed depth and checks only the four side planes.
 */
namespace TwoDeePSM
{
	public class CFrustum
	{
		public float m_fXCullScale;
		public float m_fYCullScale;
		/// <summary>
		/// Each entry holds plane coefficients (a, b, c, d) in fX..fW. A point is on the inner side
		/// when a*x + b*y + c*z + d &gt;= 0, and after NormalizePlane that value is its signed
		/// distance.
		/// </summary>
		public SVector[] m_aPlanes = new SVector[6];

		private static void NormalizePlane(ref SVector plane)
		{
			float mag = CMath.Sqrt( plane.fX * plane.fX + plane.fY * plane.fY + plane.fZ * plane.fZ );
			
			plane.fX = plane.fX / mag;
			plane.fY = plane.fY / mag;
			plane.fZ = plane.fZ / mag;
			plane.fW = plane.fW / mag;
		}

		/// <summary>
		/// Each plane is column 3 plus or minus column 0, 1 or 2, read down the rows. The near
		/// plane takes column 2 alone, which fits a clip-space depth range of 0 to w.
		/// </summary>
		public void FromMatrix(ref CMatrix mtx)
		{
			// right
			m_aPlanes[0].fX = mtx[0][3] + mtx[0][0];
			m_aPlanes[0].fY = mtx[1][3] + mtx[1][0];
			m_aPlanes[0].fZ = mtx[2][3] + mtx[2][0];
			m_aPlanes[0].fW = mtx[3][3] + mtx[3][0];
			
			// left
			m_aPlanes[1].fX = mtx[0][3] - mtx[0][0];
			m_aPlanes[1].fY = mtx[1][3] - mtx[1][0];
			m_aPlanes[1].fZ = mtx[2][3] - mtx[2][0];
			m_aPlanes[1].fW = mtx[3][3] - mtx[3][0];
			
			// bottom
			m_aPlanes[2].fX = mtx[0][3] - mtx[0][1];
			m_aPlanes[2].fY = mtx[1][3] - mtx[1][1];
			m_aPlanes[2].fZ = mtx[2][3] - mtx[2][1];
			m_aPlanes[2].fW = mtx[3][3] - mtx[3][1];
			
			// top
			m_aPlanes[3].fX = mtx[0][3] + mtx[0][1];
			m_aPlanes[3].fY = mtx[1][3] + mtx[1][1];
			m_aPlanes[3].fZ = mtx[2][3] + mtx[2][1];
			m_aPlanes[3].fW = mtx[3][3] + mtx[3][1];
			
			// near
			m_aPlanes[4].fX = mtx[0][2];
			m_aPlanes[4].fY = mtx[1][2];
			m_aPlanes[4].fZ = mtx[2][2];
			m_aPlanes[4].fW = mtx[3][2];
			
			// far
			m_aPlanes[5].fX = mtx[0][3] - mtx[0][2];
			m_aPlanes[5].fY = mtx[1][3] - mtx[1][2];
			m_aPlanes[5].fZ = mtx[2][3] - mtx[2][2];
			m_aPlanes[5].fW = mtx[3][3] - mtx[3][2];
			
			for (int i=0; i<6; i++)
			{
				NormalizePlane(ref m_aPlanes[i]);
			}
		}

		/// <summary>
		/// Rejects only when the centre lies more than fRad behind some plane, so spheres that
		/// straddle a plane still count as visible. For example, a plane value of -3 with radius 2
		/// gives -3 &lt; -2 and returns false.
		/// </summary>
		public bool SphereInFrustum(ref SVector vPos, float fRad)
		{
			for (int i=0; i<6; i++)
			{
				if ( m_aPlanes[i].fX*vPos.fX + m_aPlanes[i].fY*vPos.fY + m_aPlanes[i].fZ*vPos.fZ + m_aPlanes[i].fW < -(float)fRad )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Stores 1/cos of a half-angle for each axis. When not swapped, Y uses fFOV/2 and X uses
		/// atan(tan(fFOV/2)/fAspect). When swapped, X uses fFOV/2 and Y multiplies by fAspect
		/// instead. For example, fFOV = pi/2 and fAspect = 2, not swapped, gives Y = 1.414 and X =
		/// 1/cos(atan 0.5) = 1.118.
		/// </summary>
		public void Calculate2DCullScales(float fFOV, float fAspect, bool bAxesSwapped)
		{
			float fHThresholdInv;
			float fVThresholdInv;
			
			if( bAxesSwapped )
			{
				float fYOverFarPlane = (float)CMath.Tan( fFOV * 0.5f );
				fVThresholdInv = (float)( 2 * CMath.ATan( fYOverFarPlane * fAspect ) );
				fHThresholdInv = fVThresholdInv * 0.5f;
				m_fYCullScale = 1.0f / CMath.Cos( fHThresholdInv );
				fHThresholdInv = fFOV * 0.5f;
				m_fXCullScale = 1.0f / CMath.Cos( fHThresholdInv );
			}
			else
			{
				float fYOverFarPlane = (float)CMath.Tan( fFOV * 0.5f );
				fVThresholdInv = (float)( 2 * CMath.ATan( fYOverFarPlane / fAspect) );
				fHThresholdInv = fFOV * 0.5f;
				m_fYCullScale = 1.0f / CMath.Cos( fHThresholdInv );
				fHThresholdInv = fVThresholdInv * 0.5f;
				m_fXCullScale = 1.0f / CMath.Cos( fHThresholdInv );
			}
		}
		
		/// <summary>
		/// Returns true if the centre is inside all four side planes. Otherwise fCamDist is the
		/// scaled distance outside the worst plane, and the circle survives only if its scaled
		/// radius reaches that far.
		/// </summary>
		public bool CircleInFrustum(ref S2DBoundingCircle rCircle, ref CXForm2D rXForm)
		{
			// get world matrix
			SMatrix2D mtxWorld = rXForm.m_mtxWorld;

			// transform the 2d circle by the world matrix and make a sphere
			SVector vCenter = new SVector();
			// This is a row-vector 2D transform in which m20 and m21 are the translation; z is
			// taken from the transform's depth.
			vCenter.fX = mtxWorld.m00 * rCircle.vPos.fX + mtxWorld.m10 * rCircle.vPos.fY + mtxWorld.m20;
			vCenter.fY = mtxWorld.m01 * rCircle.vPos.fX + mtxWorld.m11 * rCircle.vPos.fY + mtxWorld.m21;
			vCenter.fZ = rXForm.m_fWorldZ;
			vCenter.fW = 1.0f;
			
			// get minimum dot product
			float fDot0 = m_aPlanes[0].Dot4(vCenter);
			float fDot1 = m_aPlanes[1].Dot4(vCenter);
			float fMinDot0 = CMath.Min(fDot0,fDot1);
			fMinDot0 *= m_fXCullScale;
			
			float fDot2 = m_aPlanes[2].Dot4(vCenter);
			float fDot3 = m_aPlanes[3].Dot4(vCenter);
			float fMinDot1 = CMath.Min(fDot2,fDot3);
			fMinDot1 *= m_fYCullScale;
			
			// get proper cam dist
			float fCamDist = -CMath.Min(fMinDot0,fMinDot1);
			
			
			// do regular cull (circle)
			if (fCamDist < 0.0f)
			{
				return true;	
			}
			
			// do cull based on uniform scale on the three axes defining the 2d transformation - circle radius case
			float fMaxAxis =  CMath.Max( CMath.FAbs(mtxWorld.m00)+CMath.FAbs(mtxWorld.m10), CMath.FAbs(mtxWorld.m01)+CMath.FAbs(mtxWorld.m11) );
			
			// Each sum of absolute values is never less than the square-root length tested below,
			// so this early-out needs no square root and rejects only circles the second test
			// would also reject. For example, uniform scale 2 makes both bounds 2, so radius 3
			// culls beyond 6.
			if ( fCamDist > fMaxAxis*rCircle.fRadius )
			{
				return false;
			}
			
			// do cull based on uniform scale on the three axes defining the 2d transformation - scale to max scale axis
			fMaxAxis =  CMath.Sqrt( CMath.Max(mtxWorld.m00*mtxWorld.m00+mtxWorld.m10*mtxWorld.m10, mtxWorld.m01*mtxWorld.m01+mtxWorld.m11*mtxWorld.m11) );
			if ( fCamDist > fMaxAxis*rCircle.fRadius )
			{
				return false;
			}
			
			return true;
		}
	}

}
