/*
 * Croc sprite parts, with the lower and upper halves first; Count is 5.
 */
namespace MiraFen
{
public enum ECrocSprite
{
    Lower,
    Upper,
    Pupils,
    UpperTeeth,
	BlinkOverlay,
	Count
}
}
