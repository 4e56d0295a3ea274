/*
 * Loads WAV sounds as reference-counted assets shared through CAssetManager. LoadWAV looks up an
 * existing asset by group and name and adds a reference to it, or else builds a new CSound from
 * "Application\\Content\\" plus the name plus ".wav" and registers it.
 */
using System;
using Sce.PlayStation.Core.Audio;

namespace TwoDeePSM
{
    public class CSound : CAsset
    {
        ESoundFormat m_eFormat;

        Sound m_PSMSound;

        public static CSound LoadWAV(EAssetGroup eGroup, string szName)
        {
            // The cast throws InvalidCastException if a different asset type is stored under the
            // same group and name.
            CSound pSound = (CSound)CAssetManager.FindAsset ( eGroup, szName );
            if ( pSound != null )
            {
                pSound.AddRef ( );
                return pSound;
            }
            else
            {
                // The constructor is private, so LoadWAV is the only way to create a CSound and
                // every instance is registered with the manager.
                pSound = new CSound ( eGroup, szName);
                CAssetManager.AddAsset ( pSound );
                return pSound;
            }
        }

        public Boolean IsValid() { return true; }
        public ESoundFormat GetFormat() { return m_eFormat; }
        public Sound GetData() {return m_PSMSound;}

        CSound( EAssetGroup eGroup, string szName )
            : base( eGroup, szName ) 
        {
            // m_eFormat is assigned nowhere else in this class, so GetFormat returns
            // ESoundFormat.Invalid for every instance.
            m_eFormat = ESoundFormat.Invalid;

            m_PSMSound = new Sound( "Application\\Content\\" + szName + ".wav" );

        }
    }

    
}
