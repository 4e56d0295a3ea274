using TwoDeePSM;

using Sce.PlayStation.Core;

// This class holds data that gets saved to the memory card

namespace MiraFen
{
    public class CSaveData
    {
        /// <summary>
        /// Lets loading code tell which layout a save was written with.
        /// </summary>
        public uint uVersion;
        public uint uChecksum;          // Prevent people from messing around with our save files

        public SSavedSettings xSettings;

        public bool bBigFatCheat;

        /// <summary>
        /// Used together with iCurrentLevel to say where the player resumes.
        /// </summary>
        public int iCurrentChapter;
        public int iCurrentLevel;
        public float fTotalPlayTime;

        // This is only used during the chapter intros, to indicate which level the player is about to play
        // and match up any video sequence with it.
        public int iTargetLevel;

        /// <summary>
        /// Fixed array sizes set how many levels, achievements and leaderboards a save can hold;
        /// changing a size changes the saved layout, so it should go with a new uVersion value.
        /// </summary>
        public SLevelState[]            aLevelState     = new SLevelState[ 60 ];
        /// <summary>
        /// Object arrays start with every element null; the shown code creates no achievement or
        /// leaderboard states.
        /// </summary>
        public CAchievementState[]      aAchievementState = new CAchievementState[ 20 ];
        public CLeaderboardState[]      aLeaderboardState = new CLeaderboardState[ 5 ];

        // Which customization elements are equipped for each type of character
        public ECustomizeElement[] aCustomization   = new ECustomizeElement[ 4 ];

        // Which types of customizations have been unlocked? Purchased or gameplay-unlockable.  They can be swapped around using aCustomization.
        public bool[] abCustomizationUnlocked       = new bool[ 30 ];

        // Whether the player has made any purchases in the store
        public bool[] abPurchases = new bool[ 2 ];

        // Which purchase screens have already been displayed during the game
        public bool[] abBuyScreensDisplayed = new bool[ 1 ];
    }
}
