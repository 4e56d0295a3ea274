namespace MiraFen
{
	//**********************************************************
	//*
	//*	SAchievement
	//*
	//*	For keeping track of achieved and per-level achievements
	//*
	//**********************************************************
	public struct SAchievement 
	{
		/// <summary>
		/// A fixed definition paired with its progress and earned flag.
		/// </summary>
		public CAchievementDef		AchievementDef;
		public CAchievementState	State;
		public bool bEarned;
	}
}
