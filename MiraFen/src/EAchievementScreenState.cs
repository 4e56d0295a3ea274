//**********************************************************
//*
//*	CAchievementScreen
//*
//**********************************************************
namespace MiraFen
{
	/// <summary>
	/// Phases of the achievements screen: Init, WaitingForLive, Display, or Error.
	/// </summary>
	enum EAchievementScreenState
	{
		Init,
		WaitingForLive,
		Display,
		Error
	}
}
