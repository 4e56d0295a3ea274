/*
 * Progress on one level: unlocked and recently-unlocked flags, fruit and acorn clearance, and best
 * time.
 */
namespace MiraFen
{

    //**********************************************************
    //*
    //*	SLevelState
    //*
    //**********************************************************
    public struct SLevelState
    {
        //	Level	progress
        public bool bUnlocked;
        public bool bRecentlyUnlocked;
        public bool bFruitCleared;
        public bool bAcornsCleared;
        public float fBestTime;
    }
}
