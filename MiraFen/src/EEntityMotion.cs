namespace MiraFen
{
    /// <summary>
    /// Ways an entity can move; each value is its own motion model.
    /// </summary>
    public enum EEntityMotion
    {
        None,		//	Doesn't	move	at	all
        Linear,		//	Move	in	a	straight	line	by	the	given	distance	then	back	again
        Sine,		//	Use	a	sine	wave	for	smooth	bobbing	back	and	forth
        Orbit,		//	Move	around	a	circle	with	a	given	radius	at	a	given	rate
        OneWay,		//	Move	the	tile	on	a	set	path,	until	it	reaches	a	target,	then	fade	out	
        Waypointed,	//	Make	the	entity	follow	a	pre-defined	path	of	waypoints	
        Pendulum,	//	Swing	back	and	forth	like	a	pendulum	
    }
}
