/*
 * Turns pixel rectangles on a material's texture into quad corner positions and texture
 * coordinates for CRenderBuffer's sprite draws. CSpriteDef stores one frame as four corners,
 * CSpriteSet builds an array of them from frame descriptions, and CSpriteSheet describes a uniform
 * grid of cells.
 */
namespace TwoDeePSM
{
	public struct SSpriteFrame
	{
		public int iX;
		public int iY;
		public int iW;
		public int iH;
		public int iOX;
		public int iOY;

		public SSpriteFrame(int x, int y, int w, int h, int ox, int oy)
		{
			iX = x;
			iY = y;
			iW = w;
			iH = h;
			iOX = ox;
			iOY = oy;
		}
	}

	public class CSpriteDef
	{
		public CMaterial pMaterial;		// pointer to referenced material
		public float m_fW;					// sprite width
		public float m_fH;					// sprite height
		public float[] afX = new float[4];
		public float[] afY = new float[4];
		public float[] afU = new float[4];
		public float[] afV = new float[4];

		public CSpriteDef(CMaterial pMaterial, float fU0, float fV0, float fW, float fH, float fOX, float fOY)
		{
			Init(pMaterial, fU0, fV0, fW, fH, fOX, fOY);
		}

		public CSpriteDef()
		{
		}

		public void Init(CMaterial pMaterial, float fU0, float fV0, float fW, float fH, float fOX, float fOY)
		{
			this.pMaterial = pMaterial;
			m_fW = fW;
			m_fH = fH;

			// Without a texture, coordinates are normalised as if the texture were 32 by 32.
			float fTexW = 32.0f;
			float fTexH = 32.0f;
			if (pMaterial.m_Texture != null)
			{
				fTexW = (float)pMaterial.m_Texture.GetWidth();
				fTexH = (float)pMaterial.m_Texture.GetHeight();
			}

			afU[2] = afU[0] = fU0 / fTexW;
			afU[3] = afU[1] = (fU0 + fW) / fTexW;
			// V is stored flipped. With fV0 16, fH 16 and a texture height of 64, corners 0 and 1
			// get 0.75 and corners 2 and 3 get 0.5.
			afV[1] = afV[0] = 1.0f - (fV0 / fTexH);
			afV[3] = afV[2] = 1.0f - ((fV0 + fH) / fTexH);

			// Positions are pixel offsets from the origin (fOX, fOY), in the same corner order as
			// the CRenderBuffer corner tables.
			afX[2] = afX[0] = fU0 - fOX;
			afX[3] = afX[1] = fU0 + fW - fOX;
			afY[1] = afY[0] = fV0 - fOY;
			afY[3] = afY[2] = fV0 + fH - fOY;
		}

		public void Init(CMaterial pMaterial, SSpriteFrame pDef)
		{
			// Passing iX+iOX as the origin makes afX[0] = iX - (iX+iOX) = -iOX, so the frame
			// offset is relative to its own top-left corner.
			Init(pMaterial, pDef.iX, pDef.iY, pDef.iW, pDef.iH, pDef.iX + pDef.iOX, pDef.iY + pDef.iOY);
		}
	}

	public class CSpriteSet
	{
		protected CSpriteDef[] m_paSprites;
		public CMaterial m_Material;		// pointer to referenced material

		public CSpriteSet()
		{
			m_paSprites = null;
		}

		public void Init(CMaterial pMaterial, SSpriteFrame[] paFrames, int iCount)
		{
			m_Material = pMaterial;
			m_paSprites = new CSpriteDef[iCount];

			for (int i = 0; i < iCount; i++)
			{
				m_paSprites[i] = new CSpriteDef();
				m_paSprites[i].Init(pMaterial, paFrames[i]);
			}
		}

		public CSpriteDef Get(int iSprite)
		{
			return m_paSprites[iSprite];
		}
	}

	public class CSpriteSheet
	{
		public CMaterial pMtl;	// pointer to referenced material !externally kept alive!
		public int iXCount;		// number of frames along x of the texture
		public float fUW;		// UV width
		public float fVH;		// uV height

		public void Init(CMaterial pMaterial, int iCount, int iW, int iH, int iOX = -1, int iOY = -1)
		{
			pMtl = pMaterial;

			float fTexW = pMaterial.m_Texture.GetWidth();
			float fTexH = pMaterial.m_Texture.GetHeight();

			// Cell size as a fraction of the texture. A 32-pixel cell on a 256-wide texture gives
			// fUW 0.125 and iXCount 8.
			fUW = 1.0f / fTexW * iW;
			fVH = 1.0f / fTexH * iH;
			// A negative offset selects the cell's centre, using integer division.
			if (iOX < 0)
			{
				iOX = iW / 2;
			}
			if (iOY < 0)
			{
				iOY = iH / 2;
			}
			// Only the minimum and maximum extents are stored. DrawSprite picks between them per
			// corner.
			afX[0] = -iOX;
			afY[0] = -iOY;
			afX[1] = iW - iOX;
			afY[1] = iH - iOY;

			iXCount = pMaterial.m_Texture.GetWidth() / iW;
		}

		public float[] afX = new float[2];
		public float[] afY = new float[2];
	}
}
