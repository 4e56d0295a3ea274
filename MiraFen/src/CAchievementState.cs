using TwoDeePSM;

namespace MiraFen
{
	public class CAchievementState
	{
		/// <summary>
		/// A fresh state starts in sync so nothing is posted until progress actually changes.
		/// </summary>
		public CAchievementState()
		{
			iLocalProgress = 0;
			bInSync = true;
		}

		public int		iLocalProgress;		// The achievement progress that we store locally.
		public bool		bInSync;			// Whether this achievement is in sync with the server or not.
	}
}
