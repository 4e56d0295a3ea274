/*
 * Squirrel sprite parts, including coughing, blinking and masked eye variants; Count is 12.
 */
namespace MiraFen
{
    enum ESquirrelSprite
    {
        Body,
		Tail,
        BodyMasked,
        Helmet,
        PropHat,
        Prop,
        Spring,
        Eyes,
        Eyes_Cough,
        Eyes_Blink,
        Eyes_Masked,
        Pupils,
		
        Count
    };
}
