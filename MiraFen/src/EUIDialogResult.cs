/*
 * Dialog outcomes: OK (0), Cancel (1), or None (2).
 */
namespace MiraFen
{
    public enum EUIDialogResult
    {
        OK,
        Cancel,
        None
    }
}
