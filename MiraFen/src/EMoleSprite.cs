/*
 * Mole sprite parts, including its molehill; Count is 4.
 */
namespace MiraFen
{
    enum EMoleSprite
    {
        Body,
        Pupils,
        BlinkOverlay,
        MoleHill,
		Count
    }
}
