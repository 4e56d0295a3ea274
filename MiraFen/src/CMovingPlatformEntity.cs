/*
 * Moving platforms travel on a path through the pathed-entity base, with their position advanced
 * in PreUpdate, and are drawn as one sprite over a groove mesh. Each platform joins a static table
 * of at most 32 at the end of Init, which callers read through GetCount and Get and which Reset
 * empties. Because joining happens after the path check, the first platform initialised on a given
 * path builds the groove and later platforms with an equal path skip it. Subclasses that report
 * IsSpring build no groove at all.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CMovingPlatformEntity : CPathedEntity
    {
        protected const int MaxMovingPlatforms = 32;

        protected static int s_iNumMovingPlatforms = 0;
        protected static CMovingPlatformEntity[] s_aMovingPlatforms = new CMovingPlatformEntity[MaxMovingPlatforms];

        protected CSpriteSet m_MainSprites;
        protected bool m_bActive;

        protected static SSpriteFrame[] s_aMovingPlatformFrames = new SSpriteFrame[]
        {
            new SSpriteFrame( 0,  0, 134, 32, 134-67, 6 ),
        };

        public static void Reset()
        {
            s_iNumMovingPlatforms = 0;
        }

        public static int GetCount()
        {
            return s_iNumMovingPlatforms;
        }

        public static CMovingPlatformEntity Get(int iIdx)
        {
            return s_aMovingPlatforms[iIdx];
        }

        public CMovingPlatformEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr,inst)
        {
            m_MainSprites = new CSpriteSet();
            m_MainSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.MovingPlatform), s_aMovingPlatformFrames, 1);

            m_bActive = true;
        }

        public override void Init()
        {
            // true moves the platform in PreUpdate instead of in Update.
            Init(true);

            // The groove is drawn offset by 9 in Y from the path through the platform's position.
            SVector2D vOfs = new SVector2D(0.0f, 9.0f);

            if (!IsSpring())
            {
                bool bFound = false;

                for (int i = 0; i < s_iNumMovingPlatforms; ++i)
                {
                    CPathedEntity eMov = s_aMovingPlatforms[i];
                    if (eMov.PathsEqual(this))
                    {
                        bFound = true;
                    }
                }

                if (!bFound)
                {
                    InitPathMesh(vOfs);
                }
            }

            const float fHalfWidth = 61.0f;
            const float fMaxGlideDistance = 24.0f;
            // Collision reaches 61 to each side of the position; the other two arguments are 2 and
            // a maximum glide distance of 24.
            SetCollisionBounds(fHalfWidth, fHalfWidth, 2.0f, fMaxGlideDistance);

            // A 33rd platform still moves and draws but is left out of the table.
            if (s_iNumMovingPlatforms < MaxMovingPlatforms)
            {
                s_aMovingPlatforms[s_iNumMovingPlatforms++] = this;
            }
        }

        public override void PreUpdate(float fTimeStep)
        {
            base.PreUpdate(fTimeStep);
        }

        public override bool Update(float fTimeStep)
        {
            base.Update(fTimeStep);

            // Only platforms that built a groove refresh the visibility flag from the path bounds.
            if(m_PathVerts != null)
            {
                m_bVisCheck = PathMeshVisible();
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);
            CXForm2D x = CXForm2D.GetTempInstance();

            x.Set(0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY, 0.0f, null);

            rb.DrawSprite(x, m_MainSprites.Get(0), 0xffffffff, 7.0f);

            RenderPathMesh();
        }

        public override int GetUpdatePriority()
        {
            return 1000;
        }

        public virtual bool IsSpring()
        {
            return false;
        }

        public SVector2D GetPrevPosition()
        {
            return m_vPrevPos;
        }

        public bool IsActive()
        {
            return m_bActive;
        }
    }
}
