namespace MiraFen
{
	/// <summary>
	/// Tick draws the icon on the right of a button.
	/// </summary>
	public enum EUIButtonSpecialActions
	{
		Tick = (int)EUIButtonFlags.GCIconRight
	}
}
