/*
 * Hedgehog sprite parts, including blinking eyes; Count is 4.
 */
namespace MiraFen
{
public enum EHedgehogSprite
{
    Body,
    Eyes,
    EyesBlink,
    Pupils,
	Count
}
}
