namespace Decoder
{
	// types of wave format data
	// PCM for uncompressed, and standard IMA/ADPCM for the others.
	public enum WAVE_FORMAT
	{
		/// <summary>
		/// These values are the format codes used in the wave file header.
		/// </summary>
		UNKNOWN   = 0x0000,
		PCM       = 0x0001,             
		ADPCM 	  = 0x0002,             
		IMA_ADPCM = 0x0011,
	}
}
