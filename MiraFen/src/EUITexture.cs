/*
 * UI textures, numbered from 0 with Count at 26. Adding one just before Count leaves others
 * unchanged, but inserting mid-list renumbers every later texture.
 */
namespace MiraFen
{
	public enum EUITexture
	{
		ButtonRect,
		ButtonRectLit,
		LevelSelectButtons,
        Logo,
        Icons,
        ProgressTree,
        AcornFill,
        SadFamily,
        AchievementPopup,
        Ray,
        Sparkle,
        MiniRays,
        IAPSwirl,
        SkipVideo,
        HelpButton,
        ShopButton,
        TapMe,
        SignpostGhost,
        BabySquirrel,
        Achievements,
        XBLTitleBar,
        UpgradeBackdrop,
        LeaderboardWorld,
        LeaderboardMe,
        LeaderboardFriends,
        BuyButton,
		Count
	}
}
