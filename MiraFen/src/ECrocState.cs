namespace MiraFen
{
    /// <summary>
    /// States of the croc's chomp cycle.
    /// </summary>
    public enum ECrocState
    {
        Idle,
        Opening,    //	Animating	up	to	open	the	mouth	
        Chomp,      //	Animating	down	to	close	the	mouth	
        Rising      //	Animating	up	to	return	to	idle	state	
    }
}
