/*
 * Wraps one playback slot. Play builds a fresh SoundPlayer from the sound's data and disposes any
 * earlier one, and Stop and Reset dispose it too. Update scales the volume by the master SFX level
 * and marks the slot Finished once the player reports Stopped. The pool owner reads the state each
 * frame to recycle Finished slots and to stop loops whose keep-alive flag was not renewed.
 * SetLooping must be called before Play, because Play copies the looping flag into the new player.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;

namespace TwoDeePSM
{
	public class CSoundChannel
	{
		private ESoundChannelState m_eState;
		private CSound m_Sound;
		private SoundPlayer m_Instance;
		private int m_iChannelID;
		private bool m_bLooping;
		private bool m_bLoopAlive;
		private float m_fVol;
		private float m_fPitch;
		private uint m_uLoopID;
		
		public int GetChannel()
		{
			return m_iChannelID;
		}
		
		public CSound GetSound()
		{
			return m_Sound;
		}
		
		public bool IsLooping()
		{
			return m_bLooping;
		}
		
		public ESoundChannelState GetState()
		{
			return m_eState;
		}
		
		public void SetState( ESoundChannelState eState )
		{
			m_eState = eState;
		}
		
		public void SetLooping( bool bLoop, uint uLoopID )
		{
			m_bLooping = bLoop;
			m_uLoopID = uLoopID;
		}
		
		public uint GetLoopID()
		{
			return m_uLoopID;
		}
		
		public void SetLoopAlive( bool bAlive )
		{
			m_bLoopAlive = bAlive;
		}

		public bool GetLoopAlive()
		{
			return m_bLoopAlive;
		}
		
		/// <summary>
		/// Applies the volume again every frame, so a change to the master SFX level reaches sounds
		/// already playing.
		/// </summary>
		public void Update()
		{
			if(m_Instance != null)
			{
				m_Instance.Volume = m_fVol * CSoundSystem.GetMasterSFXVol();

				if(m_Instance.Status == SoundStatus.Stopped)
				{
					m_eState = ESoundChannelState.Finished;	
				}
			}
		}
		
		public void Reset( int iChannelID )
		{
			m_eState = ESoundChannelState.Inactive;
			m_bLooping = false;
			m_uLoopID = 0;
			m_fVol = 1.0f;
			m_fPitch = 1.0f;
			m_iChannelID = iChannelID;
			m_Sound = null;
			
			if(m_Instance != null)
			{
				m_Instance.Dispose();
				m_Instance = null;
			}
		}
		
		public void Play( CSound pSound, float fVol, float fPitch ) 
		{
			// A null or invalid sound leaves the slot untouched, including any sound it is already
			// playing.
			if(pSound == null || pSound.IsValid() == false)
				return;

			if(m_Instance != null)
			{
				m_Instance.Stop();
				m_Instance.Dispose();
				m_Instance = null;
			}
			
			m_Sound 	= pSound;
			m_fVol 		= fVol;
			m_fPitch 	= fPitch;
			m_eState = ESoundChannelState.Active;
			m_Instance = pSound.GetData().CreatePlayer();
			// Clamped to 0..1; for example, volume 0.8 with master 0.5 gives 0.4.
			m_Instance.Volume = (float)CMath.Max(0, CMath.Min(m_fVol * CSoundSystem.GetMasterSFXVol(), 1.0f));
			m_Instance.PlaybackRate = m_fPitch;
			m_Instance.Loop = m_bLooping;
			m_Instance.Play();
		}
		
		public void Stop()
		{
			// Only an Active slot is stopped; Inactive or Finished slots keep their state.
			if(m_eState == ESoundChannelState.Active)
			{
				m_eState = ESoundChannelState.Inactive;	
				m_bLooping = false;
				m_bLoopAlive = false;
				
				if(m_Instance != null)
				{
					m_Instance.Stop();
					m_Instance.Dispose();
					m_Instance = null;
				}
			}
		}
		
		public void SetVolume( float fVol )
		{
			// Unchanged values and slots that are not Active are ignored.
			if(m_eState == ESoundChannelState.Active && m_fVol != fVol)
			{
				m_fVol = fVol;
    			
				if(m_Instance != null)
				{
					m_Instance.Volume = (float)CMath.Clamp(m_fVol * CSoundSystem.GetMasterSFXVol(), (float)0.0f, (float)1.0f);  // 0 - 1
				}
			}
		}
		
		public int GetVolume()
		{
			return 1;
		}
		
		public void SetPitch( float fPitch )
		{
			if(m_eState == ESoundChannelState.Active && m_fPitch != fPitch)
			{
				m_fPitch = fPitch;
    		
				if(m_Instance != null)
				{
					m_Instance.PlaybackRate = m_fPitch;
				}
			}
		}
	}
}
