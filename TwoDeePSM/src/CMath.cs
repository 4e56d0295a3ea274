/*
 * Provides single-precision helpers over System.Math, including min, max, clamp, lerp and
 * trigonometry, along with easing curves for values in 0..1. It also offers random numbers drawn
 * from one shared System.Random that RandomNumbers creates on first use.
 */
using System;
namespace TwoDeePSM
{
	public class CMath
	{
		public const float	TwoPi	= 6.283185f;
		public const float	Pi		= 3.141579f;
		public const float	PiOver2	= 1.570796f;

		public static float Max(float fA, float fB)
		{
		    return (fA>fB?fA:fB);
		}

		public static float Min(float fA, float fB)
		{
		    return (fA<fB?fA:fB);
		}

		public static int Max(int iA, int iB)
		{
		    return (iA>iB?iA:iB);
		}

		public static int Min(int iA, int iB)
		{
		    return (iA<iB?iA:iB);
		}

		/// <summary>
		/// The min check runs last, so it wins when fMin &gt; fMax. For example, Clamp(5, 10, 0)
		/// first picks 0, then returns 10.
		/// </summary>
		public static float Clamp(float fValue, float fMin, float fMax)
		{
		    float fReturn = fValue;
		    if(fValue > fMax)
				fReturn = fMax;
			if(fValue < fMin)
				fReturn = fMin;
			return fReturn;
		}

		public static int Clamp(int iValue, int iMin, int iMax)
		{
		    int iReturn = iValue;
		    if(iValue > iMax)
				iReturn = iMax;
			if(iValue < iMin)
				iReturn = iMin;
			return iReturn;
		}

		public static float Lerp(float fSrc, float fDest, float fLerp)
		{
		    float fCappedLerp = Clamp(fLerp, 0.0f, 1.0f);
		    return (fSrc*(1.0f-fCappedLerp) + fDest*fCappedLerp);
		}

		public static float Sin(float fRadians)
		{
			double f = fRadians;
			return (float)Math.Sin(f);
		}

		public static float Cos(float fRadians)
		{
			double f = fRadians;
			return (float)Math.Cos(f);
		}

		public static float Tan(float fRadians)
		{
			double f = fRadians;
			return (float)Math.Tan(f);
		}

		public static float ASin(float fSin)
		{
		    double f = (double)fSin;
			return (float)Math.Asin(f);
		}

		public static float ATan(float fSin)
		{
			double f = fSin;
			return (float)Math.Atan(f);
		}

		/// <summary>
		/// The arguments pass through in this order, and Math.Atan2 treats its first parameter as
		/// the y component.
		/// </summary>
		public static float ATan2(float x, float y)
		{
			return (float)Math.Atan2(x,y);
		}

		public static float ACos(float fCos)
		{
			double f = (double)fCos;
			return (float)Math.Acos(f);
		}
		
		public static float DegToRad(float fDegrees)
		{
			return fDegrees * 0.01745329f;
		}
		
		public static float RadToDeg(float fRadians)
		{
			return fRadians * 57.29578f;
		}
		
		public static float Sqrt(float fInput)
		{
			System.Double dInput = (System.Double)fInput;
			return (float)Math.Sqrt(dInput);
		}
		
		public static float FAbs(float fInput)
		{
			return Math.Abs(fInput);
		}

		/// <summary>
		/// Has no clamp: the result goes from 0 at fIn = 0, through 1 at 0.5, to 2 at 1.
		/// </summary>
		public static float RampUp(float fIn)
		{
			float fAngle = fIn * Pi;
			return 1.0f - Cos(fAngle);
		}
		
		public static float EaseIn(float fIn)
		{
			float fNewIn = Clamp(fIn, 0.0f, 1.0f);
			return Sin(fNewIn * 0.5f * Pi);
		}
		
		public static float SmoothStep(float fIn)
		{
			float fNewIn = Clamp(fIn, 0.0f, 1.0f);
			return fNewIn*fNewIn * (3.0f - 2.0f * fNewIn);
		}
		
		/// <summary>
		/// Sin(pi/2 + B) equals cos B (about 0.732), so the result is 1 at fIn = 1. It overshoots
		/// before that, peaking near 1.37 at about fIn = 0.677.
		/// </summary>
		public static float BounceIn(float fIn)
		{
			float fNewIn = Clamp(fIn, 0.0f, 1.0f);
			
			// constants
			float B = (3.0f/4.0f);
			
			// precalced stuff
			float fCosBPlusC = Sin((Pi * 0.5f) + B);
			
			// r.h.s
			float fRHS = Sin( fNewIn*((Pi*0.5f)+B) ) / fCosBPlusC;
			
			 return fRHS;
		}
		
		public static float RandomFloat()
		{
			// Keeps the low 10 bits (0..1023), so the result spans 0 to 1 inclusive in steps of
			// 1/1023.
			int iRand = RandomNumbers.NextNumber() & 0x3ff;
			return (float)iRand * (1.0f/1023.0f);
		}
		
		public static int RandomInt()
		{
			return RandomNumbers.NextNumber();
		}
		
		public static float FMod(float x, float y)
		{
			// C# % keeps the sign of x, so FMod(-1, 3) is -1.
			return (x%y);
		}
		
		public static float Ceil(float a)
		{
			return (float)Math.Ceiling(a);
		}
	}
	
	static class RandomNumbers
	{
		static System.Random r;
		/// <summary>
		/// The generator is created with a time-based seed on first use unless Seed(int) has
		/// already set a repeatable sequence.
		/// </summary>
		internal static int NextNumber()
		{
			if(r == null)
			{
				Seed();
			}
			return r.Next(); 
		}
		internal static int NextNumber(int ceiling)
		{
			if(r == null)
			{
				Seed();
			}
			return r.Next(ceiling); 
		}
	    internal static void Seed()
		{
			r = new System.Random(); 
		}
		internal static void Seed(int seed)
		{
			r = new System.Random(seed); 	
		}
	}
}
