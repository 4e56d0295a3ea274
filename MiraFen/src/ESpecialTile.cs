/*
 * Special tile kinds with explicit values in three groups (2 to 5, 18 to 19, 20 to 23), so
 * declaration order doesn't set the values.
 */
namespace MiraFen
{
public enum ESpecialTile
{
    DissolvingPlatform = 5,
    DissolvingPlatformInvis = 4,
    DestructableBlock = 3,
    SecretBlock = 2,

    ToggleblockOff = 18,
    ToggleblockOn = 19,

    EntityControl_TurnAround = 20,
    EntityControl_JumpAlways = 21,
    EntityControl_JumpIfRight = 22,
    EntityControl_JumpIfLeft = 23
}
}
