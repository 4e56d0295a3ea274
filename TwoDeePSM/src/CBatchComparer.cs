/*
 * Orders render batches so that a larger m_fDepth comes first. Equal depths are then ordered by
 * primitive type, lowest enum value first.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using System.Collections.Generic;

namespace TwoDeePSM
{
    public class CBatchComparer : IComparer<SRenderBufferBatch>
    {
        public int Compare(SRenderBufferBatch a, SRenderBufferBatch b)
        {
            if (a.m_fDepth > b.m_fDepth) return -1;
            else if (a.m_fDepth < b.m_fDepth) return 1;
            
            return a.m_ePrimitiveType - b.m_ePrimitiveType;
        }
    };
}
