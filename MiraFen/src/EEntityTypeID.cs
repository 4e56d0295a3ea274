/*
 * Identifies each kind of entity a level can hold, from spawn points and pickups to enemies,
 * bosses and blocks. Values count up from 0 with no gaps, so Count is 49 and inserting a member
 * shifts every later value. The acorn and fruit entries (2 to 7) follow EPickup's order, offset by
 * two.
 */
namespace MiraFen
{
    public enum EEntityTypeID
    {
        SpawnPoint,
        Marker,
        PickupAcorn,
        PickupFruit1,
        PickupFruit2,
        PickupFruit3,
        PickupFruit4,
        PickupFruit5,
        PickupSpeed,
        PickupInvincibility,
        PickupSuperJump,
        MovingPlatform,
        Exit,
        GrapplePoint,
        EnemyBee,
        EnemySpider,
        EnemyHedgehog,
        EnemyBird,
        EnemyBat,
        EnemyRaccoon,
        EnemyGhost,
        TextLabel,
        PickupTime,
        Water,
        Boss1,
        Boss2,
        Boss3,
        Boss4,
        Spring,
        Signpost,
        BabySquirrel,
        Ice,
        EnemyCaterpillar,
        EnemyCactus,
        EnemyFish,
        EnemyUnused,
        EnemyConkerRaccoon,
        ArrowSign,
        EnemyCroc,
        EnemyMole,
        EnemyWreckingBall,
        Cannon,
        Portal,
        EnemyFrog,
        EnemyConker,
        DissolvingPlatform,
        DestructableBlock,
        ToggleBlock,
        Projectile,
        Count
    }

    
}
