namespace MiraFen
{
    /// <summary>
    /// Count is the number of sprite parts and must stay last.
    /// </summary>
    public enum EProgTreeSprite 
    {
		LowerBase,		//	The	main	base	of	the	acorn	
		UpperBase,		//	An	overlay	for	the	above	used	for	the	glow	and	gamepad	icons
		LeftEdge,		//	A	little	filigree	on	the	left
		RightEdge,		//	And	one	on	the	right
		
		BGFill,
		DottedLine,
		AcornTop,
		ScrollBar,
		ScrollHandle,
		
		MrS,
		MrsS,
		
		BabyM,
		BabyF,
		
		Count,
	}
}
