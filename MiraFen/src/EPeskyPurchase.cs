/*
 * Purchasable items, with Invalid at -1, outside the range 0 up to Count 2.
 */
namespace MiraFen
{
	public enum EPeskyPurchase
	{
		Invalid = -1,
		BigDirtyCheat = 0,
		Costumes,
		Count
	}
}
