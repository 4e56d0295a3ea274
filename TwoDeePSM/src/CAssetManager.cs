/*
 * Keeps every loaded asset in one static table of fixed size, shared by all callers. Initialize
 * must run first, because each other method indexes the table. AddAsset stores an asset and
 * FindAsset looks it up by name and group. Unloading works in two steps: MarkAsUnreferenced zeroes
 * the counts of a group, callers re-take what they still need through AddRef, and
 * FlushUnreferencedAssets disposes the rest. FlushGroup, FlushAsset and Shutdown dispose assets
 * directly, and the device-reset calls are passed on to each stored asset.
 */
namespace TwoDeePSM
{
    public class CAssetManager
    {
        public const int ASSETNAME_LENGTH = 64;
        /// <summary>
        /// Sets the size of the table and bounds every loop below.
        /// </summary>
        public const int MAX_ASSETS = 256;

        protected static CAsset[] s_pAssets;
        /// <summary>
        /// Holds -1 while nothing is stored; AddAsset raises it to the highest slot it has filled.
        /// </summary>
        protected static int s_iLastLoadedAsset;

        public static void Initialize()
        {
            // Until this runs, s_pAssets is null and every other method here would throw.
            s_pAssets = new CAsset[MAX_ASSETS];
            for (int i = 0; i < MAX_ASSETS; ++i)
            {
                s_pAssets[i] = null;
            }
            s_iLastLoadedAsset = -1;
        }

        /// <summary>
        /// Disposes each stored asset whatever its group or count. The array itself stays
        /// allocated, so assets can be added again afterwards.
        /// </summary>
        public static void Shutdown()
        {
            for (int i = 0; i < MAX_ASSETS; ++i)
            {
                if (s_pAssets[i] != null)
                {
                    s_pAssets[i].Dispose();
                    s_pAssets[i] = null;
                }
            }
            s_iLastLoadedAsset = -1;
        }

        public static void PreDeviceReset()
        {
            // Walks the slots in index order, skipping empty ones; the CAsset base hooks do
            // nothing unless a subclass overrides them.
            for (int ii = 0; ii < MAX_ASSETS; ++ii)
            {
                if (s_pAssets[ii] != null)
                {
                    s_pAssets[ii].PreDeviceReset();
                }
            }
        }

        public static void PostDeviceReset()
        {
            for (int ii = 0; ii < MAX_ASSETS; ++ii)
            {
                if (s_pAssets[ii] != null)
                {
                    s_pAssets[ii].PostDeviceReset();
                }
            }
        }

        public static void FlushAsset(ref CAsset pAsset, EAssetGroup eGroup)
        {
            for (int ii = 0; ii < MAX_ASSETS; ++ii)
            {
                // Matches by reference and by group. If pAsset is not stored under eGroup, nothing
                // is disposed and the caller's reference stays set.
                if (s_pAssets[ii] == pAsset && pAsset.GetAssetGroup() == eGroup)
                {
                    s_pAssets[ii].Dispose();
                    s_pAssets[ii] = null;
                    // Clears the caller's variable through ref, so the caller no longer holds the
                    // disposed asset.
                    pAsset = null;
                    return;
                }
            }
        }

        /// <summary>
        /// Only sets counts to zero; nothing is freed until FlushUnreferencedAssets runs.
        /// </summary>
        public static void MarkAsUnreferenced(EAssetGroup eGroup)
        {
            for (int ii = 0; ii < MAX_ASSETS; ++ii)
            {
                if (s_pAssets[ii] != null
                && s_pAssets[ii].GetAssetGroup() == eGroup)
                {
                    s_pAssets[ii].ZeroRefCount();
                }
            }
        }

        public static void FlushUnreferencedAssets()
        {
            for (int ii = 0; ii < MAX_ASSETS; ++ii)
            {
                if (s_pAssets[ii] != null)
                {
                    // Any asset still at zero is freed, whatever its group, so assets from other
                    // groups that were zeroed earlier go too.
                    if (s_pAssets[ii].GetRefCount() <= 0)
                    {
                        s_pAssets[ii].Dispose();
                        s_pAssets[ii] = null;
                    }
                    s_iLastLoadedAsset = ii;
                }
            }
        }

        public static void FlushGroup(EAssetGroup eGroup)
        {
            for (int ii = 0; ii < MAX_ASSETS; ++ii)
            {
                if (s_pAssets[ii] != null)
                {
                    if (s_pAssets[ii].GetAssetGroup() == eGroup)
                    {
                        // Yield a frame before freeing this asset to
                        // let the GPU finish rendering with it.
                        CBase.YieldMS(0);

                        s_pAssets[ii].Dispose();
                        s_pAssets[ii] = null;
                    }
                    s_iLastLoadedAsset = ii;
                }
            }
        }

        public static void AddAsset(CAsset pAsset)
        {
            // Takes the first empty slot, so freed slots are reused lowest first. Example: slots 0
            // to 2 are full and the last index is 2; after slot 1 is flushed, the next add goes to
            // slot 1 and the last index stays 2.
            for (int ii = 0; ii < MAX_ASSETS; ++ii)
            {
                if (s_pAssets[ii] == null)
                {
                    // Yield a frame in case the GPU is reading
                    // a slot we are overwriting.
                    CBase.YieldMS(0);

                    s_pAssets[ii] = pAsset;
                    if (ii > s_iLastLoadedAsset)
                    {
                        s_iLastLoadedAsset = ii;
                    }
                    // When all MAX_ASSETS slots are taken, the loop ends without storing the
                    // asset.
                    return;
                }
            }
        }

        public static T LoadAsset<T>(EAssetGroup eGroup, string szAssetName)
        {
            return default(T);
        }

        public static CAsset FindAsset(EAssetGroup eGroup, string szAssetName)
        {
            string szCleanedAssetName = new string(new char[ASSETNAME_LENGTH]);
            CleanAssetName(ref szCleanedAssetName, szAssetName);

            // Search for resource
            for (int ii = 0; ii < MAX_ASSETS; ++ii)
            {
                if (s_pAssets[ii] != null)
                {
                    // Both the name and the group must match, and the first match in slot order
                    // wins; callers such as LoadFont cast the result to their own type.
                    if (string.Compare(szCleanedAssetName, s_pAssets[ii].GetAssetName()) == 0
                    && s_pAssets[ii].GetAssetGroup() == eGroup)
                    {
                        return s_pAssets[ii];
                    }
                }
            }
            // Null tells the caller to create and add a new asset.
            return null;
        }

        /// <summary>
        /// The CAsset constructor and FindAsset both call this, so names are stored and looked up
        /// through one routine.
        /// </summary>
        public static void CleanAssetName(ref string szOut, string szIn)
        {
            szOut = szIn;

            char[] szBuffer = szOut.ToCharArray();
            int iLen = szOut.Length;

            for (int ii = 0; ii < iLen; ++ii)
            {
                // Make lower case
                if (szBuffer[ii] >= 'A' && szBuffer[ii] <= 'Z')
                {
                    szBuffer[ii] += (char)('a' - 'A');
                }

				//Convert paths to windows
                if (szBuffer[ii] == '/') szBuffer[ii] = '\\';
            }
        }
    }
}
