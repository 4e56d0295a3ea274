/*
 * Holds one HUD popup message: its text ID, its localised text looked up at construction, a colour
 * and a sparkle flag.
 */
using TwoDeePSM;

namespace MiraFen
{
	public struct SHUDPopup
	{
		public string 	strTextID;
		public string 	strText;
		public EUIColour	eColour;
		public bool		bSparkles;

		public SHUDPopup( string strTextID, EUIColour eColour, bool bSparkles )
		{
			this.strTextID	= strTextID;
			// The text is looked up once here, so a later language change is not reflected in an
			// existing popup.
			this.strText	= CLocaliser.GetString( strTextID );
			this.eColour	= eColour;
			this.bSparkles	= bSparkles;
		}
	}
}
