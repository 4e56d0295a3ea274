/*
 * On-screen HUD buttons: movement, jump and two pause buttons; Count is 5.
 */
namespace MiraFen {
    public enum EHUDButton
    {
        Left,
        Right,
        Jump,
        PauseLeft,
        PauseRight,
		Count,
    }
}
