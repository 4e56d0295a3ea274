/*
 * Describes how primitives are drawn (blend, stencil, shader, texture, wrapping and scissor) and
 * writes that state onto the graphics context returned by CRender.GetDevice. Set is the entry
 * point: it resets culling and the color mask, applies blending and stencil through SetBlendMode
 * and SetStencilMode, then configures and binds the texture. Every call changes global device
 * state, so the last material set stays in effect until another one is set.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using System;

namespace TwoDeePSM
{
    public enum EBlendMode
    {
        Off,
        Standard,
        Add,
        Multiply,
        Premultiplied,
    }

    /// <summary>
    /// Selects a stencil setup for SetStencilMode. Write marks drawn pixels with 1 and keeps them
    /// invisible, Test then draws only where the stencil is still 0, and Clear writes 0 back.
    /// </summary>
    public enum EStencilMode
    {
        Off,
        Clear,
        Write,
        Test,
    }

    public class CMaterial
    {
        public EBlendMode m_eBlendMode;
        public EShader m_eShader;
        public EStencilMode m_eStencilMode;
        public CTexture m_Texture;
        public float m_fMipBias;
        public bool m_bUWrap;
        public bool m_bVWrap;
        public bool m_bScissor;
        public Rect m_ScissorRect;

        static public float s_DefaultNegativeMipBias = -0.5f;

        /// <summary>
        /// Defaults: no blending, no stencil, the default shader, no texture, wrapping on both
        /// axes, no mip bias and no scissor.
        /// </summary>
        public CMaterial()
        {
            m_eBlendMode = EBlendMode.Off;
            m_eStencilMode = EStencilMode.Off;
            m_eShader = EShader.EShader_Default;
            m_Texture = null;
            m_bUWrap = true;
            m_bVWrap = true;
            m_fMipBias = 0.0f;
            m_bScissor = false;
        }

        /// <summary>
        /// Copies field by field. m_Texture is a reference, so the clone and the source point at
        /// the same texture object.
        /// </summary>
        public CMaterial Clone()
        {
            CMaterial pMat = new CMaterial();
            pMat.m_eBlendMode = m_eBlendMode;
            pMat.m_eStencilMode = m_eStencilMode;
            pMat.m_eShader = m_eShader;
            pMat.m_Texture = m_Texture;
            pMat.m_fMipBias = m_fMipBias;
            pMat.m_bUWrap = m_bUWrap;
            pMat.m_bVWrap = m_bVWrap;
            pMat.m_bScissor = m_bScissor;
            pMat.m_ScissorRect = m_ScissorRect;

            return pMat;
        }

        /// <summary>
        /// Copies only the blend mode, shader, texture, mip bias and wrap flags. This material
        /// keeps its own stencil mode and scissor settings.
        /// </summary>
        public void CopyFrom(ref CMaterial src)
        {
            m_eBlendMode = src.m_eBlendMode;
            m_eShader = src.m_eShader;
            m_Texture = src.m_Texture;
            m_fMipBias = src.m_fMipBias;
            m_bUWrap = src.m_bUWrap;
            m_bVWrap = src.m_bVWrap;
        }

        public void Set(int iTexStage = 0)
        {
            CTexture pTexture = m_Texture;

            //	Set states...
            CRender.GetDevice().SetCullFace(CullFaceMode.Back, CullFaceDirection.Ccw);
            // The color mask is reset to Rgba before SetStencilMode runs, so a Write material's
            // ColorMask.None does not carry over to the next material. The order of these two
            // calls matters.
            CRender.GetDevice().SetColorMask(ColorMask.Rgba);
            SetBlendMode(m_eBlendMode);
            SetStencilMode(m_eStencilMode);

            // Wrapping, binding and scissoring happen only when a texture is assigned. With no
            // texture, the device keeps whatever texture and scissor state it had before.
            if (pTexture != null)
            {
                TextureWrapMode eUWrap = m_bUWrap ? TextureWrapMode.Repeat : TextureWrapMode.ClampToEdge;
                TextureWrapMode eVWrap = m_bVWrap ? TextureWrapMode.Repeat : TextureWrapMode.ClampToEdge;

                // The wrap mode is set on the platform texture object itself, so it applies to
                // every material sharing that texture until it is changed again.
                if (pTexture.m_PSMTexture != null)
                {
                    pTexture.m_PSMTexture.SetWrap(eUWrap, eVWrap);
                }
                pTexture.Bind(iTexStage);

                GraphicsContext pDev = CRender.GetDevice();

                //	Setup scissoring if specified...
                if (m_bScissor)
                {
                    pDev.Enable(EnableMode.ScissorTest);
                    pDev.SetScissor((int)m_ScissorRect.X, (int)m_ScissorRect.Y, (int)m_ScissorRect.Width, (int)m_ScissorRect.Height);
                }
                else
                {
                    pDev.Disable(EnableMode.ScissorTest);
                }
            }
        }

        public void SetBlendMode(EBlendMode eBlend)
        {
            switch (eBlend)
            {
                case EBlendMode.Standard:
                    {
                        // Classic alpha blending: result = src * srcAlpha + dst * (1 - srcAlpha).
                        // For example, a srcAlpha of 0.25 keeps 75% of what was already drawn.
                        CRender.GetDevice().Enable(EnableMode.Blend);
                        // Default is One, Zero
                        CRender.GetDevice().SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.OneMinusSrcAlpha );
                        break;
                    }

                case EBlendMode.Add:
                    {
                        // Additive: result = src * srcAlpha + dst, so overlapping draws only
                        // brighten.
                        CRender.GetDevice().Enable(EnableMode.Blend);
                        CRender.GetDevice().SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.SrcAlpha, BlendFuncFactor.One);
                        break;
                    }

                case EBlendMode.Multiply:
                    {
                        // Multiplicative: result = src * dst. Source alpha takes no part, so white
                        // leaves the target unchanged and black turns it black.
                        CRender.GetDevice().Enable(EnableMode.Blend);
                        CRender.GetDevice().SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.DstColor, BlendFuncFactor.Zero);
                        break;
                    }

                case EBlendMode.Premultiplied:
                    {
                        // For colors already multiplied by their alpha: result = src + dst * (1 -
                        // srcAlpha).
                        CRender.GetDevice().Enable(EnableMode.Blend);
                        CRender.GetDevice().SetBlendFunc(BlendFuncMode.Add, BlendFuncFactor.One, BlendFuncFactor.OneMinusSrcAlpha);
                        break;
                    }

                case EBlendMode.Off:
                default:
                    {
                        CRender.GetDevice().Disable(EnableMode.Blend);
                        break;
                    }
            }
        }

        public void SetStencilMode(EStencilMode eStencil)
        {
            switch (eStencil)
            {
                case EStencilMode.Clear:
                    {
                        // The test always passes, and the stencil is replaced with 0 wherever
                        // something is drawn, which erases marks left by Write.
                        CRender.GetDevice().Enable(EnableMode.StencilTest);
                        CRender.GetDevice().SetStencilFunc(
                            StencilFuncMode.Always, 
                            0, // ref value
                            0xff, // rmask
                            0xff // wmask
                        );
                        CRender.GetDevice().SetStencilOp(
                            StencilOpMode.Replace, // Stencil Fail
                            StencilOpMode.Keep, // Depth Fail
                            StencilOpMode.Replace // Pass
                        );
                        break;
                    }

                case EStencilMode.Write:
                    {
                        // Color writes are switched off, so drawing in this mode only stamps 1
                        // into the stencil and leaves the visible image unchanged.
                        CRender.GetDevice().Enable(EnableMode.StencilTest);
                        CRender.GetDevice().SetColorMask(ColorMask.None);
                        CRender.GetDevice().SetStencilFunc(
                            StencilFuncMode.Always, 
                            1, // ref value
                            0xff, // rmask
                            0xff // wmask
                        );
                        CRender.GetDevice().SetStencilOp(
                            StencilOpMode.Replace, // Stencil Fail
                            StencilOpMode.Keep, // Depth Fail
                            StencilOpMode.Replace // Pass
                        );
                        break;
                    }

                case EStencilMode.Test:
                    {
                        // Draws only where the stencil equals 0, that is outside areas marked by
                        // Write, and leaves the stencil unchanged.
                        CRender.GetDevice().Enable(EnableMode.StencilTest);
                        CRender.GetDevice().SetStencilFunc(
                            StencilFuncMode.Equal,
                            0, // ref value
                            0xff, // rmask
                            0xff // wmask
                        );
                        CRender.GetDevice().SetStencilOp(
                            StencilOpMode.Keep, // Stencil Fail
                            StencilOpMode.Keep, // Depth Fail
                            StencilOpMode.Keep // Pass
                        );
                        break;
                    }

                case EStencilMode.Off:
                default:
                    {
                        CRender.GetDevice().Disable(EnableMode.StencilTest);
                        break;
                    }
            }
        
        }

        public static void InitSamplerStates()
        {
        }
    }
}
