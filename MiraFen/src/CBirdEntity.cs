/*
 * A walking bird enemy run as a four-state machine: Patrol walks, Chase follows the player
 * sideways, Lob throws three eggs, and Retreat turns and walks away while lifting off in an arc.
 * Each state only picks a desired horizontal speed and may change m_eBirdState; the shared code
 * after the switch eases velocity, pins Y to the ground line minus altitude, probes tiles for
 * walls and ledges, and forces a retreat toward the spawn point when the bird keeps flipping or
 * falling. m_Enemy.m_fStateTimer is reused by every state and reset on each transition. Render
 * draws a transform hierarchy driven by the walk cycle, wing angle, body rock and egg scale.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{
    public class CBirdEntity : CEntity
    {
        /// <summary>
        /// Ten frames, matching the count of 10 passed to CSpriteSet.Init; Render picks them by
        /// index.
        /// </summary>
        private static SSpriteFrame[] g_aBirdFrames = 
        {
            new SSpriteFrame(   0, 30,  64,  60,  32,  57), // Body
            new SSpriteFrame(   0,  4,  64,  26,  32,  18),
            new SSpriteFrame(  64, 11,  38,  21,  18,  10),
            new SSpriteFrame(  64, 34,  38,  21,  18,  10),
            new SSpriteFrame(  64,  2,  38,   8,  18,   4),
            new SSpriteFrame(  76, 58,  26,  18,  15,   2),
            new SSpriteFrame( 102, 56,  26,  22,  15,  11),
            new SSpriteFrame(  64, 58,  12,  12,   2,   6),
            new SSpriteFrame(  64, 72,  14,  16,   3,   8),
            new SSpriteFrame(   0, 96,  32,  32,  16,  16),
        };

        /// <summary>
        /// Either -1 or 1. Unlike the bat and bee, a negative placed X scale gives +1 here.
        /// </summary>
        protected float m_fDirection;
        protected CSpriteSet m_xSprites;
        protected SVector2D m_vVel;
        /// <summary>
        /// Unsticking steers back toward this X and stops within 16 units of it.
        /// </summary>
        protected SVector2D m_vSpawnPos;

        protected float m_fSpeed;

        /// <summary>
        /// Update changes this state, and Render reads it to choose the hat and eye sprites.
        /// </summary>
        protected EBirdState m_eBirdState;
        /// <summary>
        /// Grows with distance walked (0.0175 per unit) and drives the head bob, squash and wing
        /// wobble.
        /// </summary>
        protected float m_fWalkCycle;
        /// <summary>
        /// Fixed at the spawn Y; the bird never follows terrain height, only this line minus
        /// m_fAltitude.
        /// </summary>
        protected float m_fGroundHeight;

        /// <summary>
        /// Nonzero only during Retreat: up to 85 units plus a 6-unit sway.
        /// </summary>
        protected float m_fAltitude;
        protected float m_fWingLobAngle;
        /// <summary>
        /// Set to 0 when a retreat ends and regrown to 1 at 2 per second, so the held egg reappears
        /// over half a second.
        /// </summary>
        protected float m_fEggScale;
        protected float m_fBodyRock;
        
        /// <summary>
        /// Eggs thrown in the current lob; it starts at 0 and the lob ends when it reaches 3.
        /// </summary>
        protected int m_iShotCount;

        /// <summary>
        /// While set, the wall and ledge probe is skipped so the bird can walk back toward spawn.
        /// </summary>
        protected bool m_bUnSticking;
        /// <summary>
        /// Absolute time of the last fall or facing flip; a second one within 0.05 seconds counts
        /// as stuck.
        /// </summary>
        protected float m_fLastDirChange;

        public CBirdEntity(CEntityManager mgr, CEntityInstanceData inst) : base(mgr, inst)
        {
            SetCollisionBounds(25, 25, 48, 0);
            m_Enemy = new CEnemy();
        }

        public override void Init()
        {
            m_Enemy.Init(this);
            m_xSprites = new CSpriteSet();
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyBird), g_aBirdFrames, 10);
            m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0 ? 1 : -1;
            m_vVel.fX = m_vVel.fY = 0;
            m_vSpawnPos = new SVector2D(m_vPos.fX, m_vPos.fY);
            m_fSpeed = m_InstanceData.GetSpeed();
            m_eBirdState = EBirdState.Patrol;
            m_fWalkCycle = 0.0f;
            m_fGroundHeight = m_vPos.fY;
            m_fAltitude = 0.0f;
            m_fWingLobAngle = 0.0f;
            m_fEggScale = 1.0f;
            m_fBodyRock = 0.0f;
            m_bUnSticking = false;
            m_fLastDirChange = 0.0f;
        }

        public override bool Update(float fTimeStep)
        {
            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            if (m_Enemy.GetState() == EnemyState.Active)
            {
                float fOldSide = m_fDirection;
                float fLerpMoveSpeed = 0.0f;
                SVector2D vPlayerPos = m_Manager.GetPlayer().GetPosition();
                // The player is in front when the facing sign matches the sign of their X offset.
                // The chase range is then 640 units, and 224 when the player is behind.
                bool bPlayerInFront = (m_fDirection * (vPlayerPos.fX - m_vPos.fX)) > 0;
                float fRangeChase = bPlayerInFront ? 640.0f : 224.0f;
                SVector2D vToPlayer = vPlayerPos - m_vPos;
                // Compares squared lengths, so no square root is taken.
                bool bInChaseRange = vToPlayer.MagnitudeSquared() < fRangeChase * fRangeChase;

                switch (m_eBirdState)
                {
                    case EBirdState.Patrol:
                        fLerpMoveSpeed = 70.0f * m_fSpeed * m_fDirection;
                        if (bInChaseRange)
                        {
                            m_eBirdState = EBirdState.Chase;
                            m_Enemy.m_fStateTimer = 0;
                        }
                        break;

                    case EBirdState.Chase:
                        // The desired speed equals the X gap, clamped to ±200 times speed, so the
                        // bird slows as it closes in and stops within 16 units.
                        fLerpMoveSpeed = vPlayerPos.fX - m_vPos.fX;
                        fLerpMoveSpeed = CMath.Clamp(fLerpMoveSpeed, -200.0f * m_fSpeed, 200.0f * m_fSpeed);
                        if (CMath.FAbs(vPlayerPos.fX - m_vPos.fX) < 16)
                            fLerpMoveSpeed = 0;
                        // Facing follows velocity with an 8-unit dead zone, so small wobbles do
                        // not flip the sprite.
                        if (m_vVel.fX > 8)
                            m_fDirection = 1;
                        if (m_vVel.fX < -8)
                            m_fDirection = -1;

                        // The timer measures time out of range; after 1.5 seconds out of range the
                        // bird goes back to patrol.
                        if (bInChaseRange)
                            m_Enemy.m_fStateTimer = 0;
                        else
                            m_Enemy.m_fStateTimer += fTimeStep;

                        if (m_Enemy.m_fStateTimer > 1.5f)
                        {
                            m_eBirdState = EBirdState.Patrol;
                            m_Enemy.m_fStateTimer = 0;
                        }
                        else
                        {
                            if (bPlayerInFront)
                            {
                                // The bird starts lobbing when the player is within 192 units of a
                                // point 192 ahead and 48 below it.
                                SVector2D vTargetPos = m_vPos + new SVector2D(m_fDirection * 192.0f, 48.0f);

                                SVector2D vDirToPlayer = vPlayerPos - vTargetPos;
                                float fRange = 192.0f;
                                if (vDirToPlayer.MagnitudeSquared() < fRange * fRange)
                                {
                                    m_eBirdState = EBirdState.Lob;
                                    m_iShotCount = 0;
                                    m_Enemy.m_fStateTimer = 0;
                                }
                            }
                        }
                        break;

                    case EBirdState.Lob:
                        fLerpMoveSpeed = 0;
                        float fLastTimer = m_Enemy.m_fStateTimer;
                        // Time runs at 2.5 times normal speed, so one throw cycle up to 1.0 lasts
                        // 0.4 seconds.
                        m_Enemy.m_fStateTimer += fTimeStep * 2.5f;
                        // Motion swings arms all crazy when start spitting
                        m_fWingLobAngle = 90.0f * CMath.Sin(m_Enemy.m_fStateTimer * CMath.Pi * 2);

                        // A throw fires once per cycle, on the frame the timer crosses 0.6. The
                        // three shots go from flat (350, -150) to steep (150, -350).
                        if (m_Enemy.m_fStateTimer > 0.6f && fLastTimer <= 0.6f)
                        {
                            SVector2D vEggPos = m_vPos + new SVector2D(m_fDirection * 15.0f, -26.0f);

                            SVector2D vEggVelAdd = new SVector2D();

                            if (m_iShotCount == 0)
                                vEggVelAdd = new SVector2D(350.0f * m_fDirection, -150.0f);
                            if (m_iShotCount == 1)
                                vEggVelAdd = new SVector2D(250.0f * m_fDirection, -250.0f);
                            if (m_iShotCount == 2)
                                vEggVelAdd = new SVector2D(150.0f * m_fDirection, -350.0f);

                            //shoot em
                            CProjectileEntity pEntity = new CProjectileEntity(m_Manager, EProjectileType.BirdEgg,
                                vEggPos, vEggVelAdd, this);

                            //sound
                            CGameSounds.Play(EGameSound.EggThrow, 1.0f, 1.0f, m_vPos);

                            ++m_iShotCount;
                        }

                        // Each cycle resets the timer, so three throws take about 1.2 seconds
                        // before the bird turns and retreats.
                        if (m_Enemy.m_fStateTimer > 1.0f)
                        {
                            // After all three eggs, leave
                            if (m_iShotCount == 3)
                            {
                                m_fWingLobAngle = 0.0f;
                                m_fDirection = -m_fDirection;
                                m_eBirdState = EBirdState.Retreat;
                                CGameSounds.Play(EGameSound.Bird, 1.0f, 1.0f, m_vPos);
                            }
                            m_Enemy.m_fStateTimer = 0;
                        }
                        break;

                    case EBirdState.Retreat:
                        // Altitude modification -------------------
                        fLerpMoveSpeed = 200.0f * m_fSpeed * m_fDirection;
                        // The timer runs at 0.35 speed, so a retreat lasts about 2.9 seconds (1 /
                        // 0.35).
                        m_Enemy.m_fStateTimer += fTimeStep * 0.35f;

                        float fHeightRetreat = 85.0f;
                        float fHeightSegment1 = 0.25f;

                        // The lift curve rises over the first quarter, holds at 1 and falls over
                        // the last quarter. At a timer of 0.875, fReverse is 0.125 and fTime is
                        // 0.125 / 0.25 = 0.5, halfway down the descent.
                        if (m_Enemy.m_fStateTimer <= fHeightSegment1)
                        {
                            m_fAltitude = CMath.SmoothStep(m_Enemy.m_fStateTimer / fHeightSegment1);
                        }
                        else if (m_Enemy.m_fStateTimer > (1.0f - fHeightSegment1))
                        {
                            float fStart = 1.0f - fHeightSegment1;
                            float fReverse = m_Enemy.m_fStateTimer - fStart;
                            float fTime = fHeightSegment1 - fReverse;
                            fTime = fTime / fHeightSegment1;
                            m_fAltitude = CMath.SmoothStep(fTime);
                        }
                        else
                        {
                            m_fAltitude = 1.0f;
                        }

                        // The normalized height scales the sway as well, so both the bob and the
                        // body rock fade out at take-off and landing.
                        float fDampening = m_fAltitude;
                        m_fAltitude *= fHeightRetreat;
                        m_fAltitude += fDampening * CMath.Sin(m_vPos.fX * 0.07f) * 6.0f;


                        // Sway back and forth
                        m_fBodyRock = m_fDirection * fDampening * CMath.Sin(m_vPos.fX * 0.07f) * 6.0f;

                        // done retreating
                        if (m_Enemy.m_fStateTimer > 1.0f)
                        {
                            m_eBirdState = EBirdState.Patrol;
                            m_Enemy.m_fStateTimer = 0;
                            m_fAltitude = 0;
                            m_fEggScale = 0;
                            m_fBodyRock = 0;
                        }

                        break;
                }

                float fOldX = m_vPos.fX;
                bool bBlockedTile = false;
                // Chase and Lob stop at walls without turning; Patrol and Retreat turn around.
                bool bChasing = m_eBirdState == EBirdState.Chase || m_eBirdState == EBirdState.Lob;

                // Velocity eases toward the desired speed at twice the time step.
                m_vVel.fX = CMath.Lerp(m_vVel.fX, fLerpMoveSpeed, fTimeStep * 2.0f);
                m_vPos.fX += m_vVel.fX * fTimeStep;
                m_vPos.fY = m_fGroundHeight - m_fAltitude;

                m_fWalkCycle += CMath.FAbs(m_vVel.fX * fTimeStep * 0.0175f);

                /// Tile check - check if we are blocked
                CTileMap pMap = m_Manager.GetMap();

                // Probes start from the ground line, so altitude during a retreat does not move
                // them.
                SVector2D vPosBottom = m_vPos;
                vPosBottom.fY = m_fGroundHeight;

                if (m_bUnSticking)
                {
                    if (CMath.FAbs(m_vPos.fX - m_vSpawnPos.fX) < 16)
                    {
                        m_bUnSticking = false;
                    }
                }
                else
                {
                    // A probe 36 units ahead and 32 above the ground line counts as blocked if
                    // that tile is solid (a wall) or the tile below it is not (a ledge).
                    float fSideOffset = 36.0f;
                    SVector2D vSide = vPosBottom + new SVector2D(fSideOffset * m_fDirection, -32);
                    int iSideRow = 0, iSideCol = 0;
                    pMap.GetTileCoords(ref iSideCol, ref iSideRow, vSide);
                    bBlockedTile = pMap.GetTileDef(pMap.GetTile(iSideCol, iSideRow)).m_bCollidable;
                    bBlockedTile |= !pMap.GetTileDef(pMap.GetTile(iSideCol, iSideRow + 1)).m_bCollidable;

                    //reaction to blocked tile
                    if (bBlockedTile)
                    {
                        // A blocked step is undone, X velocity is zeroed, and outside Chase and
                        // Lob the bird turns around.
                        m_vPos.fX = fOldX;
                        m_vVel.fX = 0;
                        if (!bChasing)
                        {
                            m_fDirection = -m_fDirection;
                        }
                    }
                }

                if (m_bVisCheck)
                {
                    EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);
                    if (eCollision == EPlayerEnemyCollision.KillJumpOn || eCollision == EPlayerEnemyCollision.KillInvuln)
                        m_Enemy.SetDead(false);
                }

                int iFootRow = 0, iFootCol = 0;
                // The foot probe is 32 units below the ground line; a non-solid tile there means
                // the bird is over a drop.
                SVector2D vFoot = vPosBottom + new SVector2D(0, 32);
                pMap.GetTileCoords(ref iFootCol, ref iFootRow, vFoot);
                bool bFalling = !pMap.GetTileDef(pMap.GetTile(iFootCol, iFootRow)).m_bCollidable;

                // Birds spawns on a slope running away?
                // During retreat he can move back and forth over an 
                // edge creating a feedback loop.  Skip during retreat.
                if ((bFalling || fOldSide != m_fDirection) && !m_bUnSticking &&
                    m_eBirdState != EBirdState.Retreat)
                {
                    // The first fall or flip only records the time; a second within 0.05 seconds
                    // sends the bird into Retreat toward its spawn side with unsticking on, and
                    // clears the record.
                    float fTime = m_Manager.GetAbsoluteTime();
                    bool bChangedDirections = fTime < (m_fLastDirChange + 0.05f);
                    if (bChangedDirections)
                    {
                        m_fWingLobAngle = 0.0f;
                        m_bUnSticking = true;
                        if (m_vSpawnPos.fX < m_vPos.fX)
                            m_fDirection = -1;
                        else
                            m_fDirection = 1;
                        m_eBirdState = EBirdState.Retreat;
                        m_fLastDirChange = 0;
                        m_Enemy.m_fStateTimer = 0;
                    }
                    else
                    {
                        m_fLastDirChange = m_Manager.GetAbsoluteTime();
                    }
                }

                // Egg regrowth runs every active frame, whatever the state.
                m_fEggScale = CMath.Min(1.0f, m_fEggScale + fTimeStep * 2.0f);
            }


            return true;
        }

        public override void Render()
        {
            bool bInRetreat = m_eBirdState == EBirdState.Retreat;
            // Draw
            float teeterAmount = 30;
            // The root is raised by teeterAmount and pLift lowers its children by the same amount,
            // so the body rotation and rock pivot 30 units above the feet.
            CRenderBuffer rb = m_Manager.GetSceneRenderBuffer(0);

            CXForm2D pXlatedXForm = CXForm2D.GetTempInstance();
            CXForm2D pLift = CXForm2D.GetTempInstance();
            CXForm2D pWings = CXForm2D.GetTempInstance();
            CXForm2D pEyesMouth = CXForm2D.GetTempInstance();
            CXForm2D pHat = CXForm2D.GetTempInstance();
            CXForm2D pBeak = CXForm2D.GetTempInstance();
            CXForm2D pBody = CXForm2D.GetTempInstance();
            CXForm2D pHead = CXForm2D.GetTempInstance();
            CXForm2D pEgg = CXForm2D.GetTempInstance();

            pXlatedXForm.Set(m_Enemy.m_fDeathSpin + m_fBodyRock, m_fDirection, 1, m_vPos.fX, m_vPos.fY - teeterAmount);
            pLift.Set(0, 1.0f, 1, 0, teeterAmount, 0, pXlatedXForm);

            // Body
            bool bInChase = m_eBirdState == EBirdState.Chase &&
                CMath.FMod(GetAbsoluteTime() * 2, 1.0f) > 0.5f;

            // The lob swing plus an 8-degree wobble from the walk cycle.
            float fWingLob = m_fWingLobAngle + 8.0f * CMath.Sin(m_fWalkCycle * 5.0f);

            float fHeadBobAmount = CMath.Sin(m_fWalkCycle * 5.0f);
            float fBobBodyFactor = CMath.Sin(m_fWalkCycle * 2.5f);

            // make him kind of look where hes going
            SVector2D vTargetDelta = m_Manager.GetPlayer().GetPosition() - m_vPos;
            vTargetDelta.Normalize();
            vTargetDelta *= 2.0f; // sharpen the effect
            float fEyesX = 5.0f * CMath.Clamp(vTargetDelta.fX, -1.0f, 1.0f);
            float fEyesY = 3.0f * CMath.Clamp(vTargetDelta.fY, -1.0f, 1.0f);
            if (m_fDirection < 0)
                fEyesX = -fEyesX;

            // Squishy magic
            float fStretchFactor = 1.0f + fHeadBobAmount * 0.065f;
            float fPinchFactor = 1.0f - fHeadBobAmount * 0.065f;

            pBody.Set(0, fStretchFactor, fPinchFactor, 0, 0, 0, pLift);

            // Head Bob
            pHead.Set(fBobBodyFactor * 5.0f, 1, 1, 0, -53, 0, pBody);

            // Chicken Walk
            pWings.Set(0, 1, 1, 11, -36 * fPinchFactor, 0, pLift);
            // The beak is a child of the wings and is pushed toward the player by the eye offset.
            pBeak.Set(0, 1, 1, fEyesX - 1, fEyesY + 2, 0, pWings);
            pEyesMouth.Set(0, 1, 1, 13, -26 * fPinchFactor, 0, pLift);

            float fTranslate = 10;
            rb.DrawSprite(pBody, m_xSprites.Get(0), m_Enemy.m_uCol, fTranslate + 0.01f);
            rb.DrawSprite(pHead, m_xSprites.Get(1), m_Enemy.m_uCol, fTranslate + 0.01f);

            // In Retreat the hat sprite (frame 6) wobbles fast and no egg is drawn. Otherwise the
            // hat (frame 5) carries the egg (frame 9), which is scaled by m_fEggScale and drawn
            // before the hat.
            if (bInRetreat)
            {
                //hat fly off
                float fHatStayheron = 8.0f * CMath.Sin(GetAbsoluteTime() * 35.0f);
                pHat.Set(-fHatStayheron, 1, 1, -10, fHatStayheron - 22.0f * fPinchFactor, 0, pLift);
                rb.DrawSprite(pHat, m_xSprites.Get(6), m_Enemy.m_uCol, fTranslate + 0.01f);
            }
            else
            {
                pHat.Set(fWingLob, 1, 1, -10, -22 * fPinchFactor, 0, pLift);
                //Egg
                pEgg.Set(0, m_fEggScale, m_fEggScale, 0, 12, 0, pHat);
                rb.DrawSprite(pEgg, m_xSprites.Get(9), m_Enemy.m_uCol, fTranslate + 0.01f);
                rb.DrawSprite(pHat, m_xSprites.Get(5), m_Enemy.m_uCol, fTranslate + 0.01f);
            }

            // When the blinker fires, frame 3 is drawn alone; otherwise frame 2 and the beak,
            // frame 4.
            if (m_Enemy.m_xBlinker.Blink())
                rb.DrawSprite(pWings, m_xSprites.Get(3), m_Enemy.m_uCol, fTranslate + 0.01f);
            else
            {
                rb.DrawSprite(pWings, m_xSprites.Get(2), m_Enemy.m_uCol, fTranslate + 0.01f);
                rb.DrawSprite(pBeak, m_xSprites.Get(4), m_Enemy.m_uCol, fTranslate + 0.01f);
            }

            rb.DrawSprite(pEyesMouth, m_xSprites.Get(bInChase ? 8 : 7), m_Enemy.m_uCol, fTranslate + 0.01f);
        }
    }
}
