/*
 * Plays one looping background song at a time through CSong, holding playback back until a
 * periodic poll in Update grants control. PlaySong replaces the current song, then either starts
 * it at once or raises PromptGameHasControl when control has not yet arrived. Update must be
 * called each frame with the elapsed time; every PollDelay seconds it grants control, starts any
 * song still waiting and refreshes IsGameMusicPlaying. Stop, Volume and the private start and
 * resume helpers all share currentSong and the gameHasControl flag, and a start or resume that
 * throws InvalidOperationException closes and drops the song.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Environment;

namespace TwoDeePSM
{
    public class CMusicPlayer
    {

        /// <summary>
        /// Refreshed only on a poll in Update, so it can lag the player's real status by up to
        /// PollDelay seconds.
        /// </summary>
        public bool IsGameMusicPlaying { get; private set; }

        /// <summary>
        /// The one song this player owns; every path that replaces or drops it calls Close first,
        /// so the old Bgm and player are disposed.
        /// </summary>
        CSong currentSong;

        public event EventHandler<System.EventArgs> PromptGameHasControl;

        public event EventHandler<System.EventArgs> PlaybackFailed;

        private const float PollDelay = 1f; //1 second delay

        /// <summary>
        /// Accumulates fTimeStep and is reset to 0 rather than reduced by PollDelay, so overshoot
        /// is discarded: with 0.4 second steps, polls happen at 1.2 and 2.4 seconds.
        /// </summary>
        private float gameHasControlTimer;


        private bool gameHasControl = false;

        public void game_Activated( object sender, System.EventArgs e )
        {
        }

        public void QueueDelegate( object sender, EventArgs e )
        {
        }

        

        /// <summary>
        /// The filename gets "Content\\" here and "Application\\" inside CSong. The previous song
        /// is closed before the new one is built.
        /// </summary>
        public void PlaySong( string szFilename )
        {
            if ( currentSong != null )
            {
                currentSong.Close( );
                currentSong = null;
            }
            CSong m_bgmInstance = new CSong( "Content\\" + szFilename );

            m_bgmInstance.BufferNeeded = QueueDelegate;

            currentSong = m_bgmInstance;
            // gameHasControl only becomes true after the first poll in Update. Before then a new
            // song is loaded and held until that poll starts it, and listeners are asked to take over.
            if ( gameHasControl )
            {
                PlaySongSafe( );
            }
            else
            {
                // Only raised while control is still pending; the song stays loaded but silent
                // until the first poll calls PlaySongSafe.
                if ( PromptGameHasControl != null )
                {
                    PromptGameHasControl( this, EventArgs.Empty );
                }
            }
        }

        public void Stop( )
        {
            if ( currentSong != null )
            {
                // The player is stopped only once control exists, but CSong.Close stops the player
                // itself as well, so the song is released either way.
                if ( gameHasControl )
                {
                    currentSong.Instance.Stop( );
                }
                currentSong.Close( );
                currentSong = null;
            }
        }

        /// <summary>
        /// The setter does nothing before control or without a song, swallows any exception and
        /// does not store the value, so the next PlaySongSafe replaces it with the master music
        /// volume. The getter returns 1.0 when no song is loaded.
        /// </summary>
        public float Volume
        {
            set
            {
                try
                {
                    if ( gameHasControl )
                    {
                        if ( currentSong != null )
                        {
                            currentSong.Instance.Volume = value;
                        }
                    }
                }
                catch ( Exception ) {}
            }
            get
            {
                if ( currentSong != null )
                {
                    return currentSong.Instance.Volume;
                }
                return 1.0f;
            }
        }

        public void Update(float fTimeStep)
        {
            gameHasControlTimer += fTimeStep;

            if (gameHasControlTimer >= PollDelay)
            {
                gameHasControlTimer = 0;

                // Once set, this flag is never cleared anywhere in this class.
                // Starts a song that was requested before control arrived.
                if ( !gameHasControl )
                {
                    gameHasControl = true;
                    PlaySongSafe( );
                }

                // IsGameMusicPlaying is true only when a song exists and its player reports
                // BgmStatus.Playing.
                if ( 
                    currentSong != null && 
                    currentSong.Instance.Status == BgmStatus.Playing && 
                    gameHasControl 
                )
                {
                    IsGameMusicPlaying = true;
                }
                else
                {
                    IsGameMusicPlaying = false;
                }
            }
        }

        /// <summary>
        /// Does nothing without a song. Volume is set from the master music volume and looping is
        /// always on. An InvalidOperationException closes and drops the song, so a later poll finds
        /// nothing to start; other exception types propagate.
        /// </summary>
        private void PlaySongSafe()
        {
            if ( currentSong == null )
            {
                return;
            }

            try
            {
                
                currentSong.Instance.Volume = 1 * CSoundSystem.GetMasterMusicVol();
                currentSong.Instance.Loop = true;
                currentSong.Instance.Play( );
            }
            catch ( InvalidOperationException )
            {
                currentSong.Close( );
                currentSong = null;
            }
        }

        /// <summary>
        /// Resumes the current song if there is one; on InvalidOperationException the song is
        /// closed and dropped just as in PlaySongSafe.
        /// </summary>
        private void ResumeSongSafe()
        {
            try
            {
                if ( currentSong != null )
                {
                    currentSong.Instance.Resume( );
                }
            }
            catch ( InvalidOperationException )
            {
                currentSong.Close( );
                currentSong = null;
            }
        }
    }

    
}
