/*
 * Which buttons a dialog offers: OK with Cancel, or OK alone.
 */
namespace MiraFen
{
    public enum EButtonType
    {
        OkCancel,
        Ok
    }
}
