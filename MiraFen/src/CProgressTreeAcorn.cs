/*
 * Holds one acorn's motion state as public fields: active flag, position, velocity, angle, scale,
 * spin and bounce flag.
 */
using TwoDeePSM;
using Sce.PlayStation.Core;

namespace MiraFen
{
	public class CProgressTreeAcorn
	{
		public bool m_bActive;
		
		public SVector2D m_vPos;
		
		public SVector2D m_vVel;
		
		public float m_fAngle;
		
		public float m_fScale;
		
		public float m_fRotVel;
		
		public bool m_bBounced;
	
		public CProgressTreeAcorn()
		{
		}	
	}
}
