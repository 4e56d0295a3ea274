/*
 * Draws a floating ghost with a thought bubble that triggers a text message from the game once,
 * either when the player touches it or automatically on levels 0 and 4. Init decides whether the
 * sign counts as already used and sets the collision area. Update faces the ghost toward the
 * player and fires TriggerSignpost with the instance text and icon file. After triggering, m_fAnim
 * climbs from 0 to 1. Render uses that value to lift the ghost away and fade it out, so a value of
 * 1 means nothing is drawn.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CSignpostEntity : CEntity
    {
        protected CSpriteDef m_xGhostSprite;
        protected CSpriteDef m_xThoughtBubbleSprite;
        protected float      m_fAnimTimer;
        protected float      m_fLv1SpecialTimer;
        protected float      m_fDirection;
        protected bool       m_bTriggered;
        protected float      m_fAnim;

        protected string     m_szText;
        protected string     m_szIconFile;

        public CSignpostEntity( CEntityManager mgr, CEntityInstanceData inst ) : base( mgr, inst )
        {
            m_xThoughtBubbleSprite = new CSpriteDef();
            m_xGhostSprite = new CSpriteDef();
            // The bubble and the ghost are two regions of the same texture, each with its own
            // pivot.
            m_xThoughtBubbleSprite.Init( m_Manager.GetEntityMaterial( EEntityTexture.SignpostGhost ),
                                         0.0f, 0.0f, 58.0f, 58.0f, 28.0f, 21.0f );
            m_xGhostSprite.Init( m_Manager.GetEntityMaterial( EEntityTexture.SignpostGhost ),
                                     38.0f, 46.0f, 88.0f, 82.0f, 98.0f, 94.0f );
            // If entity scale is negative, we want the ghost to face the other way
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? -1.0f : +1.0f;
            // Update only runs its trigger logic while m_bVisCheck is set, which depends on this
            // radius.
            m_fVisCheckRadius = 130.0f;

            m_szText = inst.Text;
            m_szIconFile = inst.ExtraData;
        }
		public override void Init()
		{
            m_fAnimTimer = 0.0f;
            m_fAnim = 0.0f;
            m_bTriggered = false;

            m_fLv1SpecialTimer = 0.0f;

            // If level isn't the first level not yet cleared, then don't trigger
            // any signpost.
            CGameData gd = m_Manager.GetGameData();
            int iLevel = gd.GetCurrentLevel();
            // On a level that is already cleared, or on a repeat attempt, the sign starts as used
            // with m_fAnim at 1. It is then invisible and never fires, unless debug output is
            // enabled.
            if( gd.LevelCleared( iLevel ) || (gd.GetAttemptCount() > 1) )
            {
                if (!CBase.ShowDebugOutput())
                {
                    m_bTriggered = true;
                    m_fAnim = 1.0f;
                }
            }

            // Define collision shape based on the link target entity
            // if we have one
            if( m_LinkTarget != null )
            {
                SVector2D linkPos = m_LinkTarget.GetPosition();
                // With a link target, one bound is set to the vertical gap between this sign and
                // the target, so the touch area stretches toward the linked entity instead of the
                // fixed 20 units.
                SetCollisionBounds( 17.0f + 17.0f, 17.0f + 17.0f, m_vPos.fY - linkPos.fY, 20.0f );
            }
            else
            {
                SetCollisionBounds( 17.0f + 17.0f, 17.0f + 17.0f, 20.0f, 20.0f );
            }
        }
        public override bool Update( float fTimeStep )
        {
            m_fAnimTimer += fTimeStep;
            if( m_bVisCheck )
            {
                if( !m_bTriggered )
                {
                    CPlayerEntity player = m_Manager.GetPlayer();

                    // Face toward the player
                    if( player.GetPosition().fX > m_vPos.fX ) m_fDirection = -1.0f;
                    else m_fDirection = 1.0f;

                    // Close enough?  hit test
                    bool trigger = !player.IsSpawning() && (m_Manager.GetGameData().GetCurrentLevel() == 0 || m_Manager.GetGameData().GetCurrentLevel() == 4);
                    if (trigger)
                    {
                        m_fLv1SpecialTimer += fTimeStep;
                        // Auto-trigger waits until the sign has been visible with the player not
                        // spawning for a combined 0.45 s; until then, only a real collision can
                        // fire it.
                        if( m_fLv1SpecialTimer < 0.45f ) trigger = false;
                    }

                    if( CollisionTest( player ) || trigger )
                    {
                        // Check with the player if we can actually use the sign right now.
                        if( player.CanTriggerSignpost() )
                        {
                            m_Manager.GetGame().TriggerSignpost(m_szText, m_szIconFile);
                            m_bTriggered = true;
                        }
                    }
                }
                else
                {
                    // Advancing at 0.5 per second, the fly-away takes 2 s to reach 1, where it
                    // clamps.
                    m_fAnim += fTimeStep * 0.5f;
                    if( m_fAnim > 1.0f ) m_fAnim = 1.0f;
                }
            }

            return true;
        }
        public override void Render()
        {
            uint white = 0xffffffff;
            CXForm2D xf = CXForm2D.GetTempInstance();
            CRenderBuffer rbuf = m_Manager.GetSceneRenderBuffer( 0 );
            SVector2D pos = m_vPos;

            // Rotation wobble
            float rot = ( CMath.Sin( m_fAnimTimer * 2.0f ) + CMath.Sin( m_fAnimTimer * 3.3f ) ) * 2.5f;

            // Horiz and vertical movement
            float horiz = CMath.Sin( m_fAnimTimer * 2.1f ) * 5.0f;
            float vert = CMath.Cos( m_fAnimTimer * 3.2f ) * 5.0f;

            if( m_fAnim > 0.0f )
            {
                // Once triggered, the ghost rises by up to 150 units as m_fAnim goes to 1 and
                // sways sideways by up to 40 units.
                vert -= CMath.RampUp( m_fAnim ) * 150.0f;
                horiz += CMath.Sin( m_fAnim * 5.0f ) * 40.0f;
            }
            pos.fX += horiz;
            pos.fY += vert;
            pos.fY -= 12.0f;    // Offset so base of post is at origin

            float alpha = 0.7f;
            // Alpha falls from 0.7 to 0 as m_fAnim reaches 1, and the whole draw below is skipped
            // at that point.
            alpha *= (1.0f - m_fAnim);

            if( alpha > 0.0f )
            {
                white = CRender.RGBA( 1.0f, 1.0f, 1.0f, alpha );

                // Bubble
                xf.Set( -rot * 0.7f, 1.0f, 1.0f, pos.fX, pos.fY - 95.0f, 0.0f );
                rbuf.DrawSprite( xf, m_xThoughtBubbleSprite, white, 16.0f );

                // Ghost
                rbuf.SetMask( m_Manager.GetEntityMaterial( EEntityTexture.GhostlyEffect ), 0.0f, m_fAnimTimer * -30.0f, 128.0f, 128.0f );
                // The ghost pulses between 0.6 and 1.0 alpha, then the same fly-away fade is
                // applied.
                alpha = 0.6f + 0.4f * ( 0.5f * ( CMath.Sin( m_fAnimTimer * 3.5f ) + 1.0f ) );
                alpha *= (1.0f - m_fAnim);
                white = CRender.RGBA( 1.0f, 1.0f, 1.0f, alpha );
                // Negating the direction flips the ghost horizontally so it faces the player.
                xf.Set( rot, -m_fDirection, 1.0f, pos.fX, pos.fY - 30.0f, 0.0f );
                rbuf.DrawSprite( xf, m_xGhostSprite, white, 16.0f );
                rbuf.SetMask( null, 0.0f, 0.0f, 0.0f, 0.0f );
            }
        }
    }
}
