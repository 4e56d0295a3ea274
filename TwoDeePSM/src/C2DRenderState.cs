/*
 * Enumerations naming blend and stencil modes, each with Off as zero.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace TwoDeePSM
{
	public enum EBlendMode
	{
		Off = 0,
		Standard,
		Premultiplied,
		Add,
		Multiply,
	}

	public enum EStencilMode
	{
		Off = 0,
		Clear,
		Write,
		Test,
	}
}
