/*
 * Player power-up kinds, with Max 4; Jump precedes Invincibility here, unlike EPickup.
 */
namespace MiraFen
{
    public enum EPlayerPowerUp
    {
        Speed,
        Jump,
        Invincibility,
		Time,
		Max
    }
}
