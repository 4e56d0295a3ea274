/*
 * Primitive kinds for drawing: quad lists, triangle strips and line lists.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace TwoDeePSM
{
	public enum EPrimitiveType
	{
		QuadList,
    	TriStrip,
		LineList,
	};
}
