namespace MiraFen
{
	/// <summary>
	/// Life states of an enemy.
	/// </summary>
	public enum EnemyState
	{
		Active,	//	Alive	and	active
		Dying	//	Doing	a	quick	transition	for	if	it	interacts	with	the	player	and	dies	
	}
}
