/*
 * Wraps one Bgm loaded from "Application\\" plus the given path, together with the single
 * BgmPlayer created from it, and exposes that player as Instance. Close stops the player, then
 * disposes the player and the Bgm; Instance must not be used after that.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Audio;
using Sce.PlayStation.Core.Environment;

namespace TwoDeePSM
{
    public class CSong
    {
        public BgmPlayer Instance
        {
            get
            {
                return m_bgmInstance;
            }
        }
        public EventHandler<EventArgs> BufferNeeded
        {
            set
            {
            }
        }
        private Bgm m_bgm = null;
        private BgmPlayer m_bgmInstance = null;

        public bool m_bLooping = false;


        private string m_strFilename = null;

        /// <summary>
        /// Loads the file at once; any exception from Bgm or CreatePlayer propagates out of the
        /// constructor and no CSong is produced.
        /// </summary>
        public CSong( string filename )
        {
            m_strFilename = filename;
            
            m_bgm = new Bgm( "Application\\" + filename );
            m_bgmInstance = m_bgm.CreatePlayer( );
           
        }
        

        public void Close( )
        {
            m_bgmInstance.Stop( );
            m_bgmInstance.Dispose( );
            m_bgm.Dispose( );
        }
    }

}
