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
}
