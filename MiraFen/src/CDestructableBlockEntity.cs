/*
 * Breakable map tiles that burst into fragments. Each block registers itself in a static
 * fixed-size table, so Destroy(x, y) can find blocks by tile coordinates. SetDestroyed clears the
 * map tile, spawns fragment and dust particles, slows the player and plays a sound. The next
 * Update then returns false and frees the table slot. Reset allocates the table and the shared
 * particle definition, and must run before any block is constructed.
 */
using TwoDeePSM;

namespace MiraFen
{ 
    class CDestructableBlockEntity : CEntity
    {
	    /// <summary>
	    /// Blocks built after 256 have been registered keep index −1 and cannot be reached by
	    /// Destroy.
	    /// </summary>
	    protected const int MaxDestructableBlocks = 256;
	    protected static int s_iNumDestructableBlocks;
	    protected static CDestructableBlockEntity[] s_aDestructableBlocks;
	
	    protected static SParticleEmitterDef s_xParticleEmitterDef;
	    protected static CSpriteSheet s_xParticleSpriteSheet;
	
	    private SVector2D m_vRenderPos;
	    private int m_iTileX;
	    private int m_iTileY;

	    private int m_iIndex;
	    private bool m_bAlive;
	
	    public static void Reset()
	    {
		    // Reset discards the previous table, so registrations from before a reset are
		    // forgotten.
		    s_aDestructableBlocks		= new CDestructableBlockEntity[MaxDestructableBlocks];
		    s_iNumDestructableBlocks	= 0;
		    s_xParticleSpriteSheet		= new CSpriteSheet();
		    // The fragment sheet has 8 frames; the emitter cycles frames 0–7.
		    s_xParticleSpriteSheet.Init(CGame.GetInstance().GetEntityManager().GetEntityMaterial(EEntityTexture.Fragments), 8, 32, 32, -1, -1);
		
		    s_xParticleEmitterDef.iMaxParticles				= 12;
		    s_xParticleEmitterDef.iSpawnRate				= 12;
		    // Burst mode with spawn rate equal to the maximum releases all 12 fragments at once.
		    s_xParticleEmitterDef.bBurst					= true;
		    s_xParticleEmitterDef.eEmitterShape				= EEmitterShape.Circle;
		    s_xParticleEmitterDef.bEmitterEvenSpread		= true;
		    s_xParticleEmitterDef.fEmitterHeight			= 30;
		    s_xParticleEmitterDef.fEmitterWidth				= 24;
		    s_xParticleEmitterDef.fVelocity					= 200.0f;
		    s_xParticleEmitterDef.fVelocityVariation		= 0.3f;
		    s_xParticleEmitterDef.fGravity					= 1000.0f;
		    s_xParticleEmitterDef.pSprites					= s_xParticleSpriteSheet;
		    s_xParticleEmitterDef.iSpriteFirstFrame			= 0;
		    s_xParticleEmitterDef.iSpriteNumFrames			= 8;
		    s_xParticleEmitterDef.bPhysical					= true;
		    s_xParticleEmitterDef.fBounce					= 0.35f;
		    s_xParticleEmitterDef.fZDepth					= 0.0f;
		    s_xParticleEmitterDef.fZBias					= 4.0f;
		    s_xParticleEmitterDef.fLife						= 2.25f;
		    s_xParticleEmitterDef.fLifeVariation			= 0.6f;
		    s_xParticleEmitterDef.fFadeStart				= 0.25f;
		    s_xParticleEmitterDef.fStartSize				= 1.15f;
		    s_xParticleEmitterDef.fEndSize					= 0.5f;
		    s_xParticleEmitterDef.fSizeVariation			= 0.3f;
		    s_xParticleEmitterDef.fRotVel					= 360.0f;
		    s_xParticleEmitterDef.fRotVelVariation			= 0.5f;
	    }
	
	    public static void Destroy(int iX, int iY)
	    {
		    //search through all destructable blocks for a match
		    for(int i = 0; i < s_iNumDestructableBlocks; i++)
		    {
			    if(s_aDestructableBlocks[i] != null)
			    {
				    if(s_aDestructableBlocks[i].GetTX() == iX && s_aDestructableBlocks[i].GetTY() == iY)
				    {
					    s_aDestructableBlocks[i].SetDestroyed();
				    }
			    }
		    }
	    }
	
	    public CDestructableBlockEntity(CEntityManager mgr, CEntityInstanceData inst, int iTX, int iTY) : base(mgr, inst)
	    {
		    // −1 marks an unregistered block that Update must not clear from the table.
		    m_iIndex			= -1;

		    //keep track of this destructable block
		    if(s_iNumDestructableBlocks < MaxDestructableBlocks)
		    {
			    m_iIndex				   = s_iNumDestructableBlocks;
			    s_aDestructableBlocks[s_iNumDestructableBlocks++]	= this;
		    }

		    m_iTileX			= iTX;
		    m_iTileY			= iTY;
	    }
	
	    public override void Init()
	    {
		    m_vPos				 = m_Manager.GetMap().GetTileTopLeftPos(m_iTileX, m_iTileY);
		    // The (32, 24) offset is the middle of a 64 × 48 tile, the tile size the platform code
		    // uses, so particles and sound start at the block centre.
		    m_vRenderPos		 = m_vPos + new SVector2D(32.0f, 24.0f);
		    m_fVisCheckRadius	 = 128.0f;
		    m_bAlive			 = true;
	    }
	
	    public void SetDestroyed()
	    {
		    m_Manager.GetMap().SetTile(m_iTileX, m_iTileY, 0, true);
	
		    new CParticleEmitterEntity(m_Manager, s_xParticleEmitterDef, m_vRenderPos);
	
		    new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.Dust), m_vRenderPos);
	
		    m_Manager.GetPlayer().ApplyDestructablockSlowDown();
	
		    CGameSounds.Play(EGameSound.DestructableBlock, 1.0f, 1.0f, m_vRenderPos);
	
		    // Marking the block dead defers removal to Update, which clears the slot and returns
		    // false.
		    m_bAlive		= false;
	    }
	
	    public override bool Update(float fTimeStep)
	    {
		    if(m_bAlive)
			    return true;
		    else
		    {
			    // Clearing the slot lets Destroy skip this block from now on.
			    if(m_iIndex >= 0)
				    s_aDestructableBlocks[m_iIndex] = null;

			    return false;
		    }
	    }
	
	    public int GetTX() { return m_iTileX; }
	    public int GetTY() { return m_iTileY; }
    }
}
