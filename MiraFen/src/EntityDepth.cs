/*
 * Named depth values passed as the last argument to DrawSprite so entity sprites layer in a fixed
 * order; the cannon uses Player − 0.15 and the arrow sign uses Exit.
 */
using TwoDeePSM;

namespace MiraFen
{
	public class EntityDepth
	{		
		public const float Exit					= 18.0f;
		public const float MovingPlatformPath	= 17.0f;
		public const float SignGhost			= 16.0f;
		public const float Pickup				= 15.0f;
		public const float PlayerRope			= 12.5f;
		public const float Enemy				= 10.0f;
		public const float Projectile			= 9.0f;
		public const float Spring				= 8.5f;
		public const float Player				= 8.0f;
		public const float MovingPlatform		= 7.0f;
		public const float OverlaidEnemy		= -0.5f;
		public const float GrapplePoint			= -1.0f;	
	}
}
