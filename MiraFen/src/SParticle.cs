using System;
using TwoDeePSM;
using Colour = System.UInt32;

namespace MiraFen
{
	/// <summary>
	/// A value type, so changes made through a copy do not reach the stored particle.
	/// </summary>
	public struct SParticle
	{
		//	Basic
		public	SVector2D	vPos;
		public	SVector2D	vVel;
		public	float		fLife;
		public	float		fDecay;		//	What	proportion	of	life	to	remove	
										//per	second,	0.0f	-	1.0f
		public	int			iFrame;
		
		//	Extra	for	transform
		public	float		fSize;
		public	float		fSizeScale;
		public	float		fRot;
		public	float		fRotVel;		//Change	in	rotation	over	time		
		/// <summary>
		/// Colour is an alias for UInt32.
		/// </summary>
		public	Colour		uCol;
	}
}
