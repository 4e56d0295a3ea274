// Stand-in for the device's web browser, which can't be had here: each address it is given to open is written to standard error as one line.
using System;

namespace TwoDeePSM
{
	public static class CBrowser
	{
		public static void Open(string szUrl)
		{
			Console.Error.WriteLine("browser: " + szUrl);
		}
	}
}
