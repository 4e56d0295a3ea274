/*
 * Customisation items, where None (-1) means no item. Implicit numbering makes Fez 0 and Count 30,
 * and the rope items take values 23 to 29, so inserting a member renumbers every later item.
 */
namespace MiraFen
{
    //Note:	DO	NOT	re-order	these	values	after	shipping,	since	they	are	indicies	
    public enum ECustomizeElement
    {
        None = -1,
        Fez,
        Bowler,
        SantaHat,
        BigHair,
        Headphones,
        VikingHelmet,
        DinoHead,
        Afro,
        PirateHat,
        Moustache,
        RedNose,
        Shades,
        ZombieFace,
        StarGlasses,
        PiratePatch,
        Tie,
        Hawaiian,
        Tuxedo,
        BodyArt,
        RubberRing,
        DinoBody,
        Camoflage,
        PirateBelt,
        RopePink,
        RopeSnake,
        RopeRainbow,
        RopeBling,
        RopeRetro,
        RopeMech,
        RopePirate,
		Count
    }
}
