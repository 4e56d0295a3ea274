/*
 * Collects 2D draw calls into one CPU vertex array, grouping consecutive vertices into batches
 * keyed by material, primitive type and depth, and then draws them. The depth of each batch picks
 * a bucket, and EndScene sorts every bucket with CBatchComparer. Render uploads the vertices once
 * and issues one draw per batch, going through the buckets in index order. Each frame must call
 * BeginScene, then any draw calls, then EndScene, then Render. Every draw helper wraps its
 * vertices in a BeginBatch/EndBatch pair. When a new batch matches the previous one, it reopens
 * that batch and extends it instead of taking a new one.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace TwoDeePSM
{
	public class CRenderBuffer
	{
		protected float m_fZMin;
		protected float m_fZMax;
		protected int m_iNumBuckets;
		protected int m_iMaxVerts;
		protected int m_iMaxBatches;
		protected SVertex[] m_pVertices;
		/// <summary>
		/// Next free slot in m_pVertices during a scene. m_iNumVerts is the snapshot EndScene takes
		/// of it for Render to upload.
		/// </summary>
		protected int m_iCurrentVtx;
		protected int m_iNumVerts;

		/// <summary>
		/// Indexed [bucket][n]. Only the first m_aiSceneBucketBatchCount[bucket] entries of each
		/// inner array belong to the current scene.
		/// </summary>
		protected SRenderBufferBatch[][] m_apSceneBuckets;
		protected int[] m_aiSceneBucketBatchCount;
		/// <summary>
		/// Preallocated batch objects reused every scene. m_iNextBatch is the index of the next one
		/// BeginBatch will hand out.
		/// </summary>
		protected SRenderBufferBatch[] m_pBatchPool;
		protected SRenderBufferBatch m_pCurrentBatch;

		/// <summary>
		/// After OptimizeBatches, these bucket arrays refer to the same inner arrays as
		/// m_apSceneBuckets, and Render reads them through these fields.
		/// </summary>
		protected SRenderBufferBatch[] m_pOptiBatchPool;
		protected SRenderBufferBatch[][] m_apOptiSceneBuckets;
		protected int[] m_aiOptiSceneBucketBatchCount;

		protected int m_iDoubleBuffer;
		protected VertexBuffer[] m_apVertexBuffers;

		protected int m_iNextBatch;
		/// <summary>
		/// Running depth offset added to each new batch. It only changes while batch-order
		/// preservation is on, and BeginScene resets it to zero.
		/// </summary>
		protected float m_fBatchZBias;

		/// <summary>
		/// A depth maps to bucket (m_fBucketStart - depth) * m_fBucketScale, so larger depths get
		/// lower bucket indices.
		/// </summary>
		protected float m_fBucketStart;
		protected float m_fBucketScale;

		protected CMaterial m_UntexturedMaterial;

		protected bool m_bPreserveBatchOrder;
		protected CBatchComparer m_batchComparer;

		// quad indices
		protected ushort[] m_pQuadIndices;

		/// <summary>
		/// Shared scratch corners that every quad draw overwrites before copying them into the
		/// vertex array.
		/// </summary>
		public SVertex[] s_aVerts = new SVertex[4];
		/// <summary>
		/// Corner i sits at (s_afCornerX[i], s_afCornerY[i]), so 0=(0,0), 1=(1,0), 2=(0,1) and
		/// 3=(1,1). The s_afIdx tables pick the matching min or max entry of a sprite sheet's
		/// two-element extents.
		/// </summary>
		private static float[] s_afCornerX = new float[4] { 0.0f, 1.0f, 0.0f, 1.0f };
		private static float[] s_afCornerY = new float[4] { 0.0f, 0.0f, 1.0f, 1.0f };
		private static int[] s_afIdxX = new int[4] { 0, 1, 0, 1 };
		private static int[] s_afIdxY = new int[4] { 0, 0, 1, 1 };

		private const float DEBUG_LINE_ZBIAS = -10.0f;
		private const int MAX_MASKS = 16;

		private const int kThickLineMaxPoint = 32;
		/// <summary>
		/// Scratch arrays for DrawThickLine, which is why it clamps its input to kThickLineMaxPoint
		/// points.
		/// </summary>
		private static SVector2D[] s_avThickLineNormals = new SVector2D[kThickLineMaxPoint];
		private static float[] s_afThickLineDistances = new float[kThickLineMaxPoint];

		public CRenderBuffer(int iMaxVerts, int iMaxBatches, float fZMin, float fZMax, int iNumBuckets)
		{
			GraphicsContext device = CRender.GetDevice();
			m_iMaxVerts = iMaxVerts;
			m_iMaxBatches = iMaxBatches;
			m_fZMin = fZMin;
			m_fZMax = fZMax;
			m_iNumBuckets = iNumBuckets;
			m_iCurrentVtx = 0;
			m_iNumVerts = 0;
			m_iNextBatch = 0;
			m_fBatchZBias = 0.0f;
			m_pCurrentBatch = null;

			m_fBucketStart = fZMax;
			// Buckets per unit of depth. With fZMin 0, fZMax 100 and 10 buckets the scale is 0.1,
			// so depth 100 maps to bucket 0 and depth 5 maps to (95 * 0.1) = bucket 9.
			m_fBucketScale = 1.0f / ((fZMax - fZMin) / (float)(iNumBuckets));

			m_iDoubleBuffer = 0;
			m_bPreserveBatchOrder = false;

			m_pVertices = new SVertex[iMaxVerts];

			m_apVertexBuffers = new VertexBuffer[2];
			for (int i = 0; i < 2; i++)
			{
				// The three streams hold position, texture coordinate and colour, matching the
				// three SetVertices calls in Render.
				m_apVertexBuffers[i] = new VertexBuffer(m_iMaxVerts, new VertexFormat[]
					{
						VertexFormat.Float3,
						VertexFormat.Float2,
						VertexFormat.Float4,
					});
			}

			CreateIndexData();

			// Batch objects are created once here, so BeginBatch never allocates during a frame.
			m_pBatchPool = new SRenderBufferBatch[iMaxBatches];
			m_pOptiBatchPool = new SRenderBufferBatch[iMaxBatches];

			for (int i = 0; i < iMaxBatches; i++)
			{
				m_pBatchPool[i] = new SRenderBufferBatch();
				m_pOptiBatchPool[i] = new SRenderBufferBatch();
			}

			m_apSceneBuckets = new SRenderBufferBatch[iNumBuckets][];
			m_aiSceneBucketBatchCount = new int[iNumBuckets];
			m_apOptiSceneBuckets = new SRenderBufferBatch[iNumBuckets][];
			m_aiOptiSceneBucketBatchCount = new int[iNumBuckets];

			for (int i = 0; i < iNumBuckets; i++)
			{
				// Each bucket can hold m_iMaxBatches entries, so all batches of a scene fit even
				// if they land in one bucket.
				m_apSceneBuckets[i] = new SRenderBufferBatch[m_iMaxBatches];
				m_aiSceneBucketBatchCount[i] = 0;
				m_apOptiSceneBuckets[i] = new SRenderBufferBatch[m_iMaxBatches];
				m_aiOptiSceneBucketBatchCount[i] = 0;
			}

			m_UntexturedMaterial = new CMaterial();
			m_UntexturedMaterial.m_Texture = CRender.GetDefaultTexture();
			m_UntexturedMaterial.m_eBlendMode = EBlendMode.Standard;

			m_batchComparer = new CBatchComparer();
		}

		~CRenderBuffer()
		{
		}

		private void CreateIndexData()
		{
			// quad indices
			int iMaxQuads = m_iMaxVerts / 4;
			ushort[] pQuadIndices = new ushort[iMaxQuads * 6 * 2];

			int i = 0;
			for (int q = 0; q < iMaxQuads; q++)
			{
				// Corners q*4 to q*4+3 form triangles (0,1,3) and (0,3,2), the same split the quad
				// draw methods use when they write six vertices.
				pQuadIndices[i++] = (ushort)(q * 4 + 0);
				pQuadIndices[i++] = (ushort)(q * 4 + 1);
				pQuadIndices[i++] = (ushort)(q * 4 + 3);
				pQuadIndices[i++] = (ushort)(q * 4 + 0);
				pQuadIndices[i++] = (ushort)(q * 4 + 3);
				pQuadIndices[i++] = (ushort)(q * 4 + 2);
			}
		}

		public void BeginScene()
		{
			// Rewinds vertex and batch allocation and empties the buckets, so vertices and batches
			// from the previous scene get overwritten.
			m_iCurrentVtx = 0;
			m_iNextBatch = 0;
			m_fBatchZBias = 0.0f;

			for (int i = 0; i < m_iNumBuckets; i++)
			{
				m_aiSceneBucketBatchCount[i] = 0;
			}
			m_iCurrentVtx = 0;
		}

		public void EndScene()
		{
			for (int i = 0; i < m_iNumBuckets; i++)
			{
				int iBatchCount = m_aiSceneBucketBatchCount[i];
				// Buckets with zero or one batch need no sorting.
				if (iBatchCount > 1)
				{
					System.Array.Sort<SRenderBufferBatch>(m_apSceneBuckets[i], 0, iBatchCount, m_batchComparer);
				}
			}

			m_iNumVerts = m_iCurrentVtx;

			// Runs after the sort so the buckets Render reads are already in order.
			OptimizeBatches();
		}

		public void Render()
		{
			SRenderBufferBatch[][] apScene = m_apOptiSceneBuckets;

			GraphicsContext device = CRender.GetDevice();

			// Set vertices
			if (m_iNumVerts > 0)
			{
				// 36 bytes per SVertex: a 12-byte position at offset 0, an 8-byte texture
				// coordinate at 12 and a 16-byte colour at 20.
				const int stride = 36;
				m_apVertexBuffers[m_iDoubleBuffer].SetVertices(0, m_pVertices, 0, stride);
				m_apVertexBuffers[m_iDoubleBuffer].SetVertices(1, m_pVertices, 12, stride);
				m_apVertexBuffers[m_iDoubleBuffer].SetVertices(2, m_pVertices, 20, stride);
			}
			device.SetVertexBuffer(0, m_apVertexBuffers[m_iDoubleBuffer]);

			for (int iBucket = 0; iBucket < m_iNumBuckets; iBucket++)
			{
				int iCount = m_aiOptiSceneBucketBatchCount[iBucket];

				for (int i = 0; i < iCount; i++)
				{
					SRenderBufferBatch pBatch = apScene[iBucket][i];
					if (pBatch.m_pMaterial != null)
					{
						pBatch.m_pMaterial.Set(0);
					}
					else
					{
						m_UntexturedMaterial.Set(0);
					}

					device.SetShaderProgram(CRender.s_SimpleShader);

					switch (pBatch.m_ePrimitiveType)
					{
						case EPrimitiveType.QuadList:
							int iNumVerts = pBatch.m_iNumVerts;

							device.DrawArrays(DrawMode.Triangles, pBatch.m_iFirstVert, 3, iNumVerts/3);
							break;

						case EPrimitiveType.TriStrip:
							device.DrawArrays(DrawMode.TriangleStrip, pBatch.m_iFirstVert, pBatch.m_iNumVerts);
							break;

						case EPrimitiveType.LineList:
							device.DrawArrays(DrawMode.Lines, pBatch.m_iFirstVert, pBatch.m_iNumVerts);
							break;

						default:
							break;
					}
				}

				// Clears the count once the bucket is drawn, so a second Render without a new
				// EndScene draws no batches.
				m_aiOptiSceneBucketBatchCount[iBucket] = 0;
			}

			device.SetVertexBuffer(0, null);
			device.SetTexture(0, null);
			device.SetTexture(1, null);
		}

		/// <summary>
		/// No bounds check: callers rely on BeginBatch having reserved room for the vertices they
		/// append.
		/// </summary>
		public void SetVertex(float fX, float fY, float fZ, float fU, float fV, uint uCol)
		{
			m_pVertices[m_iCurrentVtx].position = new Vector3(fX, fY, fZ);
			m_pVertices[m_iCurrentVtx].tex = new Vector2(fU, fV);
			m_pVertices[m_iCurrentVtx].SetCol(uCol);
			m_iCurrentVtx++;
		}

		public void SetVertex(ref SVertex vert)
		{
			m_pVertices[m_iCurrentVtx].position = vert.position;
			m_pVertices[m_iCurrentVtx].tex = vert.tex;
			m_pVertices[m_iCurrentVtx].color = vert.color;
			m_iCurrentVtx++;
		}

		public void SetVertexAtIndex(int index, float fX, float fY, float fZ, float fU, float fV, Vector4 col)
		{
			// Indices at or past m_iMaxVerts are silently ignored.
			if (index < m_iMaxVerts)
			{
				m_pVertices[index].position = new Vector3(fX, fY, fZ);
				m_pVertices[index].tex = new Vector2(fU, fV);
				m_pVertices[index].color = col;
			}
		}

		public void SetVertexAtIndex(int index, float fX, float fY, float fZ, float fU, float fV, uint uCol)
		{
			if (index < m_iMaxVerts)
			{
				m_pVertices[index].position = new Vector3(fX, fY, fZ);
				m_pVertices[index].tex = new Vector2(fU, fV);
				m_pVertices[index].SetCol(uCol);
			}
		}

		/// <summary>
		/// Applies the 2D affine matrix as x' = m00*x + m10*y + m20 and y' = m01*x + m11*y + m21,
		/// and keeps fZ as given.
		/// </summary>
		public void SetVertexTransformed(ref SMatrix2D mtx, float fX, float fY, float fZ, float fU, float fV, uint uCol)
		{
			m_pVertices[m_iCurrentVtx].position = new Vector3(mtx.m00 * fX + mtx.m10 * fY + mtx.m20, mtx.m01 * fX + mtx.m11 * fY + mtx.m21, fZ);
			m_pVertices[m_iCurrentVtx].tex = new Vector2(fU, fV);
			m_pVertices[m_iCurrentVtx].SetCol(uCol);
			m_iCurrentVtx++;
		}

		public void SetVertexTransformedAtIndex(int index, ref SMatrix2D mtx, float fX, float fY, float fZ, float fU, float fV, uint uCol)
		{
			if (index < m_iMaxVerts)
			{
				m_pVertices[index].position = new Vector3(mtx.m00 * fX + mtx.m10 * fY + mtx.m20, mtx.m01 * fX + mtx.m11 * fY + mtx.m21, fZ);
				m_pVertices[index].tex = new Vector2(fU, fV);
				m_pVertices[index].SetCol(uCol);
			}
		}

		public SVertex GetVertexAtIndex(int index)
		{
			return m_pVertices[index];
		}

		// Returns -1 if there isn't enough room to do another batch
		public int BeginBatch(CMaterial pMtl, EPrimitiveType ePrimType, float fDepth, int iNumVerts)
		{
			if (m_pCurrentBatch != null)
			{
				throw new System.Exception("Already in a batch!");
			}

			if (m_iCurrentVtx + iNumVerts < m_iMaxVerts)
			{
				bool bMakeNewBatch = true;
				// Merging needs the previous batch to be the most recently allocated one. Its
				// vertices then end exactly at m_iCurrentVtx, so new vertices continue it
				// contiguously.
				if (m_iNextBatch > 0)
				{
					SRenderBufferBatch pPrevBatch = m_pBatchPool[m_iNextBatch - 1];
					if ((pPrevBatch.m_pMaterial == pMtl) &&
					    (pPrevBatch.m_ePrimitiveType == ePrimType) &&
					    (pPrevBatch.m_fDepth > fDepth - 0.1f) && (pPrevBatch.m_fDepth < fDepth + 0.1f))
					{
						bMakeNewBatch = false;
					}
				}

				if (bMakeNewBatch)
				{
					if (m_bPreserveBatchOrder)
					{
						// Each new batch gets 0.001 less depth than the one before. Later batches
						// then map to the same or a higher bucket index, which Render draws later.
						m_fBatchZBias -= 0.001f;
					}

					fDepth += m_fBatchZBias;

					m_pCurrentBatch = m_pBatchPool[m_iNextBatch];
					m_pCurrentBatch.m_pMaterial = pMtl;
					m_pCurrentBatch.m_iFirstVert = m_iCurrentVtx;
					m_pCurrentBatch.m_iNumVerts = 0;
					m_pCurrentBatch.m_ePrimitiveType = ePrimType;
					m_pCurrentBatch.m_fDepth = fDepth;

					CRender.IncCounter(ERenderCount.Batches, 1);
				}
				else
				{
					// Steps back so EndBatch re-increments onto the same pool slot. The reopened
					// batch keeps its first vertex and bucket entry.
					m_iNextBatch--;
					m_pCurrentBatch = m_pBatchPool[m_iNextBatch];
				}
			}
			else
			{
				return -1;
			}

			return m_iCurrentVtx;
		}

		public void EndBatch()
		{
			// Attempt to add the batch
			if (m_pCurrentBatch == null)
			{
				throw new System.Exception("Not in a batch!");
			}

			// Counts every vertex since the batch's first one, including any added before a merge.
			int verts = m_iCurrentVtx - m_pCurrentBatch.m_iFirstVert;

			// Batches that end with no vertices are neither counted nor bucketed, and m_iNextBatch
			// does not advance, so their pool slot is reused.
			if (m_pCurrentBatch.m_iNumVerts + verts > 0 && m_iNextBatch < (m_iMaxBatches - 1))
			{
				// Adds only newly appended vertices. A merged batch going from 6 to 12 vertices
				// adds 6.
				CRender.IncCounter(ERenderCount.Verts, (verts - m_pCurrentBatch.m_iNumVerts));

				bool bFirst = (m_pCurrentBatch.m_iNumVerts == 0);
				m_pCurrentBatch.m_iNumVerts = verts;

				// Results below zero or past the last bucket are clamped into range.
				int iBucket = (int)((m_fBucketStart - m_pCurrentBatch.m_fDepth) * m_fBucketScale);
				if (iBucket < 0)
				{
					iBucket = 0;
				}
				if (iBucket >= m_iNumBuckets)
				{
					iBucket = m_iNumBuckets - 1;
				}

				// A reopened batch is already in its bucket. Adding it again would draw it twice.
				if (bFirst)
				{
					m_apSceneBuckets[iBucket][m_aiSceneBucketBatchCount[iBucket]++] = m_pCurrentBatch;
				}

				m_iNextBatch++;
			}

			m_pCurrentBatch = null;
		}

		protected void OptimizeBatches()
		{
			for (int i = 0; i < m_iNumBuckets; i++)
			{
				m_aiOptiSceneBucketBatchCount[i] = m_aiSceneBucketBatchCount[i];
				// Shares the inner arrays rather than copying entries, so the opti buckets see
				// exactly what EndScene sorted.
				m_apOptiSceneBuckets[i] = m_apSceneBuckets[i];
			}
		}

		public CMaterial GetUntexturedMaterial()
		{
			return m_UntexturedMaterial;
		}

		public void SetPreserveBatchOrder(bool bEnable)
		{
			m_bPreserveBatchOrder = bEnable;
		}

		public void SetMask(CMaterial pMaterial, float fX0 = 0.0f, float fY0 = 0.0f, float fW = 0.0f, float fH = 0.0f)
		{
		}

		public void DrawSprite(CXForm2D pXF, CSpriteDef pSpriteDef, uint uCol = 0xffffffff, float fZBias = 0.0f)
		{
			float fZ = pXF.m_fWorldZ;
			// Reserves six vertices: two triangles sharing the 0–3 diagonal.
			int iV0 = BeginBatch(pSpriteDef.pMaterial, EPrimitiveType.QuadList, fZ + fZBias, 6);

			if (iV0 != -1)
			{
				for (int i = 0; i < 4; i++)
				{
					float fDX = pSpriteDef.afX[i];
					float fDY = pSpriteDef.afY[i];

					float fX = fDX * pXF.m_mtxWorld.m00 + fDY * pXF.m_mtxWorld.m10 + pXF.m_mtxWorld.m20;
					float fY = fDX * pXF.m_mtxWorld.m01 + fDY * pXF.m_mtxWorld.m11 + pXF.m_mtxWorld.m21;

					// Init stored V as 1 - v/texH, so 1 - afV gives back v/texH.
					s_aVerts[i] = new SVertex(fX, fY, fZ, pSpriteDef.afU[i], 1.0f - pSpriteDef.afV[i], uCol);
				}

				SetVertex(ref s_aVerts[0]);
				SetVertex(ref s_aVerts[1]);
				SetVertex(ref s_aVerts[3]);
				SetVertex(ref s_aVerts[0]);
				SetVertex(ref s_aVerts[3]);
				SetVertex(ref s_aVerts[2]);
				EndBatch();
			}
		}

		public void DrawSprite(CXForm2D xf, CSpriteSheet spriteSheet, int iSpriteIdx, uint uCol = 0xffffffff, float fZBias = 0.0f)
		{
			float fZ = xf.m_fWorldZ;
			int iV0 = BeginBatch(spriteSheet.pMtl, EPrimitiveType.QuadList, fZ + fZBias, 6);
			// Sprite index to grid cell. With iXCount 4, index 6 is column 2, row 1. An iXCount of
			// zero makes these integer divisions throw.
			int u = iSpriteIdx % spriteSheet.iXCount;
			int v = iSpriteIdx / spriteSheet.iXCount;

			if (iV0 != -1)
			{
				for (int i = 0; i < 4; i++)
				{
					float fDX = spriteSheet.afX[s_afIdxX[i]];
					float fDY = spriteSheet.afY[s_afIdxY[i]];

					s_aVerts[i] = new SVertex(fDX * xf.m_mtxWorld.m00 + fDY * xf.m_mtxWorld.m10 + xf.m_mtxWorld.m20,
						fDX * xf.m_mtxWorld.m01 + fDY * xf.m_mtxWorld.m11 + xf.m_mtxWorld.m21,
						fZ,
						spriteSheet.fUW * (u + s_afCornerX[i]), spriteSheet.fVH * (v + s_afCornerY[i]),
						uCol);
				}

				SetVertex(ref s_aVerts[0]);
				SetVertex(ref s_aVerts[1]);
				SetVertex(ref s_aVerts[3]);
				SetVertex(ref s_aVerts[0]);
				SetVertex(ref s_aVerts[3]);
				SetVertex(ref s_aVerts[2]);

				EndBatch();
			}
		}

		public void DrawRect(CMaterial pMaterial, float fX, float fY, float fW, float fH, uint uCol = 0xffffffff, float fZBias = 0.0f)
		{
			// fZBias serves directly as the batch depth, while the vertices themselves get z 0.
			// Texture coordinates span the whole texture, 0 to 1.
			int iV0 = BeginBatch(pMaterial, EPrimitiveType.QuadList, fZBias, 6);

			if (iV0 != -1)
			{
				for (int i = 0; i < 4; i++)
				{
					float fPosX = fX + fW * s_afCornerX[i];
					float fPosY = fY + fH * s_afCornerY[i];
					s_aVerts[i] = new SVertex(fPosX, fPosY, 0.0f, s_afCornerX[i], s_afCornerY[i], uCol);
				}

				SetVertex(ref s_aVerts[0]);
				SetVertex(ref s_aVerts[1]);
				SetVertex(ref s_aVerts[3]);
				SetVertex(ref s_aVerts[0]);
				SetVertex(ref s_aVerts[3]);
				SetVertex(ref s_aVerts[2]);

				EndBatch();
			}
		}

		public void DrawSpriteRect(CSpriteDef pSpriteDef, float fX, float fY, float fW, float fH, uint uCol = 0xffffffff, float fZBias = 0.0f)
		{
			float fZ = 0.0f;
			int iV0 = BeginBatch(pSpriteDef.pMaterial, EPrimitiveType.QuadList, fZ + fZBias, 6);

			if (iV0 != -1)
			{
				for (int i = 0; i < 4; i++)
				{
					float fPosX = fX + fW * s_afCornerX[i];
					float fPosY = fY + fH * s_afCornerY[i];
					// Position comes from the rectangle and texture coordinates from the sprite
					// definition, so the sprite is stretched to fW by fH.
					s_aVerts[i] = new SVertex(fPosX, fPosY, fZ, pSpriteDef.afU[i], 1.0f - pSpriteDef.afV[i], uCol);
				}

				SetVertex(ref s_aVerts[0]);
				SetVertex(ref s_aVerts[1]);
				SetVertex(ref s_aVerts[3]);
				SetVertex(ref s_aVerts[0]);
				SetVertex(ref s_aVerts[3]);
				SetVertex(ref s_aVerts[2]);

				EndBatch();
			}
		}

		public void DrawCircle(CXForm2D pXF, float fR, uint uCol = 0xffffffff, int iSegs = 12, float fZBias = 0.0f, bool bRadiusLine = false)
		{
		}

		// Assumes that the material has no texture
		public void DrawLine(SVector2D vA, SVector2D vB, uint uCol, float fZBias = 0.0f)
		{
			float fZ = 0.0f;
			// Consecutive lines at the same depth merge into one LineList batch through
			// BeginBatch, so DrawAABB's four edges usually become one batch.
			int iV0 = BeginBatch(m_UntexturedMaterial, EPrimitiveType.LineList, fZ + fZBias, 2);

			if (iV0 != -1)
			{
				SetVertex(vA.fX, vA.fY, fZ, 0.0f, 0.0f, uCol);
				SetVertex(vB.fX, vB.fY, fZ, 0.0f, 0.0f, uCol);

				EndBatch();
			}
		}

		// Assumes that the material has no texture
		public void DrawAABB(SVector2D vMin, SVector2D vMax, uint uCol = 0xffffffff, float fZBias = 0.0f)
		{
			SVector2D BL = new SVector2D(vMin.fX, vMin.fY);
			SVector2D BR = new SVector2D(vMax.fX, vMin.fY);
			SVector2D TL = new SVector2D(vMin.fX, vMax.fY);
			SVector2D TR = new SVector2D(vMax.fX, vMax.fY);

			DrawLine(BL, BR, uCol, fZBias);
			DrawLine(BR, TR, uCol, fZBias);
			DrawLine(TR, TL, uCol, fZBias);
			DrawLine(TL, BL, uCol, fZBias);
		}

		public void DrawThickLine(CMaterial pMtl, SVector2D[] pvPoints, int iNumPoints, float fThickness,
			float fDepth, uint uCol, float fU0, float fU1, float fV0, float fV1)
		{
			// Extra points are dropped to fit the static scratch arrays.
			if (iNumPoints > kThickLineMaxPoint) iNumPoints = kThickLineMaxPoint;
			// Starting at a tiny positive value keeps the later division by the total length from
			// dividing by zero when all points coincide.
			float fDistFromStart = 0.0001f;
			s_afThickLineDistances[0] = fDistFromStart;

			int i;
			for (i = 0; i < iNumPoints - 1; i++)
			{
				SVector2D vA = pvPoints[i];
				SVector2D vB = pvPoints[i + 1];
				SVector2D vSeg = vB - vA;
				fDistFromStart += vSeg.Magnitude();

				s_afThickLineDistances[i + 1] = fDistFromStart;
			}

			float fThickNess2 = fThickness * 0.5f;

			for (i = 0; i < iNumPoints; i++)
			{
				// Endpoints use their one adjacent segment, and interior points use the direction
				// from the previous to the next point. The normal is that direction turned a
				// quarter turn and scaled to half the thickness.
				SVector2D vA = pvPoints[i > 0 ? i - 1 : 0];
				SVector2D vB = pvPoints[i < (iNumPoints - 1) ? i + 1 : i];
				SVector2D vSeg = vB - vA;
				vSeg.Normalize();

				s_avThickLineNormals[i].fX = vSeg.fY * fThickNess2;
				s_avThickLineNormals[i].fY = -vSeg.fX * (fThickNess2);
			}

			// Reserves 2 vertices per point plus one leading and one trailing duplicate.
			int iV0 = BeginBatch(pMtl, EPrimitiveType.TriStrip, fDepth, (iNumPoints * 2) + 2);

			if (iV0 != -1)
			{
				// Placeholder for the leading duplicate. Vertices are appended in order, so it is
				// filled in after the strip is written.
				SetVertex(0, 0, 0, 0, 0, 0);

				int iVert = iV0;

				for (i = 0; i < iNumPoints; i++)
				{
					float fV = CMath.Lerp(fV0, fV1, s_afThickLineDistances[i] / fDistFromStart);
					SVector2D vPos = pvPoints[i];
					SetVertex(vPos.fX - s_avThickLineNormals[i].fX, vPos.fY - s_avThickLineNormals[i].fY, 0f, fU0, fV, uCol);
					SetVertex(vPos.fX + s_avThickLineNormals[i].fX, vPos.fY + s_avThickLineNormals[i].fY, 0f, fU1, fV, uCol);
				}

				SVertex pLastVert = GetVertexAtIndex(m_iCurrentVtx - 1);
				// Repeating the last and first vertices makes degenerate triangles, so strips
				// merged into one TriStrip batch by BeginBatch don't join with visible triangles.
				SetVertex(ref pLastVert);

				SVertex pPrevVert = GetVertexAtIndex(iVert + 1);
				SetVertexAtIndex(iVert, pPrevVert.position.X, pPrevVert.position.Y, pPrevVert.position.Z,
					pPrevVert.tex.X, pPrevVert.tex.Y, pPrevVert.color);

				EndBatch();
			}
		}
	}
}
