/*
 * An enemy bee that either follows its placed path or, once handed to a swarm through SetSwarm, is
 * moved by the swarm and leaves its path and buzz sound to it. While visible, Update adds a
 * vertical bob, tests for a kill by the player, faces the bee by its horizontal movement and sets
 * a buzz volume from distance to the player. Render builds a small transform hierarchy scaled by
 * m_fScale and draws body, wings and eyes, hiding the flapping wings while dying and switching eye
 * sprites when the blinker fires. SetSwarm is meant to be called after Init, because Init sets the
 * facing that SetSwarm overrides.
 */
using TwoDeePSM;

namespace MiraFen
{
    public class CBeeEntity : CPathedEntity
    {
        /// <summary>
        /// Six frames, matching the count of 6 passed to CSpriteSet.Init; Render picks them by
        /// index.
        /// </summary>
        private static SSpriteFrame[] g_aBeeFrames = 
        {
            new SSpriteFrame(   0,  0,  74,  76,  37,  38),
            new SSpriteFrame(   0, 96,  32,  32,   4,  16),
            new SSpriteFrame( 100,  0,  28,  36,  15,  32),
            new SSpriteFrame(  84, 66,  42,  18,  23,   9),
            new SSpriteFrame(  83, 86,  42,  18,  23,   9),
            new SSpriteFrame(  92,108,  28,  12,  15,   6), 
        };

        public float m_fDirection;
        public CSpriteSet m_xSprites;
        /// <summary>
        /// Null for a standalone bee; non-null once SetSwarm has run, which changes who moves the
        /// bee and who plays its sound.
        /// </summary>
        private CBossSwarmEntity m_rSwarm = null;

        public float m_fBuzzVolume;

        /// <summary>
        /// Field initializers run before the constructor body, so the collision bounds there always
        /// use 1.0 (28 units); a later SetSwarm scale affects only drawing.
        /// </summary>
        public float m_fScale = 1.0f;

        public CBeeEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            SetCollisionBounds(28 * m_fScale, 28 * m_fScale, 28 * m_fScale, 28 * m_fScale);
            m_fVisCheckRadius = 64;
            m_Enemy = new CEnemy();
        }

        public override void Init()
        {
            m_Enemy.Init(this);
            base.Init(false);

            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBee), g_aBeeFrames, 6);
            // m_InstanceData may be null here, in which case the bee faces -1.
            if (m_InstanceData != null)
                m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0 ? -1.0f : 1.0f;
            else
                m_fDirection = -1.0f;
            m_fBuzzVolume = 0.0f;
        }

        public void SetSwarm(CBossSwarmEntity rSwarm, float fScale)
        {
            m_rSwarm = rSwarm;
            // Swarm bees always start facing 1, whatever Init chose.
            m_fDirection = 1.0f;
            m_fScale = fScale;
        }

        public override bool Update(float fTimeStep)
        {
            float fBuzzVol = 0;

            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                // Only standalone bees run the path movement of the base class.
                if (m_rSwarm == null)
                    base.Update(fTimeStep);

                if (m_bVisCheck)
                {
                    // Adds a sine offset of up to 8 units to Y on every visible frame.
                    float fCircleMag = 8.0f * CMath.Sin(m_Manager.GetAbsoluteTime() * 2.0f);
                    m_vPos.fY += fCircleMag;

                    EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
                    if (eCollision == EPlayerEnemyCollision.KillJumpOn || eCollision == EPlayerEnemyCollision.KillInvuln)
                    {
                        m_Enemy.SetDead(false);
                        // A killed swarm bee also removes itself from its swarm.
                        if (m_rSwarm != null)
                        {
                            m_rSwarm.RemoveBee(this);
                        }
                    }

                    // Facing follows horizontal movement with a 1-unit dead zone: moving right
                    // sets -1 and moving left sets 1. Orbit motion keeps its current facing.
                    if (m_eMotion != EEntityMotion.Orbit)
                    {
                        if (m_vPos.fX > m_vPrevPos.fX + 1)
                            m_fDirection = -1;
                        if (m_vPos.fX < m_vPrevPos.fX - 1)
                            m_fDirection = 1;
                    }
                    // volume of flapping sound
                    SVector2D vPlayerPos = m_Manager.GetPlayer().GetPosition();
                    SVector2D vToPlayer = m_vPos - vPlayerPos;
                    float fDistToPeak = vToPlayer.Magnitude();
                    // Volume is 1 within 48 units of the player and reaches 0 at 304; at 176 units
                    // it is 0.5.
                    fBuzzVol = CMath.Clamp(1.0f - (fDistToPeak - 48.0f) / 256.0f, 0, 1);
                }
            }

            // Only standalone bees fade and loop their own buzz; a swarm bee's volume is left
            // untouched.
            if (m_rSwarm == null)
            {
                // ramp the sound up or down
                if (m_fBuzzVolume > fBuzzVol)
                {
                    // Fades down at up to 8 per second, no lower than the target.
                    m_fBuzzVolume = CMath.Max(fBuzzVol, m_fBuzzVolume - fTimeStep * 8.0f);
                }
                else
                {
                    // Fades up at up to 4 per second, no higher than the target.
                    m_fBuzzVolume = CMath.Min(fBuzzVol, m_fBuzzVolume + fTimeStep * 4.0f);
                }

                // alays call this to make sure it stops at the end of the time step
                if (m_fBuzzVolume > 0)
                {
                    CGameSounds.Loop(EGameSound.Bee, (uint)GetHashCode(), m_fBuzzVolume, 1.0f);
                }
            }

            return true;
        }

        public override void Render()
        {
            CRenderBuffer pRB = m_Manager.GetSceneRenderBuffer(0);

            float fBobAmount = 5.0f * CMath.Sin(GetAbsoluteTime() * 3.0f);
            float fWingBob = 15.0f * CMath.Sin(GetAbsoluteTime() * 5.0f);

            // Doubling X before normalizing makes the sideways part dominate the head shift, which
            // ranges up to 5 units.
            SVector2D vTargetDelta = m_Manager.GetPlayer().GetPosition() - m_vPos;
            vTargetDelta.fX = vTargetDelta.fX * 2.0f;
            vTargetDelta.Normalize();
            float fHeadBobAmount = vTargetDelta.fX * 5.0f;
            if (m_fDirection < 0)
                fHeadBobAmount = -fHeadBobAmount;

            float fBobScale = 0.05f * CMath.Sin(GetAbsoluteTime() * 6.0f);

            CXForm2D pXlatedXForm = CXForm2D.GetTempInstance();
            CXForm2D pBody = CXForm2D.GetTempInstance();
            CXForm2D pBodyBones = CXForm2D.GetTempInstance();
            CXForm2D pWings = CXForm2D.GetTempInstance();
            CXForm2D pEyes = CXForm2D.GetTempInstance();
            CXForm2D pInvulnWings = CXForm2D.GetTempInstance();
            // The root carries bob rotation, death spin, facing mirror and swarm scale; every
            // other part is parented to it.
            pXlatedXForm.Set(fBobAmount + m_Enemy.m_fDeathSpin, m_fDirection * m_fScale, m_fScale, m_vPos.fX, m_vPos.fY);
            pBodyBones.Set(0, 1.0f + fBobScale, 1.0f - fBobScale, 0, 0, 0, pXlatedXForm);
            pWings.Set(-fBobAmount * 0.6f, 1, 1, -22, 0, 0, pXlatedXForm);
            pEyes.Set(0, 1, 1, fHeadBobAmount, 0, 0, pWings);
            pInvulnWings.Set(fWingBob, 1, 1, 27, 5, 0, pXlatedXForm);
            pBody.Set(0, 1, 1, 0, -30, 0, pXlatedXForm);

            // Frame 1 is drawn every frame, including while dying.
            pRB.DrawSprite(pInvulnWings, m_xSprites.Get(1), m_Enemy.m_uCol, 10);
            // Two translucent wings flap at 60 radians per second within 20 degrees of ±30,
            // mirrored about the body; they are not drawn while dying.
            if (!(m_Enemy.GetState() == EnemyState.Dying))
            {
                //flapping wings
                float fFlapAmount = CMath.Sin(GetAbsoluteTime() * 60) * 20.0f;
                pBody.Set(-30 - fFlapAmount, 1, 1, 0, -30, 0, pXlatedXForm);
                pRB.DrawSprite(pBody, m_xSprites.Get(2), 0x66666666, 10);
                pBody.Set(30 + fFlapAmount, 1, 1, 0, -30, 0, pXlatedXForm);
                pRB.DrawSprite(pBody, m_xSprites.Get(2), 0x66666666, 10);
            }

            pRB.DrawSprite(pBodyBones, m_xSprites.Get(0), m_Enemy.m_uCol, 10);

            // When the blinker fires only frame 3 is drawn; otherwise frame 4 plus the eye sprite,
            // frame 5.
            if (m_Enemy.m_xBlinker.Blink())
                pRB.DrawSprite(pWings, m_xSprites.Get(3), m_Enemy.m_uCol, 10);
            else
            {
                pRB.DrawSprite(pWings, m_xSprites.Get(4), m_Enemy.m_uCol, 10);
                pRB.DrawSprite(pEyes, m_xSprites.Get(5), m_Enemy.m_uCol, 10);
            }
        }
    }
}
