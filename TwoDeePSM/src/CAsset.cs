/*
 * Base class for each managed asset: it holds a group, a name and a reference count, and has
 * virtual Dispose and device-reset hooks, empty here, that CAssetManager calls on each stored
 * asset.
 */
namespace TwoDeePSM
{
    public class CAsset
    {
        private EAssetGroup m_eGroup;
        private string m_szAssetName;
        private int m_iReferenceCount;

        public CAsset(EAssetGroup eAssetGroup, string szAssetName)
        {
            m_eGroup = eAssetGroup;
            // The name goes through the same CleanAssetName step that FindAsset applies to its
            // query, so stored and searched names are handled alike.
            CAssetManager.CleanAssetName(ref m_szAssetName, szAssetName);
            // The creator holds the first reference.
            m_iReferenceCount = 1;
        }

        public virtual void Dispose()
        {
        }
        public virtual void PreDeviceReset()
        {
        }
        public virtual void PostDeviceReset()
        {
        }


        //	Interrogation
        public EAssetGroup GetAssetGroup()
        {
            return m_eGroup;
        }
        public string GetAssetName()
        {
            return (m_szAssetName);
        }
        public void AddRef()
        {
            ++m_iReferenceCount;
        }
        public int GetRefCount()
        {
            return m_iReferenceCount;
        }
        public void ZeroRefCount()
        {
            // MarkAsUnreferenced calls this for a whole group; an AddRef after that lifts the
            // count above zero, so the asset survives FlushUnreferencedAssets.
            m_iReferenceCount = 0;
        }
    }
}
