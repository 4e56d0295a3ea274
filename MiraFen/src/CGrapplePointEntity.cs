/*
 * Grapple points either ride along with a linked entity at a fixed offset or, when linked to a
 * marker or unlinked, move on a path through the pathed-entity base. They also fade a spinning
 * highlight in and out. Each instance joins a shared static table of at most 24 when it is
 * constructed. Callers walk that table through GetCount and Get, and Reset empties it. Init uses
 * the table so that grapple points sharing one path build only one groove mesh.
 */
using System.Linq;

using TwoDeePSM;

namespace MiraFen
{
    public class CGrapplePointEntity : CPathedEntity
    {
        protected const int MaxGrapplePoints = 24;

        protected static int s_iNumGrapplePoints = 0;
        /// <summary>
        /// Reset only zeroes the count, so slots at or past s_iNumGrapplePoints can still hold old
        /// references; only indices below the count are valid for Get.
        /// </summary>
        protected static CGrapplePointEntity[] s_aGrapplePoints = new CGrapplePointEntity[MaxGrapplePoints];

        private CSpriteSheet m_Sprites;
        private bool m_bActive;
        private float m_fActiveAmount;

        private SVector2D m_vOrigin;
        private SVector2D m_vLinkOffset;
        private bool m_bPathed;

        public static int GetCount()
        {
            return s_iNumGrapplePoints;
        }

        public static CGrapplePointEntity Get(int iIdx)
        {
            return s_aGrapplePoints[iIdx];
        }

        public static void Reset()
        {
            s_iNumGrapplePoints = 0;
        }

        public CGrapplePointEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr,inst)
        {
            m_Sprites = new CSpriteSheet();
            m_Sprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Grapplepoint), 2, 64, 64, -1, -1);

            // A 25th grapple point still works but is left out of the table, so lookups and path
            // sharing never see it.
            if (s_iNumGrapplePoints < MaxGrapplePoints)
            {
                s_aGrapplePoints[s_iNumGrapplePoints++] = this;
            }

            m_bActive = false;
            m_fActiveAmount = 0.0f;
            m_bPathed = false;
        }

        public override void Init()
        {
            m_vOrigin = m_vPrevPos = m_vPos;
            if (m_LinkTarget != null)
            {
                m_vLinkOffset = m_vOrigin - m_LinkTarget.GetPosition();

                // When linked to a marker, the link only supplies the far end of a path; when
                // linked to anything else, the point follows that entity instead of moving on a
                // path.
                m_bPathed = m_LinkTarget.GetTypeID() == EEntityTypeID.Marker;
            }

            // false makes the base class move the entity in Update rather than in PreUpdate.
            Init(false);

            bool bPathFound = false;
            // If any other registered point has the same motion and endpoints, this one draws no
            // groove of its own.
            for (int i = 0; i < s_iNumGrapplePoints; ++i)
            {
                CPathedEntity grp = s_aGrapplePoints[i];
                if (grp != this && grp.PathsEqual(this))
                {
                    bPathFound = true;
                }
            }

            if (!bPathFound)
            {
                SVector2D vOfs = new SVector2D(0.0f, 0.0f);
                InitPathMesh(vOfs);
            }
        }

        public void SetActive(bool bActive)
        {
            m_bActive = bActive;
        }

        public override bool Update(float fTimeStep)
        {
            // Rides the target by reapplying the offset captured in Init each frame, storing the
            // previous position first so the movement since last frame stays available.
            if( m_LinkTarget != null && !m_bPathed )
            {
                m_vPrevPos = m_vPos;
                m_vOrigin = m_LinkTarget.GetPosition() + m_vLinkOffset;
                m_vPos.fX = m_vOrigin.fX;
                m_vPos.fY = m_vOrigin.fY;
            }
            else
            {
                base.Update(fTimeStep);

                if (m_PathVerts != null)
                {
                    m_bVisCheck = PathMeshVisible();
                }
            }

            if (m_bActive)
            {
                // At 8 per unit of time step, the highlight takes 0.125 to go fully on or fully
                // off.
                m_fActiveAmount = CMath.Min(1.0f, m_fActiveAmount + fTimeStep * 8.0f);
            }
            else
            {
                m_fActiveAmount = CMath.Max(0.0f, m_fActiveAmount - fTimeStep * 8.0f);
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(1);
            CXForm2D x = CXForm2D.GetTempInstance();

            float fScale = 1.0f;
            uint c = 0xffffffff;
            float fZ = m_LinkTarget != null ? 6.5f : -1.0f;

            x.Set(0.0f, fScale, fScale, m_vPos.fX, m_vPos.fY, 0.0f, null);

            rb.DrawSprite(x, m_Sprites, 0, c, fZ);

            if (m_fActiveAmount > 0.0f)
            {
                // The highlight starts at 1.7 times size as it begins to fade in and shrinks to
                // 1.0 at full strength; for example, at an amount of 0.5 it is drawn at 1.35.
                fScale = fScale + (1.0f - m_fActiveAmount) * 0.7f;
                c = CRender.RGBA(m_fActiveAmount, m_fActiveAmount, m_fActiveAmount, m_fActiveAmount);

                float fAngle = m_Manager.GetAbsoluteTime() * 60.0f;
                x.Set(fAngle, fScale, fScale, m_vPos.fX, m_vPos.fY, 0.0f, null);

                rb.DrawSprite(x, m_Sprites, 1, c, fZ);
            }

            RenderPathMesh();
        }
    }
}
