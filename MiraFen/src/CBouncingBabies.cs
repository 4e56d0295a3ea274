/*
 * Animates and draws up to 64 bouncing babies along the bottom of the screen. Each active baby
 * walks sideways, turning around once it is 50 pixels past either edge, waits a random delay and
 * then jumps with a flip. SetCount only requests visibility; the change is taken in at the next
 * jump, during which fYOfs slides the baby 64 pixels below the bottom or back up onto it. Drawing
 * chains parented transforms (body, squish, head, hand), so one rotation and scale move every
 * part. Init must supply a material before UpdateAndRender draws anything.
 */
using System;
using System.Linq;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;

using TwoDeePSM;

namespace MiraFen
{
    /// <summary>
    /// fJumpTimer runs from 1 down to 0 during a jump, and fSquishTimer from 1 down to 0 after
    /// landing. bActive is the current visibility, bActiveNext the requested one, and
    /// bActiveAfterJump holds the request until the jump lands.
    /// </summary>
    public class CBouncingBaby
    {
        public CBlinker m_xBlinker = new CBlinker();
        public float fX;
        public float fXV;
        public float fYOfs;
        public float fJumpTimer;
        public float fJumpHeight;
        public float fJumpDelay;
        public float fWalkCycle;
        public float fSquishTimer;
        public float fWalkCycleBlend;
        public bool bActive;
        public bool bActiveNext;
        public bool bActiveAfterJump;
    };


    public class CBouncingBabies
    {
        public const int MAX_BOUNCING_BABIES = 64;

        // Falls off the bottom by this amount when becoming active or non-active
        const float g_YOfsOffscreen = 64;

        const float PI = 3.141579f;


        /// <summary>
        /// Used by index in the drawing code: 0 and 1 are body variants, 2 sits on the head
        /// transform, 3 is the blink, 4 is the front part for indices 2 mod 4, and 5 is the hand.
        /// </summary>
        static SSpriteFrame[] g_aBouncingBabyFrames = new SSpriteFrame[] {
			new SSpriteFrame(2, 2, 34, 50, 18, 47),
			new SSpriteFrame(92, 2, 34, 50, 18, 47),
			new SSpriteFrame(36, 26, 36, 30, 15, 19),
			new SSpriteFrame(36, 10, 24, 16, 12, 6),
			new SSpriteFrame(59, 10, 31, 16, 11, 6),
			new SSpriteFrame(38, 2, 20, 8, 10, 3)
        };

        protected int m_iCount;
        protected CBouncingBaby[] m_aBabies;

        protected CSpriteSet m_xSprites;

        public CBouncingBabies()
        {
            m_aBabies = new CBouncingBaby[MAX_BOUNCING_BABIES];
            for (int i = 0; i < m_aBabies.Length; i++)
            {
                m_aBabies[i] = new CBouncingBaby();
            }

            m_xSprites = new CSpriteSet();
        }

        public void Init(CMaterial pMtl)
        {
            m_xSprites.Init(pMtl, g_aBouncingBabyFrames, 6);
            Reset();
        }

        /// <summary>
        /// Sets every baby inactive and below the screen, at a random x across the virtual width.
        /// Speed is pushed away from zero by 64: a random value of 0.25 gives -16 and then -80.
        /// </summary>
        public void Reset()
        {
            float fYOfs = g_YOfsOffscreen;
            for (int i = 0; i < MAX_BOUNCING_BABIES; i++)
            {
                CBouncingBaby pBaby = m_aBabies[i];
                pBaby.bActive = false;
                pBaby.bActiveNext = false;
                pBaby.bActiveAfterJump = false;
                pBaby.fX = CMath.RandomFloat() * CRender.GetVirtualWidth();
                pBaby.fXV = (CMath.RandomFloat() - 0.5f) * fYOfs;
                pBaby.fWalkCycle = 0.0f;
                pBaby.fWalkCycleBlend = 1.0f;
                pBaby.fSquishTimer = 0.0f;
                pBaby.fJumpTimer = 0.0f;
                pBaby.fJumpDelay = CMath.RandomFloat() * 5.0f;
                pBaby.fJumpHeight = 75.0f + CMath.RandomFloat() * 250.0f;
                pBaby.fYOfs = g_YOfsOffscreen;
                if (pBaby.fXV > 0) pBaby.fXV += fYOfs;
                else pBaby.fXV -= fYOfs;
            }
        }

        /// <summary>
        /// Flags the lowest iCount indices to show and the rest to hide, with the count capped at
        /// 64; zero or a negative count hides all of them.
        /// </summary>
        public void SetCount(int iCount)
        {
            iCount = CMath.Min(iCount, MAX_BOUNCING_BABIES);
            int i = 0;
            for (; i < iCount; i++)
            {
                m_aBabies[i].bActiveNext = true;
            }
            for (; i < MAX_BOUNCING_BABIES; i++)
            {
                m_aBabies[i].bActiveNext = false;
            }
        }

        public void UpdateAndRender(float fTimeStep, float fYScroll)
        {
            float fDepth = 12.0f;

            CRenderBuffer pRB = CRender.Get2DRenderBuffer();

            float fXOfs = CRender.Get2DLeftX() - 50.0f;
            float fXOfsW = CRender.Get2DRightX() + 50.0f;

            float fBottom = CRender.Get2DBottomY();

            for (int i = 0; i < MAX_BOUNCING_BABIES; i++)
            {
                // Odd indices use the second body frame and a fixed hand height; indices 2, 6, 10
                // and so on use frame 4 in front instead of the blink and hand.
                bool bOver = ((i & 1) == 1);
                bool bOvermost = ((i & 3) == 2);

                CBouncingBaby pBaby = m_aBabies[i];
                // Babies that are hidden, not requested and not mid-jump are neither moved nor
                // drawn.
                if (pBaby.bActive || pBaby.bActiveNext || pBaby.fJumpTimer > 0.0f)
                {
                    pBaby.m_xBlinker.Update(fTimeStep); // Blinkify

                    // Increment walk cycle
                    pBaby.fWalkCycle = CMath.FMod(pBaby.fWalkCycle + fTimeStep * CMath.FAbs(pBaby.fXV) * 0.0125f, 1.0f);

                    float fYOfs = 0;
                    if (pBaby.fJumpTimer > 0.0f)
                    {
                        // Jump bloke
                        fYOfs = CMath.Sin(pBaby.fJumpTimer * PI) * pBaby.fJumpHeight;
                        pBaby.fJumpTimer -= fTimeStep * 200 / (pBaby.fJumpHeight + 75);

                        // '.. walk cycle back to idle'
                        pBaby.fWalkCycleBlend = CMath.Max(0, pBaby.fWalkCycleBlend - fTimeStep * 6);

                        // During the jump the baby slides between the visible line and 64 pixels
                        // below it, depending on which way visibility is changing.
                        if (pBaby.bActiveAfterJump && !pBaby.bActive)
                        {
                            // Falling off the screen
                            pBaby.fYOfs = pBaby.fJumpTimer * g_YOfsOffscreen;
                        }
                        else if (!pBaby.bActiveAfterJump && pBaby.bActive)
                        {
                            // Walking onto the screen
                            pBaby.fYOfs = (1 - pBaby.fJumpTimer) * g_YOfsOffscreen;
                        }

                        // On landing the squish starts, and the visibility held in
                        // bActiveAfterJump takes effect.
                        if (pBaby.fJumpTimer <= 0)
                        {
                            pBaby.fJumpTimer = 0;
                            pBaby.fSquishTimer = 1;
                            if (pBaby.bActive != pBaby.bActiveAfterJump)
                            {
                                pBaby.bActive = pBaby.bActiveAfterJump;

                                // Blurg someone walked on or off the screen
                            }
                        }
                    }
                    else if (pBaby.fJumpDelay >= 0)
                    {
                        // Snap onscreen if appropriate before jump
                        pBaby.fYOfs = pBaby.bActive ? 0 : g_YOfsOffscreen;

                        // The request is held here while waiting, so a SetCount call during a jump
                        // waits for the next one.
                        pBaby.bActiveAfterJump = pBaby.bActiveNext;
                        // Wait before next jump
                        pBaby.fJumpDelay -= fTimeStep;
                        if (pBaby.fJumpDelay <= 0)
                        {
                            pBaby.fJumpDelay = CMath.RandomFloat() * 2.0f;
                            pBaby.fJumpHeight = 50.0f + CMath.RandomFloat() * 250.0f;
                            pBaby.fJumpTimer = 1.0f;
                        }

                        // '.. idle back to walk cycle'

                        pBaby.fWalkCycleBlend = CMath.Min(1, pBaby.fWalkCycleBlend + fTimeStep * 6);
                    }
                    // The squish decays over about two thirds of a second.
                    if (pBaby.fSquishTimer > 0.0f)
                    {
                        pBaby.fSquishTimer = CMath.Max(0, pBaby.fSquishTimer - fTimeStep * 1.5f);
                    }

                    // Draw it!

                    CXForm2D pMainXForm = CXForm2D.GetTempInstance();
                    CXForm2D pSquishXForm = CXForm2D.GetTempInstance();
                    CXForm2D pHandLeftXForm = CXForm2D.GetTempInstance();
                    CXForm2D pHeadLookXForm = CXForm2D.GetTempInstance();
                    CXForm2D pHeadScratchXForm = CXForm2D.GetTempInstance();

                    float fYTweak = 19.0f;
                    uint ui32Col = 0xffffffff;
                    // The jump lifts the baby and pBaby.fYOfs lowers it. Position is taken before
                    // fX moves, so the baby is drawn where it was at the start of the frame.
                    SVector2D pPos = new SVector2D(pBaby.fX, fBottom - fYOfs + fYScroll + pBaby.fYOfs);


                    pBaby.fX += fTimeStep * pBaby.fXV;
                    // Only the sign is flipped; the baby turns once it passes 50 pixels beyond
                    // either edge.
                    if (pBaby.fX < fXOfs)
                    {
                        pBaby.fXV = -pBaby.fXV;
                    }
                    if (pBaby.fX > fXOfsW)
                    {
                        pBaby.fXV = -pBaby.fXV;
                    }

                    // Transformations
                    float fWalkAnim = pBaby.fWalkCycle;
                    // Zero until the timer falls to 1/3 and 1 when the timer is 1. The
                    // smoothstepped 360-degree spin therefore plays out while the timer drops from
                    // 1 to 1/3, and the baby lands upright.
                    float fJumpAnim = CMath.Clamp(1.5f * pBaby.fJumpTimer - 0.5f, 0, 1);
                    float fWalkAnimB = pBaby.fWalkCycleBlend;
                    // A damped wobble of three half-waves that dies out as fSquishTimer reaches 0.
                    float fSquishAnim = -(CMath.Sin(pBaby.fSquishTimer * PI * 3) * pBaby.fSquishTimer);

                    float fSign = pBaby.fXV > 0 ? 1 : -1;

                    float fRotWalk = -fSign * CMath.SmoothStep(fJumpAnim) * 360;

                    // The body sways twice per walk cycle and the head tilts up to 6 degrees once
                    // per cycle; both fade out as fWalkCycleBlend falls during jumps.
                    float fSideWalk = 0.05f * fWalkAnimB * CMath.Sin(fWalkAnim * PI * 4);
                    float fRotWalkBounce = 6 * fWalkAnimB * CMath.Sin(fWalkAnim * PI * 2);

                    // Squish and sway trade width for height: fSideWalk at 0.05 gives an x scale
                    // of 0.975 and a y scale of 1.05.
                    float fScaleX = 1 - fSquishAnim * 0.15f - fSideWalk * 0.5f;
                    float fScaleY = 1 + fSquishAnim * 0.3f + fSideWalk;

                    // The hand traces a circle of radius 2.5 once per walk cycle, mirrored by
                    // facing; odd babies keep it at a fixed height.
                    float fX = fWalkAnim * 2 * PI;
                    SVector2D vN = new SVector2D(CMath.Sin(fX), CMath.Cos(fX));
                    vN.Normalize();

                    float fFrontX = vN.fX * 2.5f;
                    float fFrontY = vN.fY * 2.5f;

                    if (fSign > 0)
                        fFrontX = -fFrontX;

                    if (bOver)
                        fFrontY = 2.5f;


                    // The main transform sits 19 pixels above the feet and the squish child adds
                    // the 19 back. The flip and facing mirror turn about the body centre, while
                    // the squish scales about the feet.
                    pMainXForm.Set(fRotWalk, -fSign, 1, pPos.fX, pPos.fY - fYTweak, 0, null);
                    pSquishXForm.Set(0, fScaleX, fScaleY, 0, fYTweak, 0, pMainXForm);
                    pHeadLookXForm.Set(fRotWalkBounce, 1, 1, 12, -9, 0, pSquishXForm);
                    pHeadScratchXForm.Set(0, 1, 1, -6, -32, 0, pSquishXForm);
                    pHandLeftXForm.Set(0, 1, 1, fFrontX, fFrontY + 1, 0, pHeadScratchXForm);

                    // Back bits
                    pRB.DrawSprite(pHeadLookXForm, m_xSprites.Get(2), ui32Col, fDepth);
                    pRB.DrawSprite(pSquishXForm, m_xSprites.Get(bOver ? 1 : 0), ui32Col, fDepth);

                    // Front bits
                    if (bOvermost)
                    {
                        pRB.DrawSprite(pHeadScratchXForm, m_xSprites.Get(4), ui32Col, fDepth);
                    }
                    else
                    {
                        if (pBaby.m_xBlinker.Blink())
                        {
                            // Blink!
                            pRB.DrawSprite(pHeadScratchXForm, m_xSprites.Get(3), ui32Col, fDepth);
                        }
                        else
                        {
                            pRB.DrawSprite(pHandLeftXForm, m_xSprites.Get(5), ui32Col, fDepth);
                        }
                    }
                }
            }
        }


    }
}
