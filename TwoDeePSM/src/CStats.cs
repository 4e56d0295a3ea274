using System;
using System.Collections.Generic;
using Sce.PlayStation.Core;

namespace TwoDeePSM
{
	
	/*	Placeholders for leaderboard classes that are declared in function signatures. */
	public class CBoardEntry
	{
		public string Ranking;
		public string ID;
		public long Value;
		
		public CBoardEntry()
		{
		}
		/// <summary>
		/// Ranking is always "1" for entries built from this constructor.
		/// </summary>
		public CBoardEntry(string ID, long Value)
		{
			Ranking = "1";
			this.ID = ID;
			this.Value = Value;
		}
	}
	
	public class CBoard
	{
		public string ID;
		public int entryCount;
		public bool bCanPageUp;
		public bool bCanPageDown;
	}

	public class CStats
	{
		protected static bool s_bIsAuthenticated;
		protected static bool s_bIsBusy;
		protected static bool s_bLastOpSucceeded;
		protected static Exception s_LastOpException;
		
		static List<CBoardEntry> s_EntryList;	// Registered for "Placeholders" above
		static CBoard s_BoardData;				// Registered for "Placeholders" above
		
		public static Exception GetLastOpException()
		{
			return s_LastOpException;
		}

		public static void SetAuth(bool value)
		{
			s_bIsAuthenticated = value;
		}
		
		public static void LogError(string message, Exception e)
		{
			// The message argument is not stored. Only the exception and the failure flags are
			// kept.
			s_LastOpException = e;
			s_bIsBusy = false;
			s_bLastOpSucceeded = false;			
		}
		// The stats are kept on the device, so the player is signed in from the start.
		public static void Initialize()
		{
			SetAuth(true);
		}
		
		public static void Shutdown()
		{
			s_bIsAuthenticated = false;
		}
		
		public static bool IsAuthenticated()
		{
			return s_bIsAuthenticated;
		}
		
		public static bool IsBusy()
		{
			return s_bIsBusy;
		}
		
		public static bool LastOperationSucceeded()
		{
			return s_bLastOpSucceeded;
		}

		/// <summary>
		/// Completion handler for an async report: it clears busy and marks the operation as
		/// succeeded.
		/// </summary>
		protected static void ReportAchievementCallback(IAsyncResult r)
		{
			s_bIsBusy = false;
			s_bLastOpSucceeded = true;
		}

		public static bool ReportAchievementProgress(string szID, int iPercent)
		{
			// The device takes the report at once when the player is signed in.
			s_bIsBusy = false;
			s_bLastOpSucceeded = IsAuthenticated();
			
			return s_bLastOpSucceeded;
		}
		
		public static bool ReportLeaderboardScore(string szID, int iScore)
		{
			s_bIsBusy = false;
			s_bLastOpSucceeded = IsAuthenticated();
			// Returns true whether or not the user is authenticated.
			return true;
		}

		public static void RequestLeaderboardEntries(string szLeaderboardID, int index, int count)
		{
			s_bIsBusy = false;
			s_bLastOpSucceeded = IsAuthenticated();
		}

		/// <summary>
		/// Returns an object, so callers must cast it to CBoard.
		/// </summary>
		public static object GetCurrentBoardData()
		{
			return s_BoardData;
		}

		public static object GetLastRequestData()
		{
			return s_EntryList;
		}

		public static void ResetAchievements()
		{
		}
	}
}
