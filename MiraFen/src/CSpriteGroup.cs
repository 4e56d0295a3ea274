namespace MiraFen
{
	/// <summary>
	/// Button flags with no bit in CUI.Button (it always fades by its alpha), so they set none.
	/// </summary>
	public class CSpriteGroup
	{
		public const uint FLAG_USEMONOFONT = 0, FLAG_ALPHAFADE = 0;
	}
}
