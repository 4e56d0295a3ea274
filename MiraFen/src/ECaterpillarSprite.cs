/*
 * Caterpillar sprite parts; the four body segments take values 1 to 4, and Count is 9.
 */
namespace MiraFen
{
    public enum ECaterpillarSprite
    {
        Head,
        BodySeg1,
        BodySeg2,
        BodySeg3,
        BodySeg4,
        Eyes,
        Pupils,
        AntennaL,
        AntennaR,
        Count,
    }
}
