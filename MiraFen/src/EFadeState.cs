/*
 * Fade phases: Inactive, FadingOut, FadedOut, then FadingIn, valued 0 to 3.
 */
namespace MiraFen
{
    public enum EFadeState
    {
        Inactive,
        FadingOut,
        FadedOut,
        FadingIn
    }
}
