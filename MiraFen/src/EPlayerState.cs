namespace MiraFen
{
    /// <summary>
    /// Lifecycle states of the player.
    /// </summary>
    public enum EPlayerState
    {
        Spawning,	//	Player	is	slowly	spawning	into	the	world
        Active,		//	Player	is	under	regular	control	
        Exiting,	//	Player	has	picked	up	allSqurrels	and	is	walking	into	the	exit
        Cannon,		//	Player	is	in	a	cannon,	just	waiting	to	be	fired
        Portal,		//	Player	has	been	sucked	into	a	portal	tile	
        Drowning,	//	Player	is	drowning	in	a	watery	transition	state
        Dying,		//	Player	is	doing	a	quick	animation	before	dying
        Dead,		//	Player	is	dying	and	waiting	to	respawn
        Inactive	//	Player	object	is	being	used	to	represent	another	state	(cinematic,	transition	imagery)	
    }
}
