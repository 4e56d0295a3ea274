namespace MiraFen
{
    /// <summary>
    /// States of the cannon, in the order they are played.
    /// </summary>
    public enum ECannonState
    {
        Idle,
        Loading,    //	Animating	when	a	friendly	is	inside	
        Aiming,     //	Player	has	control	over	direction	
        Firing      //	Animation	after	firing	
    }
}
