/*
 * Squirrel accessory sprites; Count is 24. The order differs from ECustomizeElement (Bowler is 0
 * here, Fez is 0 there), and DinoTail is extra, so values don't carry across.
 */
namespace MiraFen
{
    enum ESquirrelAccessorySprite
    {
        Bowler,
        Fez,
        Moustache,
        RedNose,
        Hawaiian,
        Tie,
        Tuxedo,
        BodyArt,
        SantaHat,
        BigHair,
        Headphones,
        VikingHelmet,
        Shades,
        DinoHead,
        Afro,
        ZombieFace,
        StarGlasses,
        RubberRing,
        DinoBody,
        DinoTail,
        CamoShirt,
        PirateHat,
        PiratePatch,
        PirateBelt,
        Count
    };
}
