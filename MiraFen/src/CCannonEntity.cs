/*
 * Catches the player when they jump on the cannon and launches them along a precomputed arc to a
 * linked landing point. Update runs a state machine: Idle, then Loading (player pulled in), then
 * Aiming (barrel swings up), then Firing (flight), then back to Idle. Player code can read
 * GetPlayerPos, Velocity, Scale, Angle and Landed to place the player from these states. Init must
 * run before Update and Render, because it computes the arc fields (origin, target, sine range,
 * height, flight time) that the trajectory methods share.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{ 
    public class CCannonEntity : CEntity
    {
	    private static SSpriteFrame[] s_aCannonFrames = new SSpriteFrame[]
	    {
            new SSpriteFrame(   0,  0, 104, 66, 33, 33 ),
            new SSpriteFrame(   0, 68,  82, 60, 40, 22 ),
            new SSpriteFrame(  80, 76,  48, 52, 24, 26 )	    
	    };
	
	    /// <summary>
	    /// Seven smoke puff distance factors, indexed by i + 3 for the puff angles i = −3 … 3 in
	    /// Render.
	    /// </summary>
	    private static float[] s_afSmokeScale = new float[] {0.6f, 0.8f, 0.9f, 1.0f, 0.9f, 0.8f, 0.6f};

	    private ECannonState	m_eCannonState;
	    private float			m_fStateTimer;
	    /// <summary>
	    /// The barrel pivot sits this far above m_vPos, and m_vSource is that pivot point, where
	    /// the flight starts.
	    /// </summary>
	    private float			m_fPivotHeight;
	    private CSpriteSet		m_xSprites;
	    private SVector2D		m_vPlayerStartPos;
	    private float			m_fBarrelAngle;
	    private SVector2D		m_vOrigin;
	    private SVector2D		m_vSource;
	    private SVector2D		m_vTarget;
	    private float			m_fLaunchAngle;
	    /// <summary>
	    /// These are the start and end angles in radians fed to the sine in GetPointOnTrajectory;
	    /// they bound the part of the half sine wave the flight uses.
	    /// </summary>
	    private float			m_fSin0;
	    private float			m_fSin1;
	    private float			m_fParabolaHeight;
	    private float			m_fFlightTime;
	    private float			m_fFlightTimer;
	    private float			m_fLandingAngle;
	    private float			m_fSuckTimer;
	    private float			m_fSmokeTimer;
	
	    public CCannonEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
	    {
		   m_xSprites = new CSpriteSet();
		   m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.Cannon), s_aCannonFrames, 3); 
	    }
	
	    public override void Init()
	    {
		    SetCollisionBounds(10.0f, 10.0f, 60.0f, -50.0f);
		    m_fPivotHeight			= 34.0f;
		    m_fSuckTimer			= 0.0f;
		    m_vSource				= m_vPos;
		    m_vSource.fY			-= m_fPivotHeight;
		    m_eCannonState			= ECannonState.Idle;
		    m_fBarrelAngle			= 0.0f;
		    m_fStateTimer			= 0.0f;
		    m_fFlightTimer			= 0.0f;
		    m_fFlightTime			= 0.0f;
		    m_fLaunchAngle			= 40.0f;
		    m_fSmokeTimer			= 0.0f;
	
		    // With no link, the cannon lands the player back on itself. Otherwise, the linked
		    // entity's own links are resolved first so that GetLinkTarget below can return its
		    // next link.
		    if(m_LinkTarget == null)
			    m_LinkTarget	= this;
		    else
			    m_LinkTarget.ResolveLinks();
		
		    // When the linked entity links on again, that second entity is the landing point. The
		    // first linked entity then only sets the arc's peak height (see below).
		    CEntity LinkedTarget	= m_LinkTarget.GetLinkTarget();
		    CEntity FinalTarget		= LinkedTarget;
		    if(FinalTarget == null)
			    FinalTarget				= m_LinkTarget;

		    m_vTarget				= FinalTarget.GetPosition();
		    m_vOrigin				= m_vSource;
		    // Landing in another cannon aims at that cannon's pivot, not its base.
		    if((FinalTarget.GetTypeID() == EEntityTypeID.Cannon) )
			    m_vTarget.fY			-= m_fPivotHeight;

		    //calculate the height of each cannon's parabola
		    float fParabolaTopY		= (CMath.Min(m_vSource.fY, m_vTarget.fY) - CMath.FAbs(m_vSource.fX - m_vTarget.fX) * 0.5f);
		    // Default peak example: source Y 100, target Y 100, 200 units apart gives top Y = 100
		    // − 200 × 0.5 = 0. Y grows downward here, so a smaller Y is higher.
		    if(LinkedTarget != null)
			    fParabolaTopY = m_LinkTarget.GetPosition().fY;


		    //always make the parabola start at the jump off position instead of the pivot
		    if(m_vTarget.fY > m_vSource.fY)
		    {
			    // The origin takes the lower of the two end points, so m_fParabolaHeight is
			    // measured from the lower end.
			    m_vOrigin.fY		   = m_vTarget.fY;
		    }

		    m_fParabolaHeight = m_vOrigin.fY - fParabolaTopY;
		    // This fallback keeps the height positive when the peak is not above the origin, so
		    // the divisions and square roots below get a positive height.
		    if(m_fParabolaHeight <= 0.0f)
			    m_fParabolaHeight = 128.0f;

		    //calculate the sine range for the  parabola that gets things close to the target
		    if(m_vTarget.fY <= m_vSource.fY)
		    {
			    // The arc is y = origin − sin(θ) × height. When the target is level or higher, the
			    // source sits at the origin, so θ starts at 0 and ends on the falling side where
			    // sin matches the rise. Example: rise 50, height 100 gives rel 0.5 and sin1 = π −
			    // π/6 = 5π/6.
			    m_fSin0 = 0.0f;
			    float fRel = (m_vSource.fY - m_vTarget.fY) / m_fParabolaHeight;
			    m_fSin1 = CMath.Pi - CMath.ASin(fRel);
		    }
		    else
		    {
			    // When the target is lower, the target sits at the origin, so the flight starts
			    // partway up the rising side and ends at π.
			    float fRel = (m_vTarget.fY - m_vSource.fY) / m_fParabolaHeight;
			    m_fSin0 = CMath.ASin(fRel);
			    m_fSin1 = CMath.Pi;		
		    }	    

		    //calculate how long the flight takes based on the distance
		    float fY0				= CMath.Sqrt(m_vSource.fY - m_vOrigin.fY + m_fParabolaHeight);
		    float fY1				= CMath.Sqrt(m_vTarget.fY - m_vOrigin.fY + m_fParabolaHeight);
		    m_fFlightTime			= (fY0 + fY1) * 0.03f;
		
		    //start the flight out at the right rotation
		    SVector2D vParabolaVel	= GetTrajectoryVelocity(0.0f);
		    // The launch angle is the arc's direction at t = 0, so the barrel in Aiming points
		    // along the actual flight.
		    m_fLaunchAngle			= vParabolaVel.ToAngle();
		
		    //make the ball roll on landing
		    m_fLandingAngle			= 360.0f * (int)(m_fFlightTime / 0.5f);
		    if(m_vTarget.fX > m_vSource.fX)
			    m_fLandingAngle		= -m_fLandingAngle;
	    }
	
	    public override bool Update(float fTimeStep)
	    {
		    switch(m_eCannonState)
		    {
		    // Loading drains the suck timer from 1 to 0 in about 1/3 s, then starts Aiming with a
		    // full state timer.
		    case ECannonState.Loading:
			    //get pulled in
			    m_fSuckTimer		= CMath.Max((m_fSuckTimer - fTimeStep * 3.0f), 0.0f);
			    if(m_fSuckTimer <= 0.0f)
			    {
				    m_eCannonState		= ECannonState.Aiming;
				    m_fStateTimer		= 1.0f;
			    }
			    break;
		    case ECannonState.Aiming:
			    // time out before firing
			    m_fStateTimer			= CMath.Max(0.0f, m_fStateTimer - fTimeStep * 3.0f);
			    m_fBarrelAngle			= CMath.Lerp(0.0f, m_fLaunchAngle, CMath.SmoothStep( (1.0f - m_fStateTimer) ) );
			    if(m_fStateTimer <= 0.0f)
			    {
				    m_eCannonState		= ECannonState.Firing;
				    m_fStateTimer		= 1.0f;
				    m_fFlightTimer		= 0.0f;
				    CGameSounds.Play(EGameSound.EnemyPop, 1.0f, 0.6f);
				    m_fSmokeTimer		= 1.0f;
			    }
			    break;
		    case ECannonState.Firing:
			    // The flight timer runs in real seconds up to m_fFlightTime. The state timer
			    // decays four times faster and drives the barrel's recoil stretch in Render.
			    m_fFlightTimer			+= fTimeStep;
			    m_fStateTimer			= CMath.Max(0.0f, m_fStateTimer - fTimeStep * 4.0f);
			    if(m_fFlightTimer > m_fFlightTime)
			    {
				    // Clamping leaves the flight timer at exactly 1 × flight time, so in Idle the
				    // position queries return the target point.
				    m_fFlightTimer		= m_fFlightTime;
				    m_eCannonState		= ECannonState.Idle;
				    m_fStateTimer		= 1.0f;
			    }
			    break;
		    // Idle eases the barrel back toward 0 as the state timer falls over up to 1 s. A
		    // jump-on collision from the player starts Loading and records where the pull-in
		    // begins.
		    case ECannonState.Idle:
		    default:
			    m_fStateTimer			= CMath.Max(0.0f, m_fStateTimer - fTimeStep);
			    m_fBarrelAngle			= CMath.Lerp(0.0f, m_fLaunchAngle, CMath.SmoothStep(m_fStateTimer) );
			    EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest(this, true, false);
			    if(eCollision == EPlayerEnemyCollision.KillJumpOn)
			    {
				    m_fSuckTimer		= 1.0f;
				    m_eCannonState		= ECannonState.Loading;
				    m_vPlayerStartPos	= m_Manager.GetPlayer().GetPosition();
			    }
			    break;
		    }
	
		    // Smoke fades over 1 s whatever the state.
		    m_fSmokeTimer			= CMath.Max(0.0f, m_fSmokeTimer - fTimeStep);
	
		    return true;
	    }
	
	    public SVector2D GetPlayerPos()
	    {
		    SVector2D vPos = m_vPlayerStartPos;
		
		    if(m_eCannonState == ECannonState.Loading || m_eCannonState == ECannonState.Aiming )
		    {
			    // A suck timer of 1 → 0.5 maps to fRel 1 → 0, so the player slides from their
			    // start to the pivot in the first half and then stays there. Example: suck 0.75
			    // gives (0.25 × 2) = 0.5, which smooth-steps to the midpoint.
			    float fRel	 = CMath.SmoothStep(CMath.Clamp((m_fSuckTimer - 0.5f) * 2.0f, 0.0f, 1.0f));
			    vPos		 = m_vSource.Lerp(m_vPlayerStartPos, fRel);
		    }
		
		    if(m_eCannonState == ECannonState.Firing || m_eCannonState == ECannonState.Idle )
		    {
			    // This is the normalised flight time, 0 before the first shot and 1 after landing.
			    vPos		 = GetPointOnTrajectory(m_fFlightTimer / m_fFlightTime);
		    }
		
		    return vPos;
	    }
	
	    public SVector2D GetPlayerVelocity()
	    {
		    SVector2D vVel		= new SVector2D(0.0f, 0.0f);
	
		    if(m_eCannonState == ECannonState.Firing || m_eCannonState == ECannonState.Idle )
		    {
			    // This is in units per normalised flight time, not per second (see
			    // GetTrajectoryVelocity).
			    vVel			= GetTrajectoryVelocity(m_fFlightTimer / m_fFlightTime);
		    }
	
		    return vVel;
	    }
	
	    public float GetPlayerScale()
	    {
		    float fScale			= 1.0f;
	
		    if(m_eCannonState == ECannonState.Aiming || m_eCannonState == ECannonState.Loading)
		    {
			    // The player shrinks with the suck timer and stays at scale 0 through Aiming,
			    // since Loading only ends once the timer reaches 0.
			    fScale = m_fSuckTimer;
		    }
	
		    if(m_eCannonState == ECannonState.Firing )
		    {
			    // The player grows back from half size to full over the first 1/8 s of flight.
			    fScale = CMath.Clamp(0.5f + m_fFlightTimer * 4.0f, 0.0f, 1.0f);
		    }
	
		    return fScale;
	    }
	
	    public float GetPlayerAngle()
	    {
		    // Ease-in keeps the player near the launch angle early in the flight and spins toward
		    // the landing angle late in it.
		    float fRel			= CMath.EaseIn(m_fFlightTimer / m_fFlightTime);
		    return CMath.Lerp(m_fLaunchAngle, m_fLandingAngle, fRel);
	    }
	
	    public bool GetPlayerLanded()
	    {
		    return m_eCannonState == ECannonState.Idle;
	    }
	
	    public float GetInFlightScale()
	    {
		    if(m_eCannonState == ECannonState.Firing)
		    {
			    float t = m_fFlightTime - m_fFlightTimer;
			    // Stays at 1 until the last third of a second, then falls linearly to 0 at
			    // landing.
			    return CMath.Clamp(t * 3.0f, 0.0f, 1.0f);
		    }
		    return 0.0f;
	    }
	
	    public SVector2D GetPointOnTrajectory(float fT)
	    {
		    SVector2D vPoint;
		
		    // X moves linearly from the origin to the target, while Y follows the sine over
		    // [m_fSin0, m_fSin1].
		    float fRad				= CMath.Lerp(m_fSin0, m_fSin1, fT);
		    float fSin				= CMath.Sin(fRad);
		    vPoint.fX				= CMath.Lerp(m_vOrigin.fX, m_vTarget.fX, fT);
		    vPoint.fY				= m_vOrigin.fY - fSin * m_fParabolaHeight;

		    return vPoint;
	    }
	
	    public SVector2D GetTrajectoryVelocity(float fT)
	    {
		    // This is a central difference over ±0.05 of normalised time. It is clamped to [0, 1],
		    // and the result is divided by the clamped span, so the ends use a one-sided
		    // difference.
		    float fT0				= fT - 0.05f;
		    float fT1				= fT + 0.05f;
		
		    if(fT0 < 0.0f)
			    fT0						= 0.0f;
		
		    if(fT1 > 1.0f)
			    fT1						= 1.0f;
		
		    SVector2D vTrajectory		= GetPointOnTrajectory(fT1) - GetPointOnTrajectory(fT0);
		    vTrajectory.fX				= vTrajectory.fX / (fT1 - fT0);
		    vTrajectory.fY				= vTrajectory.fY / (fT1 - fT0);
		    return vTrajectory;
	    }
	
	    public override void Render()
	    {
		    CRenderBuffer buffer	= m_Manager.GetSceneRenderBuffer(0);
		    CXForm2D xf				= CXForm2D.GetTempInstance();
		    CXForm2D xfRot			= CXForm2D.GetTempInstance();
		
		    UInt32 uColor			= 0xFFFFFFFF;

		    // The squash peaks at suck 0.5: width 0.8 and height 1.6, back to normal at 0 and 1.
		    float fShakeT			= CMath.Sin(m_fSuckTimer * CMath.Pi );
		    float fXScale			= 1.0f - fShakeT * 0.2f;
		    float fYScale			= 1.0f + fShakeT * 0.6f;
		
		    if(m_eCannonState == ECannonState.Firing)
		    {
			    // Just after firing, the barrel is stretched by up to 0.2 and 0.35, which decays
			    // with the state timer.
			    fXScale				+= m_fStateTimer * 0.2f;
			    fYScale				+= m_fStateTimer * 0.35f;
		    }

		    //draw the barrel (rotate from the front of it - so xf is the barrels top level txform)
		    xf.Set(  0.0f , 1.0f, 1.0f, m_vPos.fX, m_vPos.fY - m_fPivotHeight, 0.0f );
		    // The barrel rotates about the pivot transform xf. The −90 offset lines the barrel
		    // sprite up with the launch angle.
		    xfRot.Set(m_fBarrelAngle - 90.0f, fXScale, fYScale, 0.0f, 0.0f, 0.0f ,xf);
		
		    buffer.DrawSprite(xfRot, m_xSprites.Get(0), uColor, EntityDepth.Player-0.15f);

		    //draw the base
		    buffer.DrawSprite(xf, m_xSprites.Get(1), uColor, EntityDepth.Player-0.15f);
	
		    //draw any recently fired smoke
		    if(m_fSmokeTimer > 0.0f)
		    {
			    CXForm2D xfLocal   = CXForm2D.GetTempInstance();
			    UInt32 uLocalColor = CRender.RGBA(m_fSmokeTimer, m_fSmokeTimer, m_fSmokeTimer, m_fSmokeTimer);
			
			    // The float counter gives seven puffs at −75° to +75° in 25° steps; (int)i + 3
			    // maps them to indices 0–6.
			    for(float i = -3; i <= 3.0f; i++)
			    {
				    float fAngle = CMath.DegToRad(i * 25.0f);
				    // As the smoke timer drops from 1 to 0, the puffs spread outward up to 220 ×
				    // their factor and shrink and fade with the timer.
				    float fT = s_afSmokeScale[(int)i+3] * ((1.0f-m_fSmokeTimer) * 220.0f);
				    float fX = 60.0f + fT * CMath.Cos(fAngle);
				    float fY = fT * CMath.Sin(fAngle);
				    float fRot = fAngle + fT;
				    float fScale = m_fSmokeTimer;
				    // The puffs are parented to the rotated barrel and start 60 units along its
				    // local X, so they follow the barrel direction.
				    xfLocal.Set(fRot, fScale, fScale, fX, fY, 0.0f, xfRot);
				
				    buffer.DrawSprite(xfLocal, m_xSprites.Get(2), uLocalColor, 8.1f);
			    }
		    }
	
		    if(CBase.ShowDebugOutput())
		    {
			    // The debug view draws the arc as 32 line segments through normalised times i/32
			    // to (i+1)/32.
			    int iSteps = 32;
			
			    for(int i = 0; i < iSteps; i++)
			    {
				    float f0 = (float)i / (float)iSteps;
				    float f1 = (float)(i + 1) / (float)iSteps;
				
				    buffer.DrawLine(GetPointOnTrajectory(f0), GetPointOnTrajectory(f1), 0x55773322 );
			    }
		    }
	    }
    }
}
