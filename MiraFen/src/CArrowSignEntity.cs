/*
 * Draws a sign made of an upright pole sprite and an arrow sprite that rocks back and forth. It
 * has no behaviour of its own. The constructor builds two transforms from the placed instance: the
 * arrow keeps the placed rotation and scale, and the pole stays upright. Each Render derives a
 * wobble transform as a child of the arrow transform, so the rocking is layered on top of the
 * placed orientation.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{
    public class CArrowSignEntity : CEntity
    {
	    private enum EArrowSignSprite
	    {
		    Pole,
		    Arrow,
		
		    Count = 2
	    };
	
	    /// <summary>
	    /// Frames are indexed by the EArrowSignSprite values, so the pole is entry 0 and the arrow
	    /// is entry 1.
	    /// </summary>
	    private static SSpriteFrame[] s_aArrowSignFrames = new SSpriteFrame[2]
	    {
            new SSpriteFrame(  0,  0, 18, 48,  9,  0 ),
            new SSpriteFrame( 20,  2, 54, 44, 26, 22 )
	    };
	
	    private CXForm2D	m_xfPole		= new CXForm2D();
	    private CXForm2D	m_xfArrow		= new CXForm2D();
	    private CXForm2D	m_xfWobble		= new CXForm2D();
	    private CSpriteSet	m_xSprites		= new CSpriteSet();
	
	    public CArrowSignEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
	    {
		    m_fVisCheckRadius = 64.0f;
		    float fRot		= inst.GetXForm().m_fRot;
		    float fXScale	= inst.GetXForm().m_fXScale;
		    float fYScale	= inst.GetXForm().m_fYScale;
		    // Both parts sit 10 units above the entity position. Only the arrow takes the instance
		    // rotation and scale, so a rotated placement turns the arrow while the pole stays
		    // vertical.
		    m_xfArrow.Set(fRot, fXScale, fYScale, m_vPos.fX, m_vPos.fY - 10.0f, 0.0f );
		    m_xfPole.Set(0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY - 10.0f, 0.0f ); 
	    }
	
	    public override void Init()
	    {
		    m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.ArrowSign), s_aArrowSignFrames, (int)EArrowSignSprite.Count);
	    }
	
	    public override bool Update(float fTimeStep)
	    {
		    // Returning true keeps the entity alive; the destructable block returns false when it
		    // wants to be removed.
		    return true;
	    }
	
	    public override void Render()
	    {
		    CRenderBuffer buffer = m_Manager.GetSceneRenderBuffer(0);
	
		    UInt32 uColor = 0xFFFFFFFF;
		
		    buffer.DrawSprite(m_xfPole, m_xSprites.Get((int)EArrowSignSprite.Pole), uColor, EntityDepth.Exit);

		    // The sine of time × 7 swings between −1 and 1 about every 0.9 s. Scaled by 5, this
		    // gives at most ±5 rotation units applied on top of m_xfArrow, which is passed as the
		    // parent.
		    float fRel			= CMath.Sin(m_Manager.GetAbsoluteTime() * 7.0f );
		    m_xfWobble.Set(fRel * 5.0f, 1.0f, 1.0f, 0.0f, 0.0f, 0.0f, m_xfArrow);
		    buffer.DrawSprite(m_xfWobble, m_xSprites.Get((int)EArrowSignSprite.Arrow), uColor, EntityDepth.Exit);	
	    }
    }
}
