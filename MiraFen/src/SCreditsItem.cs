/*
 * A credits title with a run of iNumStrings strings starting at iFirstString.
 */
namespace MiraFen
{
	public struct SCreditsItem
	{
		public string	szTitle;
		public int		iFirstString;
		public int		iNumStrings;
	}
}
