/*
 * Raccoon behaviour phases, Idle through Cooldown, valued 0 to 3.
 */
namespace MiraFen {
    public enum ERaccoonState
    {
        Idle,
        Acquired,
        Shooting,
        Cooldown
    }
}
