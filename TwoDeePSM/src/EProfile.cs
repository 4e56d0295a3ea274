/*
 * Profiling sections; Count equals three, the number of sections listed.
 */
using Sce.PlayStation.Core;

namespace TwoDeePSM
{
	public enum EProfile
	{
		Physics = 0,
		Update,
		Render,

		Count
	}
}
