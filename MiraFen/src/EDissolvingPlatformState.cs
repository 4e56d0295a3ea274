namespace MiraFen
{
    /// <summary>
    /// States of a dissolving platform, in the order it cycles through them.
    /// </summary>
    public enum EDissolvingPlatformState
    {
        Active,		//	Solid
		Shaking,	//	Telegraph	that	blocks	are	on	the	verge	of	collapse	
		Falling,	//	Blocks	have	all	collapsed	and	are	falling	away	
		Waiting,	//	Blocks	are	gone,	waiting	to	appear	again	
		Spawning	//Blocks	have	been	spawned,	but	just	as	an	opaque	outline
    }
}
