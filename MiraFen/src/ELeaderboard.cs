/*
 * Leaderboards: total acorns plus one time board per year; NUM_LEADERBOARDS is 5.
 */
namespace MiraFen
{
	public enum ELeaderboard
	{
		TotalAcorns,
		Year1Time,
		Year2Time,
		Year3Time,
		Year4Time,
		NUM_LEADERBOARDS
	}
}
