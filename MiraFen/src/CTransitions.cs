// GRID SIZE IS Count 26 and 17!!!

using TwoDeePSM;

namespace MiraFen
{
    public class CTransitions
    {
        protected CGame m_Game;
        protected TwoDeePSM.CMaterial m_UntexturedMaterial; // white block or black block
        protected TwoDeePSM.CMaterial m_FadeToTextureMaterial;
        protected uint m_uFadeToTextureARGB;

        protected ETransitionType m_eType;
        protected EFadeState m_eFadeState;

        /// <summary>
        /// Coverage runs from 0 (screen clear) to 1 (screen fully covered). Update moves it by
        /// m_fFadeSpeed times the time step.
        /// </summary>
        protected float m_fFadeAmount;
        protected float m_fFadeSpeed;

        protected bool m_bFadingOutMusic;

        private const int k_iGridTransitionXSteps = 26;
        private const int k_iGridTransitionYSteps = 17;
        /// <summary>
        /// Holds one start offset per grid cell, stored row by row at index row × 26 + column. The
        /// array is static, so every instance shares it, and each constructor refills it with the
        /// same values.
        /// </summary>
        private static float[] s_afGridTransitionOffsets = new float[k_iGridTransitionXSteps * k_iGridTransitionYSteps];

        // --------------------------------------------------------------------
        public CTransitions(CGame parent)
        {
            m_Game = parent;

            m_UntexturedMaterial = CRender.Get2DRenderBuffer().GetUntexturedMaterial();
            m_UntexturedMaterial.m_eBlendMode = EBlendMode.Standard;

            // A separate material object from Clone receives the texture and wrap flags that
            // SetFadeToTexture sets, leaving the block material as it is.
            m_FadeToTextureMaterial = m_UntexturedMaterial.Clone();

            // compute distances to middle of screen in a flat 1D list
            for (int iY = 0; iY < k_iGridTransitionYSteps; iY++)
            {
                for (int iX = 0; iX < k_iGridTransitionXSteps; iX++)
                {
                    // Distances are measured from cell (13, 8), which is 26 and 17 each divided by
                    // 2 in integer arithmetic. The centre cell gets 1.0. Corner (0, 0) lies
                    // sqrt(13² + 8²) ≈ 15.26 cells away and gets 1 − 15.26 × 0.055 ≈ 0.16.
                    float fOffsetX = (float)(iX - k_iGridTransitionXSteps / 2);
                    float fOffsetY = (float)(iY - k_iGridTransitionYSteps / 2);

                    float fDist = CMath.Sqrt(fOffsetX * fOffsetX + fOffsetY * fOffsetY);

                    s_afGridTransitionOffsets[iY * k_iGridTransitionXSteps + iX] = 1.0f - fDist * 0.055f;
                }
            }

            Reset();
        }

        // --------------------------------------------------------------------
        public void Reset()
        {
            // The transition type and texture settings are not changed by Reset.
            m_bFadingOutMusic = false;
            m_eFadeState = EFadeState.Inactive;
            m_fFadeAmount = 0.0f;
            m_fFadeSpeed = 1.0f;
        }

        // --------------------------------------------------------------------
        public void BeginFadeIn()
        {
            // Keeps the current type, speed and amount, so the fade in starts from wherever the
            // amount is, for example 1 after a finished fade out.
            m_eFadeState = EFadeState.FadingIn;
        }

        // --------------------------------------------------------------------
        public void BeginFadeOut(ETransitionType eType)
        {
            // The amount is not reset, so a fade out continues from the current coverage. A type
            // outside the four listed keeps the previous speed. At speed 2.0 a full fade takes 0.5
            // time units, and at 5.0 it takes 0.2.
            m_eType = eType;
            m_eFadeState = EFadeState.FadingOut;

            if (eType == ETransitionType.BlockWipe) m_fFadeSpeed = 1.5f;
            if (eType == ETransitionType.FadeToBlack) m_fFadeSpeed = 2.0f;
            if (eType == ETransitionType.FadeToWhite) m_fFadeSpeed = 2.0f;
            if (eType == ETransitionType.FadeToTexture) m_fFadeSpeed = 5.0f;
        }
        public void BeginFadeIn(ETransitionType eType)
        {
            m_eType = eType;
            // Starts fully covered and cancels any pending music fade, so the scene is revealed
            // from solid cover.
            m_fFadeAmount = 1.0f;
            m_eFadeState = EFadeState.FadingIn;

            m_bFadingOutMusic = false;


            if (eType == ETransitionType.BlockWipe) m_fFadeSpeed = 1.5f;
            if (eType == ETransitionType.FadeToBlack) m_fFadeSpeed = 2.0f;
            if (eType == ETransitionType.FadeToWhite) m_fFadeSpeed = 2.0f;
            if (eType == ETransitionType.FadeToTexture) m_fFadeSpeed = 5.0f;
        }

        // --------------------------------------------------------------------
        public void FadeMusicOut()
        {
            m_bFadingOutMusic = true;
        }

        // --------------------------------------------------------------------
        public void Update(float fTimeStep)
        {
            // While fading out, the music fade level follows the coverage as it was before this
            // step's increase.
            if (m_eFadeState == EFadeState.FadingOut)
            {
                if (m_bFadingOutMusic)
                {
                    CGameSounds.SetMusicFade(m_fFadeAmount);
                }

                // The end test runs before the increase, so the state becomes FadedOut one update
                // after the amount reaches 1, and the fully covered frame is drawn at least once
                // while still fading. Min lands the amount on exactly 1.0, which lets this
                // equality test pass. For example, speed 2 with steps of 1/60 reaches 1 after
                // about 30 updates and the state changes on the next one.
                if (m_fFadeAmount == 1.0f)
                {
                    if (m_bFadingOutMusic)
                    {
                        CGameSounds.StopMusic();
                        CGameSounds.SetMusicFade(0.0f); // reset fade to 0 so next music track is heard
                    }

                    m_bFadingOutMusic = false;
                    m_eFadeState = EFadeState.FadedOut;
                }

                m_fFadeAmount = CMath.Min(1.0f, m_fFadeAmount + (m_fFadeSpeed * fTimeStep));
            }
            if (m_eFadeState == EFadeState.FadingIn)
            {
                // Same pattern in reverse: Max lands the amount on exactly 0, and the next update
                // makes the state Inactive.
                if (m_fFadeAmount == 0.0f)
                {
                    m_eFadeState = EFadeState.Inactive;
                }

                m_fFadeAmount = CMath.Max(0.0f, m_fFadeAmount - (m_fFadeSpeed * fTimeStep));
            }
        }

        // --------------------------------------------------------------------
        public void Render()
        {
            CRenderBuffer RB = CRender.Get2DRenderBuffer();

            // FadedOut still counts as active, so the full cover keeps being drawn after a fade
            // out ends, until a fade in or Reset.
            if (m_eFadeState != EFadeState.Inactive)
            {
                switch (m_eType)
                {
                    case ETransitionType.BlockWipe:

                        float fX0 = CRender.Get2DLeftX();
                        float fY0 = CRender.Get2DTopY();
                        float fX1 = CRender.Get2DRightX();
                        float fY1 = CRender.Get2DBottomY();

                        // The padding enlarges the area the 26 by 17 cells are sized from, so the
                        // grid reaches just past the right and bottom edges.
                        fX1 += 2.0f; // so blocks don't overlap
                        fY1 += 2.0f;

                        float fTileSizeX = (fX1 - fX0) / (float)k_iGridTransitionXSteps;
                        float fTileSizeY = (fY1 - fY0) / (float)k_iGridTransitionYSteps;

                        for (int iY = 0; iY < k_iGridTransitionYSteps; iY++)
                        {
                            for (int iX = 0; iX < k_iGridTransitionXSteps; iX++)
                            {
                                // Halving puts the offsets between about 0.08 and 0.5. Tile alpha
                                // is (amount − offset) × 2 clamped to 0..1, so each tile changes
                                // over a 0.5 stretch of the amount. While fading in, the centre
                                // tile (offset 0.5) clears as the amount falls from 1 to 0.5, and
                                // a corner (0.08) clears between 0.58 and 0.08, so the clearing
                                // spreads outward.
                                float fOffset = s_afGridTransitionOffsets[iY * k_iGridTransitionXSteps + iX] * 0.5f;

                                // On fade out the offsets become 0.5 − offset. The centre (0)
                                // covers first, fully by amount 0.5, and the corners (about 0.42)
                                // cover last, fully by about 0.92.
                                if (m_eFadeState == EFadeState.FadingOut)
                                    fOffset = 0.5f - fOffset; // reverse order as we come on

                                float fFadeValue = CMath.Clamp((m_fFadeAmount - fOffset) * 2.0f, 0.0f, 1.0f); // rapid fade, same as blips

                                uint uFadeValue = CRender.ReplaceAlpha(0xff000000, fFadeValue); // black;

                                float fTempX = fX0 + (float)iX * fTileSizeX;
                                float fTempY = fY0 + (float)iY * fTileSizeY;

                                // Each tile is drawn at its fade value times the cell size,
                                // centred in its cell. At 0.5 the black tile is half as wide and
                                // half as tall, with the same value as its alpha.
                                float fOffsetX = (1.0f - fFadeValue) * 0.5f * fTileSizeX; // scale from middle of tile to keep it in place
                                float fOffsetY = (1.0f - fFadeValue) * 0.5f * fTileSizeY;

                                RB.DrawRect(m_UntexturedMaterial, fTempX + fOffsetX, fTempY + fOffsetY, fTileSizeX - fOffsetX * 2.0f, fTileSizeY - fOffsetY * 2.0f, uFadeValue, -100.0f);
                            }
                        }

                        break;

                    case ETransitionType.FadeToBlack:

                        BlitFadeToBlack(m_fFadeAmount);

                        break;

                    case ETransitionType.FadeToWhite:

                        BlitFadeToWhite(m_fFadeAmount);

                        break;

                    case ETransitionType.FadeToTexture:

                        BlitFadeToTexture(m_fFadeAmount);

                        break;
                }
            }
        }

        // --------------------------------------------------------------------
        public void SetFadeToTexture(CTexture Tex, uint uARGB)
        {
            m_FadeToTextureMaterial.m_Texture = Tex;
            m_FadeToTextureMaterial.m_bUWrap = false;
            m_FadeToTextureMaterial.m_bVWrap = false;
            m_uFadeToTextureARGB = uARGB;
        }

        // --------------------------------------------------------------------
        public void BlitFadeToTexture(float fAlpha, float fZBias = -100.0f)
        {
            float fX1 = CRender.Get2DRightX();
            float fY1 = CRender.Get2DBottomY();

            fX1 += 1.0f; // so blocks don't overlap
            fY1 += 1.0f;

            CRenderBuffer RB = CRender.Get2DRenderBuffer();

            uint fFadeValue = CRender.ReplaceAlpha(m_uFadeToTextureARGB, fAlpha);

            // A full alpha byte means the cover is opaque, so blending is turned off; any lower
            // alpha draws with standard blending. The mode is written on every call, so it matches
            // the current alpha.
            if ((fFadeValue >> 24) == 0xff)
            {
                // known opaque (probably 0)
                m_FadeToTextureMaterial.m_eBlendMode = EBlendMode.Off;
            }
            else
            {
                m_FadeToTextureMaterial.m_eBlendMode = EBlendMode.Standard;
            }

            // The rect runs from 0,0 to the padded right and bottom edges.
            RB.DrawRect(m_FadeToTextureMaterial, 0.0f, 0.0f, fX1, fY1, fFadeValue, fZBias);
        }

        // --------------------------------------------------------------------
        protected void BlitFadeToBlack(float fAlpha)
        {
            float fX1 = CRender.Get2DRightX();
            float fY1 = CRender.Get2DBottomY();

            fX1 += 1.0f; // so blocks don't overlap
            fY1 += 1.0f;

            CRenderBuffer RB = CRender.Get2DRenderBuffer();

            // Uses black RGB with the fade amount as alpha. The untextured material's blend mode
            // is switched per call, as in BlitFadeToTexture.
            uint fFadeValue = CRender.ReplaceAlpha(0x00000000, fAlpha);

            if ((fFadeValue >> 24) == 0xff)
            {
                // known opaque (probably 0)
                m_UntexturedMaterial.m_eBlendMode = EBlendMode.Off;
            }
            else
            {
                m_UntexturedMaterial.m_eBlendMode = EBlendMode.Standard;
            }

            // Drawn from the padded bottom edge with a negative height, so the rect spans up to y
            // = 0.
            RB.DrawRect(m_UntexturedMaterial, 0.0f, fY1, fX1, -fY1, fFadeValue, -100.0f);
        }
        // --------------------------------------------------------------------
        protected void BlitFadeToWhite(float fAlpha)
        {
            float fX1 = CRender.Get2DRightX();
            float fY1 = CRender.Get2DBottomY();

            fX1 += 1.0f; // so blocks don't overlap
            fY1 += 1.0f;


            CRenderBuffer RB = CRender.Get2DRenderBuffer();

            // Same steps as BlitFadeToBlack, with white RGB.
            uint fFadeValue = CRender.ReplaceAlpha(0xffffff, fAlpha);

            if ((fFadeValue >> 24) == 0xff)
            {
                // known opaque (probably 0)
                m_UntexturedMaterial.m_eBlendMode = EBlendMode.Off;
            }
            else
            {
                m_UntexturedMaterial.m_eBlendMode = EBlendMode.Standard;
            }

            RB.DrawRect(m_UntexturedMaterial, 0.0f, fY1, fX1, -fY1, fFadeValue, -100.0f);
        }

        // --------------------------------------------------------------------
        public void SkipFade()
        {
            // Jumps straight to the end of the current fade. Only the amount and state change, so
            // the music steps that Update takes at the end of a fade out are not run here.
            if (m_eFadeState == EFadeState.FadingIn)
            {
                m_fFadeAmount = 0.0f;
                m_eFadeState = EFadeState.Inactive;
            }
            if (m_eFadeState == EFadeState.FadingOut)
            {
                m_fFadeAmount = 1.0f;
                m_eFadeState = EFadeState.FadedOut;
            }
        }

        // --------------------------------------------------------------------
        public bool IsFading()
        {
            // True for FadedOut as well, not only while the amount is moving.
            return m_eFadeState != EFadeState.Inactive;
        }
        public bool IsFadingOut()
        {
            return m_eFadeState == EFadeState.FadingOut;
        }
        public bool IsFadedOut()
        {
            return m_eFadeState == EFadeState.FadedOut;
        }
        public bool IsFadingIn()
        {
            return m_eFadeState == EFadeState.FadingIn;
        }

        // --------------------------------------------------------------------
        public ETransitionType GetTransitionType()
        {
            return m_eType;
        }

    };
}
