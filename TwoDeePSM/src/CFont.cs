using System.Collections.Generic;
using Sce.PlayStation.Core.Graphics;

namespace TwoDeePSM
{
	public partial class CFont : CAsset
	{
		//	Constants
		public const int MAX_PAGES = 4;
		public const int MAX_FONT_LAYERS = 2;

		/// <summary>
		/// One slot for every UTF-16 code unit, so any char can index m_aChars without a bounds
		/// check.
		/// </summary>
		public const int MAX_CHAR_COUNT = 65536;

		//	Internal data for characters
		private int m_iNumLayers;						// Number of font layers
		private int m_iNumPages;						// Number of textures

		private bool m_bIsValid;						// Is this asset loaded correctly?

		private float m_fHeight;						// Height of a regular glyph

		private CTexture[] m_apTextures;				// Texture for each page
		private CMaterial[,] m_aMaterials;				// Materials to render this font.
		private CMaterial[,] m_aStencilMaterials;		// Materials to render this font with stencilling.

		private SFontChar[] m_aChars;					// Per Character data
		private SFontKernPair[] m_pKernPairs;			// Per Kern Pair data

		private bool m_bTwoPassOutlined;				// Is this font two pass outlined?
		private bool m_bTwoTextureOutlined;				// Is this font two textured outlined?
		private bool m_bStenciled;						// Should we render this font with stencils?

		//	List of characters to draw, sorted by Font Page
		private List<SFontRenderChar>[] renderLists;

		public bool IsValid()
		{
			return m_bIsValid;
		}

		public void SetStencil(bool bEnable)
		{
			m_bStenciled = bEnable;
		}

		public CFont (EAssetGroup eGroup, string szName, float fSpacingAdjust)
			: base(eGroup, szName)
		{
			//	Initialise our data
			m_bIsValid			= false;
			m_iNumLayers		= 0;
			m_fHeight	 		= 10.0f;
			m_pKernPairs		= null;

			m_apTextures		= new CTexture[MAX_PAGES];

			m_aMaterials		= new CMaterial[MAX_FONT_LAYERS, MAX_PAGES];
			m_aStencilMaterials	= new CMaterial[MAX_FONT_LAYERS, MAX_PAGES];


			// Allocate Character Data
			m_aChars = new SFontChar[MAX_CHAR_COUNT];

			m_bTwoPassOutlined		= false;
			m_bTwoTextureOutlined	= false;

			// Clear textures
			int ii;
			// 128 is used only if the font has no pages. Otherwise the size of the last loaded
			// page is used for every page's UV maths.
			float fTexWidth		= 128.0f;
			float fTexHeight	= 128.0f;

			for (ii=0; ii < MAX_PAGES; ++ii)
			{
				m_apTextures[ii] = null;
			}

			for (ii=0; ii < MAX_CHAR_COUNT; ++ii)
			{				
				m_aChars[ii].afU		= new float[2];
				m_aChars[ii].afV		= new float[2];
				m_aChars[ii].bExists	= false;
			}

			FontData Data = FontData.Import("Application\\Content\\" + szName);
			if ( Data != null)
			{
				m_fHeight = Data.fHeight;
				// Load Textures (if they exist).

				for ( ii = 0 ; ii < Data.pages.Length; ++ii ) {
					// We put the texture name together and then get the page to load. If this texture fails,
					//	we, clearly, do not have a valid font.
					string retPath = "";
					CFile.GetPath(ref retPath, ref szName);
				string pageName = retPath + "\\" + Data.pages[ii];

					m_apTextures[ii] = CTexture.LoadTexture( eGroup, pageName, true );
				
					m_aMaterials[0, ii] = new CMaterial();
					m_aMaterials[0, ii].m_Texture = m_apTextures[ii];
					m_aMaterials[0, ii].m_eBlendMode = EBlendMode.Standard;

					m_aMaterials[0, ii].m_bUWrap = false;
					m_aMaterials[0, ii].m_bVWrap = false;

				// A negative mip bias picks sharper mip levels so small text stays crisp. SDPhone
				// devices get a milder value.
				m_aMaterials[0, ii].m_fMipBias = -0.65f;

				if (CBase.GetDeviceType() == EDeviceType.SDPhone)
				{
					m_aMaterials[0, ii].m_fMipBias = -0.25f;
				}				
					
                    fTexWidth = (float)m_apTextures[ii].GetWidth();
                    fTexHeight = (float)m_apTextures[ii].GetHeight();
					// There is a font layer (per texture).
					++m_iNumLayers;
				} // for ( ii = 0 ; ii < Data.pages.Length; ++ii )

				m_iNumPages = Data.pages.Length;

				//	Fix up aliasing bits of the material1
				for(ii=0;ii<m_iNumPages;ii++)
				{
					// Layer 1 starts as a copy of layer 0. The stencil copies differ only in using
					// stencil testing.
					m_aMaterials[1,ii]=m_aMaterials[0,ii].Clone();
					m_aStencilMaterials[0, ii] = m_aMaterials[0, ii].Clone();
					m_aStencilMaterials[1, ii] = m_aMaterials[1, ii].Clone();
		
					m_aStencilMaterials[0, ii].m_eStencilMode = EStencilMode.Test;
					m_aStencilMaterials[1, ii].m_eStencilMode = EStencilMode.Test;				
				}

				//This is the new handler for multiple pages!
				renderLists = new List<SFontRenderChar>[m_iNumPages];
				for(ii=0;ii<m_iNumPages;ii++)
				{
					renderLists[ii] = new List<SFontRenderChar>();
				}

				// Calculate multipliers for character sheet invariant changes. We used to use integers for 
				//	our character data, but the new scaling methods require us to use floats, hence we need
				//	to calculate some system-specific data beforehand, to coerce the raw font assets into
				//	a form that will work for our scaling system, with different textures scaled vs
				//	non-scaled sizes.
				float fMult0 = 1.0f/ fTexWidth;
				float fMult1 = 1.0f/ fTexHeight;

				//	Now fill in the data 
				for ( ii = 0 ; ii < Data.chars.Length; ++ii ) {
					int iChar		= Data.chars[ii].id;
					float fSrcX		= Data.chars[ii].fX;
					float fSrcY		= Data.chars[ii].fY;
					
					m_aChars[iChar].fWidth		= Data.chars[ii].fWidth;
					m_aChars[iChar].fHeight		= Data.chars[ii].fHeight;
					m_aChars[iChar].fXOfs		= Data.chars[ii].fXOfs;
					m_aChars[iChar].fYOfs		= Data.chars[ii].fYOfs;
					// fSpacingAdjust is added to every glyph's advance, which widens or tightens
					// all spacing evenly.
					m_aChars[iChar].fXAdvance	= Data.chars[ii].fXAdvance + fSpacingAdjust;
					m_aChars[iChar].iPage	= Data.chars[ii].iPage;
					
					m_aChars[iChar].afU[0] = fSrcX * fMult0;
					m_aChars[iChar].afU[1] = m_aChars[iChar].afU[0]+ m_aChars[iChar].fWidth * fMult0;
					m_aChars[iChar].afV[0] = fSrcY * fMult1;
					m_aChars[iChar].afV[1] = m_aChars[iChar].afV[0]+ m_aChars[iChar].fHeight * fMult1;
					m_aChars[iChar].bExists = true;
					
					m_aChars[iChar].iFirstKernPair	= 0;
					m_aChars[iChar].iNumKernPairs	= 0;
				}

				// Setup kern pairs.
				if ( Data.kernings != null ) {
					m_pKernPairs = new SFontKernPair[Data.kernings.Length];
					for (int i = 0; i < Data.kernings.Length; i++) {
						int first		= Data.kernings[i].iFirst;
						int second		= Data.kernings[i].iSecond;
						float amount	= Data.kernings[i].fKern;
						
						m_pKernPairs[i].iNextChar	= second;
						m_pKernPairs[i].fKern		= amount;
						
						// This assumes kerning pairs arrive grouped by first char, because only
						// the first index and a count are kept per char.
						if ( m_aChars[first].iNumKernPairs++ == 0 ) {
							m_aChars[first].iFirstKernPair = i;
						}
					} // for (int i = 0; i < Data.kernings.Length ; ++i)
				}
			} else {
				return;
			}
			
			m_bIsValid = true;
		}

		private void SplitStringForRender(string strString)
		{		
			//	Clear render lists
			for ( int ii = 0 ; ii < m_iNumPages; ++ii )
			{
				renderLists[ii].Clear();
			}

			//	Build list of characters
			for(int i=0; i<strString.Length; i++)
			{
				SFontRenderChar rc;
				rc.index = i;
				rc.c = strString[i];

				SFontChar ch;
				// Chars missing from the font are drawn on the space glyph's page.
				if (m_aChars[(uint)rc.c].bExists)
				    ch = m_aChars[(uint)rc.c];
				else
				    ch = m_aChars[(uint)' '];
				
				int page=ch.iPage;				
				renderLists[page].Add( rc );
			}
		}

		private void SplitStringForRender(NTStringBuilder strbString)
		{
			//	Clear render lists
			for ( int ii = 0 ; ii < m_iNumPages; ++ii )
			{
				renderLists[ii].Clear();
			}

			//	Build list of characters
			for(int i=0; i<strbString.Length(); i++)
			{
				SFontRenderChar rc;
				rc.index = i;
				rc.c = strbString.GetChar(i);

				SFontChar ch;
				if (m_aChars[(uint)rc.c].bExists)
				    ch = m_aChars[(uint)rc.c];
				else
				    ch = m_aChars[(uint)' '];
				
				int page=ch.iPage;				
				renderLists[page].Add( rc );
			}
		}

		private float GetPosition(float pos, NTStringBuilder strbString, float fScale, int index) 
		{
			char prev = ' ';
			float dest = pos;

			for(int i=0; i<strbString.Length(); i++)
			{
					// Unlike SplitStringForRender, this does not fall back to the space glyph, so
					// a missing char adds an advance of 0.
					SFontChar ch = m_aChars[(int)strbString.GetChar(i)];

				if ( i > 0 )
				{
					dest += fScale * GetKerning( prev, strbString.GetChar(i) );
				}

				// Kerning into the index char is added before stopping, so the result is the pen x
				// where that char starts.
				if ( i == index ) {
					break;
				}

				dest += fScale * ch.fXAdvance;
				prev = strbString.GetChar(i);
			}

			return dest;
		}

		private float GetPosition(float pos, string strString, float fScale, int index) 
		{
			char prev = ' ';
			float dest = pos;

			for(int i=0; i<strString.Length; i++)
			{
				SFontChar ch = m_aChars[(int)strString[i]];
				if ( i > 0 ) {
					dest += fScale * GetKerning( prev, strString[i] );
				}

				if ( i == index ) {
					break;
				}

				dest += fScale * ch.fXAdvance;
				prev = strString[i];
			}

			return dest;
		}

		//	Cleanup
		public override void Dispose()
		{
			if ( m_pKernPairs != null )
			{
                m_pKernPairs = null;

                m_pKernPairs = null;
			}
		}

		public void SetTwoPassOutlined(bool bEnable)
		{
			m_bTwoPassOutlined = bEnable;
		}

		public float GetStringLength(string szString, float fSize)
		{
			float fWidth = 0;

			SFontChar ch;

			char prev = ' ';
			int len=szString.Length,i;
			for (i = 0; i < len; i++)
			{
				char c=szString[i];
				if (m_aChars[(uint)c].bExists)
				    ch = m_aChars[(uint)c];
				else
				    ch = m_aChars[(uint)' '];

				if ( i > 0 ) {
					fWidth += GetKerning( prev, c );
				}
				fWidth += ch.fXAdvance;
				prev = c;
			}

			// Glyph metrics are in font units, so the result is scaled by fSize over the font
			// height. For example, a width of 100 at fSize 20 with height 10 gives 200.
			return fWidth * (fSize/m_fHeight);
		}

		public float GetStringLength(NTStringBuilder strbString, float fSize)
		{
			float fWidth = 0;

			SFontChar ch;

			char prev = ' ';
			int len = strbString.Length(), i;
			for (i=0; i < len; i++) 
			{
				char c = strbString.GetChar(i);
				if (m_aChars[(uint)c].bExists)
				    ch = m_aChars[(uint)c];
				else
				    ch = m_aChars[(uint)' '];

				if ( i > 0 ) {
					fWidth += GetKerning( prev, c );
				}
				fWidth += ch.fXAdvance;
				prev = c;
			}

			return fWidth * (fSize/m_fHeight);
		}

		public void RenderString(string szString, float fX, float fY, float fSize, int eAlign, ref SVector vCol, float fDepth = float.MaxValue)
		{	
			// The shadow colour is black with the text's alpha.
			SVector vShadow = new SVector(0.0f, 0.0f, 0.0f, vCol.fW);
			CRenderBuffer pRenderer = CRender.Get2DRenderBuffer();
			CXForm2D pTransform = CRender.Get2DXForm();

			RenderStringEx(ref pRenderer, ref pTransform, null, szString, fX, fY, fSize, eAlign, ref vCol, ref vShadow, fDepth);
		}

		public void RenderString(NTStringBuilder strbString, float fX, float fY, float fSize, int eAlign, ref SVector vCol, float fDepth = float.MaxValue)
		{	
			SVector vShadow = new SVector(0.0f, 0.0f, 0.0f, vCol.fW);
			CRenderBuffer pRenderer = CRender.Get2DRenderBuffer();
			CXForm2D pTransform = CRender.Get2DXForm();

			RenderStringEx(ref pRenderer, ref pTransform, strbString, null, fX, fY, fSize, eAlign, ref vCol, ref vShadow, fDepth);
		}

		/// <summary>
		/// Draws sb if given, else s. Each page is one batch per layer; a two pass outlined font
		/// first draws layer 1 in vShadow, nudged down and right. fDepth orders batches only, and
		/// float.MaxValue means no explicit depth (0). Glyphs lie at z 0 either way.
		/// </summary>
		public void RenderStringEx(ref CRenderBuffer pRenderer, ref CXForm2D pXForm, NTStringBuilder strb, string sz, float fX, float fY, float fSize, int eAlign, ref SVector vCol, ref SVector vShadow, float fDepth)
		{
			float fScale = fSize / m_fHeight;
			float fLen;
			if (strb != null)
			{
				SplitStringForRender(strb);
				fLen = GetStringLength(strb, fSize);
			}
			else
			{
				SplitStringForRender(sz);
				fLen = GetStringLength(sz, fSize);
			}

			if ((eAlign & (int)ETextAlign.Centre) != 0) fX -= fLen * 0.5f;
			else if ((eAlign & (int)ETextAlign.Right) != 0) fX -= fLen;
			if ((eAlign & (int)ETextAlign.Middle) != 0) fY -= fSize * 0.5f;
			else if ((eAlign & (int)ETextAlign.Bottom) != 0) fY -= fSize;

			if (fDepth == float.MaxValue) fDepth = 0.0f;
			CMaterial[,] aMaterials = m_bStenciled ? m_aStencilMaterials : m_aMaterials;

			for (int iLayer = m_bTwoPassOutlined ? 1 : 0; iLayer >= 0; --iLayer)
			{
				uint uCol = (iLayer == 1) ? vShadow.ToARGB() : vCol.ToARGB();
				float fOfs = (iLayer == 1) ? fSize * 0.05f : 0.0f;

				for (int iPage = 0; iPage < m_iNumPages; ++iPage)
				{
					List<SFontRenderChar> list = renderLists[iPage];
					if (list.Count == 0 || pRenderer.BeginBatch(aMaterials[iLayer, iPage], EPrimitiveType.QuadList, fDepth, list.Count * 6) == -1)
					{
						continue;
					}
					foreach (SFontRenderChar rc in list)
					{
						SFontChar ch = m_aChars[(uint)rc.c].bExists ? m_aChars[(uint)rc.c] : m_aChars[(uint)' '];
						float fX0 = fOfs + ((strb != null) ? GetPosition(fX, strb, fScale, rc.index) : GetPosition(fX, sz, fScale, rc.index)) + ch.fXOfs * fScale;
						float fY0 = fOfs + fY + ch.fYOfs * fScale;
						float fX1 = fX0 + ch.fWidth * fScale;
						float fY1 = fY0 + ch.fHeight * fScale;
						// Corners 0,1,3 then 0,3,2 as the engine's quad lists: top-left, top-right,
						// bottom-right, top-left, bottom-right, bottom-left.
						RenderVertex(pRenderer, pXForm, fX0, fY0, ch.afU[0], ch.afV[0], uCol);
						RenderVertex(pRenderer, pXForm, fX1, fY0, ch.afU[1], ch.afV[0], uCol);
						RenderVertex(pRenderer, pXForm, fX1, fY1, ch.afU[1], ch.afV[1], uCol);
						RenderVertex(pRenderer, pXForm, fX0, fY0, ch.afU[0], ch.afV[0], uCol);
						RenderVertex(pRenderer, pXForm, fX1, fY1, ch.afU[1], ch.afV[1], uCol);
						RenderVertex(pRenderer, pXForm, fX0, fY1, ch.afU[0], ch.afV[1], uCol);
					}
					pRenderer.EndBatch();
				}
			}
		}

		private static void RenderVertex(CRenderBuffer pRenderer, CXForm2D pXForm, float fX, float fY, float fU, float fV, uint uCol)
		{
			if (pXForm != null)
			{
				pRenderer.SetVertexTransformed(ref pXForm.m_mtxWorld, fX, fY, 0.0f, fU, fV, uCol);
			}
			else
			{
				pRenderer.SetVertex(fX, fY, 0.0f, fU, fV, uCol);
			}
		}

		public float GetKerning(char c0, char c1)
		{
			SFontChar pChar = m_aChars[(int)c0];

			// This 'if' test is a slightly dodgy way of checking we have valid chars - but it'll work for unsigned font types like CHAR, BYTE and uint.
			if (m_aChars[(int)c0].bExists && m_aChars[(int)c1].bExists)
			{
				for (int i = 0; i < pChar.iNumKernPairs; ++i)
				{
					int iIndex = pChar.iFirstKernPair + i;
					if ( m_pKernPairs[iIndex].iNextChar == c1 )
					{
						return m_pKernPairs[iIndex].fKern;
					}
				}
			}
			return 0.0f;
		}

		//	Static methods
		public static CFont LoadFont( EAssetGroup eGroup, string szName, float fSpacingAdjust) 
		{
			// See if we already have an equivilent element
			CFont pRes = (CFont)CAssetManager.FindAsset( eGroup, szName );
			if ( pRes != null ) {
				// We've found our element!
				pRes.AddRef();
				return pRes;
			}

			// Load in the resource
			pRes = new CFont( eGroup, szName, fSpacingAdjust );

			// Validate the element
			if ( pRes.IsValid() == true ) {
				// Add it to the manager and return it.
				CAssetManager.AddAsset( pRes );
			} else {
				// Returns null for a failed load, and the font is not added to the manager.
				pRes = null;
			}

			return pRes;
		}
	}
}
