/*
 * Stick directions numbered from one, so zero matches no member.
 */
namespace TwoDeePSM
{
	public enum ThumbStickDir
	{
		LeftUp = 1,
		LeftDown,
		LeftLeft,
		LeftRight,
		
		RightUp,
		RightDown,
		RightLeft,
		RightRight
	}
}
