namespace MiraFen
{
    /// <summary>
    /// States of the progression tree's animation.
    /// </summary>
    public enum EProgTreeState
    {
        ScrollToTop,		//Scrolling	the	tree	so	that	the	first	unearned	statistic	is	at	the	bottom	
		AnimateStatLine,	//Some	statistic's	achieved	value	increased	
		CountAcorns,		//We've	got	a	new	acorn(s)	
		Idle				//Perfectly	idle,	no-one	can	top	this!	
	}
}
