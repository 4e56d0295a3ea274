/*
 * Draws one quad centred on the camera, textured with the UI's current background image, and moves
 * its texture coordinates with the camera to give a parallax backdrop. The constructor sets up a
 * material that wraps in U but not in V. Render rebuilds the quad on every call from the tile map
 * size and the camera centre, then pushes it into scene render buffer 0. Dispose drops the level
 * reference, so Render must not run after it.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CBackdrop
    {
        protected CLevel m_Level;

        private TwoDeePSM.CMaterial m_Material;

        private TwoDeePSM.CSpriteDef xDef = new TwoDeePSM.CSpriteDef();

        TwoDeePSM.CXForm2D xf = new TwoDeePSM.CXForm2D();

        public CBackdrop(CLevel parent)
        {
            m_Level = parent;

            m_Material = new TwoDeePSM.CMaterial();
            // U wraps because the horizontal offset built in Render has no bound; the vertical
            // offset stays in a fixed range.
            m_Material.m_bUWrap = true;
            m_Material.m_bVWrap = false;
            m_Material.m_eBlendMode = EBlendMode.Standard;
            m_Material.m_eShader = EShader.EShader_Untextured;
            m_Material.m_eStencilMode = TwoDeePSM.EStencilMode.Off;
        }

        public void Dispose()
        {
            m_Level = null;
        }

        public void Render()
        {
            CRenderBuffer RB = m_Level.GetGame().GetEntityManager().GetSceneRenderBuffer(0);

            // Map extent in world units, at 64 per tile column and 48 per tile row.
            float fMapSpanX = (float)(m_Level.GetTileMap().GetMapWidth() * 64);
            float fMapSpanY = (float)(m_Level.GetTileMap().GetMapHeight() * 48);

            float fSeaLevel = 200.0f; // start of level water
            float fMapBottom = fSeaLevel;
            float fMapTop = fMapSpanY - fSeaLevel;

            SVector2D Cam = CRender.GetTwoDeeCamCtr();

            // Map the V scroll to the following range:
            float fSpan = CMath.Max(32.0f * 50.0f, fMapTop - fMapBottom);
            fMapBottom = fMapTop - fSpan;

            // Compute V & U positions
            float fScrollMapNoWrapV = 0.5f / fSpan;
            // With a 100-row map, span Y is 4800, top is 4600 and span is max(1600, 4400) = 4400.
            // Camera Y at 4600 gives fV 0 and V offset 0.8, and camera Y at 200 gives fV 0.5 and
            // offset 0.3, so V moves across half the texture over the level.
            float fV = (fMapTop - Cam.fY) * fScrollMapNoWrapV;
            // U scrolls at the same 0.5 / span rate per unit of camera X.
            float fU = 1.0f * fScrollMapNoWrapV * Cam.fX;

            float fVOffset = 0.8f - fV;

            // image size
            fMapSpanX = 2.5f * 320.0f;
            fMapSpanY = 2.5f * 240.0f;

            // With the 800 by 600 image size, the UV half extents are 800 × 0.5 / 800 = 0.5 and
            // 600 × 0.5 / 800 = 0.375, so the quad shows one full texture width and three quarters
            // of its height.
            float fScale = 0.5f / 800.0f;

            float fParallaxScale = 2.5f;
            float fZ = 600;

            m_Material.m_Texture = m_Level.GetGame().GetUI().GetCurrentBGTexture();

            // A result of -1 means the batch did not start, and the backdrop is skipped for this
            // frame.
            int iResult = RB.BeginBatch(m_Material, EPrimitiveType.QuadList, fZ, 6);
            if (-1 == iResult)
            {
                return;
            }

            uint Col = 0xffffffff;

            // The quad is 2000 by 1500 world units, the image size times 2.5, with the camera at
            // its centre.
            float fLeftX = Cam.fX - (fMapSpanX * fParallaxScale * 0.5f);
            float fTopY = Cam.fY - (fMapSpanY * fParallaxScale * 0.5f);
            float fRightX = Cam.fX + (fMapSpanX * fParallaxScale * 0.5f);
            float fBottomY = Cam.fY + (fMapSpanY * fParallaxScale * 0.5f);

            float fU0 = (fU) - (fMapSpanX * fScale);
            float fV0 = (fVOffset) - (fMapSpanY * fScale);
            float fU1 = (fU) + (fMapSpanX * fScale);
            float fV1 = (fVOffset) + (fMapSpanY * fScale);

            RB.s_aVerts[0] = new SVertex(fLeftX, fTopY, fZ, fU0, fV0, Col);
            RB.s_aVerts[1] = new SVertex(fRightX, fTopY, fZ, fU1, fV0, Col);
            RB.s_aVerts[2] = new SVertex(fLeftX, fBottomY, fZ, fU0, fV1, Col);
            RB.s_aVerts[3] = new SVertex(fRightX, fBottomY, fZ, fU1, fV1, Col);

            // The six vertices reserved in BeginBatch form triangles 0-1-3 and 0-3-2, which share
            // the top-left to bottom-right diagonal.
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
