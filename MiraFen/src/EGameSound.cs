/*
 * Sound effects, numbered from 0. The blank lines group them but leave values unchanged, so Count
 * is 40 and any insertion mid-list renumbers every later sound.
 */
namespace MiraFen
{
    public enum EGameSound
    {
        Acorn,
        Fruit,
        Jump,
        Grapple,
        Land,
        Select,
        Navigate,
        Hurt,
        Wobble,
        EnemyPop,
        ExitOpen,
        ExitShut,
		LevelCompleted,
		Kerching,

		Tick,
		Tock,
		TimeWarning,
		Alarm,
		AddTime,
		PowerUp,
		PowerDown,
		
		Congrats0,
		Congrats1,
		Congrats2,
		Failure,
		Splash,
		SmallSplash,
		Peashooter,
		Bee,
		BabyGet,

		Achievement,

		EggThrow,
		ProjectileSplat,
		
		DestructableBlock,
		ToggleBlock,
		
		ProgTreeScoreInc,
		BatFlap,
		Bird,
		
		SpiderDrop,
		SpiderBounce,


        Count,
    }
}
