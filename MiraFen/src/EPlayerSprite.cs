/*
 * Extra player sprites: a flip trail and three discarded items; Count is 4.
 */
namespace MiraFen
{
    public enum EPlayerSprite
    {
        FlipTrail,
        DiscardedMask,
		DiscardedPropHat,
		DiscardedHelmet,
        Count
    }
}
