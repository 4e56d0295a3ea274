/*
 * Renders a rectangular water body sized from its instance scale at 128 units per unit of scale.
 * It is drawn as three triangle-strip layers of column vertices with sine ripples and scrolling
 * UVs. Each constructed instance is added to a static registry of up to 32 entries, which
 * PointInWater scans and Reset empties. Init builds the source vertices once, and Update tracks
 * the path-driven position, extents and timer. Render culls to the columns on screen, fills ripple
 * heights for them, and copies offset vertices into three render batches.
 */
using System.Linq;
using TwoDeePSM;
using Sce.PlayStation.Core;

namespace MiraFen{
	/////////////////////////////////////////////////////////////////////
	// CWaterEntity
	public class CWaterEntity : CPathedEntity{
        public const int MAX_WATER_ENTITIES = 32;

        protected float m_fWidth;
        protected float m_fHeight;
        protected float m_fStepSize;
        protected int m_iColumns;
        protected int m_iNumVerts;
        protected SVertex[] m_pSrcVerts;
        protected float[] m_pfRipples;
        /// <summary>
        /// Maps each source vertex to its column, so all three layers and both vertices of a column
        /// share one ripple height.
        /// </summary>
        protected int[] m_piRippleRemap;
        protected float m_fTimer;

        protected CMaterial m_OpaqueMtl;
        protected CMaterial m_AlphaMtl;

        protected SVector2D m_vMin;
        protected SVector2D m_vMax;
        protected SVector2D m_vInitialPos;

        protected static int s_iNumWaterEntities = 0;
        protected static CWaterEntity[] s_apWaterEntities = new CWaterEntity[MAX_WATER_ENTITIES];

        public static void Reset()
        {
            // Only the count is cleared; old array entries stay but PointInWater ignores them.
            s_iNumWaterEntities=0;
        }

		public SVector2D GetMin() { return m_vMin; }
		public SVector2D GetMax() { return m_vMax; }

		public CWaterEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst ){
            s_apWaterEntities[s_iNumWaterEntities++] = this;

            // For example, an X scale of 2.5 gives a width of 320.
            m_fWidth = inst.GetXForm().m_fXScale*128.0f;
            m_fHeight = inst.GetXForm().m_fYScale*128.0f;
            m_vMin = m_vPos;
            m_vMax = m_vMin + new SVector2D(m_fWidth,m_fHeight);

            m_fStepSize = 24.0f;
            // The column count is the whole number of 24-unit steps that fit, and the step is then
            // widened to span the width exactly: 320 gives 13 columns of about 24.6.
            m_iColumns = (int)(m_fWidth/m_fStepSize);
            m_fStepSize = m_fWidth/m_iColumns;

            // There are 3 layers, each with (columns+1) top/bottom vertex pairs, so 13 columns
            // gives 84 vertices.
            m_iNumVerts = 3*((m_iColumns+1)*2);

            m_pSrcVerts = new SVertex[m_iNumVerts];
            m_pfRipples = new float[m_iColumns+1];
            m_piRippleRemap = new int[m_iNumVerts];

			m_AlphaMtl = new CMaterial();
            // U wraps so the horizontal UV scroll in Render repeats seamlessly; both materials
            // share the water texture.
            m_AlphaMtl.m_bUWrap = true;
            m_AlphaMtl.m_bVWrap = false;
            m_AlphaMtl.m_eBlendMode = EBlendMode.Standard;
			m_AlphaMtl.m_Texture = m_Manager.GetEntityMaterial(EEntityTexture.Water).m_Texture;
            m_OpaqueMtl = m_AlphaMtl.Clone();
            // The opaque clone draws the deep body layer with blending off.
            m_OpaqueMtl.m_eBlendMode = EBlendMode.Off;	
            m_OpaqueMtl.m_eShader = EShader.EShader_Default;

            // Render shifts the whole body by the distance the path has moved it from here.
            m_vInitialPos = m_vPos;

            m_fTimer = 0.0f;
		}

		public override void Init(){
			float fY = m_vPos.fY + 5.0f;
            int iCur = 0;

            float fSrcU = 0.0f;
            // U advances step/128 per column, so the texture repeats every 128 world units.
            float fUScaleUp = m_fStepSize/128.0f;

			float fSrcV = 0.0f;
            float fSrcVEnd = 0.0f;

            float fDestY = 0.0f;
			float fDestYEnd = 0.0f;

            //vertical 'nudge' constants
            float VERT_NUDGE_AMOUNT_TOP = -8.0f;
            float VERT_NUDGE_AMOUNT_BOT = 64.0f;

            //create vertices
            for(int i=0;i<3;++i){
                float fWidth = m_vPos.fX;
                int iStart = iCur;
                uint uColor = 0xffffffff;
                // Layer 0 is a tinted band covering texture V 0–0.5, from 8 units above the
                // surface line to 56 below it.
                if(i==0){
					fSrcV = 0.0f;
					fSrcVEnd = 0.5f;
					fDestY = fY+VERT_NUDGE_AMOUNT_TOP;
					fDestYEnd = fY+VERT_NUDGE_AMOUNT_TOP+VERT_NUDGE_AMOUNT_BOT;
                    uColor = 0xffdddddd;
                }else if(i==1){
					// Layer 1 draws the surface band over V 0–0.375, 48 units tall from the
					// surface line.
					fSrcV = 0.0f;
					fSrcVEnd = 0.375f;
					fDestY = fY;
					fDestYEnd = fY+48;
                }else{
                    // Layer 2 starts where layer 1 ended in both V and Y, continuing the texture
                    // down to the full height.
                    fSrcV = fSrcVEnd;
                    fSrcVEnd = m_fHeight/128.0f;
                    fDestY = fDestYEnd;
                    fDestYEnd = fY+m_fHeight;
                }
                for( int c = 0; c<=m_iColumns; ++c ){
                    //left

                    m_pSrcVerts[iCur].position.X = fWidth;
                    // Despite the left/right labels, each pair is the top then bottom edge of one
                    // column at the same X, which alternating forms a triangle strip.
                    m_pSrcVerts[iCur].position.Y = fDestY;
                    m_pSrcVerts[iCur].position.Z = 0.0f;
                    m_pSrcVerts[iCur].tex.X = fSrcU;
                    m_pSrcVerts[iCur].tex.Y = fSrcV;
                    m_pSrcVerts[iCur].SetCol(uColor);
                    m_piRippleRemap[iCur] = c;
                    ++iCur;

                    //right
                    m_pSrcVerts[iCur].position.X = fWidth;
                    m_pSrcVerts[iCur].position.Y = fDestYEnd;
                    m_pSrcVerts[iCur].position.Z = 0.0f;
                    m_pSrcVerts[iCur].tex.X = fSrcU;
                    m_pSrcVerts[iCur].tex.Y = fSrcVEnd;
                    m_pSrcVerts[iCur].SetCol(uColor);
                    m_piRippleRemap[iCur] = c;
                    ++iCur;

                    fSrcU += fUScaleUp;
                    fWidth += m_fStepSize;
                }
            }

            // The bottom extent becomes the last layer's bottom, pos.Y + 5 + height.
            m_vMax.fY = fDestYEnd;
			Init(false);
		}

		public override bool Update( float fTimeStep ){
			base.Update( fTimeStep );

			//update min and max extents
			m_vMin.fX = m_vPos.fX;
			// Min X and Y follow the moving position, but the bottom extent stays where Init set
			// it.
			m_vMin.fY = m_vPos.fY+24.0f; //adding some slack for the first wave
			m_vMax.fX = m_vPos.fX + m_fStepSize*m_iColumns;

            m_fTimer += fTimeStep;

			return true;
		}

		public override void Render(){
			CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);

            // Stride between layers in m_pSrcVerts.
            int VERTS_PER_COLUMN = (m_iColumns+1)*2;
            float Z_DEPTH = 3.0f;

            int iStart = 0;
            int iEnd = iStart + m_iColumns;

             //calc columns in view (doing this so we can support very wide waterfalls)
            var vMin = CRender.GetTwoDeeMin();
            var vMax = CRender.GetTwoDeeMax();

            // The top edge gets 48 units of slack so rippling surface above m_vMin still counts as
            // visible.
            bool bInView = (m_vMin.fX < vMax.fX) && (m_vMax.fX > vMin.fX) &&
                           (m_vMin.fY - 48.0f < vMax.fY) && (m_vMax.fY > vMin.fY);
            float fMinDiff = vMin.fX - m_vMin.fX;
            if ( fMinDiff > 0 ) {
                // For example, with a 24 step, a view starting 100 units into the water gives
                // iStart 4, and a view ending 200 in gives iEnd 9, clamped to iStart..m_iColumns.
                iStart = (int)(fMinDiff/m_fStepSize);
                iStart = CMath.Clamp(iStart,0,m_iColumns);
            }
            float fMaxDiff = (vMax.fX - m_vMin.fX);
            if ( fMaxDiff < m_fStepSize*m_iColumns ) {
                iEnd = (int)(fMaxDiff/m_fStepSize);
                iEnd = CMath.Clamp(iEnd+1,iStart,m_iColumns);
            }

            int iNumCols = iEnd-iStart;
            int iNumColumnVerts = (iNumCols+1)*2;

            //move whole thing based on offset from initial pos
			float fYOfs = m_vPos.fY - m_vInitialPos.fY;

			if ( bInView && iNumCols>0 ) {
                //setup ripples
                float fTime = (-m_fTimer*180.0f*1.5f);

                float fFreq = 0.015f;

                //only process columns in view
                for( int i=0; i<=iNumCols; ++i ) {
                    int IL = iStart+i;
                    // Each pass also fills the mirrored column m_iColumns−IL, and both indices
                    // stay within 0..m_iColumns.
                    int IR = m_iColumns-iStart-i;

                    float fX = m_fStepSize*IL;
                    m_pfRipples[IL] = CMath.Sin((fX+fTime)*fFreq)*6.0f;

                    fX = m_fStepSize*IR;
                    m_pfRipples[IR] = CMath.Sin((fX+fTime)*fFreq)*6.0f;
                }

                //offset source UVs to create scrolling seamless water texture
                float fTexOfsOne = CMath.FMod(m_fTimer*80.0f/128.0f,1.0f);
                float fTexOfsTwo = CMath.FMod(m_fTimer*60.0f/128.0f,1.0f);

                //texture0
                int iIndBase = iStart*2;
                int iInd = iIndBase;

                // Room is reserved for the visible vertices plus two degenerate ones, and a return
                // of -1 skips this layer.
                int iStart2 = rb.BeginBatch( m_AlphaMtl, EPrimitiveType.TriStrip, Z_DEPTH+0.1f, iNumColumnVerts+2 );
                if( iStart2!=-1 ){
                    // Repeating the first and last vertices adds zero-area triangles, keeping this
                    // strip separate from other geometry in the buffer.
                    rb.SetVertex( ref m_pSrcVerts[iInd] ); //degenerate leading edge
                    
                    for( int i=0;i<iNumColumnVerts;++i ){
                        SVertex v = m_pSrcVerts[iInd];
                        ++iInd;

                        // The remap is indexed from the layer's base so the ripple of the matching
                        // column is applied.
                        v.position.Y = v.position.Y+m_pfRipples[m_piRippleRemap[i+iIndBase]]+fYOfs;
                        v.tex.X = v.tex.X+fTexOfsOne;
                        rb.SetVertex( ref v );
                    }
                    rb.SetVertex( ref m_pSrcVerts[iInd-1] );//degenerate trailing edge
                    rb.EndBatch();
                }


                iIndBase = VERTS_PER_COLUMN+iStart*2;

                //texture1
                iInd = iIndBase;


                iStart2 = rb.BeginBatch( m_AlphaMtl, EPrimitiveType.TriStrip, Z_DEPTH+0.0f, iNumColumnVerts+2 );
                if( iStart2!=-1 ){
                    rb.SetVertex( ref m_pSrcVerts[iInd] ); //degenerate leading edge

                    for( int i=0;i<iNumColumnVerts;++i ){
						SVertex v = m_pSrcVerts[iInd];
                        ++iInd;

                        v.position.Y = v.position.Y+m_pfRipples[m_piRippleRemap[i+iIndBase]]+fYOfs;
                        v.tex.X = v.tex.X-fTexOfsTwo;
                        rb.SetVertex( ref v );
                    }
                    rb.SetVertex( ref m_pSrcVerts[iInd-1] ); //degenerate trailing edge
                    rb.EndBatch();
                }

                iIndBase = VERTS_PER_COLUMN*2+iStart*2;

                //texture2
                iInd = iIndBase;


                iStart2 = rb.BeginBatch( m_OpaqueMtl, EPrimitiveType.TriStrip, Z_DEPTH+0.0f, iNumColumnVerts+2 );
                if( iStart2!=-1 ){
                    //pass in fully faded vert for leading edge degenerate point
                    rb.SetVertex( 0.0f,0.0f,0.0f,0.0f,0.0f,0 ); //degenerate leading edge
                    int iBottomIndex = iStart2;

                    for( int i=0;i<iNumColumnVerts;++i ){
                        SVertex v = m_pSrcVerts[iInd];
                        ++iInd;

                        v.position.Y = v.position.Y+m_pfRipples[m_piRippleRemap[i+iIndBase]];

                        //offset to create seamless water fall
                        if((i&1) == 0)
                            v.position.Y=v.position.Y+fYOfs;
                        rb.SetVertex( ref v );
                    }

                    //take second vert as leading edge vert
                    var v2 = rb.GetVertexAtIndex(iBottomIndex+1);
                    // The leading degenerate vertex is made a copy of the first real vertex, whose
                    // Y includes the ripple and offset.
                    rb.SetVertexAtIndex( iBottomIndex, v2.position.X,v2.position.Y,v2.position.Z,v2.tex.X,v2.tex.Y, v2.color );


                    rb.SetVertex( ref m_pSrcVerts[iInd-1] ); //degenerate trailing edge
                    rb.EndBatch();
                }
            }
		}

		/// <summary>
		/// Scans every registered body, ignoring the top 20 units below min Y (itself 24 below the
		/// position) so the surface splash does not count; all bounds are exclusive.
		/// </summary>
		public static bool PointInWater( SVector2D vPos ){
            for( int i=0; i<s_iNumWaterEntities; ++i){
                var min = s_apWaterEntities[i].GetMin();
                var max = s_apWaterEntities[i].GetMax();
                //adding some slack for the little splash at top
                bool bResult = vPos.fY>(min.fY+20.0f) && vPos.fY<max.fY &&
                                vPos.fX>min.fX && vPos.fX<max.fX;
                if( bResult ) return true;
            }
            return false;
		}

	}
}
