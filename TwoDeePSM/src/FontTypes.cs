/*
 * Data types for bitmap fonts: per-glyph metrics and texture coordinates, kerning pairs,
 * characters prepared for rendering, and word-wrapped lines.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

namespace TwoDeePSM
{
	/// <summary>
	/// The horizontal choice sits in the low bits and the vertical choice is shifted up by four, so
	/// one value can hold both: Centre | Middle is 1 + 16 = 17. Left and Top share zero.
	/// </summary>
	public enum ETextAlign
	{
		Left = 0,
		Centre = 1,
		Right = 2,

		Top = 0,
		Middle = 1 << 4,
		Bottom = 2 << 4
	}
		
	internal struct SFontChar
	{
		public bool 	bExists;
		public float[] 	afU;
		public float[] 	afV;
		public float 	fWidth;
		public float 	fHeight;
		public float 	fXOfs;
		public float 	fYOfs;
		public float 	fXAdvance;
		public int		iPage;
		public int		iFirstKernPair;
		public int		iNumKernPairs;
	};
	
	internal struct SFontKernPair
	{
		public int		iNextChar;
		public float	fKern;
	};
	
	internal struct SFontRenderChar
	{
		public char c;
		public int index;	// index into face lookup arrays, or, -1 if invalid
	}
	
	public struct SWordWrapLine
	{
		public string 	szText;
		public bool		bParagraph;	// did this line end on a carraige return, or, is it still a continuation on?
	}
	
	
	public struct FontChar
	{
		public int 		id;
		public float 	fX;
		public float 	fY;
		public float 	fWidth;
		public float 	fHeight;
		public float 	fXOfs;
		public float 	fYOfs;
		public float 	fXAdvance;
		public int		iPage;
	};

	public struct FontKerning
	{
		public int 		iFirst;
		public int 		iSecond;
		public float 	fKern;
	};
}
