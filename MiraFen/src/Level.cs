/*
 * Loads a level's scene file and owns the tile map and backdrop, passing itself to both so they
 * can reach the game and the scene. Render draws only the tile map and RenderBackdrop draws only
 * the backdrop, so the caller decides the draw order. Scene entity records are handed out as
 * CEntityInstanceData copies, each with a transform built from the record's rotation, scale and
 * position. CTileDef precomputes tile-sheet quads for one tile index and draws the outer one as
 * two triangles.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{
    public class CLevel
    {
        private CGame m_Game;

        private SceneData m_SceneData;

        private CBackdrop m_Backdrop;

        private CTileMap m_TileMap;


        /// <summary>
        /// The scene is read from Application\Content\&lt;name&gt;.2ds. For example, a name of
        /// Levels\L01 loads Application\Content\Levels\L01.2ds.
        /// </summary>
        public CLevel(CGame parent, string szLevelFile)
        {
            m_Game = parent;

            // The file name comes with its levels folder but without extension; the rest is added here.
            m_SceneData = SceneData.Import("Application\\Content\\" + szLevelFile + ".2ds");

            m_TileMap = new CTileMap(this);

            m_Backdrop = new CBackdrop(this);
        }

        /// <summary>
        /// Disposes the tile map and backdrop, then clears every reference. No method may be called
        /// afterward, including a second Dispose, because the fields are null.
        /// </summary>
        public void Dispose()
        {
            m_TileMap.Dispose();
            m_TileMap = null;

            m_Backdrop.Dispose();
            m_Backdrop = null;

            m_SceneData = null;
            m_Game = null;
        }

        public void Update(float fTimeStep)
        {
        }

        public void Render()
        {
            m_TileMap.Render();
        }

        public void RenderBackdrop()
        {
            m_Backdrop.Render();
        }

        public CTileMap GetTileMap()
        {
            return m_TileMap;
        }

        public SceneData GetSceneData()
        {
            return m_SceneData;
        }

        public CGame GetGame()
        {
            return m_Game;
        }

        public int GetNumEntities()
        {
            return m_SceneData.levelEntities.Length;
        }

        /// <summary>
        /// Builds a fresh wrapper from the scene record on each call. An index outside 0 to
        /// GetNumEntities() − 1 throws IndexOutOfRangeException.
        /// </summary>
        public CEntityInstanceData GetEntity(int iIdx)
        {
            CEntityInstanceData ent = new CEntityInstanceData(m_SceneData.levelEntities[iIdx]);
            return ent;
        }
    };

    /// <summary>
    /// An entity record with getters and a 2D transform, built by copying the fields of another
    /// SceneEntity.
    /// </summary>
    public class CEntityInstanceData : SceneEntity
    {
        public SVector2D GetPos()
        {
            return new SVector2D(Position.X, Position.Y);
        }
        public int GetTypeID()
        {
            return TypeID;
        }
        public int GetLinkUID()
        {
            return LinkUID;
        }
        public int GetUID()
        {
            return UID;
        }
        public CXForm2D GetXForm()
        {
            return m_XForm;
        }
        public float GetSpeed()
        {
            return Speed;
        }
        public float GetPhase()
        {
            return Phase;
        }
        public EEntityMotion GetMotion()
        {
            return (EEntityMotion)Motion;
        }
        public string GetExtraData()
        {
            return ExtraData;
        }

        /// <summary>
        /// Field initialisers run before the constructor body, so this transform already exists
        /// when the constructor sets it.
        /// </summary>
        private TwoDeePSM.CXForm2D m_XForm = new CXForm2D();

        public CEntityInstanceData(SceneEntity ent)
        {
            TypeID = ent.TypeID;
            Type = ent.Type;
            Position = ent.Position;
            UID = ent.UID;
            LinkUID = ent.LinkUID;
            Text = ent.Text;
            ExtraData = ent.ExtraData;
            Rotation = ent.Rotation;
            Scale = ent.Scale;
            Speed = ent.Speed;
            Phase = ent.Phase;
            Motion = ent.Motion;

            // Rotation, X and Y scale and the full position feed the transform once; later changes
            // to these fields do not update it.
            m_XForm.Set(Rotation, Scale.X, Scale.Y, Position.X, Position.Y, Position.Z, null);
        }
    };

    public class CTileDef
    {
        public bool m_bVisible;
        public bool m_bCollidable;
        public bool m_bJumpThrough;
        public int m_iIdx;
        public SVertex[] m_aVerts;
        public bool m_bFullAlpha;

        public CTileDef(int iIdx, bool bVis, bool bCol, bool bJumpThru,
            float fCY = 24.0f, float fH = 48.0f, bool bFullAlpha = false)
        {
            m_iIdx = iIdx;
            m_bVisible = bVis;
            m_bCollidable = bCol;
            m_bJumpThrough = bJumpThru;

            // Slots 0 to 3 hold the outer quad and slots 4 to 7 the inner quad, each in the order
            // top-left, top-right, bottom-right, bottom-left.
            m_aVerts = new SVertex[8];
            m_bFullAlpha = bFullAlpha;

            float fCX = 32.0f;
            float fW = 64.0f;

            float fPixelGap = 3.0f;

            // texture offsets of the tile in the sheet
            float fUOffset = (float)(iIdx % 6 * 80 + 8);
            // The sheet holds 6 tiles per row in cells 80 wide and 64 tall, with each tile
            // starting 8 pixels in. Index 7 sits in column 1, row 1, which gives offsets of 88 and
            // 72.
            float fVOffset = (float)(iIdx / 6 * 64 + 8);

            // The outer quad reaches 3 pixels past the tile on each side. With the defaults, X
            // runs from -3 to 67 and Y from -3 to 51. The 8-pixel margin in each cell leaves room
            // for those extra texels.
            float fMinX = fCX - fW * 0.5f - fPixelGap;
            float fMaxX = fCX + fW * 0.5f + fPixelGap;
            float fMinY = fCY - fH * 0.5f - fPixelGap;
            float fMaxY = fCY + fH * 0.5f + fPixelGap;

            // Top-left, top-right, bottom-right, bottom-left
            m_aVerts[0] = new SVertex(fMinX, fMinY, 00.0f, 0.0f, 0.0f, 0xffffffff);
            m_aVerts[1] = new SVertex(fMaxX, fMinY, 00.0f, 0.0f, 0.0f, 0xffffffff);
            m_aVerts[2] = new SVertex(fMaxX, fMaxY, 00.0f, 0.0f, 0.0f, 0xffffffff);
            m_aVerts[3] = new SVertex(fMinX, fMaxY, 00.0f, 0.0f, 0.0f, 0xffffffff);

            // The inner quad is inset 3 pixels instead: X runs from 3 to 61 and Y from 3 to 45
            // with the defaults.
            fMinX = fCX - fW * 0.5f + fPixelGap;
            fMaxX = fCX + fW * 0.5f - fPixelGap;
            fMinY = fCY - fH * 0.5f + fPixelGap;
            fMaxY = fCY + fH * 0.5f - fPixelGap;

            m_aVerts[4] = new SVertex(fMinX, fMinY, 00.0f, 0.0f, 0.0f, 0xffffffff);
            m_aVerts[5] = new SVertex(fMaxX, fMinY, 00.0f, 0.0f, 0.0f, 0xffffffff);
            m_aVerts[6] = new SVertex(fMaxX, fMaxY, 00.0f, 0.0f, 0.0f, 0xffffffff);
            m_aVerts[7] = new SVertex(fMinX, fMaxY, 00.0f, 0.0f, 0.0f, 0xffffffff);

            // Compute texture coordinates
            for (int i = 0; i < 8; ++i)
            {
                // A UV is the vertex position plus the cell offset, divided by the 512 by 256
                // sheet size. For index 7, the outer left edge at -3 maps to U = 85 / 512 ≈ 0.166.
                m_aVerts[i].tex.X = (m_aVerts[i].position.X + fUOffset) * (1.0f / 512.0f);
                m_aVerts[i].tex.Y = (m_aVerts[i].position.Y + fVOffset) * (1.0f / 256.0f);
            }
        }

        /// <summary>
        /// Draws the outer quad at its local coordinates offset by fX and fY, using the map's alpha
        /// material at the tile depth bias.
        /// </summary>
        public void Render(CTileMap map, CRenderBuffer RB, float fX, float fY, CXForm2D xf)
        {
            // Batch the uppper verts

            const float fZ = CLevelDef.TILE_ZBIAS; // little higher then the game mask above (its alpha's out the bg dudes)

            // A result of -1 means the batch was not started, and the tile is skipped.
            int iResult = RB.BeginBatch(map.GetAlphaMtl(), EPrimitiveType.QuadList, fZ, 6);
            if (-1 == iResult)
            {
                return;
            }

            // Without a transform the positions are only offset; with one, the SVertex overload
            // that takes xf.m_mtxWorld is used on the same offset positions.
            if (xf == null)
            {
                RB.s_aVerts[0] = new SVertex(m_aVerts[0].position.X + fX, m_aVerts[0].position.Y + fY, 0.0f,
                                         m_aVerts[0].tex.X, m_aVerts[0].tex.Y, 0xffffffff);
                RB.s_aVerts[1] = new SVertex(m_aVerts[1].position.X + fX, m_aVerts[1].position.Y + fY, 0.0f,
                                         m_aVerts[1].tex.X, m_aVerts[1].tex.Y, 0xffffffff);
                // Slots 2 and 3 take the bottom-left and bottom-right corners, so the index
                // pattern below gives triangles TL-TR-BR and TL-BR-BL, the same corner order as
                // the backdrop quad.
                RB.s_aVerts[2] = new SVertex(m_aVerts[3].position.X + fX, m_aVerts[3].position.Y + fY, 0.0f,
                                         m_aVerts[3].tex.X, m_aVerts[3].tex.Y, 0xffffffff);
                RB.s_aVerts[3] = new SVertex(m_aVerts[2].position.X + fX, m_aVerts[2].position.Y + fY, 0.0f,
                                         m_aVerts[2].tex.X, m_aVerts[2].tex.Y, 0xffffffff);

            }
            else
            {
                RB.s_aVerts[0] = new SVertex(ref xf.m_mtxWorld, m_aVerts[0].position.X + fX, m_aVerts[0].position.Y + fY, 0.0f,
                                         m_aVerts[0].tex.X, m_aVerts[0].tex.Y, 0xffffffff);
                RB.s_aVerts[1] = new SVertex(ref xf.m_mtxWorld, m_aVerts[1].position.X + fX, m_aVerts[1].position.Y + fY, 0.0f,
                                         m_aVerts[1].tex.X, m_aVerts[1].tex.Y, 0xffffffff);
                RB.s_aVerts[2] = new SVertex(ref xf.m_mtxWorld, m_aVerts[3].position.X + fX, m_aVerts[3].position.Y + fY, 0.0f,
                                         m_aVerts[3].tex.X, m_aVerts[3].tex.Y, 0xffffffff);
                RB.s_aVerts[3] = new SVertex(ref xf.m_mtxWorld, m_aVerts[2].position.X + fX, m_aVerts[2].position.Y + fY, 0.0f,
                                         m_aVerts[2].tex.X, m_aVerts[2].tex.Y, 0xffffffff);

            }

            RB.SetVertex(ref RB.s_aVerts[0]);
            RB.SetVertex(ref RB.s_aVerts[1]);
            RB.SetVertex(ref RB.s_aVerts[3]);

            RB.SetVertex(ref RB.s_aVerts[0]);
            RB.SetVertex(ref RB.s_aVerts[3]);
            RB.SetVertex(ref RB.s_aVerts[2]);

            RB.EndBatch();
        }
    };
}
