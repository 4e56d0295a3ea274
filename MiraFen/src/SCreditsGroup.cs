/*
 * A credits headline with a run of iNumItems items starting at iFirstItem.
 */
namespace MiraFen
{
	public struct SCreditsGroup
	{
		public string	szHeadline;
		public int		iFirstItem;
		public int		iNumItems;
	}
}
