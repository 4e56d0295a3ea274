/*
 * Holds a 2D position plus a timer and delay for one sparkle.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using TwoDeePSM;

namespace MiraFen
{
	class CSparkle
	{
		public SVector2D	vPos;
		public float		fTimer;
		public float		fDelay;
	}
}
