/*
 * The four customisation slots, Body through Rope; Count equals 4.
 */
namespace MiraFen {
public enum ECustomizeSlot
{

	Body = 0,
	Face,
	Head,
	Rope,
	Count

}
}
