/*
 * A platform tile that shakes when the player stands on it, removes its map tile and falls, then
 * stays hidden and regrows. Update runs the cycle Active, Shaking, Falling, Waiting, Spawning,
 * Active. In Falling it swaps the map tile to 0, and when spawning ends it swaps it back to 4.
 * Render draws tile definition 5, either in place or through a transform for the current state.
 * Render writes m_vRenderPos each frame, and Update's water test reads it.
 */
using TwoDeePSM;

namespace MiraFen
{ 
    class CDissolvingPlatformEntity : CEntity
    {
	    private SVector2D m_vRenderPos;
	    private int m_iTileX;
	    private int m_iTileY;
	
	    private EDissolvingPlatformState m_eState;
	    private float m_fStateTimer;
	    private float m_fRotMax;
	
	    public CDissolvingPlatformEntity(CEntityManager mgr, CEntityInstanceData inst, int iTX, int iTY) : base(mgr, inst)
	    {   
		    m_iTileX = iTX;
		    m_iTileY = iTY;

	    }
	
	    public override void Init()
	    {
		    // Tiles are 64 by 48 units, so the entity sits at its tile's top-left corner.
		    m_vPos.fX				= m_iTileX * 64;
		    m_vPos.fY				= m_iTileY * 48;
		    m_fVisCheckRadius		= 64.0f; //force it to be visible from an outside area
		    SetCollisionBounds(0.0f, 64.0f, 3.0f, 5.0f);
		
		    m_eState				= EDissolvingPlatformState.Active;
		    m_fStateTimer			= 0.0f;
	    }

	    public override bool Update(float fTimeStep)
	    {
		    switch(m_eState)
		    {
		    case EDissolvingPlatformState.Active:
			    //start shaking if the player is walking on it
			    CPlayerEntity Player = m_Manager.GetPlayer();
			    // The check only runs when the player is on the ground or not moving upward, so
			    // jumping up past the platform does not set it off.
			    if(Player.IsOnGround() || Player.GetVelocity().fY >= 0.0f )
			    {
				    SVector2D vPlayerPos = m_Manager.GetPlayer().GetPosition();
				    CCollisionRect vPlayerBounds = m_Manager.GetPlayer().GetCollisionBounds();
				    // The test needs horizontal overlap of both bounds, but only the player's
				    // position point has to lie within the platform's vertical band.
				    if(	vPlayerPos.fX + vPlayerBounds.fX1 > m_vPos.fX + m_Bounds.fX0 &&
					    vPlayerPos.fX + vPlayerBounds.fX0 < m_vPos.fX + m_Bounds.fX1 &&
					    vPlayerPos.fY > m_vPos.fY + m_Bounds.fY0 &&
					    vPlayerPos.fY < m_vPos.fY + m_Bounds.fY1)
				    {
					    CGameSounds.Play(EGameSound.Wobble, 1.0f, 1.0f);
					    m_eState			= EDissolvingPlatformState.Shaking;
					    m_fStateTimer		= 1.0f;
					    m_fRotMax			= 75.0f;
				    }
			    }
			    break;
		    case EDissolvingPlatformState.Shaking:
			    // The shake lasts 0.5 s.
			    m_fStateTimer		-= fTimeStep * 2.0f;
			    if(m_fStateTimer <= 0.0f)
			    {
				    // Clearing the map tile as the fall begins removes its collision while the
				    // falling copy is only drawn.
				    m_Manager.GetMap().SetTile(m_iTileX, m_iTileY, 0, false);
				    m_eState		 = EDissolvingPlatformState.Falling;
				    m_fStateTimer	 = 1.0f;
				    m_vRenderPos	 = m_vPos;
			    }
			    break;
		    case EDissolvingPlatformState.Falling:
			    m_fStateTimer	-= fTimeStep;

			    bool bInWater	 = false;
			    SVector2D vSplashPos= m_vRenderPos + new SVector2D(32.0f, 32.0f);
			    // This uses the render position Render last computed, which includes the fall
			    // offset, so a splash happens once the drawn platform reaches water.
			    if(CWaterEntity.PointInWater(vSplashPos))
			    {
				    bInWater		 = true;
			    }

				   
			    if(bInWater)
			    {
				    CGameSounds.Play(EGameSound.SmallSplash, 1.0f, 1.0f, vSplashPos);
				    new CParticleEmitterEntity(m_Manager, m_Manager.GetParticleDef(EParticleDef.SmallSplash), vSplashPos);
			    }

			    // Reaching water ends the fall early. Otherwise it ends after 1 s.
			    if(m_fStateTimer <= 0.0f || bInWater )
			    {
				    m_eState		= EDissolvingPlatformState.Waiting;
				    m_fStateTimer	= 1.0f;
			    }
			    break;
		    case EDissolvingPlatformState.Waiting:
			    // The platform stays hidden for 5 s before it regrows.
			    m_fStateTimer -= fTimeStep * 0.2f;
			    if(m_fStateTimer <= 0.0f)
			    {
				    m_eState		= EDissolvingPlatformState.Spawning;
				    m_fStateTimer	= 1.0f;
			    }
			    break;
		    case EDissolvingPlatformState.Spawning:
			    // Regrowth takes 1/3 s, after which the solid tile is put back.
			    m_fStateTimer -= fTimeStep * 3.0f;
			    if(m_fStateTimer <= 0.0f)
			    {
				    m_Manager.GetMap().SetTile(m_iTileX, m_iTileY, 4, false);
				    m_eState		= EDissolvingPlatformState.Active;
			    }
			    break;
		    }
		    return true;
	    }

	    public override void Render()
	    {
		    CTileMap map			= m_Manager.GetMap();
		    CTileDef tileDef		= map.GetTileDef(5);

		    CRenderBuffer buffer	= m_Manager.GetSceneRenderBuffer(0);
		
		    //dont bother rendering if waiting to respawn
		    if(m_eState != EDissolvingPlatformState.Waiting )
		    {
			    float fRot		= 0.0f;
			    float fScale	= 1.0f;
			    m_vRenderPos	= m_vPos;

			    if(m_eState == EDissolvingPlatformState.Shaking)
			    {
				    // The timer runs 1 → 0 in 0.5 s, so cos(t × 5π) swings ±3.5 through 2.5
				    // cycles.
				    fRot		+= CMath.Cos(m_fStateTimer * CMath.Pi * 5.0f ) * 3.5f;

			    }

			    if(m_eState == EDissolvingPlatformState.Falling)
			    {
				    // fT runs 0 → 1 with ease-in, so the platform speeds up as it drops up to 1000
				    // units and turns up to 75.
				    float fT		= 1.0f - CMath.EaseIn(m_fStateTimer);
				    m_vRenderPos.fY += fT * 1000.0f;
				    fRot			= fT * m_fRotMax;
			    }

			    if(m_eState == EDissolvingPlatformState.Spawning)
			    {
				    // The platform grows from 0 to full size.
				    fScale			= CMath.SmoothStep(1.0f - m_fStateTimer);
			    }
			    if(m_eState == EDissolvingPlatformState.Active)
			    {
				    // When active it draws as a plain tile at its top-left corner.
				    tileDef.Render(map, buffer, m_vRenderPos.fX, m_vRenderPos.fY, null);
			    }
			    else
			    {
				    CXForm2D xf			= CXForm2D.GetTempInstance();
				    // The transform is placed at the tile centre and the tile is drawn at (−32,
				    // −24) from it, so rotation and scale pivot on the centre.
				    xf.Set(fRot, fScale, fScale, m_vRenderPos.fX + 32.0f , m_vRenderPos.fY + 24.0f , 0.0f );

				    for(int i = 0; i < 2; i++)
				    {
					    tileDef.Render(map, buffer, -32.0f, -24.0f, xf );
				    }
			    }
		    }
	    }
    }
}
