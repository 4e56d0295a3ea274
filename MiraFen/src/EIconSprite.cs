/*
 * Achievement icons; the first three match EAchievementType's order and values.
 */
namespace MiraFen
{
	public enum EIconSprite 
	{
		Bronze,
		Silver,
		Gold,
		Locked,
		GScore,
		Count
	}
}
