/*
 * One draw batch: its material, primitive type, vertex range and the depth used for sorting.
 */
namespace TwoDeePSM
{
    public class SRenderBufferBatch
    {
        public CMaterial m_pMaterial;
        public EPrimitiveType m_ePrimitiveType;
        public int m_iFirstVert;
        public int m_iNumVerts;
        public float m_fDepth;
    }
}
