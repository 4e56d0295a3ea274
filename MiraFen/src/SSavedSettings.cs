namespace MiraFen
{
	/// <summary>
	/// Structure containing	user settings	that need to be saved state.
	/// </summary>
    public struct SSavedSettings
    {
        /// <summary>
        /// Settings that are saved and restored.
        /// </summary>
        public int iMusicVolume;
        public int iFXVolume;
        public bool bLetterboxed;
    }
}
