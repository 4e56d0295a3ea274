/*
 * Names the asset groups; Count comes after the last one and equals fourteen.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;

namespace TwoDeePSM
{
	public enum EAssetGroup
	{
		Permanent = 0,
		Loading,
		Level,
		HUD,
		Transitions,
		FrontEnd,
		FrontEndTemp,
		FrontEndBackdropOne,
		FrontEndBackdropTwo,
		Player,
		Enemy,
		Cutscene,
		Music,
		SFX,
		
		Count
	}
}
