/*
 * Ice is a set of static rectangles, each registering its bounds in a shared table that PointInIce
 * tests points against. Each one draws itself as a left cap, a run of middle tiles and a right
 * cap, all cut from one texture. The constructor derives the bounds and tile layout once from the
 * instance's scale; Render only culls and draws, and Update does nothing. Reset must run before
 * any ice is constructed, because it allocates the table the constructor writes into, and at most
 * 64 can be registered between resets.
 */
using TwoDeePSM;

namespace MiraFen
{
    class CIceEntity : CEntity
    {
        const int MaxIceEntities = 64;

        private float m_fWidth;
        private float m_fHeight;

        private float m_fX0;
        private float m_fX1;
        private float m_fCapWidth;

        private SVector2D m_vMin;
        private SVector2D m_vMax;

        private int m_iMiddleTiles;

        private CMaterial m_Mtl;

        static int s_iNumIceEntities;
        static CIceEntity[] s_aIceEntities;

        public static void Reset()
        {
            s_aIceEntities = new CIceEntity[MaxIceEntities];
            s_iNumIceEntities = 0;
        }

        /// <summary>
        /// The bounds are exclusive, so a point lying exactly on an edge is not in ice.
        /// </summary>
        public static bool PointInIce(SVector2D vPos)
        {
            for (int i = 0; i < s_iNumIceEntities; ++i)
            {
                SVector2D vMin = s_aIceEntities[i].GetMin();
                SVector2D vMax = s_aIceEntities[i].GetMax();

                bool b = vPos.fY > vMin.fY && vPos.fY < vMax.fY &&
                         vPos.fX > vMin.fX && vPos.fX < vMax.fX;

                if (b)
                    return true;
            }

            return false;
        }

        public CIceEntity( CEntityManager mgr, CEntityInstanceData inst ) : base(mgr,inst)
        {
            s_aIceEntities[s_iNumIceEntities++] = this;

            // The width is twice the X scale in tiles, and the bounds reach 32+10 above the
            // position and 5 below it.
            m_fWidth = inst.GetXForm().m_fXScale * CEntityManager.TILE_WIDTH * 2.0f;
            m_fHeight = 32.0f + 10.0f;

            m_vMin = m_vPos;
            m_vMax = m_vPos + new SVector2D(m_fWidth, m_fHeight);
            m_vMin.fY -= 5.0f;

            // Work out the tiles that we're going to need.
            int i = (int)(m_fWidth / CEntityManager.TILE_WIDTH);
            // Example with X scale 2: the width is 4 tiles, so i is 4 and two middle tiles are
            // drawn. The remaining 2 tiles become caps one tile wide each, and m_fX0 and m_fX1 sit
            // one tile either side of the centre. An X scale of 0.5 gives i of 1, which takes the
            // first branch: no middle tiles and two half-width caps meeting at the centre.
            if (i < 2)
            {
                m_iMiddleTiles = 0;
                m_fX1 = m_fX0 = (m_vMin.fX + m_vMax.fX) * 0.5f;
                m_fCapWidth = m_fWidth * 0.5f;
            }
            else
            {
                m_iMiddleTiles = i - 2;
                float middletiles = (float)m_iMiddleTiles;
                float capwidth = m_fWidth - CEntityManager.TILE_WIDTH * middletiles;
                float center = (m_vMin.fX + m_vMax.fX) * 0.5f;
                m_fX0 = center - CEntityManager.TILE_WIDTH * 0.5f * middletiles;
                m_fX1 = center + CEntityManager.TILE_WIDTH * 0.5f * middletiles;
                m_fCapWidth = capwidth * 0.5f;
            }

            m_Mtl = m_Manager.GetEntityMaterial(EEntityTexture.Ice);
        }

        public override bool Update(float fTimeStep)
        {
            return true;
        }

        /// <summary>
        /// Draws one axis-aligned quad. fX, fY, fW and fH place it in world space, and fU0 and fV0
        /// give its corner in texels, which are divided by the texture size to give 0 to 1
        /// coordinates. Here U and V hold positions, while X and Y hold texture coordinates.
        /// </summary>
        protected void DrawRect(float fX, float fY, float fU0, float fV0, float fW, float fH)
        {
            CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(1);

            float[] X = new float[2];
            float[] Y = new float[2];
            float[] U = new float[2];
            float[] V = new float[2];

            float w = m_Mtl.m_Texture.GetWidth();
            float h = m_Mtl.m_Texture.GetHeight();

            U[0] = fX;
            U[1] = fX + fW;
            V[0] = fY;
            V[1] = fY + fH;

            X[0] = fU0 / w;
            X[1] = (fU0 + fW) / w;
            Y[0] = fV0 / h;
            Y[1] = (fV0 + fH) / h;

            int iIdx = rb.BeginBatch(m_Mtl, EPrimitiveType.QuadList, 0.0f, 6);

            // When BeginBatch returns -1, nothing is drawn for this quad.
            if (iIdx != -1)
            {
                // Corner i takes the second X when bit 0 is set and the second Y when i is 2 or 3.
                // The six vertices below form the triangles 0,1,3 and 0,3,2 from the buffer's
                // shared scratch array.
                for (int i = 0; i < 4; ++i)
                {
                    int u = (i & 1);
                    int v = (i > 1) ? 1 : 0;

                    rb.s_aVerts[i] = new SVertex(U[u], V[v], 0.0f, X[u], Y[v], 0xffffffff);
                }

                rb.SetVertex(ref rb.s_aVerts[0]);
                rb.SetVertex(ref rb.s_aVerts[1]);
                rb.SetVertex(ref rb.s_aVerts[3]);
                rb.SetVertex(ref rb.s_aVerts[0]);
                rb.SetVertex(ref rb.s_aVerts[3]);
                rb.SetVertex(ref rb.s_aVerts[2]);

                rb.EndBatch();
            }
        }

        public override void Render()
        {
            SVector2D min = CRender.GetTwoDeeMin();
            SVector2D max = CRender.GetTwoDeeMax();

            bool bVis = m_vMin.fX < max.fX && m_vMax.fX > min.fX &&
                        m_vMin.fY < max.fY && m_vMax.fY > min.fY;

            if (bVis)
            {
                CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(1);

                // Each cap is drawn 6 wider than the half cap width, so the ice overhangs its
                // bounds by 6 on each side; with no middle tiles, the left cap runs from m_vMin.fX
                // - 6 to the centre. The left cap is cut so it ends at texel 70, where the middle
                // tiles start, and the right cap starts at texel 134. All pieces come from a
                // 32-texel row starting at texel 2.
                float x = m_fX0 - m_fCapWidth - 6.0f;
                float y = m_vMin.fY;

                float v = 2.0f;
                float w = m_fCapWidth + 6.0f;

                DrawRect(x, y, 70.0f - w, v, w, 32.0f);

                float z = x + w;

                for( int i=0; i<m_iMiddleTiles; ++i )
                {
                    DrawRect(z, y, 70.0f, v, CEntityManager.TILE_WIDTH, 32.0f);
                    z += CEntityManager.TILE_WIDTH;
                }

                DrawRect(z, y, 64.0f + 70.0f, v, w, 32.0f);
            }
        }

        public SVector2D GetMin()
        {
            return m_vMin;
        }

        public SVector2D GetMax()
        {
            return m_vMax;
        }
    }
}
