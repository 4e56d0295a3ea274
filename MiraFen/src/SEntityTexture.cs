/*
 * Two small data types. The first holds a texture's file name, blend mode and UV wrap flag. The
 * second is a rectangle of four float edges that serves as collision bounds relative to an entity
 * position, as the platform overlap test reads them.
 */
using TwoDeePSM;

namespace MiraFen
{
	public struct SEntityTexture
	{
		public string		 m_strFileName;
		public EBlendMode	 m_eBlendMode;
		public bool			 m_bUVWrap;

		public SEntityTexture( string strFile, EBlendMode eBlendMode, bool bUVWrap )
		{
			m_strFileName	= strFile;
			m_eBlendMode	= eBlendMode;
			m_bUVWrap		= bUVWrap;
		}
	};
	
	public class CCollisionRect
	{
		public CCollisionRect()
		{
			fX0 = fX1 = fY0 = fY1 = 0.0f;
		}
		
		public float fX0;
		public float fX1;
		public float fY0;
		public float fY1;
	}
}
