/*
 * Medal tiers for achievements, valued 0 to 2 from Bronze to Gold.
 */
namespace MiraFen
{
	public enum EAchievementType
	{
		Bronze,
		Silver,
		Gold
	}
}
