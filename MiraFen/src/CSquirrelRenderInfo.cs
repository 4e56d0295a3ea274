using TwoDeePSM;
#if _XBOX
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Storage;
using Microsoft.Xna.Framework.Net;
using Keys = Microsoft.Xna.Framework.Input.Keys;
using GamePadButtons = Microsoft.Xna.Framework.Input.Buttons;
#else
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Input;
#endif

namespace MiraFen
{
	public class CSquirrelRenderInfo
	{
		public CSquirrelRenderInfo()
		{
			vLookDir = new SVector2D( 0.0f, 0.0f );
			vCentreOffset = new SVector2D( 0.0f, 0.0f );
			fOverallRotation = 0.0f;
			fOverallScaleX = 1.0f;
			fOverallScaleY = 1.0f;
			fWalkCycle = 0.0f;
			fWalkCycleBlend = 0.0f;
			uCol = 0xffffffff;
			fTailJumpOffset = 0.0f;
			fBodyStretch = 0.0f;
			bInvincible = false;
			bSuperJump = false;
			bSuperSpeed = false;
			bBlink = false;
			bCough = false;
			fZBias = 0.0f;
			bStencilTest = false;
		}

		// Rendering info.
		public SVector2D		vRenderPos;
		public SVector2D		vLookDir;
		public SVector2D		vCentreOffset;
		public float			fOverallRotation;
		public float			fOverallScaleX;
		public float			fOverallScaleY;
		public float			fWalkCycle;
		public float			fWalkCycleBlend;
		public uint				uCol;
		public float			fTailJumpOffset;
		public float			fBodyStretch;
		public bool				bInvincible;
		public bool				bSuperJump;
		public bool				bSuperSpeed;
		public bool				bBlink;
		public bool				bCough;
		public float 			fZBias;
		public bool				bStencilTest;
	}
}
