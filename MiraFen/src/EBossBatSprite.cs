/*
 * Boss bat sprite parts, with Fangs placed differently from EBatSprite; Count is 5.
 */
namespace MiraFen
{
public enum EBossBatSprite
{
		Body,
		Wing,
		Eyes,
		Pupils,
		Fangs,
		Count
}
}
