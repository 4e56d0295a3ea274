/*
 * Portal phases: Idle, Entering and Exiting, valued 0 to 2.
 */
namespace MiraFen
{
    public enum EPortalState
    {
        Idle,
        Entering,
        Exiting
    }
}
