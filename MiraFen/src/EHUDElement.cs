namespace MiraFen {
    //Note:	DO	NOT	reorder	this	list	in	the	shipped	product	
    public enum EHUDElement
    {
        /// <summary>
        /// The order is relied on; new elements go just before Count.
        /// </summary>
        ButtonArrow,
        ButtonJump,
        PanelTimer,
        PanelAcorns,
        PanelBabies,
        PanelFruit,
        Needle,
        TickOverlay,
        BossOMeterLeft,
        BossOMeterMid,
        BossOMeterRight,
        Heart,
        CompassArrow,
        CompassAcorn,
        CompassBaby,
        CompassFruit,
		CompassExit,
		Count,
    }
}
