namespace MiraFen
{
	/// <summary>
	/// Button flags for menu buttons: yes/no buttons use the big font, and "no" also answers
	/// the back key.
	/// </summary>
	public struct STextStyle
	{
		public const uint k_uDefaultStyle = 0;
		public const uint k_uMenuYepButton = (uint)EUIButtonFlags.YesNoFont;
		public const uint k_uMenuNoButton = (uint)(EUIButtonFlags.YesNoFont | EUIButtonFlags.BackButton);
	}
}
