using System;
using System.IO;
using Sce.PlayStation.Core.Environment;

namespace MiraFen.Tests
{
	// Drives the program as Main.Run does: Initialize, then each frame the device's events, Update
	// and Render, with the input given as the stand-in's standard input.
	public static class GameDriver
	{
		public static StringWriter s_Log;

		// Starts the program in the test's output folder, which holds Application/; a fresh start
		// drops the save in Documents/ first.
		public static Main Start(string szInput, bool bFresh = true)
		{
			Directory.SetCurrentDirectory(AppContext.BaseDirectory);
			if (bFresh && Directory.Exists("Documents"))
			{
				Directory.Delete("Documents", true);
			}
			// The input never runs out inside a test, so the stand-in never closes the process.
			Console.SetIn(new StringReader(szInput + "\nwait 1000000\n"));
			SystemEvents.ResetInput();
			// The song the last run left playing ends with it, as it would with the process.
			if (TwoDeePSM.CSoundSystem.GetMusicPlayer() != null)
				typeof(Main).Assembly.GetType("MiraFen.CGameSounds").GetMethod("StopMusic").Invoke(null, null);
			s_Log = new StringWriter();
			Console.SetError(s_Log);
			Main app = new Main();
			app.Initialize();
			return app;
		}

		public static void Run(Main app, int iFrames)
		{
			for (int i = 0; i < iFrames; ++i)
			{
				SystemEvents.CheckEvents();
				app.Update();
				app.Render();
			}
		}

		// Runs until the condition holds, failing after iMaxFrames.
		public static void RunUntil(Main app, Func<bool> fnDone, int iMaxFrames, string szWhat)
		{
			for (int i = 0; i < iMaxFrames; ++i)
			{
				if (fnDone())
				{
					return;
				}
				Run(app, 1);
			}
			throw new Exception("not reached within " + iMaxFrames + " frames: " + szWhat);
		}
	}
}
