/*
 * Bee sprite parts, with Count (6) equal to the parts listed.
 */
namespace MiraFen
{
public enum EBeeSprite
{
		Body,
		Tail,
		Wing,
		EyesClosed,
		EyesOpen,
		EyesPupils,
		Count
}
}
