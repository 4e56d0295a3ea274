namespace MiraFen
{
	/// <summary>
	/// Count is the number of colours; the trailing comments hold each colour's RGBA values.
	/// </summary>
	public enum EUIColour
	{
		PlainText,		//	New	Colour(223,253,254,255)
		TitleText,		//	New	Colour(254,224,50,255)
		SelectedText,	//	New	Colour(50,255,50,255)
		GreyedText,		//	New	Colour(200,200,200,255)
		HUDText,		//	New	Colour(255,250,240,255)
		HUDText_Fruit,	//	New	Colour(34,166,40,255)
		HUDText_Success,//	New	Colour(70,225,60,255)
		HUDWarning,		//	New	Colour(192,4,24,255)
		Count
	}
}
