/*
 * Static rendering front end over one shared GraphicsContext. Initialize must run first: it stores
 * the context, loads the embedded Simple shader, records the screen size, and creates the default
 * texture, 2D render buffer and camera that the other methods use. BeginFrame and EndFrame bracket
 * each frame, and EndFrame renders the 2D buffer collected in between. The camera setters build
 * view and projection matrices, upload their product to the shader and record the visible extents
 * the accessors return.
 */
using System;
using System.Reflection;
using System.IO;
using System.Linq;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;
using Sce.PlayStation.Core.Graphics;

namespace TwoDeePSM
{
    public class CRender
    {
        static GraphicsContext s_GraphicsDevice;
        static CCamera s_CurrentCamera;
        /// <summary>
        /// Holds the counts for the frame in progress. IncCounter adds here, ResetCounters moves
        /// them into s_aPrevRenderCounters, and GetCounterValue reads that second array. Both
        /// arrays hold four entries, so an ERenderCount cast to int must be below 4.
        /// </summary>
        static int[] s_aRenderCounters = new int[4];
        static int[] s_aPrevRenderCounters = new int[4];
        static FrameBuffer s_frameBuffer = new FrameBuffer();

        static bool s_bRenderToTexture;

        /// <summary>
        /// Null when no 2D transform is active. Otherwise it points at s_2DXFormData, the single
        /// copy owned by this class.
        /// </summary>
        static CXForm2D s_2DXForm;
        static CXForm2D s_2DXFormData;
        static CRenderBuffer s_2DRenderBuffer;
        static float s_fVirtualWidth;
        static float s_fVirtualHeight;
        static SVector s_v2DScreenCentre;
        static SVector s_v2DScreenBotRight;
        static SVector s_v2DScreenTopLeft;
        static int s_iScreenHeight;
        static int s_iScreenWidth;

        // Set for using virtualised screen resolution for game logic as a 'world'
        static SVector2D s_vTwoDeeMin;
        static SVector2D s_vTwoDeeMax;
        static float s_fTwoDeeCamDist;
        static SVector2D s_vTwoDeeCtr;
        static SVector2D s_vTwoDeeUp;
        static SVector2D s_vTwoDeeRight;

        static CTexture s_DefaultTexture;

        static CMatrix s_mOfs = new CMatrix(false);
        static CMatrix s_mLookAt = new CMatrix(false);
        static CMatrix s_mProj = new CMatrix(false);
        static CMatrix s_mProjRaw = new CMatrix(false);

        public static ShaderProgram s_SimpleShader;

        public static CRenderBuffer Get2DRenderBuffer()
        {
            return s_2DRenderBuffer;
        }

        public static CXForm2D Get2DXForm()
        {
            return s_2DXForm;
        }

        public static CCamera GetCamera()
        {
            return s_CurrentCamera;
        }

        public static GraphicsContext GetDevice()
        {
            return s_GraphicsDevice;
        }

        public static FrameBuffer GetFrameBuffer()
        {
            return s_frameBuffer;
        }

        public static bool Initialize(GraphicsContext graphics)
        {
            CMaterial.InitSamplerStates();
            s_GraphicsDevice = graphics;

            /* Create a ShaderProgram instance from compiled shader data. */
            String shaderFullname = "TwoDeePSM.shaders.Simple.cgx";
            Assembly thisExe;
            thisExe = System.Reflection.Assembly.GetExecutingAssembly();
            // Checking the manifest first means a missing embedded shader throws
            // FileNotFoundException naming the resource, instead of failing later on a null
            // stream.
            var file = thisExe.GetManifestResourceInfo(shaderFullname);
            if (file == null)
            {
                throw new FileNotFoundException("File not found.", shaderFullname);
            }

            Stream shaderData = thisExe.GetManifestResourceStream(shaderFullname);
            byte[] programData = new byte[(int)shaderData.Length];
            shaderData.Read(programData, 0, programData.Length);

            ShaderProgram shaderProgram = new ShaderProgram(programData);
            // Uniform index 0 is bound to WorldViewProj. SetCameraInternal later writes the
            // combined camera matrix to that index.
            shaderProgram.SetUniformBinding( 0, "WorldViewProj" );
            s_SimpleShader = shaderProgram;

            s_iScreenWidth = s_GraphicsDevice.Screen.Width;
            s_iScreenHeight = s_GraphicsDevice.Screen.Height;

            for (int a = 0; a < 4; a++)
            {
                s_aPrevRenderCounters[a] = s_aRenderCounters[a] = 0;
            }


            // Create default texture..
            s_DefaultTexture = CTexture.CreateDefaultTexture(EAssetGroup.Permanent);

            s_2DRenderBuffer = new CRenderBuffer(7500, 1000, 0.0f, 10000.0f, 1 );
            s_2DRenderBuffer.SetPreserveBatchOrder(true);

            s_CurrentCamera = new CCamera();
            s_2DXForm = null;
            s_2DXFormData = new CXForm2D();

            return true;
        }

        public static void Shutdown()
        {
        }

        public static bool Update()
        {
            return true;
        }

        /// <summary>
        /// Does nothing before Initialize. Otherwise it clears color, depth and stencil, and the
        /// stencil is cleared to 0, the value EStencilMode.Test passes on.
        /// </summary>
        public static void Clear(float r, float g, float b, float a)
        {
            if (s_GraphicsDevice != null)
            {
                s_GraphicsDevice.SetClearColor( r, g, b, a );
                s_GraphicsDevice.SetClearStencil( 0x00 );
                s_GraphicsDevice.Clear(ClearMask.All);
            }
        }

        public static void BeginFrame( bool bRenderToTexture=false )
        {
            s_bRenderToTexture = bRenderToTexture;
            s_2DRenderBuffer.BeginScene();
        }

        /// <summary>
        /// Closes and draws the 2D buffer. Counters roll over only for frames drawn to the screen,
        /// so a render-to-texture pass adds to the same totals. The texture flag is always cleared
        /// afterwards.
        /// </summary>
        public static void EndFrame()
        {
            s_2DRenderBuffer.EndScene();
            s_2DRenderBuffer.Render();
            if( !s_bRenderToTexture )
            {
                ResetCounters();
            }
            s_bRenderToTexture = false;
        }

        public static bool RenderingToTexture()
        {
            return s_bRenderToTexture;
        }

        protected static void SetCameraInternal(bool bTopLeftOrigin, float fFoV, ref SVector2D vUp, ref SVector2D vTarget, float fZoom, float fVirtualHeightLandscape, float fVirtualHeightPortrait, bool bUpdate2DExtents)
        {
            int iWidth = s_iScreenWidth = s_GraphicsDevice.Screen.Width;
            int iHeight = s_iScreenHeight = s_GraphicsDevice.Screen.Height;

            float fWidth = (float)iWidth;
            float fHeight = (float)iHeight;

            // fAspect is height divided by width, and the virtual width is derived from it. For
            // example, a 960x544 screen gives 0.5667, so a virtual height of 640 becomes a width
            // of about 1129.4.
            float fAspect = fHeight / fWidth;

            float fVirtualHeight = fVirtualHeightLandscape;
            float fVirtualWidth = fVirtualHeight / fAspect;

            //	Setup perspective projection...
            if( s_bRenderToTexture )
            {
                // Render targets use a left-handed projection and the screen uses a right-handed
                // one. The look-at matrix below follows the same choice, so the two must stay
                // matched.
                s_mProjRaw.SetPerspectiveMatrixLH(fFoV, fAspect, 1.0f, 15000.0f);
            }
            else
            {
                s_mProjRaw.SetPerspectiveMatrixRH(fFoV, fAspect, 1.0f, 15000.0f, false);
            }

            CTexture pTex = null;
            if (s_bRenderToTexture)
            {
                //--- shrink to usable area
                pTex = CTexture.GetCurrentRenderTarget();
                // For render targets, the pixel offset below uses the target's size instead of the
                // screen's. The aspect ratio and virtual size still come from the screen.
                fWidth = (float)pTex.GetWidth();
                fHeight = (float)pTex.GetHeight();
            }

            s_mOfs.SetIdentity();
            // Clip space spans 2 units across the width, so -1/width and +1/height are each half a
            // pixel. On a 960x544 screen that is about -0.00104 and 0.00184.
            s_mOfs.SetTranslation(new SVector( (-1) / fWidth, 1/fHeight,0,0));

            s_mProj.MultiplyFrom(ref s_mProjRaw, ref s_mOfs);

            //	Setup camera transform...
            float hwfOf2 = fVirtualHeight * 0.5f;
            float hwfdOf2 = hwfOf2 / fAspect;

            // This is the camera distance at which the vertical field of view spans fVirtualHeight
            // * fZoom units. With the fixed 90 degree FoV, tan(45) is 1, so a height of 640 at
            // zoom 1 gives a distance of 320.
            float Distance = fVirtualHeight * fZoom * 0.5f / CMath.Tan(fFoV * 0.5f);
            SVector Target, Cam;
            if ( bTopLeftOrigin )
            {
                // With a top-left origin the camera looks at the centre of the virtual area, so
                // the view covers 0 to the virtual width and 0 to the virtual height. vTarget is
                // ignored on this path.
                Cam = new SVector( hwfdOf2, hwfOf2, 0, 0);
                Target = new SVector( hwfdOf2, hwfOf2, -Distance, 0);
            }
            else
            {
                Cam = new SVector( vTarget.fX, vTarget.fY, 0, 0);
                Target = new SVector( vTarget.fX , vTarget.fY, -Distance, 0);
            }
            SVector Up = new SVector(vUp.fX, vUp.fY, 0, 0);

            if( s_bRenderToTexture )
            {
                s_mLookAt.SetLookAtMatrixLH(Target, Cam, Up);
            }
            else
            {
                s_mLookAt.SetLookAtMatrixRH(Target, Cam, Up);
            }

            s_CurrentCamera.SetMatrices(ref s_mLookAt, ref s_mProj, fFoV, fAspect, false);

            // Transform
            Matrix4 world = Matrix4.Identity;
            // The combined projection * view matrix (world is identity) goes to the shader uniform
            // bound in Initialize. Every draw with s_SimpleShader uses it until the camera is set
            // again.
            Matrix4 worldViewProj = CRender.GetCamera().GetProjMatrixPSM() * CRender.GetCamera().GetViewMatrixPSM() * world;
            s_SimpleShader.SetUniformValue(0, ref worldViewProj);

            s_fVirtualWidth = fVirtualWidth;
            s_fVirtualHeight = fVirtualHeight;

            if( bUpdate2DExtents )
            {
                // Fixed screen-space extents for Set2DCamera: left and top are 0, right and bottom
                // are the virtual size, and the centre is half of each.
                s_v2DScreenCentre.fX = fVirtualWidth * 0.5f;
                s_v2DScreenCentre.fY = fVirtualHeight * 0.5f;
                s_v2DScreenBotRight.fX = fVirtualWidth;
                s_v2DScreenBotRight.fY = fVirtualHeight;
                s_v2DScreenTopLeft.fX = 0.0f;
                s_v2DScreenTopLeft.fY = 0.0f;
            }
            else
            {
                s_vTwoDeeMin = s_vTwoDeeMax = vTarget;
                // Axis-aligned bounds around vTarget, scaled by zoom. For example, target (100,50)
                // at zoom 2 with a virtual size of 1129.4x640 gives x from -1029.4 to 1229.4 and y
                // from -590 to 690. Rotation from vUp shows only in the up and right vectors.
                s_vTwoDeeMin.fX -= fVirtualWidth * fZoom * 0.5f;
                s_vTwoDeeMax.fX += fVirtualWidth * fZoom * 0.5f;
                s_vTwoDeeMin.fY -= fVirtualHeight * fZoom * 0.5f;
                s_vTwoDeeMax.fY += fVirtualHeight * fZoom * 0.5f;

                // Perpendicular to vUp. For the up vector (0,-1) this gives (1,0).
                SVector2D vRight = new SVector2D(-vUp.fY, vUp.fX);

                s_fTwoDeeCamDist = Distance;
                s_vTwoDeeCtr = vTarget;
                // Up and right are scaled to half the visible height and width. When vUp has unit
                // length, ctr ± up ± right gives the corners of the view.
                s_vTwoDeeUp = vUp * (fVirtualHeight * fZoom * 0.5f);
                s_vTwoDeeRight = vRight * (fVirtualWidth * fZoom * 0.5f);
            }
        }

        public static void Set2DCamera( float fVirtualHeightLandscape=640f, float fVirtualHeightPortrait=800f )
        {
            // An up vector of (0,-1) makes y grow downward on screen, which matches the top-left
            // origin.
            SVector2D vUp = new SVector2D(0, -1);
            SVector2D vTarget = new SVector2D(0, 0);
            SetCameraInternal(true, CMath.DegToRad(90.0f), ref vUp, ref vTarget, 1.0f, fVirtualHeightLandscape, fVirtualHeightPortrait, true);
        }

        public static void SetTwoDeeCamera( SVector2D vTarget, SVector2D vUp, float fZoom, float fVirtualHeightLandscape=640f, float fVirtualHeightPortrait=800f )
        {
            SetCameraInternal(false, CMath.DegToRad(90.0f), ref vUp, ref vTarget, fZoom, fVirtualHeightLandscape, fVirtualHeightPortrait, false);
        }

        public static void Set2DXForm( CXForm2D pXForm )
        {
            // Copy into static data and make a reference to it
            if (pXForm != null)
            {
                s_2DXFormData.CopyFrom(pXForm);
                // Later calls overwrite this same object, so any reference obtained from
                // Get2DXForm sees the newest transform.
                s_2DXForm = s_2DXFormData;
            }
            else
            {
                s_2DXForm = null;
            }
        }

        public static void IncCounter( ERenderCount eCount, int iValue )
        {
            s_aRenderCounters[(int)eCount] += iValue;
        }

        public static void ResetCounters()
        {
            for (int a = 0; a < 4; a++)
            {
                s_aPrevRenderCounters[a] = s_aRenderCounters[a];
                s_aRenderCounters[a] = 0;
            }
        }

        /// <summary>
        /// Returns the total from the last completed screen frame, not the frame in progress.
        /// </summary>
        public static int GetCounterValue( ERenderCount eCount )
        {
            return s_aPrevRenderCounters[(int)eCount];
        }

        public static CTexture GetDefaultTexture()
        {
            return s_DefaultTexture;
        }

        // Super common accessors
        public static float Get2DLeftX()
        {
            return s_v2DScreenTopLeft.fX;
        }

        public static float Get2DRightX()
        {
            return s_v2DScreenBotRight.fX;
        }

        public static float Get2DCentreX()
        {
            return s_v2DScreenCentre.fX;
        }

        public static float Get2DTopY()
        {
            return s_v2DScreenTopLeft.fY;
        }

        public static float Get2DBottomY()
        {
            return s_v2DScreenBotRight.fY;
        }

        public static float Get2DMiddleY()
        {
            return s_v2DScreenCentre.fY;
        }

        public static SVector2D GetTwoDeeMin()
        {
            return s_vTwoDeeMin;
        }

        public static SVector2D GetTwoDeeMax()
        {
            return s_vTwoDeeMax;
        }

        public static float GetTwoDeeCamDist()
        {
            return s_fTwoDeeCamDist;
        }

        public static SVector2D GetTwoDeeCamCtr()
        {
            return s_vTwoDeeCtr;
        }

        public static SVector2D GetTwoDeeCamUp()
        {
            return s_vTwoDeeUp;
        }

        public static SVector2D GetTwoDeeCamRight()
        {
            return s_vTwoDeeRight;
        }

        public static int GetScreenHeight()
        {
            return s_iScreenHeight;
        }

        public static int GetScreenWidth()
        {
            return s_iScreenWidth;
        }

        public static float GetVirtualWidth()
        {
            return s_fVirtualWidth;
        }

        public static float GetVirtualHeight()
        {
            return s_fVirtualHeight;
        }

        public static uint ReplaceAlpha( uint uCol, float fA )
        {
            // Keeps the low 24 bits and puts fA * 255, truncated, in the top byte. For example,
            // 0.5 gives 127, so 0xffffffff becomes 0x7fffffff. fA should lie in 0..1.
            return (uCol & 0x00ffffff) | ((uint)(fA * 0xff) << 24);
        }

        public static uint ReplaceAlpha8( uint uCol, int iA )
        {
            return (uCol & 0x00ffffff) | ((uint)(iA << 24));
        }

        public static uint RGBA( float fR, float fG, float fB, float fA )
        {
            uint R = (uint)(fR * 255.0f);
            uint G = (uint)(fG * 255.0f);
            uint B = (uint)(fB * 255.0f);
            uint A = (uint)(fA * 255.0f);
            // Packs A, B, G, R from high byte to low, the layout that SVertex.SetCol unpacks. For
            // example, RGBA(1,0,0,1) is 0xff0000ff. Each channel should lie in 0..1 so that it
            // fits one byte.
            return (A << 24) + R + (G << 8) + (B << 16);
        }

        public static uint RGBA8( int iR, int iG, int iB, int iA )
        {
            return (uint)((iA << 24) + iR + (iG << 8) + (iB << 16));
        }
    }
}
