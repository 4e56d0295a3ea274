namespace MiraFen
{
	/// <summary>
	/// Level constants.
	/// </summary>
	public class CLevelDef
	{
		// Sort depth of a tile drawn through a render buffer: in front of the back-buffer entities,
		// as the tile map itself is.
		public const float TILE_ZBIAS = 0.1f;
	}
}
