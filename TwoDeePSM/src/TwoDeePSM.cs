using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Imaging;
using Sce.PlayStation.Core.Input;

namespace TwoDeePSM
{
	/// <summary>
	/// Values index per-key tables, so Max must stay last.
	/// </summary>
	public enum EKeys
	{
		Left = 0,
		Right,
		Up,
		Down,
		ActionA,	// primary action
		ActionB,	// secondary action
		ActionX,	// start
		ActionY,	// screen clear
		ActionBack,	// back button
		ActionPause,// pause button
		ActionLBumper,
		ActionRBumper,
		
		Max
	}
	
	public enum EOpenMode
	{
		EFileRead,
		EFileWrite,
		EFileReadSaveData,
		EFileWriteSaveData,
		EFileCheckExists
	}
	
	public enum ERenderCount
	{
		Verts = 0,
		Batches,
		OptiBatches,
		Meshes,

		Count
	}

	public enum EDeviceType
	{
		PC = 0,
		SDPhone,
		HDPhone,
		Tablet,
		Console,
	}
	
	public enum EDevicePlatform
	{
		IOS = 0,
		Android,
		PC,
		XNA,
		Unknown,
	}
	
	/// <summary>
	/// None is 0, so a default value means no piracy.
	/// </summary>
	public enum EPiracy
	{
		None = 0,
		Jailbroken,
		Cracked,
	}
	
	public enum EDeviceFeature
	{
		Video = 0,
		Stats,
		IAPs,
		Analytics,
		/// <summary>
		/// Count must remain the last entry, as it sizes per-feature storage.
		/// </summary>
		ThirtyFPSCap,
	
		Count
	}

	// Structs
	public struct STouch
	{
		public bool 		bDown;
		public bool 		bTap;
		public SVector2D 	vDownPos;
		public SVector2D 	vCurrPos;
		public SVector2D 	vLastPos;
		public SVector2D 	vDownPosWorld;
		public SVector2D 	vCurrPosWorld;
		public SVector2D 	vLastPosWorld;
	}

	public struct S2DBoundingCircle
	{
		public SVector2D	vPos;
		public float		fRadius;
	}

	/// <summary>
	/// Engine front door: starts and steps every subsystem, and answers device queries for the
	/// PS Vita the stand-in SDK plays.
	/// </summary>
	public static class CBase
	{
		public const int MAX_SOUND_CHANNELS = 16;

		private static float s_fTimeStep = 16.666667f / 1000.0f;

		public static void PreInitialize()
		{
		}

		/// <summary>
		/// The order matters: the default texture registers with the asset manager, and the game
		/// reads CLocaliser.CurrentLang to choose its font.
		/// </summary>
		public static void Initialize(GraphicsContext graphics)
		{
			CAssetManager.Initialize();
			CXForm2D.Initialize();
			CRender.Initialize(graphics);
			CInput.Initialize();
			CSoundSystem.Initialize(MAX_SOUND_CHANNELS);
			// The device has no language setting here, so the process culture picks it; an
			// unshipped language falls back to en-US inside CLocaliser.
			CLocaliser.LoadLocalisation(System.Globalization.CultureInfo.CurrentUICulture.Name);
		}

		public static void Update(float fTimeStep)
		{
			s_fTimeStep = fTimeStep;
			CInput.Update();
			CSoundSystem.Update(fTimeStep);
		}

		public static void BeginFrame()
		{
			CRender.BeginFrame();
		}

		public static void EndFrame()
		{
			CRender.EndFrame();
		}

		public static float GetTimeStep()
		{
			return s_fTimeStep;
		}

		public static void ResetTimeStep(float fTimeStep)
		{
			s_fTimeStep = fTimeStep;
		}

		public static EDeviceType GetDeviceType()
		{
			return EDeviceType.Console;
		}

		/// <summary>
		/// A PS Vita with the PSM store: purchases, the intro video and the engine's own CStats
		/// are there, but there is no analytics service and no 30 fps cap.
		/// </summary>
		public static bool FeatureSupported(EDeviceFeature eFeature)
		{
			return eFeature == EDeviceFeature.IAPs || eFeature == EDeviceFeature.Video || eFeature == EDeviceFeature.Stats;
		}

		public static bool IsFocused()
		{
			return true;
		}

		public static bool ShowDebugOutput()
		{
			return false;
		}

		public static float GetUIMipBias()
		{
			return 0.0f;
		}

		// Hands the address to the device's browser.
		public static void OpenUrl(string szUrl)
		{
			CBrowser.Open(szUrl);
		}

		public static void RequestQuit()
		{
			System.Environment.Exit(0);
		}

		// There is no video player, so every video has finished at once.
		public static void PlayVideo(string szFile)
		{
		}

		public static bool VideoFinished()
		{
			return true;
		}

		public static void StartAccelerometer()
		{
		}

		public static void YieldMS(int iMS)
		{
			System.Threading.Thread.Sleep(iMS);
		}
	}
}

// Named by the game's using directives; the types they once held now live in TwoDeePSM.
namespace TwoDeePSM.Localisation { static class Unused { } }
namespace TwoDeePSM.Input { static class Unused { } }
