namespace MiraFen
{
    /// <summary>
    /// Count is the number of particle definitions, so new ones go just before it.
    /// </summary>
    public enum EParticleDef
    {
		PowerUp,//	Brighty-twinklies	used	for	power	up	sparkle	
		Poison,//	Greeny-yuckies	used	when	you	get	slimed	
		PoisonSmall,//	As	above,	but	smaller	grid	for	localised	splashes	
		LandingDust,//	Dust	clouds	you	sometimes	get	when	you	land	after	the	air
		Dust,//	Dust	effect,	used	for	running
		Toggle,//	Used	to	spawn	a	face	which	shows	the	state	change	on	a	switch	
		EnemyKill,//	Sparkly	effect	as	a	bee	or	similar	explodes	
		ShotImpact,//	Small	splash	for	when	a	bullet	is	shot	into	the	ground
		Acorn,//	Sparkly	version	of	pickup	icons,	used	when	you	collect	something
		Fruit,//	As	above	
		Baby,
		HUDPopup,//	Prompt	about	stuff	happening
		ProgTreeStars,//	Sparklies	shown	on	progression	tree	when	you	get	another	acorn
		SmallSplash,//	Splashes	and	foamy	waves	when	things	leave	the	water	but	not	
					//	entailed	enough	to	warrant	a	big	splash

		BigSplashA,//	Big	particle	effects	used	for	big	splashes	
		BigSplashB,//	As	above
		SnowSpray,//	Snow	spray	kicked-up	by	falling	
		DirtFragments,   //Dirt fragments per.
		Count
    }

}
