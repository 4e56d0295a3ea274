/*
 * Entry point that creates the Main app, runs it, and disposes it on exit.
 */
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;
using TwoDeePSM;

namespace MiraFen
{
	public class AppMain
	{
		public static void Main(string[] args)
		{
			using(Main app = new Main())
			{
				app.Run();	
			}
		}
	}
}
