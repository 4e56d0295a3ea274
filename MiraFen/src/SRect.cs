/*
 * Stores a rectangle as two corner coordinates (X0, Y0) and (X1, Y1) without enforcing any order
 * between them.
 */
using TwoDeePSM;

namespace MiraFen
{
	public struct SRect
	{
		// constructor
		public SRect( float x0, float y0, float x1, float y1 )
		{
			fX0	= x0;
			fX1	= x1;
			fY0	= y0;
			fY1	= y1;
		}
		/// <summary>
		/// Takes the arguments in x0, y0, x1, y1 order, the same as the constructor.
		/// </summary>
		public void Set( float x0, float y0, float x1, float y1 )
		{
			fX0	= x0;
			fX1	= x1;
			fY0	= y0;
			fY1	= y1;
		}
		
		public	float fX0;
		public	float fX1;
		public	float fY0;
		public	float fY1;
  	}
}
