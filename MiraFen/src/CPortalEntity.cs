/*
 * Runs a two-way portal effect that moves the player to this entity's link target. While idle,
 * Update checks each frame whether the player's centre is close enough, then calls the player's
 * TriggerPortal with this portal. A timed Entering phase shrinks and spins the player into this
 * portal, and an Exiting phase grows them back out at the link target. At the end of Exiting it
 * calls TriggerPortal(null) to release the player. During the sequence the player reads
 * GetPlayerPos, GetPlayerScale and GetPlayerRotation to place itself, so those values only make
 * sense while the state is Entering or Exiting.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CPortalEntity : CEntity
    {
        /// <summary>
        /// A single 128x128 frame with its pivot at 64,64, so the sprite is drawn centred on the
        /// portal position.
        /// </summary>
        static SSpriteFrame[] s_aPortalFrames =
        {
            new SSpriteFrame( 0, 0, 128, 128, 64, 64 )
        };

        /// <summary>
        /// Last position where the player was free and the portal was armed; GetPlayerPos blends
        /// from here at the start of Entering.
        /// </summary>
        public SVector2D   m_vStartPos;
        public CSpriteSet  m_xSprites;
        public EPortalState m_eState;
        public float        m_fStateTimer;
        /// <summary>
        /// Arming flag that stops the portal firing again while the player is still overlapping it,
        /// for example on arrival at the linked portal.
        /// </summary>
        public bool         m_bTriggerable;
        /// <summary>
        /// Vertical offset from the player's position to their centre; negative, so the centre lies
        /// 35 units above the feet in screen Y.
        /// </summary>
        public float        m_fPlayerCentreHeight;
        public float        m_fSpin;
        public float        m_fScale;

        public CPortalEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
        {
            m_xSprites = new CSpriteSet();
            m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.Portal ), s_aPortalFrames, 1 );
            m_eState = EPortalState.Idle;
            // The Idle state is set here and not in Init, so calling Init again does not interrupt
            // a running transfer.
            m_fPlayerCentreHeight = -35.0f;
        }
		public override void Init()
		{
            // Starting disarmed means a player who spawns on top of a portal must first walk more
            // than 56 units away before it can fire.
            m_bTriggerable = false;
            m_fSpin  = 0.0f;
            m_fScale = 0.0f;
        }
        public override bool Update( float fTimeStep )
        {
            CPlayerEntity player;
            switch( m_eState )
            {
                case EPortalState.Entering:
                    m_fStateTimer -= fTimeStep;
                    // The timer runs from 1 to 0, so the scale shrinks linearly from full size to
                    // nothing over one second.
                    m_fScale = m_fStateTimer;
                    // Spin grows from 0 towards 720 degrees, so the player makes two eased turns
                    // while being drawn in.
                    m_fSpin = CMath.EaseIn( 1.0f - m_fStateTimer ) * 720.0f;
                    if( m_fStateTimer <= 0.0f )
                    {
                        m_fStateTimer = 1.0f;
                        // Reaching 0 switches to Exiting with a fresh one-second timer; any
                        // overshoot below zero is discarded.
                        m_eState = EPortalState.Exiting;
                    }
                    break;
                case EPortalState.Exiting:
                    m_fStateTimer -= fTimeStep;
                    // This mirrors Entering: scale grows from 0 to 1 while the spin eases back
                    // down from 720 towards 0.
                    m_fScale = 1.0f - m_fStateTimer;
                    m_fSpin = CMath.EaseIn( m_fStateTimer ) * 720.0f;
                    if (m_fStateTimer <= 0.0f)
                    {
                        m_fStateTimer = 1.0f;
                        m_eState = EPortalState.Idle;

                        player = m_Manager.GetPlayer();
                        // Passing null hands control back to the player once the exit animation
                        // has finished.
                        player.TriggerPortal(null);
                    }
                    break;
                default:
                case EPortalState.Idle:
                    player = m_Manager.GetPlayer();

                    // Distance is measured from the player's centre and not their feet, which is
                    // why the height offset is added first.
                    SVector2D playerCentre = player.GetPosition() + new SVector2D(0.0f, m_fPlayerCentreHeight);
                    playerCentre -= m_vPos;
                    float distSq = playerCentre.MagnitudeSquared();

                    // The trigger radius is 48 units (32 + 16), compared in squared form so no
                    // square root is needed.
                    bool intersection = distSq < (32.0f + 16.0f)*(32.0f + 16.0f);
                    if (!player.IsEntityControlled() && m_bTriggerable)
                    {
                        m_vStartPos = player.GetPosition();
                        // Both conditions must hold: the player overlaps the portal and a
                        // destination exists. Without a link target the portal stays idle but
                        // still disarms on overlap.
                        if( intersection && m_LinkTarget != null )
                        {
                            player.TriggerPortal( this );

                            // Start laying out the effect params
                            m_fStateTimer = 1.0f;
                            m_fScale = 1.0f;
                            m_fSpin = 0.0f;

                            // Start the state
                            m_eState = EPortalState.Entering;
                        }
                    }

                    // The portal disarms on any overlap and re-arms only beyond 56 units. The
                    // 8-unit band between 48 and 56 keeps it from flickering between states at the
                    // edge.
                    if( intersection ) m_bTriggerable = false;
                    if( distSq > (56.0f)*(56.0f) ) m_bTriggerable = true;
                    break;
            }

            return true;
        }
        public SVector2D GetPlayerPos()
        {
            SVector2D pos = m_vPos;
            if (m_eState == EPortalState.Exiting)
            {
                // During Exiting the player is placed at the destination portal instead of this
                // one.
                pos = m_LinkTarget.GetPosition();
            }

            // With the negative height, this moves the point down by 35 × scale. At full scale the
            // player's centre lines up with the portal centre.
            pos.fY -= m_fPlayerCentreHeight * m_fScale;

            if (m_eState == EPortalState.Entering)
            {
                // The blend factor is clamped (timer − 0.5) × 2. At timer 1 it is 1, so the player
                // is at m_vStartPos. At timer 0.75 it is 0.5. From timer 0.5 down it is 0, so the
                // player has been pulled fully into the portal in the first half second.
                pos = pos.Lerp(m_vStartPos, CMath.SmoothStep(CMath.Clamp((m_fStateTimer - 0.5f) * 2.0f, 0.0f, 1.0f)));
            }
            return pos;
        }
        public float GetPlayerScale()
        {
            return m_fScale;
        }
        public float GetPlayerRotation()
        {
            return m_fSpin;
        }
        public override void Render()
        {
            CRenderBuffer rbuf = m_Manager.GetSceneRenderBuffer( 0 );
            CXForm2D      xf = CXForm2D.GetTempInstance();
            float time = m_Manager.GetAbsoluteTime();

            // Render all the splodge bits
            for( int i = 0 ; i < 3 ; i++ )
            {
                // compute params
                float split = 0.333f * i;
                // The three sprites are each offset by about a third of a turn and rotate at 50
                // degrees per second.
                float rot = 50.0f * time + split * 360.0f;
                // Each scale cycles from 0 to 1 every 1/0.3 ≈ 3.3 s, with the three sprites
                // staggered by a third of that cycle.
                float scale = CMath.FMod( time * 0.3f + split, 1.0f );
                // Alpha follows sin(scale·π), so each sprite fades in as it grows, peaks at 0.85
                // when scale is 0.5, and is invisible at both ends of its cycle before wrapping.
                float alpha = 0.85f * CMath.Sin( scale * CMath.Pi );
                uint col = CRender.RGBA( alpha, alpha, alpha, alpha );
                float posZ = 8.5f;

                // The 0.25 is added so a sprite is never drawn at zero size; scale runs from 0.25
                // to 1.25.
                xf.Set( rot, scale + 0.25f, scale + 0.25f, m_vPos.fX, m_vPos.fY, 0.0f );
                rbuf.DrawSprite( xf, m_xSprites.Get( 0 ), col, posZ );
            }
        }
    }
}
