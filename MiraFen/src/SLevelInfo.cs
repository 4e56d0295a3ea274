/*
 * Fixed data for one level: whether it exists, its acorn count, time limit, par time and name.
 */
namespace MiraFen
{

    //**********************************************************
    //*
    //*	SLevelInfo
    //*
    //**********************************************************
    public struct SLevelInfo
    {
        //	Static	stuff	about	the	level
        public bool bExists;
        public int iNumAcorns;
        public float fTimeLimit;
        public float fParTime;
        public string strName;
    }
}
