/*
 * Channel lifecycle states and sound data formats; Invalid is -1, so PCM8_Mono starts at zero.
 */
using Sce.PlayStation.Core.Audio;

namespace TwoDeePSM
{
	public enum ESoundChannelState
	{
		Inactive = 0,
		Active,
		Finished
	}
	
	public enum ESoundFormat
	{
		Invalid = -1,
		PCM8_Mono = 0,
		PCM8_Stereo,
		PCM16_Mono,
		PCM16_Stereo,
		ADPCM_Mono,
		ADPCM_Stereo,
		MP3,
		OGG,
		
		Count
	}
}
