namespace MiraFen
{
	/// <summary>
	/// Button colours. CUI.Button has no colour bits, so they set none.
	/// </summary>
	public enum EUISettingsBits
	{
		BUTTON_GREEN = 0,
		BUTTON_RED = 0
	}
}
