/*
 * Runs a mole enemy that hides underground along a strip of ground found from the tile map,
 * surfaces when the player comes into view, and slides horizontally toward them. Init scans tiles
 * left and right once to fix m_fLeftMost and m_fRightMost. Update drives a burrow level,
 * m_fBurrow, from 0 (fully up) to 1 (fully down) toward the m_bBurrowed goal, and moves the mole
 * only while that level is 0. The same burrow level shapes the collision box, the dirt particles
 * and the sprite offsets that Render reads back.
 */
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
    public class CMoleEntity : CEntity
    {
        /// <summary>
        /// Goal flag for being underground; m_fBurrow eases toward it each update rather than
        /// jumping.
        /// </summary>
        protected bool m_bBurrowed;
        /// <summary>
        /// Burrow level from 0, fully emerged, to 1, fully underground. It scales the collision
        /// height from 64 down to 0, sets the sink offsets in Render, and gates both chasing and
        /// the emerge countdown.
        /// </summary>
        protected float m_fBurrow;
        /// <summary>
        /// Facing sign: +1 when the player is to the left, -1 otherwise; Render uses it as the sign
        /// of the X scale.
        /// </summary>
        protected float m_fDirection;
        /// <summary>
        /// Seconds left before a fully burrowed mole may surface; it counts down only once
        /// m_fBurrow reaches 1.
        /// </summary>
        protected float m_fBurrowedTimer;
        protected CSpriteSet m_xSprites;
        /// <summary>
        /// Phase fed to the cosines in Render for the arch and hop; it advances with velocity on
        /// each update.
        /// </summary>
        protected float m_fWalkCycle;
        /// <summary>
        /// Per-instance multiplier on chase speed, clamped to 0.25..3 at construction.
        /// </summary>
        protected float m_fSpeed;
        /// <summary>
        /// Horizontal velocity in units per second; it is set to zero whenever the mole is not
        /// fully emerged.
        /// </summary>
        protected float m_fVel;
        protected float m_fChaseTimeout;    // Stop attacking the player if this hits zero.
        protected float m_fChaseTimer;      // Time spent chasing; the chase winds down once this passes the limit.

        /// <summary>
        /// World X limits of the patrol strip computed in Init; both movement and the sight test
        /// use them.
        /// </summary>
        protected float m_fLeftMost;
        protected float m_fRightMost;

        protected CParticleEmitter m_Emitter;   // Creates dirt effects while the mole burrows.

        // Constants:
        protected static float g_fMoleStunTime = 2.5f;
        /// <summary>
        /// Seconds of pursuit allowed after surfacing before m_fChaseTimeout starts draining.
        /// </summary>
        protected static float g_fMoleChaseTime = 5.0f;

        // Animation frames (these are unique to this enemy):
        protected static SSpriteFrame[] g_aMoleFrames = new SSpriteFrame[] {
                new SSpriteFrame(   0,   44,   74, 84,   37, 50 ),      // Main body
                new SSpriteFrame(  82,   70,   42,  8,   21,  5 ),      // Tail
                new SSpriteFrame(   4,   32,   50, 12,   23,  6 ),      // Eyes
                new SSpriteFrame(   0,    0,  128, 32,   64, 26 ),      // Burrow
            };

        // CONSTRUCTION:
        public CMoleEntity(CEntityManager mgr, CEntityInstanceData inst)
        : base(mgr, inst)
        {
            // Provisional radius; Init replaces it once the patrol width is known.
            m_fVisCheckRadius = 64.0f;

            m_fBurrow = 1.0f;
            m_bBurrowed = false;
            // Out-of-range speeds from the level data are clamped, so a value of 10 behaves as 3
            // and 0 behaves as 0.25.
            m_fSpeed = CMath.Clamp(inst.GetSpeed(), 0.25f, 3.0f);
            m_Emitter = new CParticleEmitter(m_Manager, m_Manager.GetParticleDef(EParticleDef.DirtFragments), m_vPos);
            m_Enemy = new CEnemy();
            m_xSprites = new CSpriteSet();
        }

        // INITIALIZATION:
        public override void Init()
        {
            m_Enemy.Init(this);
            // Render indexes the four frames by casting EMoleSprite values, so the frame order
            // must match that enum.
            m_xSprites.Init(m_Manager.GetEntityMaterial(EEntityTexture.EnemyMole), g_aMoleFrames, 4);
            m_fDirection = 1.0f;
            m_fVel = 0;

            // Figure out the ground plane and bounds of the mole's underground plane.
            int iOrigX = 0, iOrigY = 0;
            CTileMap pMap = m_Manager.GetMap();
            // The sample point is lifted 24 units (64 - 40) above the spawn position before its
            // tile is looked up, and that tile's row becomes the surface row for both scans.
            pMap.GetTileCoords(ref iOrigX, ref iOrigY, m_vPos - new SVector2D(0, 64 - 40)); // Back off a little to avoid a boundary.
            SVector2D vTile = pMap.GetTileTopLeftPos(iOrigX, iOrigY);       // Upper-left corner position of the mole-head tile.

            // Tiles are taken as 64 units wide, and the margin pulls each limit one tile in from
            // the outer edge of the last accepted tile.
            float fMargin = 64;
            int iMaxIter = 32;
            m_fLeftMost = vTile.fX + fMargin;
            m_fRightMost = vTile.fX + 64 - fMargin;
            // Ground level is 48 units below the tile's top; y grows downward, as the sinking
            // offsets in Render show.
            m_vPos.fY = vTile.fY + 48;  // This is roughly the ground level.

            // Scan left:
            int i;
            // Walks at most 32 tiles. A tile extends the strip only if it is not solid (collidable
            // and not jump-through) and the tile below it is collidable, so walls and drop-offs
            // both end the scan.
            for (i = 0; i < iMaxIter; i++)
            {
                CTileDef pDef = pMap.GetTileDef(pMap.GetTile(iOrigX - i, iOrigY));
                CTileDef pDefBelow = pMap.GetTileDef(pMap.GetTile(iOrigX - i, iOrigY + 1));

                if ((pDef.m_bCollidable && !pDef.m_bJumpThrough) || !pDefBelow.m_bCollidable)
                {
                    break;  // Stop now.
                }
                else
                {
                    // Example: if tiles i = 0..2 pass, the left limit ends at vTile.fX - 64, the
                    // right edge of the third tile.
                    m_fLeftMost = vTile.fX - i * 64 + fMargin;
                }
            }

            // Scan right:
            for (i = 0; i < iMaxIter; i++)
            {
                CTileDef pDef = pMap.GetTileDef(pMap.GetTile(iOrigX + i, iOrigY));
                CTileDef pDefBelow = pMap.GetTileDef(pMap.GetTile(iOrigX + i, iOrigY + 1));

                if ((pDef.m_bCollidable && !pDef.m_bJumpThrough) || !pDefBelow.m_bCollidable)
                {
                    break;  // Stop now.
                }
                else
                {
                    // Mirrored rule: with tiles i = 0..2 accepted, the right limit is vTile.fX +
                    // 128, the left edge of the third tile.
                    m_fRightMost = vTile.fX + (i+1) * 64 - fMargin;
                }
            }

            // Set up the vis check radius based on the wandering radius:
            m_fVisCheckRadius = 64.0f + m_fRightMost - m_fLeftMost;

            // The mole starts underground with m_fBurrow already at 1, so the one-second emerge
            // countdown begins on the first active update.
            m_bBurrowed = true;
            m_fBurrowedTimer = 1.0f;
            // A full timeout lets the first surfacing chase at full speed.
            m_fChaseTimeout = 1.0f;
            m_fChaseTimer = 0;
            m_fWalkCycle = 0;
        }

        // SIMULATION:
        public override bool Update(float fTimeStep)
        {
            // When the shared enemy logic reports false, that false goes straight back to the
            // caller and nothing else runs this frame.
            if (!m_Enemy.InternalUpdate(fTimeStep))
                return false;

            // AI and burrow animation run only while the state is Active and the visibility check
            // passed. Otherwise the pose is held, but particles, the walk phase and the collision
            // bounds below still update.
            if (m_Enemy.GetState() == EnemyState.Active)
            {
                if (m_bVisCheck)
                {
                    // The player counts as seen when within 72 units outside the patrol limits
                    // horizontally, and between 192 units above and 32 below the ground line.
                    bool bCanSeePlayer = false;
                    SVector2D vPlayerPos = m_Manager.GetPlayer().GetPosition();
                    m_fDirection = (vPlayerPos.fX < m_vPos.fX ? 1.0f : -1.0f);

                    // Boundary check:
                    if (vPlayerPos.fX > m_fLeftMost - 72 && vPlayerPos.fX < m_fRightMost + 72)
                    {
                        // Vertical sight check:
                        if (vPlayerPos.fY <= m_vPos.fY + 32 && vPlayerPos.fY >= m_vPos.fY - 192)
                        {
                            bCanSeePlayer = true;
                        }
                    }

                    // If not burrowed, check for collisions with the player:
                    if (!m_bBurrowed)
                    {
                        // Collision is tested only while the mole is meant to be above ground. A
                        // stomp or an invincible touch sends it down for g_fMoleStunTime (2.5 s)
                        // with no horizontal speed.
                        EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest(this, true, true);

                        if (eCollision == EPlayerEnemyCollision.KillJumpOn || eCollision == EPlayerEnemyCollision.KillInvuln)
                        {
                            m_bBurrowed = true;
                            m_fVel = 0.0f;
                            m_fBurrowedTimer = g_fMoleStunTime;
                            CGameSounds.Play(EGameSound.EnemyPop, 1.0f, 1.0f, m_vPos);
                        }

                        // Update chase timers:
                        m_fChaseTimer += fTimeStep;
                        // Pursuit holds while the player is seen and less than 5 s have passed
                        // since surfacing. m_fChaseTimeout then climbs at 2/s up to 1; otherwise
                        // it falls at 1/s down to 0, so full speed fades out over one second.
                        if (bCanSeePlayer && m_fChaseTimer < g_fMoleChaseTime)
                        {
                            m_fChaseTimeout = CMath.Min(1.0f, m_fChaseTimeout + 2.0f * fTimeStep);
                        }
                        else
                        {
                            m_fChaseTimeout = CMath.Max(0.0f, m_fChaseTimeout - 1.0f * fTimeStep);
                        }

                        // While emerged, chase the player horizontally:
                        if (m_fBurrow <= 0.0f)
                        {
                            // Only a fully emerged mole moves.
                            float fPlayerX = m_Manager.GetPlayer().GetPosition().fX;
                            float fMaxAccel = 500;

                            // Acceleration is 25 per unit of horizontal gap, capped at 500. For
                            // example, a player 10 units to the right gives 250, and one 40 units
                            // away gives the capped 500. An invincible player flips the sign, so
                            // the mole backs away.
                            if (m_Manager.GetPlayer().IsInvincible())
                            {
                                fMaxAccel = CMath.Clamp(25.0f * (m_vPos.fX - fPlayerX), -fMaxAccel, fMaxAccel);
                            }
                            else
                            {
                                fMaxAccel = CMath.Clamp(25.0f * (fPlayerX - m_vPos.fX), -fMaxAccel, fMaxAccel);
                            }

                            m_fVel += fMaxAccel * fTimeStep;

                            // Calculate max speed:
                            float fMaxSpeed = 350 * m_fSpeed * m_fChaseTimeout;
                            // Within 52 units of an edge, the speed allowed toward that edge falls
                            // off linearly. At 26 units from m_fLeftMost, leftward speed is capped
                            // at half of 350 * m_fSpeed * m_fChaseTimeout, and at the edge itself
                            // it is zero.
                            float fLeftSlowdown = CMath.Clamp((m_vPos.fX - m_fLeftMost) / 52, 0, 1);
                            float fRightSlowdown = CMath.Clamp((m_fRightMost - m_vPos.fX) / 52, 0, 1);

                            m_fVel = CMath.Clamp(m_fVel, -fMaxSpeed * fLeftSlowdown, fMaxSpeed * fRightSlowdown);
                            m_vPos.fX += m_fVel * fTimeStep;

                            // Make sure the mole doesn't go outside his limits:
                            if (m_vPos.fX > m_fRightMost) m_vPos.fX = m_fRightMost;
                            if (m_vPos.fX < m_fLeftMost) m_vPos.fX = m_fLeftMost;

                            // Burrow when out of chase:
                            if (m_fChaseTimeout <= 0)
                            {
                                // Once the timeout drains, the mole sinks and stays down for at
                                // least 1.25 s after fully burrowing.
                                m_bBurrowed = true;
                                m_fBurrowedTimer = 1.25f;
                            }
                        }
                        else
                        {
                            // Cancel horizontal velocity while burrowing:
                            m_fVel = 0;
                        }
                    }

                    // Animation:
                    if (m_bBurrowed)
                    {
                        // Sinking takes 0.5 s at 2 per second; rising takes 0.8 s at 1.25 per
                        // second.
                        m_fBurrow = CMath.Min(1.0f, m_fBurrow + fTimeStep * 2.0f);
                    }
                    else
                    {
                        m_fBurrow = CMath.Max(0.0f, m_fBurrow - fTimeStep * 1.25f);
                    }

                    // Should the mole emerge again?
                    if (m_fBurrow >= 1)
                    {
                        // The countdown waits until the mole is fully under, so a stun landing
                        // mid-emerge still gives the full delay afterwards.
                        m_fBurrowedTimer -= fTimeStep;
                        if (m_fBurrowedTimer < 0)
                        {
                            // With the timer held at zero, the mole waits below until the player
                            // comes into view, then surfaces on that same update.
                            m_fBurrowedTimer = 0;

                            if (bCanSeePlayer)
                            {
                                // Emerge and restart the chase timer:
                                m_bBurrowed = false;
                                // Resetting the chase timer gives each surfacing a fresh 5 s of
                                // pursuit.
                                m_fChaseTimer = 0;
                            }
                        }
                    }
                }
            }

            // Particle effect:
            bool bEffect = m_fBurrow > 0 && m_fBurrow < 1;
            // Dirt spawns only while the mole is partway between up and down; the emitter still
            // updates every frame so existing particles can finish.
            SVector2D vFxPos = m_vPos + new SVector2D(0, -12);
            m_Emitter.SetPosition(vFxPos);
            m_Emitter.SetSpawnRateScale(bEffect ? 1.0f : 0.0f);
            m_Emitter.Update(fTimeStep, 1.0f);

            // Animate the move cycle:
            m_fWalkCycle += m_fVel * 0.001f;

            // Clamp collision rect to ground level:
            SetCollisionBounds(28, 28, (64 * (1 - m_fBurrow)), 12);

            // This method itself never asks for removal; only the shared enemy update above can
            // return false.
            return true;
        }

        public override void Render()
        {
            // screen-space render buffer
            CRenderBuffer pScene = m_Manager.GetSceneRenderBuffer(0);

            // Transformation matrices:
            CXForm2D pMain = CXForm2D.GetTempInstance();
            CXForm2D pChild = CXForm2D.GetTempInstance();
            // uint.MaxValue sets every bit of the colour passed to each DrawSprite call.
            uint col = uint.MaxValue;

            // Compute a walk cycle animation:
            float fVelocityScale = CMath.Clamp(CMath.FAbs(0.01f * m_fVel), 0, 1);
            // The motion weight reaches 1 at 100 units/s. The arch changes the scales by up to
            // 0.05 and the hop adds up to 8 units; both vanish when the mole is still.
            float fArchAngle = CMath.Lerp(0, CMath.Cos(m_fWalkCycle) * 0.05f, fVelocityScale);
            // The hop runs at half the frequency of the arch.
            float fHop = fVelocityScale * (CMath.Cos(m_fWalkCycle * 0.5f) + 1) * 4;
            // X scale takes the facing sign. Burrowing squashes the Y scale by up to 0.3 and drops
            // the body 50 units along a smooth curve, while the -25 lifts it above the ground
            // line.
            pMain.Set(0,
                      m_fDirection * (1 + fArchAngle),
                      (1 - fArchAngle - m_fBurrow * 0.3f),
                      m_vPos.fX,
                      m_vPos.fY - 25 + fHop + CMath.SmoothStep(m_fBurrow) * 50,
                      0,
                      null);

            // Draw the mole:
            pScene.DrawSprite(pMain, m_xSprites.Get((int)EMoleSprite.Body), col, 10);

            // Apply a changing tail position:
            float fTailRot = CMath.Sin(5 * m_Manager.GetAbsoluteTime() + m_fDeSync) * 3.0f;
            // The tail is parented to the body transform and sways ±3 units in X at 5 rad/s,
            // offset by m_fDeSync.
            pChild.Set(0, 1, 1, -10 + fTailRot, -19, 0, pMain);
            pScene.DrawSprite(pChild, m_xSprites.Get((int)EMoleSprite.Pupils), col, 10);

            // Draw red eyes:
            if (m_Enemy.m_xBlinker.Blink())
            {
                // The overlay is drawn only while the blinker reports true.
                pChild.Set(0, 1, 1, -10, -18, 0, pMain);
                pScene.DrawSprite(pChild, m_xSprites.Get((int)EMoleSprite.BlinkOverlay), col, 10);
            }

            // Draw the burrow:
            pChild.Set(0, 1, 1, m_vPos.fX, m_vPos.fY + CMath.SmoothStep(1 - m_fBurrow) * 24, 0, null);
            // The mound is placed in world space, not under the body transform, and sinks 24 units
            // as the mole comes fully up.
            pScene.DrawSprite(pChild, m_xSprites.Get((int)EMoleSprite.MoleHill), col, 10);

            // Render the particle emitter:
            m_Emitter.Render(pScene);
        }
    };
};
