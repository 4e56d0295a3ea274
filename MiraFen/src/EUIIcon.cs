namespace MiraFen
{
    /// <summary>
    /// Max is the number of icons and must stay last.
    /// </summary>
    public enum EUIIcon
    {
		SmallTick,
		SmallAcorn,
		SmallStar,
		SmallFruit,
		SmallSkull,		//	Down	in	the	dumps	-	not	challenging	himself	-	hasn't	yet	beaten	it	
		SmallBaby,
		SmallMrS,

		BigStar,	//	Bigger	version	of	the	acorn,	used	to	represent	gold	stars	in	the	interface
		BigAcorn,	//	Not	a	UI	icon	-	but	also	used	for	gold-acorn-ness
		TreeAcorn,	//	Filled-in	acorn	for	the	tree
		Fruit1,		//	Icons	for	the	5	levels	of	fruit
		Fruit2,
		Fruit3,
		Fruit4,
		Fruit5,
		GameCtr,		//	Game	Center	icon	used	in	some	decorations
		Arrow,		//	Big	rounded	arrow	for	things	like	the	casting	off	button
		SkipVideo,
		HelpButton,
		ShopButton,
		MiniRays,
		IAPSwirl,
		TapMe,
		LeaderboardWorld,
		LeaderboardMe,
		LeaderboardFriends,
		BuyButton,
		Max
    }
}
