/*
 * Moves an entity along a path between its own placed position and its link target, with the kind
 * of motion chosen per instance. The motions are back and forth in a straight line, one way with a
 * jump back, a circle, a pendulum swing, or along a chain of waypoints. Subclasses call Init(bool)
 * after placement to fix the endpoints and to choose whether UpdatePosition runs from PreUpdate or
 * Update. Straight and circular paths can also get a groove mesh from InitPathMesh, which
 * PathMeshVisible culls and RenderPathMesh draws. PathsEqual lets subclasses build that mesh once
 * for entities sharing a path.
 */
using System;
using System.Linq;

using TwoDeePSM;

namespace MiraFen
{
    public class CPathedEntity : CEntity
    {
        protected SVector2D m_vPrevPos;
        protected SVector2D m_vA; // Pos
        protected SVector2D m_vB; // Pos
        /// <summary>
        /// The length of B minus A, which is the orbit radius and the pendulum length.
        /// </summary>
        protected float m_fDistance;
        /// <summary>
        /// The angle of A as seen from B, in the convention used by the orbit formula.
        /// </summary>
        protected float m_fStartAngle;
        protected SVector2D m_vPathMin;
        protected SVector2D m_vPathMax;

        protected EEntityMotion m_eMotion;
        protected float m_fPhase;
        protected float m_fSpeed;

        protected bool m_bUsePreUpdate;
        protected bool m_bHoldUntilPlayerSpawns;

        protected CEntitySteerer m_Steerer;
        protected CEntity m_CurrentWaypoint;

        protected SVertex[] m_PathVerts;
        protected int m_iNumPathVerts;

        public CPathedEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            // Without instance data the entity does not move, and speed and phase default to 1.
            if (inst != null)
            {
                m_eMotion = inst.GetMotion();
                m_fSpeed = inst.GetSpeed();
                m_fPhase = inst.GetPhase();
            }
            else
            {
                m_eMotion = EEntityMotion.None;
                m_fSpeed = 1.0f;
                m_fPhase = 1.0f;
            }

            m_bHoldUntilPlayerSpawns = false;
            m_Steerer = new CEntitySteerer();
        }

        public void Init(bool bUsePreUpdate)
        {
            // The endpoints are captured once here, so later movement of the link target does not
            // change the mesh or the straight, orbit and pendulum motion, all of which read m_vA
            // and m_vB.
            m_vA = m_vPos;
            if (m_LinkTarget != null)
                m_vB = m_LinkTarget.GetPosition();
            else
                m_vB = m_vPos;

            SVector2D d = m_vB - m_vA;

            m_fDistance = d.Magnitude();
            // Sin and cos of this angle are -d.fX and d.fY over the length, so the orbit starts at
            // A. Example: with A at (0,0) and B at (0,-10), sin is 0 and cos is -1, and B + 10
            // times (0, 1) gives (0,0).
            m_fStartAngle = CMath.ATan2(-d.fX, d.fY);

            m_bUsePreUpdate = bUsePreUpdate;

            m_CurrentWaypoint = null;

            // Init clears the mesh here, and only a later InitPathMesh call builds it, so Init
            // must come first.
            m_PathVerts = null;
            m_iNumPathVerts = 0;
        }

        public override void PreUpdate(float fTimeStep)
        {
            if( m_bUsePreUpdate )
            {
                UpdatePosition(fTimeStep);
            }
        }

        public override bool Update(float fTimeStep)
        {
            if( !m_bUsePreUpdate )
            {
                UpdatePosition(fTimeStep);
            }
            return true;
        }

        protected void UpdatePosition(float fTimeStep)
        {
            // The previous position is stored even when the entity does not move, so callers can
            // compare frames.
            m_vPrevPos = m_vPos;

            float fTime = m_Manager.GetAbsoluteTime();

            const float fScale = 4.0f;
            bool bHold = false;

            if (m_bHoldUntilPlayerSpawns)
            {
                bHold = m_Manager.GetPlayer().IsSpawning();
            }

            if (m_eMotion != EEntityMotion.None)
            {
                SVector2D vA = m_vA;
                SVector2D vB = vA;

                if (m_LinkTarget != null)
                {
                    vB = m_LinkTarget.GetPosition();
                }

                if (m_fSpeed != 0.0f)
                {
                    // A speed of 0 leaves the entity still for every motion, including waypoints
                    // and the pendulum. Otherwise one cycle lasts 4 divided by the speed in
                    // manager time, offset by the instance phase; at speed 2 and phase 0, time 1.5
                    // gives a phase of 0.75.
                    float fPeriod = fScale / m_fSpeed;
                    float fPhase = CMath.FMod(m_fPhase + fTime / fPeriod, 1.0f);

                    if (m_eMotion == EEntityMotion.Linear || m_eMotion == EEntityMotion.Sine)
                    {
                        float ff = 0.0f;

                        if (m_eMotion == EEntityMotion.Linear)
                        {
                            // This is a triangle wave: phase 0 to 0.5 goes from A to B and 0.5 to
                            // 1 comes back, so phase 0.75 gives 0.5, which is halfway.
                            ff = fPhase < 0.5f ? fPhase * 2.0f : (1.0f - fPhase) * 2.0f;
                        }
                        else
                        {
                            // Same endpoints as the linear case but eased, with the speed slowing
                            // to zero at A and at B.
                            ff = (float)(0.5f * (1.0f - CMath.Cos(fPhase * CMath.TwoPi)));
                        }

                        m_vPos.fX = ff * m_vB.fX + (1.0f - ff) * m_vA.fX;
                        m_vPos.fY = ff * m_vB.fY + (1.0f - ff) * m_vA.fY;
                    }

                    if (m_eMotion == EEntityMotion.OneWay)
                    {
                        // Runs from A to B over one cycle, then jumps back to A.
                        float ff = fPhase;
                        m_vPos.fX = ff * m_vB.fX + (1.0f - ff) * m_vA.fX;
                        m_vPos.fY = ff * m_vB.fY + (1.0f - ff) * m_vA.fY;
                    }

                    if (m_eMotion == EEntityMotion.Orbit)
                    {
                        float fAngle = m_fStartAngle + fPhase * CMath.TwoPi;

                        m_vPos.fX = m_vB.fX + m_fDistance * CMath.Sin(fAngle);
                        m_vPos.fY = m_vB.fY + m_fDistance * -CMath.Cos(fAngle);
                    }

                    if( m_eMotion == EEntityMotion.Waypointed )
                    {
                        // While holding is enabled and the player is spawning, waypoint steering
                        // gets a zero time step and stands still.
                        UpdateWaypointFollowing(bHold ? 0.0f : fTimeStep);
                    }

                    if( m_eMotion == EEntityMotion.Pendulum )
                    {
                        // The pendulum period comes from its length alone: a length of 224 swings
                        // once per 4 time units, and a length of 112 swings twice as fast. The
                        // instance speed scales the swing angle instead.
                        fPeriod = fScale * (m_fDistance / 224.0f);
                        fPhase = (m_fPhase + fTime / fPeriod) % 1.0f;

                        float fAngle = CMath.Sin(fPhase * CMath.Pi * 2.0f) * 0.39275f;

                        // At angle 0 the entity hangs m_fDistance along +Y from the pivot B.
                        m_vPos.fX = m_vB.fX + m_fDistance * -CMath.Sin(fAngle * m_fSpeed);
                        m_vPos.fY = m_vB.fY + m_fDistance * CMath.Cos(fAngle * m_fSpeed);
                    }
                }

            }
        }

        protected void UpdateWaypointFollowing(float fTimeStep)
        {
            // A waypoint counts as reached when the entity is within two tiles of it.
            const float fReachedThreshold = (float)CEntityManager.TILE_WIDTH * 2.0f;
            float fSpeed = m_fSpeed;

            // The first target is this entity's own placed position from its instance data; after
            // that, the chain follows link targets.
            if (m_CurrentWaypoint == null)
            {
                m_CurrentWaypoint = this;
            }

            if (m_CurrentWaypoint != this)
            {
                // Each waypoint's own speed value multiplies the entity's speed while the entity
                // heads to it.
                fSpeed *= m_CurrentWaypoint.GetInstanceData().GetSpeed();
            }

            SVector2D vTarget;
            vTarget.fX = m_CurrentWaypoint.GetInstanceData().GetXForm().m_fX;
            vTarget.fY = m_CurrentWaypoint.GetInstanceData().GetXForm().m_fY;

            float dist = m_Steerer.Update(vTarget, fSpeed, fTimeStep);
            if (dist < fReachedThreshold)
            {
                CEntity nextwaypoint = m_CurrentWaypoint.GetLinkTarget();

                // At the last waypoint of the chain the target stays where it is, so the entity
                // comes to rest there.
                if (nextwaypoint != null) m_CurrentWaypoint = nextwaypoint;
            }
            
            m_vPos = m_Steerer.GetPos();
        }

        public bool PathsEqual(CPathedEntity other)
        {
            // Endpoints are compared approximately, so paths placed at nearly the same spot count
            // as one.
            if (m_eMotion != other.m_eMotion) return false;
            else if (!m_vA.ApproxEquals(other.m_vA)) return false;
            else if (!m_vB.ApproxEquals(other.m_vB)) return false;

            return true;
        }

        public SVector2D GetPrevPos()
        {
            return m_vPrevPos;
        }

        public void InitPathMesh(SVector2D vOfs, float fExtraCullRadius = 40.0f)
        {
            uint col = 0x28282828;

            // A straight path becomes a strip two vertices wide, running along the segment and
            // reaching 12 to either side of it. The first and last vertices are repeated, so the
            // strip ends in degenerate triangles.
            if (m_eMotion == EEntityMotion.OneWay || m_eMotion == EEntityMotion.Linear || m_eMotion == EEntityMotion.Sine)
            {
                m_iNumPathVerts = 6;

                m_PathVerts = new SVertex[6];

                SVector2D dist = m_vB - m_vA;
                SVector2D ndist = dist;
                float fLen = ndist.Normalize();
                float fWidth = 12.0f;
                SVector2D vOrtho = new SVector2D(ndist.fY * fWidth, -ndist.fX * fWidth);

                float fCapExtent = 12.0f;
                // The ends extend 12 units past A and B, expressed as a fraction of the length.
                // Example: a length of 200 gives fOfs 0.06 and 6 texture repeats, since (200 +
                // 0.12) / 32 + 0.5 rounds down to 6.
                float fOfs = fCapExtent * (1.0f / fLen);
                float[] fTable = new float[] { -fOfs, 1.0f + fOfs };

                float fNumTiles = (float)System.Math.Floor((fLen + fOfs + fOfs) / 32.0f + 0.5f);
                float[] fU = new float[] { 0.0f, fNumTiles };

                float fV0 = 0.125f;
                float fV1 = 0.875f;

                float fXOfs = vOfs.fX;
                float fYOfs = vOfs.fY;

                int iIdx = 1;
                for (int i = 0; i < 2; ++i)
                {
                    float f = fTable[i];
                    SVector2D p = m_vA.LerpUnclamped(m_vB, f);

                    SVector2D t = p - vOrtho;
                    SVector2D b = p + vOrtho;

                    m_PathVerts[iIdx].position.X = t.fX + fXOfs;
                    m_PathVerts[iIdx].position.Y = t.fY + fYOfs;
                    m_PathVerts[iIdx].position.Z = 0.0f;
                    m_PathVerts[iIdx].tex.X = fU[i];
                    m_PathVerts[iIdx].tex.Y = fV0;
                    m_PathVerts[iIdx].SetCol(col); iIdx++;

                    m_PathVerts[iIdx].position.X = b.fX + fXOfs;
                    m_PathVerts[iIdx].position.Y = b.fY + fYOfs;
                    m_PathVerts[iIdx].position.Z = 0.0f;
                    m_PathVerts[iIdx].tex.X = fU[i];
                    m_PathVerts[iIdx].tex.Y = fV1;
                    m_PathVerts[iIdx].SetCol(col); iIdx++;
                }

                m_PathVerts[0] = m_PathVerts[1];
                m_PathVerts[5] = m_PathVerts[4];

                // The cull bounds are the endpoints' box grown by the extra radius plus the cap
                // length.
                m_vPathMin.fX = CMath.Min(m_vA.fX, m_vB.fX) - (fExtraCullRadius + fCapExtent);
                m_vPathMax.fX = CMath.Max(m_vA.fX, m_vB.fX) + (fExtraCullRadius + fCapExtent);
                m_vPathMin.fY = CMath.Min(m_vA.fY, m_vB.fY) - (fExtraCullRadius + fCapExtent);
                m_vPathMax.fY = CMath.Max(m_vA.fY, m_vB.fY) + (fExtraCullRadius + fCapExtent);
            }

            if (m_eMotion == EEntityMotion.Orbit)
            {
                const int iNumSegs = 48;
                // There are 49 rings of inner and outer vertices, because the last ring repeats
                // angle 0 to close the loop, plus the two repeated ends: 100 vertices in all.
                m_iNumPathVerts = (iNumSegs + 1) * 2 + 2;

                m_PathVerts = new SVertex[m_iNumPathVerts];

                float inrad = m_fDistance;
                float ora1 = inrad - 12.0f;
                float ora2 = inrad + 12.0f;
                float fV0 = 0.125f;
                float fV1 = 0.875f;
                float fU = 0.5f;

                // The texture repeats once per 32 units of circumference at the path radius,
                // spread evenly over the 48 segments.
                float fLen = CMath.Pi * (inrad + inrad);
                float fNumTiles = (float)System.Math.Floor(fLen / 32.0f + 0.5f);
                float fU0 = fNumTiles / iNumSegs;

                int iIdx = 1;
                for (int i = 0; i <= iNumSegs; ++i)
                {
                    float ft = (float)i / iNumSegs;
                    // The closing ring uses exactly angle 0, so it meets the first ring with no
                    // seam.
                    if (i == iNumSegs) ft = 0.0f;

                    float fAngle = 6.283158f * ft;

                    m_PathVerts[iIdx].position.X = m_vB.fX + CMath.Sin(fAngle) * ora1;
                    m_PathVerts[iIdx].position.Y = m_vB.fY + CMath.Cos(fAngle) * ora1;
                    m_PathVerts[iIdx].position.Z = 0.0f;
                    m_PathVerts[iIdx].tex.X = fU;
                    m_PathVerts[iIdx].tex.Y = fV0;
                    m_PathVerts[iIdx].SetCol(col); iIdx++;

                    m_PathVerts[iIdx].position.X = m_vB.fX + CMath.Sin(fAngle) * ora2;
                    m_PathVerts[iIdx].position.Y = m_vB.fY + CMath.Cos(fAngle) * ora2;
                    m_PathVerts[iIdx].position.Z = 0.0f;
                    m_PathVerts[iIdx].tex.X = fU;
                    m_PathVerts[iIdx].tex.Y = fV1;
                    m_PathVerts[iIdx].SetCol(col); iIdx++;

                    fU += fU0;
                }

                m_PathVerts[0] = m_PathVerts[1];
                m_PathVerts[m_iNumPathVerts - 1] = m_PathVerts[m_iNumPathVerts - 2];

                // These are square cull bounds around B, covering the outer radius plus the extra
                // radius.
                m_vPathMin.fX = m_vB.fX - (inrad + fExtraCullRadius + 12.0f);
                m_vPathMax.fX = m_vB.fX + (inrad + fExtraCullRadius + 12.0f);
                m_vPathMin.fY = m_vB.fY - (inrad + fExtraCullRadius + 12.0f);
                m_vPathMax.fY = m_vB.fY + (inrad + fExtraCullRadius + 12.0f);
            }
        }

        public bool PathMeshVisible()
        {
            SVector2D min = CRender.GetTwoDeeMin();
            SVector2D max = CRender.GetTwoDeeMax();

            // An overlap test between the path's cull box and the visible 2D area; it only gives a
            // meaningful result after InitPathMesh has set the box.
            bool bVis = m_vPathMin.fX < max.fX && m_vPathMax.fX > min.fX &&
                        m_vPathMin.fY < max.fY && m_vPathMax.fY > min.fY;

            return bVis;
        }

        public void RenderPathMesh()
        {
            // Motions that build no mesh, namely None, Waypointed and Pendulum, keep zero vertices
            // from Init and draw nothing. When BeginBatch returns -1, the groove is skipped for
            // that frame.
            if (m_iNumPathVerts > 0)
            {
                CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);

                int iIdx = rb.BeginBatch(m_Manager.GetEntityMaterial(EEntityTexture.PathGroove), EPrimitiveType.TriStrip, 17.0f, m_iNumPathVerts);

                if (iIdx != -1)
                {
                    for (int i = 0; i < m_iNumPathVerts; ++i)
                    {
                        rb.SetVertex(ref m_PathVerts[i]);
                    }

                    rb.EndBatch();
                }
            }
            
        }
    }
}
