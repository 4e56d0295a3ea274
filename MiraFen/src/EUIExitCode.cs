/*
 * Codes a UI screen returns to choose what follows, from None (0) to BuyScreen (14).
 */
namespace MiraFen
{
    public enum EUIExitCode
    {
        None,
		StartLevel,
		Resume,
		Restart,
		QuitToLevelSelect,
		QuitToTitleScreen,
		LevelComplete,
		ToProgressTree,
		HelpScreen,
		StartIntro,
		StartIntroFromOptions,
		ToCustomizeScreen,
		ToEndSequence,
		CreditsScreen,
		BuyScreen,
    }
}
