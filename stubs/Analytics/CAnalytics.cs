// Stand-in for the analytics service, which can't be had here: each event is written to standard error as one line.
using System;

namespace TwoDeePSM
{
	public static class CAnalytics
	{
		public static void Initialize(string sKey)
		{
		}

		public static void LogEvent(string sEvent)
		{
			Console.Error.WriteLine("analytics: " + sEvent);
		}

		public static void LogEventWithParam(string sEvent, string sParam, string sValue)
		{
			Console.Error.WriteLine("analytics: " + sEvent + " " + sParam + "=" + sValue);
		}
	}
}
