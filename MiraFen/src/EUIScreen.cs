namespace MiraFen
{
	/// <summary>
	/// -1 means no screen, so real screens start at 0 and Count counts only them.
	/// </summary>
	public enum EUIScreen
	{
		None = -1,
		Paused,
		Results,
		Failed,
		Title,
		Options,
		Credits,
		Customization,
		LevelSelect,
		ConfirmationDialog,
		ProgressTree,
		Signpost,
		IntroMovie,	//	A	special	case,	not	really	a	screen	at	all
		IntroControls,
		Achievements,
		Leaderboards,
		Buy,
		About,
		Shop,
		Count
	}
}
