/*
 * Simulates a field of drifting seasonal particles, such as falling flakes or leaves, in one of
 * several styles picked by an integer. Init sets the particle count and spawns each particle at a
 * random point in a rectangle around a given centre, with falling speed, spin, sway and sprite
 * range set by the style. Update moves each particle and wraps it back inside a rectangle around
 * the origin. In world mode that origin is the current camera centre; after SetFor2D it is a fixed
 * point. Render builds quads by hand into a single batch in world mode, or draws scaled sprites
 * into 2D screen space after SetFor2D.
 */
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
    public class CSeasonalFXParticle
    {
        public SVector2D vPos;
        public SVector2D vVel;
        public float fScale;
        public float fRot;
        public float fRotVel;
        /// <summary>
        /// Phase of a circular sway added on top of the drift; a particle with zero circle velocity
        /// never sways.
        /// </summary>
        public float fCircle;
        public float fCircleVel;
        public float fCircleXO;
        public float fCircleYO;
        /// <summary>
        /// Index into the sprite sheet; each style uses a group of four frames.
        /// </summary>
        public int   iSprite;
        /// <summary>
        /// A packed colour; Render's 2D path reads the lowest byte as red and the highest as alpha.
        /// </summary>
        public uint  uCol;
    }
    public class CSeasonalFX
    {
        CRenderBuffer m_RB;
        CMaterial m_Material;
        CSpriteSheet m_Sprites;
        CSeasonalFXParticle[] m_aParticles;
        int m_iNumParticles;
        float m_fHalfWidth;
        float m_fHalfHeight;
        float m_fDepth;

        SVector2D m_vOrigin;
        SVector2D m_v2DOrigin;
        bool m_b2D;
        float m_f2DScale;
        /// <summary>
        /// Stays 1 unless SetFor2D runs. Init multiplies every particle's size by it, so SetFor2D
        /// affects particle sizes only if it is called before Init.
        /// </summary>
        float m_fInv2DScale;

        public CSeasonalFX()
        {
            m_RB = null;
            m_Material = null;
            m_aParticles = null;
            m_b2D = false;
            m_fInv2DScale = 1.0f;
            m_vOrigin = new SVector2D();
            m_v2DOrigin = new SVector2D();
        }
        public void Init( CRenderBuffer RB, int iStyle, SVector2D vCtrPos )
        {
            // Styles 0 to 3 get 20, 35, 40 and 200 particles, and style 4 gets none. Any other
            // value leaves the previous count, which is 0 on a fresh object.
            if( iStyle == 0 ) m_iNumParticles = 20;
            if( iStyle == 1 ) m_iNumParticles = 35;
            if( iStyle == 2 ) m_iNumParticles = 40;
            if( iStyle == 3 ) m_iNumParticles = 200;
            if( iStyle == 4 ) m_iNumParticles = 0;
            m_aParticles = new CSeasonalFXParticle[ m_iNumParticles ];

            m_RB = RB;
            m_fDepth = 175.0f;
            // The spawn and wrap area is 2000 × 1600 units around the centre. Init resets these
            // values and the depth each time it runs, replacing any set earlier by SetFor2D.
            m_fHalfWidth = 1000.0f;
            m_fHalfHeight = 800.0f;
            SVector2D ctrPos = vCtrPos;
            SVector2D topLeftPos     = new SVector2D( ctrPos.fX - m_fHalfWidth, ctrPos.fY - m_fHalfHeight );
            SVector2D bottomRightPos = new SVector2D( ctrPos.fX + m_fHalfWidth, ctrPos.fY + m_fHalfHeight );

            for( int i = 0 ; i < m_iNumParticles ; i++ )
            {
                m_aParticles[ i ] = new CSeasonalFXParticle();
                m_aParticles[i].vPos.fX = CMath.Lerp( topLeftPos.fX, bottomRightPos.fX, CMath.RandomFloat() );
                m_aParticles[i].vPos.fY = CMath.Lerp( topLeftPos.fY, bottomRightPos.fY, CMath.RandomFloat() );
                m_aParticles[i].fRot = CMath.RandomFloat() * 360.0f;
                m_aParticles[i].fCircle = CMath.RandomFloat() * 2.0f * CMath.Pi;
                m_aParticles[i].fCircleVel = 0.0f;
                m_aParticles[i].fCircleXO = 0.0f;
                m_aParticles[i].fCircleYO = 0.0f;

                if( iStyle == 0 )
                {
                    m_aParticles[ i ].vVel.fX = 0.0f;
                    m_aParticles[i].vVel.fY = 10.0f + CMath.RandomFloat() * 35.0f;
                    m_aParticles[i].fScale = 1.5f + CMath.RandomFloat() * 1.0f;
                    m_aParticles[i].fRotVel = ( CMath.RandomFloat() - 0.5f ) * 75.0f;
                    // Masking with 3 gives 0 to 3 for any integer; styles 1, 2 and 3 add 4, 8 and
                    // 12 to select their own group of four frames.
                    m_aParticles[i].iSprite = CMath.RandomInt() & 3;
                    m_aParticles[i].uCol = 0xD0D0D0D0;
                    m_aParticles[i].fCircleVel = 0.2f + CMath.RandomFloat() * 1.0f;
                    m_aParticles[i].fCircleXO = 32.0f;
                    m_aParticles[i].fCircleYO = 32.0f;
                }
                if( iStyle == 1 )
                {
                    m_aParticles[ i ].vVel.fX = 0.0f;
                    m_aParticles[i].vVel.fY = 20.0f + CMath.RandomFloat() * 40.0f;
                    m_aParticles[i].fScale = 0.65f + CMath.RandomFloat() * 1.0f;
                    m_aParticles[i].fRotVel = ( CMath.RandomFloat() - 0.5f ) * 90.0f;
                    m_aParticles[i].iSprite = 4 + ( CMath.RandomInt() & 3 );
                    m_aParticles[i].uCol = 0xB0B0B0B0;
                    m_aParticles[i].fCircleVel = 1.0f + 2.0f * CMath.RandomFloat();
                    m_aParticles[i].fCircleXO = 8.0f + 16.0f * CMath.RandomFloat();
                    m_aParticles[i].fCircleYO = 8.0f;
                }
                if( iStyle == 2 )
                {
                    m_aParticles[ i ].vVel.fX = 0.0f;
                    m_aParticles[i].vVel.fY = 45.0f + CMath.RandomFloat() * 50.0f;
                    m_aParticles[i].fScale = 1.2f + CMath.RandomFloat() * 0.5f;
                    m_aParticles[i].fRotVel = ( CMath.RandomFloat() - 0.5f ) * 270.0f;
                    m_aParticles[i].iSprite = 8 + ( CMath.RandomInt() & 3 );
                    m_aParticles[i].uCol = 0x60606060;
                    m_aParticles[i].fCircleVel = 2.0f + CMath.RandomFloat() * 1.0f;
                    m_aParticles[i].fCircleXO = 16.0f + 32.0f * CMath.RandomFloat();
                    // The vertical sway is a quarter of the horizontal, so the particles trace
                    // flat ellipses.
                    m_aParticles[i].fCircleYO = m_aParticles[i].fCircleXO * 0.25f;
                }
                if( iStyle == 3 )
                {
                    m_aParticles[ i ].vVel.fX = 0.0f;
                    m_aParticles[i].vVel.fY = 75.0f + CMath.RandomFloat() * 125.0f;
                    m_aParticles[i].fScale = 0.75f + CMath.RandomFloat() * 0.5f;
                    m_aParticles[i].fRotVel = ( CMath.RandomFloat() - 0.5f ) * 180.0f;
                    m_aParticles[i].iSprite = 12 + ( CMath.RandomInt() & 3 );
                    // Style 3 sets no sway, so its particles keep zero circle velocity and Render
                    // never offsets them.
                    m_aParticles[i].uCol = 0x80808080;
                }

                m_aParticles[i].fScale *= m_fInv2DScale;
            }

            m_Material = CGame.GetInstance().GetEntityManager().GetEntityMaterial( EEntityTexture.SeasonalParticles );
            m_Sprites = new CSpriteSheet();
            m_Sprites.Init( m_Material, 16, 32, 32, -1, -1 );
        }
        public bool Update( float fTimeStep )
        {
            if (!m_b2D)
            {
                // In world mode the wrap area follows the camera every frame; in 2D mode the
                // origin stays where SetFor2D put it.
                m_vOrigin = CRender.GetTwoDeeCamCtr();
            }
            SVector2D topLeftPos = new SVector2D(m_vOrigin.fX - m_fHalfWidth, m_vOrigin.fY - m_fHalfHeight);
            SVector2D bottomRightPos = new SVector2D(m_vOrigin.fX + m_fHalfWidth, m_vOrigin.fY + m_fHalfHeight);

            for (int i = 0; i < m_iNumParticles; i++)
            {
                CSeasonalFXParticle p = m_aParticles[i];
                p.vPos.fX += p.vVel.fX * fTimeStep;
                p.vPos.fY += p.vVel.fY * fTimeStep;
                p.fRot += p.fRotVel * fTimeStep;
                p.fCircle += p.fCircleVel * fTimeStep;

                // Keep x/y in 2D bounds
                while (p.vPos.fX > bottomRightPos.fX) p.vPos.fX -= m_fHalfWidth*2.0f;
                while (p.vPos.fX < topLeftPos.fX) p.vPos.fX += m_fHalfWidth*2.0f;
                while (p.vPos.fY > bottomRightPos.fY) p.vPos.fY -= m_fHalfHeight*2.0f;
                while (p.vPos.fY < topLeftPos.fY) p.vPos.fY += m_fHalfHeight*2.0f;
            }

            return true;
        }
        public void Render( float fAlpha = 0.0f )
        {
            CXForm2D xf = CXForm2D.GetTempInstance();
            int index;
            float circleX, circleY;

            if( !m_b2D )
            {
                // Room for six vertices per particle is reserved, matching the two triangles
                // written for each one below.
                int iBatchNum = m_RB.BeginBatch( m_Sprites.pMtl, EPrimitiveType.QuadList, m_fDepth, m_iNumParticles * 6 );
                // A result of −1 means no batch was opened, so nothing is drawn this frame.
                if( iBatchNum == -1 ) return;

                for( int i = 0 ; i < m_iNumParticles ; i++ )
                {
                    circleX = 0.0f;
                    circleY = 0.0f;

                    CSeasonalFXParticle p = m_aParticles[ i ];
                    // Position
                    if( p.fCircleVel > 0.0f )
                    {
                        circleX = p.fCircleXO * CMath.Sin( p.fCircle );
                        circleY = p.fCircleYO * CMath.Cos( p.fCircle );
                    }
                    xf.Set( p.fRot, p.fScale, p.fScale, p.vPos.fX + circleX, p.vPos.fY + circleY, m_fDepth );
                    // The transform's world Z is given to every corner, so the whole field sits at
                    // one depth.
                    float fXW = xf.m_fWorldZ;

                    // Frame
                    float fXT = ( p.iSprite % m_Sprites.iXCount ) * m_Sprites.fUW;
                    float fYT = ( p.iSprite / m_Sprites.iXCount ) * m_Sprites.fVH;
                    float x, y;

                    index = 0;
                    x = m_Sprites.afX[ index ];
                    y = m_Sprites.afY[ index ];
                    // Each corner is the sprite's local point passed through the 2D affine matrix,
                    // using rows m00/m01 and m10/m11 for rotation and scale and m20/m21 for
                    // translation.
                    m_RB.s_aVerts[ index ] = new SVertex(
                        x * xf.m_mtxWorld.m00 + y * xf.m_mtxWorld.m10 + xf.m_mtxWorld.m20,
                        x * xf.m_mtxWorld.m01 + y * xf.m_mtxWorld.m11 + xf.m_mtxWorld.m21,
                        fXW,
                        fXT, fYT, p.uCol );

                    index = 1;
                    x = m_Sprites.afX[ index ];
                    // Corners take their x and y from indices 0 and 1 of afX and afY. Vertex 1
                    // pairs x[1] with y[0], so the four vertices form the corners of an
                    // axis-aligned rectangle before the transform.
                    y = m_Sprites.afY[ 0 ];
                    m_RB.s_aVerts[ index ] = new SVertex(
                        x * xf.m_mtxWorld.m00 + y * xf.m_mtxWorld.m10 + xf.m_mtxWorld.m20,
                        x * xf.m_mtxWorld.m01 + y * xf.m_mtxWorld.m11 + xf.m_mtxWorld.m21,
                        fXW,
                        m_Sprites.fUW + fXT, fYT, p.uCol );

                    index = 2;
                    x = m_Sprites.afX[ 0 ];
                    y = m_Sprites.afY[ 1 ];
                    m_RB.s_aVerts[ index ] = new SVertex(
                        x * xf.m_mtxWorld.m00 + y * xf.m_mtxWorld.m10 + xf.m_mtxWorld.m20,
                        x * xf.m_mtxWorld.m01 + y * xf.m_mtxWorld.m11 + xf.m_mtxWorld.m21,
                        fXW,
                        fXT, m_Sprites.fVH + fYT, p.uCol );

                    index = 3;
                    x = m_Sprites.afX[ 1 ];
                    y = m_Sprites.afY[ 1 ];
                    m_RB.s_aVerts[ index ] = new SVertex(
                        x * xf.m_mtxWorld.m00 + y * xf.m_mtxWorld.m10 + xf.m_mtxWorld.m20,
                        x * xf.m_mtxWorld.m01 + y * xf.m_mtxWorld.m11 + xf.m_mtxWorld.m21,
                        fXW,
                        m_Sprites.fUW + fXT, m_Sprites.fVH + fYT, p.uCol );

                    // Copy from general vertex cache to render buffer
                    m_RB.SetVertex( ref m_RB.s_aVerts[ 0 ] );
                    m_RB.SetVertex( ref m_RB.s_aVerts[ 1 ] );
                    m_RB.SetVertex( ref m_RB.s_aVerts[ 3 ] );
                    m_RB.SetVertex( ref m_RB.s_aVerts[ 0 ] );
                    m_RB.SetVertex( ref m_RB.s_aVerts[ 3 ] );
                    m_RB.SetVertex( ref m_RB.s_aVerts[ 2 ] );
                }
                m_RB.EndBatch();
            }
            else
            {
                for( int i = 0 ; i < m_iNumParticles ; i++ )
                {
                    circleX = 0.0f;
                    circleY = 0.0f;

                    CSeasonalFXParticle p = m_aParticles[ i ];
                    // Position
                    if( p.fCircleVel > 0.0f )
                    {
                        circleX = p.fCircleXO * CMath.Sin( p.fCircle );
                        circleY = p.fCircleYO * CMath.Cos( p.fCircle );
                    }
                    uint color = p.uCol;
                    // For fAlpha below 1, each channel is unpacked to 0 to 1 and multiplied by it
                    // before repacking; at 1 or above the stored colour is used unchanged.
                    if (fAlpha < 1.0f)
                    {
                        float rR = fAlpha * ( (float)( p.uCol        & 0xff ) / 255.0f );
                        float rG = fAlpha * ( (float)( p.uCol >> 8   & 0xff ) / 255.0f );
                        float rB = fAlpha * ( (float)( p.uCol >> 16  & 0xff ) / 255.0f );
                        float rA = fAlpha * ( (float)( p.uCol >> 24         ) / 255.0f );
                        color = CRender.RGBA( rR, rG, rB, rA );
                    }

                    // Maps a world-space offset from the origin into 2D coordinates. It divides by
                    // the 2D scale, then adds the screen centre, so a particle at the origin lands
                    // in the middle of the screen.
                    float fX = ( p.vPos.fX + circleX - m_vOrigin.fX ) * m_fInv2DScale + m_v2DOrigin.fX;
                    float fY = (p.vPos.fY + circleY - m_vOrigin.fY) * m_fInv2DScale + m_v2DOrigin.fY;
                    xf.Set( p.fRot, p.fScale, p.fScale, fX, fY, 0.0f );
                    m_RB.DrawSprite( xf, m_Sprites, p.iSprite, color, m_fDepth );
                }
            }
        }
        public void SetFor2D( SVector2D vOrigin, float fScale )
        {
            // The origin is stored already multiplied by fScale, so the wrap area in Update sits
            // around that scaled point.
            m_vOrigin = (vOrigin * fScale);
            m_f2DScale = fScale;
            m_b2D = true;
            m_fDepth = 28.0f;
            // A half-width of 0.55 × the 2D width, times fScale, makes the wrap area 1.1 screens
            // wide after the inverse scale is applied. That leaves a 5% margin on each side for
            // particles to wrap unseen.
            m_fHalfWidth = (fScale * 0.55f) * (CRender.Get2DRightX() - CRender.Get2DLeftX());
            m_fHalfHeight = (fScale * 0.55f) * (CRender.Get2DBottomY() - CRender.Get2DTopY());
            m_fInv2DScale = 1.0f / fScale;

            m_v2DOrigin = new SVector2D(CRender.Get2DCentreX(), CRender.Get2DMiddleY());
        }
    }
}
