/*
 * Spider sprite parts, with closed, open and pupil eye layers; Count is 6.
 */
namespace MiraFen
{
public enum ESpiderSprite
{
    Body,
    Legs,
    Whisker,
    EyesClosed,
    EyesOpen,
    EyesPupils,
	Count
}

}
