namespace MiraFen
{
	/// <summary>
	/// Pad hints for a button. CUI.Button draws no hints, so they set no flag.
	/// </summary>
	public class EUIActionButtons
	{
		public const uint Select = 0, Square = 0, Options = 0, Triangle = 0;
	}
}
