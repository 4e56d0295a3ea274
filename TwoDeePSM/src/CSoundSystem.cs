/*
 * Keeps a static pool of sound channels plus one music player. Initialize must run first, because
 * it builds the pool that Play, Loop and Update index. Each Update steps every channel, resets
 * Finished ones so they are free again, and stops any looping channel whose keep-alive flag no
 * Loop call has set since the previous Update. One-shot sounds take the first Inactive channel and
 * are dropped when none is free.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;

namespace TwoDeePSM
{
	public class CSoundSystem
	{
		private static int s_iMaxChannels;
		private static float s_fMasterVolMusic;
		private static float s_fMasterVolSFX;
		private static int s_iMasterVolMusicFixed;			// 0-255
		private static int s_iMasterVolSFXFixed;			// 0-255
		private static CMusicPlayer s_pMusicPlayer;
		private static CSoundChannel[] s_pChannels;

		public static float GetMasterMusicVol()
		{
			return s_fMasterVolMusic;
		}
		
		public static float GetMasterSFXVol()
		{
			return s_fMasterVolSFX;
		}
		
		public static CMusicPlayer GetMusicPlayer()
		{
			return s_pMusicPlayer;
		}
		
		public static void Initialize( int iMaxChannels )
		{
			s_iMaxChannels = iMaxChannels;
			s_pChannels = new CSoundChannel[s_iMaxChannels];
			
			for(int i=0; i<s_pChannels.Length; i++)
			{
				s_pChannels[i] = new CSoundChannel();
				s_pChannels[i].Reset(i);
			}
			
			s_pMusicPlayer = new CMusicPlayer();			
		}
		
		public static void Shutdown()
		{
			if(s_pMusicPlayer != null)
			{
				s_pMusicPlayer.Stop();
			}
			
			
			s_pMusicPlayer = null;
		}
		
		public static void Update( float fTimeStep )
		{
			for(int i=0; i<s_iMaxChannels; i++)
			{
				s_pChannels[i].Update();
				
				if(s_pChannels[i].GetState() == ESoundChannelState.Finished)
				{
					s_pChannels[i].SetState( ESoundChannelState.Inactive );
					s_pChannels[i].Reset(i);
				}
					
			 	// Keep-alive handshake: Loop sets the flag and this clears it. Example: Loop in
			 	// frame 1 sets it and Update 1 clears it; with no Loop call in frame 2, Update 2
			 	// stops the channel.
			 	if(s_pChannels[i].IsLooping() && s_pChannels[i].GetState() == ESoundChannelState.Active)
				{	
					if(s_pChannels[i].GetLoopAlive() == false)
					{						
						s_pChannels[i].Stop();
					}
					else
					{
						s_pChannels[i].SetLoopAlive(false);
					}
				}
			}	

			s_pMusicPlayer.Update( fTimeStep );
		}
		
		public static void Play( CSound pData, float fVol, float fPitch )
		{
			CSoundChannel pChannel = GetFreeChannel();
			
			if(null == pChannel)
			{
				return;
			}
			
			pChannel.SetLooping(false, 0);
			pChannel.Play( pData, fVol, fPitch );
		}

		public static void Loop( CSound pData, uint uLoopID, float fVol, float fPitch )
		{
			// we need to check to make sure the sound isn't playing already.
			for(int i=0; i<s_iMaxChannels; i++)
			{
				// A match refreshes volume and pitch and renews the keep-alive instead of starting
				// a second copy; pData is not compared, so the loop ID alone decides which sound
				// this is.
				if(s_pChannels[i].GetState() == ESoundChannelState.Active
					&& s_pChannels[i].IsLooping()
					&& s_pChannels[i].GetLoopID() == uLoopID)
				{
					s_pChannels[i].SetVolume(fVol);
					s_pChannels[i].SetPitch(fPitch);
					s_pChannels[i].SetLoopAlive(true);
					
					return;
				}
			}
			
			CSoundChannel channel = GetFreeChannel();
			if( channel != null )
			{
				channel.SetLooping( true, uLoopID );
				channel.SetLoopAlive( true );
				channel.Play( pData, fVol, fPitch );
			}
		}

		public static void PlayMusic( string szFileName )
		{
			if(s_pMusicPlayer != null)
			{
				s_pMusicPlayer.PlaySong(szFileName);
			}
		}
			
		public static void StopMusic()
		{
			if(s_pMusicPlayer != null)
			{
				s_pMusicPlayer.Stop();
			}
		}

		/// <summary>
		/// Scans from index 0, so lower channels are reused first; returns null when every channel
		/// is Active or Finished, since Finished ones are reset only in Update.
		/// </summary>
		private static CSoundChannel GetFreeChannel()
		{
			for(int i=0; i<s_iMaxChannels; i++)
			{
				if(s_pChannels[i].GetState() == ESoundChannelState.Inactive)
				{
					return s_pChannels[i];
				}
			}
			
			return null;
		}
		
		public static void SetMasterMusicVol( float fVol )
		{
			fVol = CMath.Clamp(fVol, (float)0.0, (float)1.0);
			// The value is truncated: 0.5 gives 127.5, stored as 127.
			s_iMasterVolMusicFixed = (int)(fVol * 255);
			s_fMasterVolMusic = fVol;
			
			s_pMusicPlayer.Volume = s_fMasterVolMusic;
		}
		
		public static void SetMasterSFXVol( float fVol )
		{
			fVol = CMath.Clamp(fVol, (float)0.0, (float)1.0);
			s_iMasterVolSFXFixed = (int)(fVol * 255);
			s_fMasterVolSFX = fVol;
		}
	}
}
