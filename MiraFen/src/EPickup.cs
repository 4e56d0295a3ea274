/*
 * Pickup kinds: acorn, five fruits, speed, invincibility, jump and time; Count is 10.
 */
namespace MiraFen
{
public enum EPickup
{
    Acorn = 0,
    Fruit1,
    Fruit2,
    Fruit3,
    Fruit4,
    Fruit5,
    Speed,
    Invincibility,
    Jump,
    Time,
	Count
}
}
