namespace MiraFen
{
    /// <summary>
    /// Behaviour modes of the bird enemy.
    /// </summary>
    public enum EBirdState
    {
        Patrol, //	Flying	straight	back	and	forth
        Chase,  //	Homing	towards	the	player	in	the	air
        Lob,    //	Throwing	an	egg	at	the	player	
        Retreat //	Flying	away	from	the	player
    }
}
