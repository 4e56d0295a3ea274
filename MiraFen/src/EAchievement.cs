//Note: these values are used as indicies to access SAchievementDef array in CAchievementManager. DO NOT re-order them after shipping.
namespace MiraFen
{
	/// <summary>
	/// Used as array indices; NUM_ACHIEVEMENTS gives the array size, so new entries go just before
	/// it.
	/// </summary>
	public enum EAchievement
	{
		EAchi_Year1,
		EAchi_Year2,
		EAchi_Year3,
		EAchi_Year4,
		EAchi_Year1FullClear,
		EAchi_Year2FullClear,
		EAchi_Year3FullClear,
		EAchi_Year4FullClear,
		EAchi_Perfectionist,	//	Collect	all	the	acorns	in	a level
		EAchi_HourPlayed,			//	Play	the	game	for	1	hour	
		EAchi_GrappleCombo,		//	Grapple	3	things
		EAchi_GrappleMaster,	//	Grapple	15	things
		EAchi_JollyJumper,		//	Collect	a	Super	Jump	while	already	jumping	
		EAchi_FruitFrenzy,		//	Collect	5	fruits	without	landing	
		EAchi_ComboKill,		//	Kill	3	enemies	in	one	jump	
		EAchi_MultiKill,	//	Kill	6	enemies	in	one	jump	
		EAchi_Pinball,		//	Bounce	off	7	springs	in	one	throw	
		EAchi_Elevators,		//	Use	lots	of	moving	platforms	in	one	level	signpost	maze	
		EAchi_SparkleMotion,	//	Collect	all	the	stars	in	the	festive	level	
		EAchi_NiceCatch,		//	Catch	the	conker	pickup	in	the	air	
		/// <summary>
		/// Keep this last; its value is the count of achievements.
		/// </summary>
		NUM_ACHIEVEMENTS
	}
}
