/*
 * Holds the fixed data for one achievement: an ID string sent to the stats server, localised
 * texts, the progress count that completes it, its point value, a hidden flag and an icon index.
 */
using TwoDeePSM;

namespace MiraFen
{
	public class CAchievementDef
	{
		public CAchievementDef( string szID, string szShortName, string szDescription, string szLockedDesc, int iTargetProgress, int iPoints, bool bHidden, int iIcon = 0 )
		{
			this.szID = szID;
			this.szShortName = szShortName;
			this.szDescription = szDescription;
			this.szLockedDesc = szLockedDesc;
			this.iTargetProgress = iTargetProgress;
			this.iPoints = iPoints;
			this.bHidden = bHidden;
			this.iIcon = iIcon;
		}

		public string szID;
		public string szShortName;
		public string szDescription;
		public string szLockedDesc;
		public int iTargetProgress;
		public int iIcon;
		public int iPoints;
		public bool bHidden;
	}
}
