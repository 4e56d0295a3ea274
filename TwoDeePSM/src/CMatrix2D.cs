/*
 * SMatrix2D is a 2D affine transform for row vectors: a point becomes (x*m00 + y*m10 + m20, x*m01
 * + y*m11 + m21). CXForm2D stores rotation in degrees, per-axis scale, position and depth.
 * UpdateMatrices rebuilds its local matrix from these and combines it with a parent's world matrix
 * and depth. A parent must be updated before its children, because a child reads
 * pParent.m_mtxWorld as it stands. A static ring of sixteen instances, filled by Initialize,
 * supplies scratch transforms.
 */
#region - Using Directives...
#endregion - Using Directives...

namespace TwoDeePSM
{
  public struct SMatrix2D
  {
    public float m00;
    public float m01;
    public float m10;
    public float m11;
    public float m20;
    public float m21;

    /// <summary>
    /// A negative 2x2 determinant means one axis is mirrored; Set(0, -1, 1, 0, 0) gives m00 = -1,
    /// m11 = 1 and determinant -1.
    /// </summary>
    public bool IsFlipped()
    {
      return ( (m00 * m11 - m10 * m01) < 0.0f ); 
    }

    /// <summary>
    /// True for the default struct value.
    /// </summary>
    public bool IsEmpty()
    {
      return (    m00 == 0.0f 
               && m01 == 0.0f 
               && m10 == 0.0f 
               && m11 == 0.0f 
               && m20 == 0.0f 
               && m21 == 0.0f );
    }

    public SVector2D PreTransform( SVector2D xIn )
    {
       return new SVector2D( xIn.fX * m00 + xIn.fY * m10 + m20 ,
                             xIn.fX * m01 + xIn.fY * m11 + m21 );
    }

    /// <summary>
    /// Inverse of PreTransform: removes the translation, then applies the inverse 2x2 part. A zero
    /// determinant makes invdet infinite. With the identity part and m20 = 5, the point (7, 0)
    /// returns (2, 0).
    /// </summary>
    public SVector2D UnTransform( SVector2D xIn )
    {
      float xi = xIn.fX;
      float yi = xIn.fY;
      float invdet = 1.0f / ( m00 * m11 - m01 * m10 );

      float x = (xi * m11 + yi * (-m10) + (m10 * m21 - m20 * m11)) * invdet;
      float y = (xi * (-m01) + yi * m00 - (m00 * m21 - m20 * m01)) * invdet;
 
      return new SVector2D( x , y );
    }

    /// <summary>
    /// Row 0 is the rotated x axis scaled by fXScale and row 1 the rotated y axis scaled by
    /// fYScale. At 90 degrees with unit scales, (1, 0) maps to about (0, 1) before the offset.
    /// </summary>
    public void Set(float fRotDegs , float fXScale , float fYScale , float fX , float fY )
    {
      float fRot = CMath.DegToRad( fRotDegs );

      float cos = CMath.Cos( fRot );
      float sin = CMath.Sin( fRot );

      m00 = cos * fXScale; 
      m01 = sin * fXScale;
      m10 = -sin * fYScale;
      m11 = cos * fYScale;
      m20 = fX;
      m21 = fY;

    }

    /// <summary>
    /// The result applies pMtxB first, then pMtxA. The linear parts multiply as B times A, and B's
    /// translation passes through A's 2x2 part before A's translation is added.
    /// </summary>
    public void Concatenate( ref SMatrix2D pMtxA , ref SMatrix2D pMtxB )
    {
      m00 = pMtxA.m00 * pMtxB.m00 + pMtxA.m10 * pMtxB.m01;
      m01 = pMtxA.m01 * pMtxB.m00 + pMtxA.m11 * pMtxB.m01;
      m10 = pMtxA.m00 * pMtxB.m10 + pMtxA.m10 * pMtxB.m11;
      m11 = pMtxA.m01 * pMtxB.m10 + pMtxA.m11 * pMtxB.m11;
      m20 = pMtxB.m20 * pMtxA.m00 + pMtxB.m21 * pMtxA.m10 + pMtxA.m20;
      m21 = pMtxB.m20 * pMtxA.m01 + pMtxB.m21 * pMtxA.m11 + pMtxA.m21;
    }

  };

  public class CXForm2D
  {
    public const int NumTempInstances = 16;
    public static int s_iCurrentTempInstance;
    public static CXForm2D[] s_aTempInstances;

    public float m_fXScale;
    public float m_fYScale;
    public float m_fRot;
    public float m_fX;    
    public float m_fY;    
    public float m_fZ;    

    public SMatrix2D m_mtxLocal;
    public SMatrix2D m_mtxWorld;
    public float m_fWorldZ;

    public static void Initialize()
    {
      s_iCurrentTempInstance = 0;
      s_aTempInstances = new CXForm2D[NumTempInstances];
      for( int i=0 ; i<NumTempInstances ; i++ )
      {
        s_aTempInstances[i] = new CXForm2D();
      }
    }

    /// <summary>
    /// The index moves before the read, so the first call after Initialize returns slot 1 and slot
    /// 0 follows the wrap. Each instance is handed out again sixteen calls later. Initialize must
    /// run first, or the array is null.
    /// </summary>
    public static CXForm2D GetTempInstance()
    {
      s_iCurrentTempInstance++;
      if( s_iCurrentTempInstance >= NumTempInstances )
        s_iCurrentTempInstance = 0;
      return s_aTempInstances[s_iCurrentTempInstance];
    }

    /// <summary>
    /// Both matrices start as all-zero structs, so IsEmpty is true until Set or UpdateMatrices
    /// runs.
    /// </summary>
    public CXForm2D()
    {
      m_fRot = m_fX = m_fY = m_fZ = 0.0f;
      m_fXScale = m_fYScale = 1.0f;

    }

    public void Set(float fRotDegs , float fXScale , float fYScale , float fX , float fY , float fZ = 0.0f , CXForm2D pParent = null )
    {
      m_fXScale = fXScale;
      m_fYScale = fYScale;
      m_fX = fX;
      m_fY = fY;
      m_fZ = fZ;
      m_fRot = fRotDegs;

      UpdateMatrices( pParent );
    }

    public void UpdateMatrices( CXForm2D pParent )
    {
      m_mtxLocal.Set( m_fRot, m_fXScale, m_fYScale, m_fX, m_fY );

      if( pParent != null )
      {
        m_mtxWorld.Concatenate( ref pParent.m_mtxWorld, ref m_mtxLocal );
        // Depth accumulates down the hierarchy.
        m_fWorldZ = pParent.m_fWorldZ + m_fZ;
      }
      else
      {
        m_mtxWorld = m_mtxLocal;
        m_fWorldZ = m_fZ;
      }
    }

    public SVector2D Transform( SVector2D vPos )
    {
      return m_mtxWorld.PreTransform( vPos );
    }

    public CXForm2D Clone()
    {
      CXForm2D xClone = new CXForm2D();
      xClone.m_fXScale = m_fXScale;
      xClone.m_fYScale = m_fYScale;
      xClone.m_fRot = m_fRot;
      xClone.m_fX = m_fX;
      xClone.m_fY = m_fY;
      xClone.m_fZ = m_fZ;
      xClone.m_mtxLocal = m_mtxLocal;
      xClone.m_mtxWorld = m_mtxWorld;
      xClone.m_fWorldZ = m_fWorldZ;

      return xClone;
    }

    public void CopyFrom( CXForm2D src )
    {
      m_fXScale = src.m_fXScale;
      m_fYScale = src.m_fYScale;
      m_fRot = src.m_fRot;
      m_fX = src.m_fX;
      m_fY = src.m_fY;
      m_fZ = src.m_fZ;
      m_mtxLocal = src.m_mtxLocal;
      m_mtxWorld = src.m_mtxWorld;
      m_fWorldZ = src.m_fWorldZ;
    }

  };
}
