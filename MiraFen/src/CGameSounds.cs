/*
 * Holds a table of sound effect settings, loads one sound per row, and plays them by index with
 * random volume and pitch variation and, for positioned calls, distance falloff from the player.
 * It also tracks the current music track and combines a user volume, a fade and a timed duck into
 * one master music volume. Initialize must run before any Play or Loop call, and Update must be
 * called each frame for ducking to progress and then recover.
 */
using Sce.PlayStation.Core;
using TwoDeePSM;

namespace MiraFen
{
	//=============================================================================
	public  struct SGameSoundDef
	{
		/// <summary>
		/// Path of the WAV asset passed to CSound.LoadWAV.
		/// </summary>
		public string			szFileName;
		public float			fVolume;
		/// <summary>
		/// Largest fraction removed from fVolume at random on each play; 0 turns the variation off.
		/// </summary>
		public float			fVolRandom;
		public float			fPitch;
		/// <summary>
		/// Total width of the random pitch offset, centred on zero; 0 turns it off.
		/// </summary>
		public float			fPitchRandom;
		/// <summary>
		/// Audible radius in units of 64, used only by the positioned Play overload; 0 means the
		/// sound plays at any distance.
		/// </summary>
		public float			fFallOffDist;

		public SGameSoundDef(string szFileName, float fVolume, float fVolRandom, float fPitch, float fPitchRandom, float fFallOffDist)
		{
			this.szFileName		= szFileName	;
			this.fVolume		= fVolume		;
			this.fVolRandom		= fVolRandom	;
			this.fPitch			= fPitch		;
			this.fPitchRandom	= fPitchRandom	;
			this.fFallOffDist	= fFallOffDist	;
		}
	}

	//=============================================================================
	internal class CGameSounds
	{
		/// <summary>
		/// Play and Loop index this table with (int)eSound, so the row order must match the
		/// EGameSound values one to one.
		/// </summary>
		private static SGameSoundDef[]	g_aGameSoundDefs = new SGameSoundDef[] {
			//						File Name			 		Volume	VolRand	Pitch	PitchRand Fall-Off
			new SGameSoundDef( 		"audio\\acorn",			1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\fruit",			1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),			
			new SGameSoundDef( 		"audio\\jump",			1.0f,	0.0f,	1.0f,	0.3f,	0.0f		),
			new SGameSoundDef( 		"audio\\grapple",		1.0f,	0.0f,	1.0f,	0.2f,	0.0f		),
			new SGameSoundDef( 		"audio\\land",			0.4f,	0.2f,	1.0f,	0.2f,	0.0f		),
			new SGameSoundDef( 		"audio\\select",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\blip",			1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\ouch",			1.0f,	0.0f,	1.0f,	0.2f,	0.0f		),

			new SGameSoundDef( 		"audio\\wobble",		1.0f,	0.0f,	1.0f,	0.3f,	0.0f		),
			new SGameSoundDef( 		"audio\\enemypop",		1.0f,	0.0f,	1.0f,	0.0f,	12.0f		),
			new SGameSoundDef( 		"audio\\exitopen",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\exitshut",		0.45f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\levelcompleted",1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\kerching",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\tick",			1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\tock",			1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),

			new SGameSoundDef( 		"audio\\timewarning",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\alarm",			1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\addtime",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\powerup",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\powerdown",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\congratsacorns",1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\congratsfruit",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\congratstime",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),

			new SGameSoundDef( 		"audio\\failurescreen",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\splash",		1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\smallsplash",	1.0f,	0.2f,	1.0f,	0.3f,	15.0f		),
			new SGameSoundDef( 		"audio\\peashooter",	1.0f,	0.0f,	1.0f,	0.1f,	15.0f		),
			new SGameSoundDef( 		"audio\\bee",			0.7f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\babyget",		1.0f,	0.2f,	1.0f,	0.15f,	0.0f		),
			new SGameSoundDef( 		"audio\\achievement",	1.0f,	0.0f,	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\eggthrow",		1.0f,	0.0f,	1.0f,	0.1f,	15.0f		),

			new SGameSoundDef( 		"audio\\projectilesplat",1.0f,	0.0f,	1.0f,	0.3f,	8.0f		),
			new SGameSoundDef( 		"audio\\destructableblock", 1.0f, 0.2f,	1.0f,	0.2f,	10.0f		),
			new SGameSoundDef( 		"audio\\toggleblock", 	1.0f,	0.0f,	1.0f,	0.0f,	8.0f		),
			new SGameSoundDef( 		"audio\\progtreescoreinc", 1.0f, 0.0f, 	1.0f,	0.0f,	0.0f		),
			new SGameSoundDef( 		"audio\\batflap", 		0.7f,	0.0f,	1.0f,	0.0f,	8.0f		),
			new SGameSoundDef( 		"audio\\bird", 			1.0f,	0.0f,	1.0f,	0.2f,	15.0f		),
			new SGameSoundDef( 		"audio\\spiderdrop", 	1.0f,	0.0f,	1.0f,	0.2f,	10.0f		),
			new SGameSoundDef( 		"audio\\spiderbounce", 	1.0f,	0.0f,	1.0f,	0.2f,	10.0f		),
		};

		static public void Initialize()
		{
			// load audio files
			s_apGameSounds = new CSound[ g_aGameSoundDefs.Length ];

			for ( int i=0; i<g_aGameSoundDefs.Length; i++ )
			{
				// Rows keep the same index in s_apGameSounds, so each sound and its settings share
				// one index.
				s_apGameSounds[i] = CSound.LoadWAV( EAssetGroup.SFX, g_aGameSoundDefs[i].szFileName );
			}
		}

		static public void Shutdown()
		{
			// An empty name sends PlayMusic down its stop path.
			PlayMusic( "" );
		}

		static public void Update( float fTimeStep )
		{
			float	fFadeIn	= 1.0f;
			float	fFadeOut= 0.75f;

			// Saved so the master music volume is only pushed to the sound system when the duck
			// amount actually changed.
			float	fOldVol = s_fMusicDuck;

			if ( s_fMusicDuckTimer > 0.0f )
			{
				// With a time step of 0.1, ducking deepens by 0.1 per step and reaches full depth
				// in one second.
				s_fMusicDuckTimer -= fTimeStep;
				// fade in
				s_fMusicDuck = CMath.Min( 1.0f, s_fMusicDuck + fTimeStep * fFadeIn );
			}
			else
			{
				// fade out
				s_fMusicDuck = CMath.Max( 0.0f, s_fMusicDuck - fTimeStep * fFadeOut );

				// Once fully recovered the target goes back to 1, so a later duck starts from an
				// unchanged volume until DuckMusic sets a new target.
				if ( s_fMusicDuck <= 0.0f )
				{
					s_fMusicDuckTarget = 1.0f;
				}
			}
					
			if ( s_fMusicDuck != fOldVol )
			{
				UpdateMusicVolume();
			}
		}

		static public void Play( EGameSound eSound, float fVol=1.0f, float fPitch=1.0f )
		{
			if ( s_apGameSounds[(int)eSound] != null )
			{
				float	vol = g_aGameSoundDefs[(int)eSound].fVolume;
				float	pitch = g_aGameSoundDefs[(int)eSound].fPitch;

				float	fVolRand = g_aGameSoundDefs[(int)eSound].fVolRandom;
	
				if ( fVolRand > 0.0f )
				{
					// For land (0.4, random 0.2) this scales the volume by 0.8 to 1, giving 0.32
					// to 0.4 if RandomFloat returns 0 to 1.
					vol *= 1.0f - fVolRand * CMath.RandomFloat();
				}

				float fPitchRand = g_aGameSoundDefs[(int)eSound].fPitchRandom;
				float	p = 0.0f;
				if ( fPitchRand > 0.0f )
				{
					// If RandomFloat returns 0 to 1, this offsets pitch by -fPitchRand/2 to
					// +fPitchRand/2; jump (0.3) gets -0.15 to +0.15.
					p = CMath.RandomFloat() * fPitchRand - fPitchRand * 0.5f;
				} 
			
			
				// The caller's volume and pitch multiply the table values; the random pitch offset
				// is added after that.
				CSoundSystem.Play( s_apGameSounds[(int)eSound], fVol * vol, fPitch * pitch + p );
			}
		}

		static public void Play( EGameSound eSound, float fVol, float fPitch, SVector2D vPos )
		{
			if ( s_apGameSounds[(int)eSound] != null )
			{
				float	vol = g_aGameSoundDefs[(int)eSound].fVolume;
				float	pitch = g_aGameSoundDefs[(int)eSound].fPitch;

				// For enemypop (12) the radius is 768 units.
				float	falloff = g_aGameSoundDefs[(int)eSound].fFallOffDist * 64.0f;

				if ( falloff > 0.0f )
				{
					SVector2D	vPlayerPos = CGame.GetInstance().GetPlayerPosition();
	
					SVector2D	vDiff = vPlayerPos - vPos;

					float		fDist = vDiff.Magnitude();

					// Sounds beyond the radius are not played at all, not just played silently.
					if ( fDist > falloff )
					{
						return;
					}

					// Linear falloff: at 384 units from the player with a 768 radius the volume is
					// halved, and it is full at the player's position.
					float	fVolScale = ( falloff - fDist ) / falloff;

					vol *= fVolScale;
				}

				float	fVolRand = g_aGameSoundDefs[(int)eSound].fVolRandom;
	
				if ( fVolRand > 0.0f )
				{
					vol *= 1.0f - fVolRand * CMath.RandomFloat();
				}

				float fPitchRand = g_aGameSoundDefs[(int)eSound].fPitchRandom;
				float	p = 0.0f;
				if ( fPitchRand > 0.0f )
				{
					p = CMath.RandomFloat() * fPitchRand - fPitchRand * 0.5f;
				} 
			
			
				CSoundSystem.Play( s_apGameSounds[(int)eSound], fVol * vol, fPitch * pitch + p );
			}
		}
		
		static public void Loop( EGameSound eSound, uint uLoopID, float fVol, float fPitch )
		{
			// Looping sounds use only the base volume and pitch, with no random variation or
			// distance falloff.
			float	vol = g_aGameSoundDefs[(int)eSound].fVolume;
			float	pitch = g_aGameSoundDefs[(int)eSound].fPitch;
	
			CSoundSystem.Loop( s_apGameSounds[(int)eSound], uLoopID, fVol * vol, fPitch * pitch );
		}

		static public void PlayMusic( string strFileName )
		{
			bool	bForceReset = false;

			// Applied first so any new track starts at the current combined volume.
			UpdateMusicVolume();

			// Requesting the track that is already current does nothing, so callers can repeat
			// this every frame without restarting the music.
			if ( string.Compare( strFileName, s_szCurrentMusicFileName ) == 0 && !bForceReset )
			{
				// already playing this one
			}
			else if ( bForceReset )
			{
				s_szCurrentMusicFileName = "";
				CSoundSystem.StopMusic();
			}
			else
			{
				// Remembered so a repeat request for this name is recognised as already playing.
				s_szCurrentMusicFileName = string.Copy( strFileName );
				if ( string.Compare( strFileName, "" ) != 0 )
				{
					CSoundSystem.PlayMusic( strFileName );
				}
				else
				{
					// stopping music
					s_szCurrentMusicFileName = "";
					CSoundSystem.StopMusic();
				}
			}	
		}
		static public void StopMusic()
		{
			PlayMusic( "" );
		}

		static public void SetMusicFade( float fFade )
		{
			// Taken as 0 for no fade and 1 for silence, per the formula in UpdateMusicVolume.
			s_fMusicFade = fFade;
			UpdateMusicVolume();
		}

		static public void UpdateMusicVolume()
		{
			// Lerp with s_fMusicDuck as the weight: at duck 0 the target has no effect, and as the
			// duck grows the volume moves toward s_fMusicDuckTarget.
			float	fDuckVol = CMath.Lerp( 1.0f, s_fMusicDuckTarget, s_fMusicDuck );
			

			float	fFadeVol = ( 1.0f - s_fMusicFade ) * fDuckVol;

			// Final music volume is user setting times (1 - fade) times duck factor.
			float	fVol = s_fMusicVolume * fFadeVol;
	
			CSoundSystem.SetMasterMusicVol( fVol );
		}

		static public void DuckMusic( float fDuration, float fTargetVolScale=0.0f )
		{
			// A request is ignored, target included, when less time remains than the current duck,
			// so a short duck cannot cut off a longer one.
			if ( fDuration > s_fMusicDuckTimer )
			{
				s_fMusicDuckTimer	= fDuration;
				s_fMusicDuckTarget	= fTargetVolScale;
			}
		}
		
		static public void SetMasterVolumes( int iMusicVol, int iSFXVol )
		{
			// Settings are whole steps where each step adds a tenth of the limit: 7 gives 0.7 of
			// the limit and 10 gives the full limit.
			s_fMusicVolume	= g_fMusicVolumeLimit 	* ( (float)iMusicVol * 0.1f );
			s_fSFXVolume	= g_fSFXVolumeLimit 	* ( (float)iSFXVol * 0.1f );
			CSoundSystem.SetMasterSFXVol( s_fSFXVolume );
			UpdateMusicVolume();
		}
		
		private static CSound[]	s_apGameSounds;
		
		/// <summary>
		/// Starts null and is set to an empty string after music stops; it is compared by PlayMusic
		/// to skip repeat requests.
		/// </summary>
		private static string	s_szCurrentMusicFileName;
		private static float	s_fSFXVolume;
		private static float	s_fMusicVolume;

		private static float	s_fMusicFade;
		/// <summary>
		/// Current duck depth from 0 (none) to 1 (full), raised and lowered by Update.
		/// </summary>
		private static float	s_fMusicDuck = 0.0f;
		/// <summary>
		/// Seconds of duck left; while positive, Update deepens the duck, and once it runs out the
		/// duck recovers.
		/// </summary>
		private static float	s_fMusicDuckTimer = 0.0f;
		private static float	s_fMusicDuckTarget = 0.0f;


		private static float	g_fMusicVolumeLimit = 1.0f;		// set master music volume limit here
		private static float	g_fSFXVolumeLimit = 1.0f;		// set master sfx volume limit here
	}


}
