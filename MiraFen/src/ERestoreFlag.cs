/*
 * Bit flags combinable with |: PauseOnResume is 1, Tombstoned 16, InGame 256, and PlayedVid 512.
 */
using System;
namespace MiraFen
{
    [Flags]
	public enum ERestoreFlag
	{
		None			= 0,
		PauseOnResume	= 1 << 0,
		Tombstoned		= 1 << 4,
		InGame			= 1 << 8,
		PlayedVid		= 1 << 9,
	}
}
