namespace MiraFen
{
    /// <summary>
    /// Controls which direction the player should be looking.
    /// Values are ordered by priority! (Higher up takes priority over lower down)
    /// </summary>
    public enum EPlayerLookAt
    {
        /// <summary>
        /// A lower value wins when more than one target applies.
        /// </summary>
        Acorn,
        Fruit,
        Baby,
        Exit,
		Count
    }
}
