// Stands in for the PlayStation Mobile SDK input and system events: standard input plays the game pad and touch screen.
// Each line is one step: button names held together and an optional frame count last ("Left Enter 3"),
// "tap X Y [N]" (screen pixels; down for N frames, default one, released the next) or "wait N". Blank lines and # lines are skipped.
using System;
using System.Collections.Generic;
using Sce.PlayStation.Core.Input;

namespace Sce.PlayStation.Core.Input
{
	[Flags]
	public enum GamePadButtons { Left = 1, Up = 2, Right = 4, Down = 8, Enter = 16, Back = 32, Start = 64, L = 128, R = 256 }

	public struct GamePadData
	{
		public GamePadButtons Buttons;
		public float AnalogLeftX, AnalogLeftY, AnalogRightX, AnalogRightY;
	}

	public static class GamePad
	{
		public static GamePadData GetData(int index) { return new GamePadData { Buttons = Sce.PlayStation.Core.Environment.SystemEvents.s_frame.Buttons }; }
	}

	public enum TouchStatus { None, Down, Up, Move }

	public struct TouchData
	{
		public TouchStatus Status;
		public float X, Y;
	}

	public static class Touch
	{
		public static List<TouchData> GetData(int index)
		{
			var list = new List<TouchData>();
			if (Sce.PlayStation.Core.Environment.SystemEvents.s_frame.Touch.Status != TouchStatus.None) list.Add(Sce.PlayStation.Core.Environment.SystemEvents.s_frame.Touch);
			return list;
		}
	}
}

namespace Sce.PlayStation.Core.Environment
{
	public static class SystemEvents
	{
		internal struct Frame { public GamePadButtons Buttons; public TouchData Touch; }

		internal static Frame s_frame;
		static Queue<Frame> s_steps = new Queue<Frame>();

		// Moves the input on by one frame; once standard input has ended and every step is used, the app closes.
		public static void CheckEvents()
		{
			string line;
			while (s_steps.Count == 0 && (line = Console.In.ReadLine()) != null)
			{
				Parse(line.Trim());
			}
			if (s_steps.Count == 0) System.Environment.Exit(0);
			s_frame = s_steps.Dequeue();
		}

		// For tests only: drops queued steps and held input, so the next CheckEvents reads Console.In afresh.
		public static void ResetInput()
		{
			s_steps.Clear();
			s_frame = new Frame();
		}

		static void Parse(string line)
		{
			if (line.Length == 0 || line[0] == '#') return;
			string[] w = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			var f = new Frame();
			int n = 1, end = w.Length;
			if (w[0].Equals("tap", StringComparison.OrdinalIgnoreCase))
			{
				// Pixel centres, normalised to -0.5..+0.5 about the screen centre.
				f.Touch = new TouchData { Status = TouchStatus.Down, X = (int.Parse(w[1]) + 0.5f) / 960 - 0.5f, Y = (int.Parse(w[2]) + 0.5f) / 544 - 0.5f };
				for (n = w.Length > 3 ? int.Parse(w[3]) : 1; n > 0; --n) s_steps.Enqueue(f);
				f.Touch.Status = TouchStatus.Up;
				s_steps.Enqueue(f);
				return;
			}
			if (w[0].Equals("wait", StringComparison.OrdinalIgnoreCase)) { n = int.Parse(w[1]); end = 0; }
			else if (int.TryParse(w[end - 1], out int c)) { n = c; --end; }
			for (int i = 0; i < end; ++i) f.Buttons |= Enum.Parse<GamePadButtons>(w[i], true);
			for (int i = 0; i < n; ++i) s_steps.Enqueue(f);
		}
	}
}
