using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Input;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;

namespace TwoDeePSM
{
	/// <summary>
	/// Screens move through these states in the listed order.
	/// </summary>
	public enum EUIScreenState
	{
		Inactive,
		Entering,
		Active,
		Exiting,
		Finished
	}
	
	/// <summary>
	/// How a screen is put on or taken off the screen stack.
	/// </summary>
	public enum EUIActivateType
	{
		InitialScreen,
		InitialScreenNoTransition,
		PushScreen,
		PushScreenNoTransition,
		PopScreen,
		PushWithoutActivate,
		PopFrom,
		Exit,
		// Transition styles the game's CUI tests for; each pushes like PushScreen.
		Anim,
		Wipe,
		IAPSwirl
	}
}
