/*
 * Conker sprite parts: shell, highlight, two shell halves and conker; Count is 5.
 */
namespace MiraFen
{
    public enum EConkerSprite
    {
        Shell,
		ShellHighlight,
		ShellHalfL,
		ShellHalfR,
		Conker,
		Count
    }
}
