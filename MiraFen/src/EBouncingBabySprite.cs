/*
 * Bouncing baby sprite parts, matching EBabySquirrelSprite member for member; Count is 6.
 */
namespace MiraFen {
public enum EBouncingBabySprite
{
        Body = 0,
		BodyF,
        Tail,
        Eyes,
        Shades,
        Pupils,
		Count
}
}
