/*
 * UI font sizes, Smaller to Large, with Button between Normal and Larger; Count is 6.
 */
namespace MiraFen
{
	public enum EUIFontSize
	{
		Smaller,
		Small,
		Normal,
		Button,
		Larger,
		Large,
		Count
	}
}
