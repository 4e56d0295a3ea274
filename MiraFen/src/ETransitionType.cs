/*
 * Screen transition styles: a block wipe, or a fade to black, white or texture.
 */
namespace MiraFen
{
    public enum ETransitionType
    {
        BlockWipe,
		FadeToBlack,
        FadeToWhite,
        FadeToTexture
    }
}
