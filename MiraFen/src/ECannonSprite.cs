namespace MiraFen
{
    /// <summary>
    /// Count is the number of sprite parts and must stay last.
    /// </summary>
    public enum ECannonSprite
    {
		Barrel,
		Base,
		Smoke,	//	This	isn't	really	a	sprite	at	the	moment	-	it	would	be	better	
				//	as	a	particle	-	but	the	sprites	predate	the	particle	system?	
		Count,

    }
}
