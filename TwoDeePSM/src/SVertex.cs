/*
 * Vertex layout for the 2D shader, with fields in declaration order and no padding. Its
 * constructors fill it from a packed 32-bit color, optionally transforming the position by a 2D
 * affine matrix.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using System.Runtime.InteropServices;

namespace TwoDeePSM
{
    [StructLayout( LayoutKind.Sequential, Pack = 1 )]
    public struct SVertex
    {
        public Vector3 position;

        public Vector2 tex;

        public Vector4 color; // ABGR

        public SVertex(float fX, float fY, float fZ, float fU, float fV, uint uCol = 0xffffffff)
        {
            position = new Vector3(fX, fY, fZ);
            tex = new Vector2( fU, fV );
            color = new Vector4();
            SetCol( uCol );
        }

        public SVertex(ref SMatrix2D mtx, float fX, float fY, float fZ, float fU, float fV, uint uCol = 0xffffffff)
        {
            // Row-vector transform in which m20 and m21 act as the translation.
            position = new Vector3( mtx.m00 * fX + mtx.m10 * fY + mtx.m20, mtx.m01 * fX + mtx.m11 * fY + mtx.m21, fZ );
            tex = new Vector2(fU, fV);
            color = new Vector4();
            SetCol(uCol);
        }

        public void SetCol( uint uCol )
        {
            // The low byte goes to X and the high byte to W, matching CRender.RGBA. For example,
            // 0xff0000ff yields (1,0,0,1).
            color.W = (float)((uCol & 0xff000000) >> 24) / 255.0f;
            color.Z = (float)((uCol & 0x00ff0000) >> 16) / 255.0f;
            color.Y = (float)((uCol & 0x0000ff00) >> 8) / 255.0f;
            color.X = (float)((uCol & 0x000000ff)) / 255.0f;
        }
    }
}
