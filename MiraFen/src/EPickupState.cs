/*
 * Pickup lifecycle: Active (0), CollectEffect, WaitingForSpawn, then Spawning.
 */
namespace MiraFen
{
    public enum EPickupState
    {
        Active = 0,
        CollectEffect,
        WaitingForSpawn,
        Spawning
    }
}
