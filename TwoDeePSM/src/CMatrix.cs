/*
 * Holds a 4x4 float matrix used with row vectors: a point is multiplied on the left (v * M), so
 * rows 0 to 2 carry the transformed axes and row 3 the translation. The builder methods (identity,
 * scale, translation, axis and axis-angle rotations, projections, look-at) write all sixteen
 * elements. The row getters and setters touch only x, y and z of one row. Inverse uses the
 * adjugate with 3x3 minors from GetSubMatrix and Determinant3x3, while InverseUnscaled is a
 * cheaper path for rotation-plus-translation matrices. Most operations change the matrix in place,
 * whereas Multiply and the * operator return a new one.
 */
#region - Using Directives...
using System;
#endregion - Using Directives...

namespace TwoDeePSM
{
public class CMatrix
 {
   #region - Members ...

   /// <summary>
   /// Indexed [row, column] and all zero on creation, so a plain new CMatrix() is the zero matrix
   /// until a builder runs.
   /// </summary>
   public float[,] m_afElts = new float[4,4];

   #endregion - Members...

   #region - Construction / Destruction



   public CMatrix( bool bSetIdentity = false  )
   {
     if( bSetIdentity == true )
       SetIdentity();
   }

   /// <summary>
   /// Copies the sixteen values into this instance's own array, so later changes to either matrix
   /// leave the other as it was.
   /// </summary>
   public CMatrix(CMatrix xMtx)
   {
     int i,j;
     for(i=0;i<4;i++)
       for(j=0;j<4;j++)
         m_afElts[i,j] = xMtx.m_afElts[i,j];
   }



   /// <summary>
   /// Returns this so the call can be chained; xV is passed by ref but only read.
   /// </summary>
   public CMatrix CopyFrom(ref CMatrix xV)
   {
    int i,j;
    for(i=0;i<4;i++)
      for(j=0;j<4;j++)
        m_afElts[i,j] = xV.m_afElts[i,j] ;
    return this;
   }
   #endregion - Construction / Destruction

   #region - Set




    /// <summary>
    /// Reads or writes one whole row as (x, y, z, w) = columns 0..3. The getter returns a struct
    /// copy, so changing it leaves the matrix alone. A key outside 0..3 makes the array access
    /// throw IndexOutOfRangeException.
    /// </summary>
    public SVector this[int key]
    {
      get
      {
         return new SVector(m_afElts[key,0] ,
                            m_afElts[key,1] ,
                            m_afElts[key,2] ,
                            m_afElts[key,3]); 
      }

      set 
      {
         m_afElts[key,0] = value.fX;
         m_afElts[key,1] = value.fY;
         m_afElts[key,2] = value.fZ;
         m_afElts[key,3] = value.fW;
      }
    }



   public void SetIdentity()
   {
     m_afElts[0,0] = 1.0f; m_afElts[0,1] = 0.0f; m_afElts[0,2] = 0.0f; m_afElts[0,3] = 0.0f;
     m_afElts[1,0] = 0.0f; m_afElts[1,1] = 1.0f; m_afElts[1,2] = 0.0f; m_afElts[1,3] = 0.0f;
     m_afElts[2,0] = 0.0f; m_afElts[2,1] = 0.0f; m_afElts[2,2] = 1.0f; m_afElts[2,3] = 0.0f;
     m_afElts[3,0] = 0.0f; m_afElts[3,1] = 0.0f; m_afElts[3,2] = 0.0f; m_afElts[3,3] = 1.0f;


   }

   /// <summary>
   /// Only x, y and z of xV are used; [3,3] is forced to 1 whatever xV.fW holds.
   /// </summary>
   public void SetTranslation(SVector xV)
   {
     m_afElts[0,0] = 1.0f; m_afElts[0,1] = 0.0f; m_afElts[0,2] = 0.0f; m_afElts[0,3] = 0.0f;
     m_afElts[1,0] = 0.0f; m_afElts[1,1] = 1.0f; m_afElts[1,2] = 0.0f; m_afElts[1,3] = 0.0f;
     m_afElts[2,0] = 0.0f; m_afElts[2,1] = 0.0f; m_afElts[2,2] = 1.0f; m_afElts[2,3] = 0.0f;
     m_afElts[3,0] = xV.fX; m_afElts[3,1] = xV.fY; m_afElts[3,2] = xV.fZ; m_afElts[3,3] = 1.0f;

   }

   /// <summary>
   /// A zero factor gives a determinant of 0, so Inverse will then return false.
   /// </summary>
   public void SetScale(float fX ,float fY , float fZ)
   {
     m_afElts[0,0] = fX; m_afElts[0,1] = 0.0f; m_afElts[0,2] = 0.0f; m_afElts[0,3] = 0.0f;
     m_afElts[1,0] = 0.0f; m_afElts[1,1] = fY; m_afElts[1,2] = 0.0f; m_afElts[1,3] = 0.0f;
     m_afElts[2,0] = 0.0f; m_afElts[2,1] = 0.0f; m_afElts[2,2] = fZ; m_afElts[2,3] = 0.0f;
     m_afElts[3,0] = 0.0f; m_afElts[3,1] = 0.0f; m_afElts[3,2] = 0.0f; m_afElts[3,3] = 1.0f; 
   }

   /// <summary>
   /// For row vectors, (0, 1, 0) maps to row 1, (0, c, -s), so a quarter turn of pi/2 gives about
   /// (0, 0, -1).
   /// </summary>
   public void SetRotationX(float fRadians)
   {
     float s = CMath.Sin(fRadians);
     float c = CMath.Cos(fRadians);

     m_afElts[0,0] = 1.0f; m_afElts[0,1] = 0.0f; m_afElts[0,2] = 0.0f; m_afElts[0,3] = 0.0f;
     m_afElts[1,0] = 0.0f; m_afElts[1,1] = c; m_afElts[1,2] = -s; m_afElts[1,3] = 0.0f;
     m_afElts[2,0] = 0.0f; m_afElts[2,1] = s; m_afElts[2,2] = c; m_afElts[2,3] = 0.0f;
     m_afElts[3,0] = 0.0f; m_afElts[3,1] = 0.0f; m_afElts[3,2] = 0.0f; m_afElts[3,3] = 1.0f;	
   } 

   /// <summary>
   /// Same pattern about y: (1, 0, 0) maps to row 0, (c, 0, s).
   /// </summary>
   public void SetRotationY(float fRadians)
   {
     float s = CMath.Sin(fRadians);
     float c = CMath.Cos(fRadians);

     m_afElts[0,0] = c; m_afElts[0,1] = 0.0f; m_afElts[0,2] = s; m_afElts[0,3] = 0.0f;
     m_afElts[1,0] = 0.0f; m_afElts[1,1] = 1.0f; m_afElts[1,2] = 0.0f; m_afElts[1,3] = 0.0f;
     m_afElts[2,0] = -s; m_afElts[2,1] = 0.0f; m_afElts[2,2] = c; m_afElts[2,3] = 0.0f;
     m_afElts[3,0] = 0.0f; m_afElts[3,1] = 0.0f; m_afElts[3,2] = 0.0f; m_afElts[3,3] = 1.0f;
   } 

   /// <summary>
   /// About z: (1, 0, 0) maps to row 0, (c, -s, 0).
   /// </summary>
   public void SetRotationZ(float fRadians)
   {
     float s = CMath.Sin(fRadians);
     float c = CMath.Cos(fRadians);

     m_afElts[0,0] = c; m_afElts[0,1] = -s; m_afElts[0,2] = 0.0f; m_afElts[0,3] = 0.0f;
     m_afElts[1,0] = s; m_afElts[1,1] = c; m_afElts[1,2] = 0.0f; m_afElts[1,3] = 0.0f;
     m_afElts[2,0] = 0.0f; m_afElts[2,1] = 0.0f; m_afElts[2,2] = 1.0f; m_afElts[2,3] = 0.0f;
     m_afElts[3,0] = 0.0f; m_afElts[3,1] = 0.0f; m_afElts[3,2] = 0.0f; m_afElts[3,3] = 1.0f;
   } 	

   /// <summary>
   /// Axis-angle rotation in the (1 - cos) outer-product form. The axis is normalised on a local
   /// copy, so any length may be passed. A zero axis stays zero, which leaves cos on the diagonal
   /// and zero elsewhere in the 3x3 part.
   /// </summary>
   public void SetRotation(SVector xAxisIn , float fRadians)
   {
     float cosang, sinang, olcosang;

     sinang = CMath.Sin(fRadians);
     cosang = CMath.Cos(fRadians);
     olcosang = 1.0f - cosang;

     SVector A = xAxisIn;
     A.Normalize();

     m_afElts[0,0] = olcosang * A.fX * A.fX + cosang;
     m_afElts[0,1] = olcosang * A.fX * A.fY + sinang * A.fZ;
     m_afElts[0,2] = olcosang * A.fX * A.fZ - sinang * A.fY;
     m_afElts[0,3] = 0.0f;

     m_afElts[1,0] = olcosang * A.fY * A.fX - sinang * A.fZ;
     m_afElts[1,1] = olcosang * A.fY * A.fY + cosang;
     m_afElts[1,2] = olcosang * A.fY * A.fZ + sinang * A.fX;
     m_afElts[1,3] = 0.0f;

     m_afElts[2,0] = olcosang * A.fZ * A.fX + sinang * A.fY;
     m_afElts[2,1] = olcosang * A.fZ * A.fY - sinang * A.fX;
     m_afElts[2,2] = olcosang * A.fZ * A.fZ + cosang;
     m_afElts[2,3] = 0.0f;

     m_afElts[3,0] = 0.0f;
     m_afElts[3,1] = 0.0f;
     m_afElts[3,2] = 0.0f;
     m_afElts[3,3] = 1.0f;	
   }



    #endregion - Set

   #region - Matrix algebra

   public void Transpose()
   {
     // The copy is needed because writing [j,i] in place would overwrite values that later
     // iterations still read.
     CMatrix xSrc = new CMatrix(this);
     int i,j;
     for( i=0 ; i<4 ; i++ )
      for( j=0 ; j<4 ; j++ )
        m_afElts[j,i] = xSrc.m_afElts[i,j];


   }

   public void Transpose3x3()
   {
     // Only rows and columns 0..2 swap; the translation row and column 3 stay where they are.
     CMatrix xSrc = new CMatrix(this);
     int i,j;
     for( i=0 ; i<3 ; i++ )
       for( j=0 ; j<3 ; j++ )
        m_afElts[j,i] = xSrc.m_afElts[i,j];
   }

   /// <summary>
   /// Inverts a matrix whose 3x3 part is a pure rotation plus a translation, with no determinant: R
   /// becomes its transpose and t becomes -(t * R transposed). The transpose must come first
   /// because PreTransform3x3 then multiplies t by the transposed rows. For example, identity
   /// rotation with t = (2, 3, 4) gives (-2, -3, -4). With scale in the 3x3 part the result is not
   /// the inverse.
   /// </summary>
   public void InverseUnscaled()
   {
     Transpose3x3();
     SVector xTranslation = GetTranslationVector();
     xTranslation = PreTransform3x3(xTranslation);
     SetTranslationVector(-xTranslation); 
   }

   /// <summary>
   /// Copies into xDst the 3x3 matrix that is left of this matrix
   /// once one row and one column are skipped.
   /// </summary>
   /// <param name="xDst"></param>
   /// <param name="iRowSkip">
   /// Row to skip
   /// </param>
   /// <param name="iColSkip">
   /// Colunm to skip
   /// </param>
   public void GetSubMatrix(ref CMatrix xDst , int iRowSkip, int iColSkip)
   {
      int i,j;

      // Indices at or past the skipped one shift by one. With iRowSkip 0 and iColSkip 2,
      // destination [i,j] reads source row i+1 and columns 0, 1, 3. Only the upper-left 3x3 of
      // xDst is written; its row 3 and column 3 keep whatever they held.
      for(i=0;i<3;i++)
        for(j=0;j<3;j++)
          xDst.m_afElts[i,j] = m_afElts[i < iRowSkip ? i : i + 1,
                                        j < iColSkip ? j : j + 1];
   }

   /// <summary>
   ///  Determinant of the 4x4 matrix, 
   ///  calculated by cofactor expansion along the first row
   /// </summary>
   /// <returns></returns>
   public float Determinant()
   {
     float fDeterminant , Dn , fSign;
     fDeterminant = 0.0f;
     fSign = 1.0f;
     // One scratch matrix serves all four minors; Determinant3x3 reads only its upper-left 3x3,
     // which GetSubMatrix overwrites each pass.
     CMatrix mSkipMatrix = new CMatrix();
      // fSign flips after every column, giving the +, -, +, - cofactor signs.
      for(int i=0;i<4;i++, fSign *= -1.0f)
      {
        GetSubMatrix(ref mSkipMatrix  , 0 , i);
        Dn = mSkipMatrix.Determinant3x3();
        fDeterminant += m_afElts[0,i] * Dn * fSign;
      }
      return fDeterminant;

   }

   /// <summary>
   /// Determinant of the upper left 3x3 part of this matrix,
   /// calculated by cofactor expansion along the first row.
   /// </summary>
   /// <returns>
   /// Determininant of matrix this
   /// </returns>
   public float Determinant3x3()
   {
     return   (m_afElts[0 ,0] * (((m_afElts[1,1] * m_afElts[2,2]) - (m_afElts[2,1] * m_afElts[1,2])))
            - (m_afElts[0 ,1] * ((m_afElts[1,0] * m_afElts[2 ,2]) - (m_afElts[2,0] * m_afElts[1,2])))
            + (m_afElts[0 ,2] * (((m_afElts[1,0] * m_afElts[2 ,1]) - (m_afElts[2,0] * m_afElts[1,1])))));
   }

   /// <summary>
   /// Replaces this matrix with its inverse: each element becomes a signed 3x3 minor divided by the
   /// 4x4 determinant. It returns false and leaves the matrix unchanged when |det| &lt; 0.0005.
   /// That also rejects a uniform scale of 0.05, whose determinant is 0.000125.
   /// </summary>
   public bool Inverse()
   {
     float Det = Determinant();

     if( CMath.FAbs( Det ) < 0.0005f )
       return false; 

     int i,j;
     float Sign;

     CMatrix Mtx2nd = new CMatrix();
     // Minors come from this untouched copy, because results are written into this during the
     // loop.
     CMatrix Mtx1st = new CMatrix(this);

     for( i=0 ; i<4 ; i++ )
       for( j=0 ; j<4 ; j++ )
       {
         // +1 when i + j is even and -1 when odd; for example, i = 0, j = 1 gives 1 - 2 = -1.
         Sign = 1 - ( ( i + j ) % 2 ) * 2;
         Mtx1st.GetSubMatrix( ref Mtx2nd , i, j );
         // Stored at [j,i], which transposes the cofactors into the adjugate.
         m_afElts[j,i] = (Mtx2nd.Determinant3x3() * Sign) / Det;
       }

     return true;


   }

   /// <summary>
   /// The row getters report w = 1 whatever column 3 holds, and the row setters write only columns
   /// 0..2.
   /// </summary>
   public SVector GetRightVector()
   {
     return new SVector( m_afElts[0,0],
                         m_afElts[0,1],
                         m_afElts[0,2],
                         1.0f );
   }

   public void SetRightVector(ref SVector v)
   {
     m_afElts[0, 0] = v.fX;
     m_afElts[0, 1] = v.fY;
     m_afElts[0, 2] = v.fZ;
   }

   public SVector GetUpVector()
   {
     return new SVector( m_afElts[1,0],
                         m_afElts[1,1],
                         m_afElts[1,2],
                         1.0f );
   }

   public void SetUpVector(ref SVector v)
   {
     m_afElts[1, 0] = v.fX;
     m_afElts[1, 1] = v.fY;
     m_afElts[1, 2] = v.fZ;
   }

   public SVector GetForwardVector()
   {
     return new SVector( m_afElts[2,0],
                         m_afElts[2,1],
                         m_afElts[2,2],
                         1.0f );
     }

   public void SetForwardVector(ref SVector v)
   {
     m_afElts[2, 0] = v.fX;
     m_afElts[2, 1] = v.fY;
     m_afElts[2, 2] = v.fZ;
   }

   /// <summary>
   /// Row 3 is the offset that PreTransform adds to any vector whose w is 1.
   /// </summary>
   public SVector GetTranslationVector()
   {
     return new SVector( m_afElts[3,0],
                         m_afElts[3,1],
                         m_afElts[3,2],
                         1.0f );
   }

   public void SetTranslationVector(SVector xV)
   {
     m_afElts[3, 0] = xV.fX;
     m_afElts[3, 1] = xV.fY;
     m_afElts[3, 2] = xV.fZ;
   }

   /// <summary>
   /// With row vectors, v * (A * B) applies A first, then B.
   /// </summary>
   public static CMatrix operator *(CMatrix value1,CMatrix value2)
   {
       return value1.Multiply(value2);
   }

   /// <summary>
   /// Row-by-column product this * xMat into a new matrix; neither operand changes.
   /// </summary>
   public CMatrix Multiply(CMatrix xMat)
   {
      CMatrix xDest = new CMatrix();

      for(int i=0;i<4;i++)
        for(int j=0;j<4;j++)
        {
          xDest.m_afElts[i,j] = 0.0f;
          for(int k=0;k<4;k++)
          {
            xDest.m_afElts[i,j] += m_afElts[i,k] * xMat.m_afElts[k,j];
          }
        }
      return xDest;

   }

   /// <summary>
   /// Each element is written as soon as it is summed, so this must be a different object from
   /// xMatA and xMatB for the result to equal xMatA * xMatB.
   /// </summary>
   public void MultiplyFrom( ref CMatrix xMatA , ref CMatrix xMatB )
   {
      for(int i=0;i<4;i++)
        for(int j=0;j<4;j++)
        {
          m_afElts[i,j] = 0.0f;
          for(int k=0;k<4;k++)
          {
            m_afElts[i,j] += xMatA.m_afElts[i,k] * xMatB.m_afElts[k,j];
          }
        }
   }

   /// <summary>
   /// Starts from a copy of this, so row 3 and column 3 of the result come from this; only the
   /// upper-left 3x3 is replaced by the 3x3 product.
   /// </summary>
   public CMatrix Multiply3x3(CMatrix xMat)
   {
     CMatrix xDest = new CMatrix(this);

      for(int i=0;i<3;i++)
        for(int j=0;j<3;j++)
        {
          xDest.m_afElts[i,j] = 0.0f;
          for(int k=0;k<3;k++)
          {
            xDest.m_afElts[i,j] += m_afElts[i,k] * xMat.m_afElts[k,j];
          }
        }
     return xDest;
   }

   #endregion - Matrix algebra

   #region - Transforms

   /// <summary>
   /// Component j = x*[0,j] + y*[1,j] + z*[2,j] + w*[3,j]. A w of 1 adds the translation row and a
   /// w of 0 moves a direction only; no division by the resulting w is done.
   /// </summary>
   public SVector PreTransform(SVector xIn)
   {
     return new SVector( xIn.fX * m_afElts[0,0] + xIn.fY * m_afElts[1,0] + xIn.fZ * m_afElts[2,0] + xIn.fW * m_afElts[3,0] ,
                         xIn.fX * m_afElts[0,1] + xIn.fY * m_afElts[1,1] + xIn.fZ * m_afElts[2,1] + xIn.fW * m_afElts[3,1] ,
                         xIn.fX * m_afElts[0,2] + xIn.fY * m_afElts[1,2] + xIn.fZ * m_afElts[2,2] + xIn.fW * m_afElts[3,2] ,
                         xIn.fX * m_afElts[0,3] + xIn.fY * m_afElts[1,3] + xIn.fZ * m_afElts[2,3] + xIn.fW * m_afElts[3,3] );
   }

   /// <summary>
   /// Uses only the 3x3 part, so translation is never applied; w passes through.
   /// </summary>
   public SVector PreTransform3x3(SVector xIn)
   {
     return new SVector( xIn.fX * m_afElts[0,0] + xIn.fY * m_afElts[1,0] + xIn.fZ * m_afElts[2,0] ,
                         xIn.fX * m_afElts[0,1] + xIn.fY * m_afElts[1,1] + xIn.fZ * m_afElts[2,1] ,
                         xIn.fX * m_afElts[0,2] + xIn.fY * m_afElts[1,2] + xIn.fZ * m_afElts[2,2] ,
                         xIn.fW  );
   }

   /// <summary>
   /// Adds translation scaled by w but skips column 3, so w comes back unchanged. With identity
   /// rotation and translation (5, 0, 0), the point (1, 2, 3, 1) becomes (6, 2, 3, 1).
   /// </summary>
   public SVector PreTransform3x4(SVector xIn)
   {
     return new SVector( xIn.fX * m_afElts[0,0] + xIn.fY * m_afElts[1,0] + xIn.fZ * m_afElts[2,0] + xIn.fW * m_afElts[3,0] ,
                         xIn.fX * m_afElts[0,1] + xIn.fY * m_afElts[1,1] + xIn.fZ * m_afElts[2,1] + xIn.fW * m_afElts[3,1] ,
                         xIn.fX * m_afElts[0,2] + xIn.fY * m_afElts[1,2] + xIn.fZ * m_afElts[2,2] + xIn.fW * m_afElts[3,2] ,
                         xIn.fW  );
   }

   /// <summary>
   /// Multiplies by rows instead of columns, which equals PreTransform3x3 by the transpose; for a
   /// pure rotation that is the inverse rotation.
   /// </summary>
   public SVector PostTransform3x3(SVector xIn)
   {
     return new SVector( xIn.fX * m_afElts[0,0] + xIn.fY * m_afElts[0,1] + xIn.fZ * m_afElts[0,2],
                         xIn.fX * m_afElts[1,0] + xIn.fY * m_afElts[1,1] + xIn.fZ * m_afElts[1,2],
                         xIn.fX * m_afElts[2,0] + xIn.fY * m_afElts[2,1] + xIn.fZ * m_afElts[2,2],
                         xIn.fW);
   }

   #endregion - Transforms

   #region - Classni Projekcije

   /// <summary>
   /// ys is the cotangent of half fFoV, for example 1 for pi/2, and xs is fAspect times ys. [2,3] =
   /// 1 copies view z into w. After the divide by w, z = fZNear gives 0 and z = fZFar gives zs *
   /// (far - near) / far = 1.
   /// </summary>
   public void SetPerspectiveMatrixLH(float fFoV , float fAspect , float fZNear , float fZFar)
   {
     SetIdentity();

     float ys = CMath.Cos(fFoV * 0.5f) / CMath.Sin(fFoV * 0.5f);
     float xs = fAspect * ys;
     float zs = fZFar / (fZFar - fZNear);

     m_afElts[0,0] = xs;  m_afElts[1,1] = ys;  m_afElts[2,2] = zs;  m_afElts[3,2] = -fZNear * zs;
     m_afElts[2,3] = 1.0f; m_afElts[3,3] = 0.0f;
   }

   /// <summary>
   /// [2,3] = -1 makes w = -z. With zs = far / (near - far), z = -fZNear gives 0 and z = -fZFar
   /// gives 1 after the divide. With bHorizFoV the angle is horizontal, so xs takes the cotangent
   /// and ys = xs / fAspect.
   /// </summary>
   public void SetPerspectiveMatrixRH(float fFoV , float fAspect , float fZNear 
                                     , float fZFar, bool bHorizFoV = false)
   {
     SetIdentity();

     float xs , ys;
     if( bHorizFoV == false ) 
     {
       ys = CMath.Cos(fFoV * 0.5f) / CMath.Sin(fFoV * 0.5f);
       xs = fAspect * ys;
     }
     else
     {
       xs = CMath.Cos(fFoV * 0.5f) / CMath.Sin(fFoV * 0.5f);
       ys = xs / fAspect;
     }
     float zs = fZFar / (fZNear - fZFar);

     m_afElts[0,0] = xs;  m_afElts[1,1] = ys;  m_afElts[2,2] = zs;  m_afElts[3,2] = fZNear * zs;
     m_afElts[2,3] = -1.0f; m_afElts[3,3] = 0.0f;

   }

   /// <summary>
   /// Maps z = fZNear to 0 and z = fZFar to 1. For example, near 1 and far 11 give scale 0.1 and
   /// offset -0.1, so 11 becomes 1. x and y are scaled about the origin with no offset.
   /// </summary>
   public void SetOrthoMatrix(float fWidth , float fHeight , float fZNear, float fZFar)
   {
     SetIdentity();

     m_afElts[0,0] = 2.0f / fWidth; m_afElts[1,1] = 2.0f / fHeight;
     m_afElts[2,2] = 1.0f / (fZFar - fZNear); m_afElts[3,2] = fZNear / ( fZNear - fZFar );
   }

   /// <summary>
   /// The columns of the result are the right, up and view axes, so PreTransform with w 1 yields a
   /// point's coordinates along each. Row 3 holds the negated dot of each axis with xFrom, so xFrom
   /// maps to the origin. If xFrom equals xAt, or xUp is parallel to the view, Normalize leaves a
   /// zero axis.
   /// </summary>
   public void SetLookAtMatrixLH(SVector xFrom , SVector xAt , SVector xUp)
   {
     SVector xView = xAt - xFrom; 
     xView.Normalize();

     // The right vector is normalised here, so a non-unit xUp or one not perpendicular to the
     // view does not scale the rows.
     SVector xRight = xUp.CrossProduct(xView);
     xRight.Normalize();
     // Already unit length, since xView and xRight are unit and perpendicular.
     SVector xUpVect = xView.CrossProduct(xRight);

     this[0] = new SVector( xRight.fX , xUpVect.fX, xView.fX,0f);
     this[1] = new SVector( xRight.fY , xUpVect.fY, xView.fY,0f);
     this[2] = new SVector( xRight.fZ , xUpVect.fZ, xView.fZ,0f);
     this[3] = new SVector( -xRight.Dot3(xFrom) , -xUpVect.Dot3(xFrom) , -xView.Dot3(xFrom),1.0f);

   }

   /// <summary>
   /// Here xView runs from xAt back to the eye, so the target lies along negative z.
   /// </summary>
   public void SetLookAtMatrixRH(SVector xFrom , SVector xAt , SVector xUp)
   {
     SVector xView = xFrom - xAt;
     xView.Normalize();

     SVector xRight = xUp.CrossProduct(xView);
     xRight.Normalize();
     SVector xUpVect = xView.CrossProduct(xRight);

     this[0] = new SVector( xRight.fX , xUpVect.fX, xView.fX,0f);
     this[1] = new SVector( xRight.fY , xUpVect.fY, xView.fY,0f);
     this[2] = new SVector( xRight.fZ , xUpVect.fZ, xView.fZ,0f);
     this[3] = new SVector( -xRight.Dot3(xFrom) , -xUpVect.Dot3(xFrom) , -xView.Dot3(xFrom),1.0f);

   }

   /// <summary>
   /// Returns only element [0,0].
   /// </summary>
   public float GLMtx()
   {
     return m_afElts[0,0];
   }

   #endregion - Classni Projekcije

   #region - Sce.PlayStation.Core Matrix4

   /// <summary>
   /// Copies [r,c] to M(r+1)(c+1) with no transpose, so translation lands in M41..M43.
   /// </summary>
   public void ToPSMMatrix(ref Sce.PlayStation.Core.Matrix4 mPSM)
   {
      mPSM.M11 = m_afElts[0,0]; mPSM.M12 = m_afElts[0,1]; mPSM.M13 = m_afElts[0,2]; mPSM.M14 = m_afElts[0,3];
      mPSM.M21 = m_afElts[1,0]; mPSM.M22 = m_afElts[1,1]; mPSM.M23 = m_afElts[1,2]; mPSM.M24 = m_afElts[1,3];
      mPSM.M31 = m_afElts[2,0]; mPSM.M32 = m_afElts[2,1]; mPSM.M33 = m_afElts[2,2]; mPSM.M34 = m_afElts[2,3];
      mPSM.M41 = m_afElts[3,0]; mPSM.M42 = m_afElts[3,1]; mPSM.M43 = m_afElts[3,2]; mPSM.M44 = m_afElts[3,3];
   }

   #endregion - Sce.PlayStation.Core Matrix4

 }
}
