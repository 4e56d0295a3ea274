/*
 * A plain record holding an acorn count, a float value and text.
 */
using System;

namespace MiraFen
{
	public class CProgressTreeThreshold
	{
		public int iAcornCount;
		public float fReached;
		public String strText;
		
		public CProgressTreeThreshold()
		{
		}
	}
}
