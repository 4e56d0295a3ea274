/*
 * Bat sprite parts; Count is 5, one past Pupils at 4.
 */
namespace MiraFen
{
	public enum EBatSprite 
	{
		Body,
		Wing,
		Fangs,
		Eyes,
		Pupils,
		Count
	}
}
