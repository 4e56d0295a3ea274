/*
 * Groups tuning values for player movement, jumping, power-ups and grappling as public const
 * floats, so callers read them by class name. Because they are constants, their values are
 * compiled into the code that reads them.
 */
using TwoDeePSM;

namespace MiraFen
{
	public class PlayerConstants
	{
		public const float AccelerationSpeed						= 2000.0f;
		public const float DecelerationSpeed						= 2000.0f;
		public const float RopeAccelerationScale					= 0.5f;
		public const float MaxSpeed									= 400.0f;
		public const float PoisonedMaxSpeed							= 150.0f;
		public const float DamageEffectDurationScale				= 0.35f;
		public const float Gravity									= 1650.0f;
		public const float SmallJumpGravity							= 1000.0f;
		public const float GrapplingGravity							= 2500.0f;
		public const float JumpVelocity								= 750.0f;
		public const float JumpOffEnemyVelocity						= 600.0f;
		public const float MaxFallSpeed								= 1000.0f;
		public const float JumpControlScale							= 0.7f;
		public const float AirResistanceScale						= 0.65f;
		public const float BackflipThreshold						= 350.0f;
		public const float PowerUpDuration							= 8.0f;
		public const float SuperSpeedMultiplier						= 1.5f;
		public const float SuperJumpMultiplier						= 1.4f;
		/// <summary>
		/// The grapple limits are ordered: the distance of 298 exceeds the maximum length of 256,
		/// which exceeds the minimum length of 128.
		/// </summary>
		public const float MaxGrappleDist							= 298.0f;
		public const float MaxGrappleLength							= 256.0f;
		public const float MinGrappleLength							= 128.0f;
		public const float MaxGrappleHeightAbove					= 128.0f;
	}
}
