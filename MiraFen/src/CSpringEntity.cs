/*
 * Implements a spring pad as a moving platform that bounces when the player stands on it and
 * launches them. PreUpdate runs a half-second timer that starts when the player lands. The timer
 * drives a damped vertical oscillation about a rest position, and the player's spring jump fires
 * at a fixed point early in that timer. Render draws the platform at its current position and
 * stretches the coil sprite to fill the gap between the platform and a fixed anchor below the rest
 * position.
 */
using System;
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
    class CSpringEntity : CMovingPlatformEntity
    {
        SVector2D m_vRestPos;
        CSpriteDef m_xPlatformSprite;
        CSpriteDef m_xSpringSprite;
        float      m_fSpringTimer;

        public CSpringEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
        {
            m_xPlatformSprite = new CSpriteDef();
            m_xSpringSprite = new CSpriteDef();

            m_xPlatformSprite.Init( m_Manager.GetEntityMaterial( EEntityTexture.Spring ), 8.0f, 0.0f, 112.0f, 35.0f, 64.0f, 2.0f );
            m_xSpringSprite.Init( m_Manager.GetEntityMaterial( EEntityTexture.Spring ), 34.0f, 35.0f, 60.0f, 35.0f, 64.0f, 64.0f );
        }
		public override void Init()
		{
            base.Init();

            SetCollisionBounds( 51.0f, 51.0f, -2.0f, 32.0f );
            // The platform rests 47 units above the placed position; every frame's position is
            // rebuilt from this value.
            m_vRestPos = m_vPos + new SVector2D( 0.0f, -47.0f );
            m_fSpringTimer = 0.0f;
            m_fVisCheckRadius = 80.0f;
		}
        public override void PreUpdate( float fTimeStep )
        {
            if( m_fSpringTimer > 0.0f )
            {
                float oldTimer = m_fSpringTimer;
                // Counting down at 2 per second makes the timer last half a second from 1 to 0.
                m_fSpringTimer = CMath.Max( 0.0f, m_fSpringTimer - fTimeStep * 2.0f );      // Half second timer

                // Jolt 1/8 through
                float jolt = 0.875f;
                // The jump fires on the single frame where the timer crosses 0.875, i.e. 1/16 s
                // after landing, and only if the player is still on the ground.
                if( m_fSpringTimer < jolt && oldTimer >= jolt )
                {
                    if (m_Manager.GetPlayer().IsOnGround())
                    {
                        m_Manager.GetPlayer().TriggerSpringJump();
                    }
                }

            }
            else
            {
                if( m_Manager.GetPlayer().GetCurrentMovingPlatform() == this )
                {
                    // The bounce can only restart once the previous one has fully finished,
                    // because this branch runs only while the timer is 0.
                    m_fSpringTimer = 1.0f;
                }
            }

            // The old position is saved before the platform is moved, so m_vPrevPos to m_vPos
            // holds this frame's movement.
            m_vPrevPos = m_vPos;
            m_vPos = m_vRestPos;
            // The offset is timer × 35 × sin((1 − timer) × 4π), which gives two full oscillations
            // with shrinking size. At timer 0.875 the phase is π/2, so the offset is +30.6. The
            // launch frame therefore matches the deepest push downward.
            m_vPos.fY += m_fSpringTimer * 35.0f * CMath.Sin( (1.0f - m_fSpringTimer) * 4.0f * CMath.Pi );
        }
        public override bool Update( float fTimeStep )
        {
            base.Update( fTimeStep );
            return true;
        }
        public override void Render()
        {
            CRenderBuffer rbuf = m_Manager.GetSceneRenderBuffer( 0 );
            CXForm2D xf = CXForm2D.GetTempInstance();

            xf.Set( 0.0f, 1.0f, 1.0f, m_vPos.fX, m_vPos.fY );
            rbuf.DrawSprite( xf, m_xPlatformSprite, 0xffffffff, 8.5f );
            float jump = 20.0f;
            float pad = 30.0f;
            // The coil's lower end is fixed 50 units below the rest position, and the gap is
            // measured from the platform to that point. At rest the gap is 30.
            float gap = (m_vRestPos.fY + jump + pad) - (m_vPos.fY + jump);
            // The gap is divided by 34 to get the coil's vertical scale; at rest 30/34 ≈ 0.88.
            float scale = gap / 34.0f;
            xf.Set( 0.0f, 1.0f, scale, m_vPos.fX, m_vRestPos.fY + jump + pad );
            rbuf.DrawSprite( xf, m_xSpringSprite, 0xffffffff, 9.0f );
        }
        public override bool IsSpring()
        {
            return true;
        }
    }
}
