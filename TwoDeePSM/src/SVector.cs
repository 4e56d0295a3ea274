/*
 * A four-float value type used as a 3D point or direction with a w component, and as one row of a
 * CMatrix. Binary + and - work on x, y, z and keep the left operand's w, and unary - keeps w.
 * Scalar * and / set w to 0. Dot3, CrossProduct, Magnitude and Normalize ignore w, and multiplying
 * by a CMatrix uses its row-vector PreTransform.
 */
#region - Using Directives...
#endregion - Using Directives...

namespace TwoDeePSM
{
  public struct SVector
  {
    public float fX;
    public float fY;
    public float fZ;
    public float fW;

    /// <summary>
    /// Any key other than 0, 1 or 2, negatives included, reads or writes fW; nothing throws.
    /// </summary>
    public float this [ int key ]
    {
       get
       {
         if( key == 0 ) 
         {
           return fX;
         }
         else if ( key == 1 )
         {
           return fY;
         }
         else if ( key == 2 )
         {
           return fZ;
         }
         else
           return fW;
      }
       
       set
       {
         if( key == 0 ) 
         {
           fX = value;
         }
         else if ( key == 1 )
         {
           fY = value;
         }
         else if ( key == 2 )
         {
           fZ = value;
         }
         else
           fW = value;
       }

    }
  

    public SVector(float fX=0f,float fY=0f,float fZ=0f , float fW = 0.0f)
    {
      this.fX = fX;
      this.fY = fY;
      this.fZ = fZ;
      this.fW = fW;
    }



    public SVector(SVector xV)
    {
      fX = xV.fX;
      fY = xV.fY;
      fZ = xV.fZ;
      fW = xV.fW;
    }

    public static SVector operator -(SVector xV)
    {
      SVector xReturn = new SVector( -xV.fX,
                                      -xV.fY,
                                      -xV.fZ,
                                      xV.fW );	
      return xReturn;
    }

    public static SVector operator +(SVector value, SVector xV)
    {
      SVector xReturn = new SVector( value.fX + xV.fX,
                                      value.fY + xV.fY,
                                      value.fZ + xV.fZ,
                                      value.fW );	
      return xReturn;
    }

    public static SVector operator -(SVector value, SVector xV)
    {
      SVector xReturn = new SVector( value.fX - xV.fX,
                                      value.fY - xV.fY,
                                      value.fZ - xV.fZ,
                                      value.fW );	
      return xReturn;
    }

    /// <summary>
    /// The result starts as the default vector, so its w is 0, not value.fW.
    /// </summary>
    public static SVector operator *(SVector value,float fValue)
    {
      SVector xReturn = new SVector();
      xReturn.fX = value.fX * fValue;
      xReturn.fY = value.fY * fValue;
      xReturn.fZ = value.fZ * fValue;
      return xReturn;
    }

    public static SVector operator /(SVector value1,float fValue)
    {
      SVector xReturn = new SVector();	
      xReturn.fX = value1.fX / fValue;
      xReturn.fY = value1.fY / fValue;
      xReturn.fZ = value1.fZ / fValue;
      return xReturn;
    }

    public static SVector operator *(SVector value1, CMatrix xMtx)
    {
      return xMtx.PreTransform(value1);
    }

    /// <summary>
    /// Each of the four components must lie strictly within 0.00001 of this vector's; a NaN
    /// component never matches.
    /// </summary>
    public bool ApproxEquals(SVector xV)
    {
      const float fEpsilon = 0.00001f;

      return (		xV.fX > fX - fEpsilon
                && 	xV.fX < fX + fEpsilon
                && 	xV.fY > fY - fEpsilon
                && 	xV.fY < fY + fEpsilon
                && 	xV.fZ > fZ - fEpsilon
                && 	xV.fZ < fZ + fEpsilon
                && 	xV.fW > fW - fEpsilon
                && 	xV.fW < fW + fEpsilon	);
     }

    public float Dot3(SVector xV)
    {
      return fX * xV.fX + fY * xV.fY + fZ * xV.fZ;
    }

    public float Dot4(SVector xV)
    {
      return fX * xV.fX + fY * xV.fY + fZ * xV.fZ + fW * xV.fW ;
    }

    /// <summary>
    /// Uses only x, y, z; the result's w is fixed at 1.
    /// </summary>
    public SVector CrossProduct(SVector xV)
    {
      return new SVector {  fX = fY * xV.fZ - fZ * xV.fY, 
                            fY = fZ * xV.fX - fX * xV.fZ,
                            fZ = fX * xV.fY - fY * xV.fX,
                            fW = 1f };
    }

    public float MagnitudeSquared()
    {
      return fX * fX + fY * fY + fZ * fZ;
    }

    public float Magnitude()
    {
      return (CMath.Sqrt(MagnitudeSquared()));
    }

    /// <summary>
    /// Scales x, y, z to unit length and returns the length before scaling. A zero vector is left
    /// unchanged and 0 is returned; w is never touched.
    /// </summary>
    public float Normalize()
    {
      float fLength = Magnitude();
      if(fLength != 0)
      {
        fX = fX/fLength;
        fY = fY/fLength;
        fZ = fZ/fLength;
      }
      return fLength;
    }

    /// <summary>
    /// Linearly lrps from this vector to the target vector.
    /// 
    /// Interops will "clamped" so that 0 less than clerp less than or equal to 1.
    /// </summary>
    /// <param name="xTarget">
    /// Target vector for the lrp
    /// </param>
    /// <param name="fLerp">
    /// Some float between 0 and 1 (clamped if not);
    /// </param>
    /// <returns>
    /// The lrped vector. Obvioulsy, this does not effect the original vector which 
    /// is unmodified by the operation
    /// </returns>
    public SVector Lerp(SVector xTarget , float fLerp)
    {
      // For example, fLerp 0.25 gives 0.75 of this plus 0.25 of xTarget, and 1.5 clamps to 1 and
      // returns xTarget. w is interpolated too.
      float fI = CMath.Clamp( fLerp, 0.0f, 1.0f);
      float fInvLerp = 1.0f - fI;

      SVector xReturn = new SVector( fX * fInvLerp + xTarget.fX * fI ,
                                     fY * fInvLerp + xTarget.fY * fI ,
                                     fZ * fInvLerp + xTarget.fZ * fI ,
                                     fW * fInvLerp + xTarget.fW * fI );
      return xReturn;
    }

    /// <summary>
    /// Writes into this the Catmull-Rom point between p1 and p2. The weights h1..h4 are 0, 1, 0, 0
    /// at s = 0 and 0, 0, 1, 0 at s = 1. Because scalar * sets w to 0 and + keeps the left w, the
    /// result's w is always 0.
    /// </summary>
    public void CatmullRom(SVector p0, SVector p1, SVector p2, SVector p3, float s)
    {
      float s2 = s * s;
      float s3 = s2 * s;

      float h1 = 0.5f * ( -s3 + 2.0f * s2 - s );
      float h2 = 0.5f * (3.0f * s3 - 5.0f * s2 + 2.0f);
      float h3 = 0.5f * (-3.0f * s3 + 4.0f * s2 + s);
      float h4 = 0.5f * (s3 - s2);
	
      SVector xTemp;
      xTemp = p0 * h1 + p1 * h2 + p2 * h3 + p3 * h4;
	
      fX = xTemp.fX;
      fY = xTemp.fY;
      fZ = xTemp.fZ;
      fW = xTemp.fW;

    }

    /// <summary>
    /// Packs x into bits 0 to 7, y into 8 to 15, z into 16 to 23 and w into 24 to 31, each expected
    /// in 0..1. The cast truncates, so 0.5 gives 127, and (1, 0, 0, 1) gives 0xFF0000FF.
    /// </summary>
    public uint ToARGB()
    {
      return (  ( (uint)(fX * 255.0f) ) +
                ( (uint)(fY * 255.0f) << 8 ) + 
                ( (uint)(fZ * 255.0f) << 16 ) + 
                ( (uint)(fW * 255.0f) << 24 )  );
    }
  }
}
