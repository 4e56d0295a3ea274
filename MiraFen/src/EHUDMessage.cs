namespace MiraFen {
    /// <summary>
    /// Messages that the HUD can show.
    /// </summary>
    public enum EHUDMessage
    {
		AcornsCleared,
		BabiesCleared,
		FruitCleared,
		HurryUp,		//	Timer	is	getting	low	
		SuperSpeed,		//	Player	is	powered	up	with	superspeed	
		SuperJump,		//	Player	is	powered	up	with	superjump	
		Invincible,		//	Player	is	powered	up	with	invincibility	
		ExtraTime,		//	Player	collected	an	extra	timer	pickup	
		TimeWarning,	//	Player	has	a	chance	to	win,	but	they're	running	out	fo	time!
		ExitClosed,		//	Prompt	to	tell	the	player	that	they	didn't	collect	something
    }
}
