namespace MiraFen
{
    /// <summary>
    /// Kinds of projectile.
    /// </summary>
    public enum EProjectileType
    {
		Peashooter,	
		BirdEgg		//	Constant	speed	on	a	slide,	otherwise	same	as	peashooter

    }
}
