namespace MiraFen
{
	/// <summary>
	/// Button text is always centred, so Centred sets no bit; Big uses the big font.
	/// </summary>
	public class EButtonFlags
	{
		public const uint Centred = 0, Big = (uint)EUIButtonFlags.YesNoFont;
	}
}
