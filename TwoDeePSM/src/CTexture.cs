/*
 * Wraps a graphics texture as a reference-counted asset in one of three forms: loaded from a
 * content file, a render target with its own frame and depth buffers, or a 1x1 white default. The
 * load and render-target factories first ask CAssetManager for an asset of the same group and name
 * and add a reference to it. If none exists they construct a new one, and the constructor
 * registers itself. BeginFrame and EndFrame redirect drawing into a render target, recording it in
 * a static field. PostDeviceReset rebuilds render-target buffers.
 */
using System;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
namespace TwoDeePSM
{
	public class CTexture : CAsset
	{
		int m_iWidth;
		int m_iHeight;
		int m_iNumMipLevels;
		
		// render target textures
		public FrameBuffer m_PSMFrameBuffer;
		public DepthBuffer m_PSMDepthBuffer;
		public Texture2D m_PSMTexture;
		
		bool m_bRenderTarget;
		int m_iScreenSizeFraction; // used for setting up render target size based on screen size
		static CTexture s_pCurrentRenderTarget;

		/// <summary>
		/// Nulling each field makes a second Dispose harmless and turns Bind, BeginFrame and
		/// EndFrame into no-ops.
		/// </summary>
		public override void Dispose()
		{
			if (m_PSMTexture!=null)
			{
				m_PSMTexture.Dispose();
				m_PSMTexture=null;
			}
			
			if (m_PSMFrameBuffer!=null)
			{
				m_PSMFrameBuffer.Dispose();
				m_PSMFrameBuffer=null;
			}
			
			if (m_PSMDepthBuffer!=null)
			{
				m_PSMDepthBuffer.Dispose();
				m_PSMDepthBuffer=null;
			}
		}

		
		public static CTexture LoadTexture(EAssetGroup eGroup, string szName, bool bMipMaps=true)
		{
			// If the asset found under this name is not a CTexture, the cast throws
			// InvalidCastException.
			CTexture pTex = (CTexture)CAssetManager.FindAsset(eGroup, szName);
			if (pTex!=null)
			{
				// add ref to it!
				pTex.AddRef();
				return pTex;
			}
			return new CTexture(eGroup, szName,bMipMaps);
		}
		
		public static CTexture CreateRenderTargetTexture(EAssetGroup eGroup, string szName, int iWidth, int iHeight, int iScreenSizeFraction = -1)
		{
			CTexture pTex = (CTexture)CAssetManager.FindAsset(eGroup, szName);
			if (pTex!=null)
			{
				// add ref to it!
				pTex.AddRef();
				return pTex;
			}
			// When an existing asset is returned, the size and fraction arguments are ignored.
			return new CTexture(eGroup, szName, iWidth, iHeight, iScreenSizeFraction);
		}
		
		public static CTexture CreateDefaultTexture(EAssetGroup eGroup)
		{
			// Does no lookup, so every call creates and registers another default texture.
			return new CTexture(eGroup);
		}
		
		public void Bind(int iStage = 0)
		{
			if (m_PSMTexture!=null)
			{
				var device = CRender.GetDevice();
				device.SetTexture(iStage, m_PSMTexture);
			}
		}
		
		public void BeginFrame(bool bClear = true)
		{
			if (m_PSMTexture!=null)
			{
				var device = CRender.GetDevice();
				// The frame buffer is switched before Clear so that the clear hits this target
				// rather than the screen.
				device.SetFrameBuffer(m_PSMFrameBuffer);
				if (bClear)
				{
					device.Clear();
				}
				CRender.BeginFrame(true);
				s_pCurrentRenderTarget = this;
			}
		}
		
		public void EndFrame()
		{
			if (m_PSMTexture!=null)
			{
				var device = CRender.GetDevice();
				CRender.EndFrame();
				// Always returns to the screen, not to any target bound earlier, so begin/end
				// pairs do not nest.
				device.SetFrameBuffer(device.Screen);
				s_pCurrentRenderTarget = null;
			}
		}
		
		public override void PreDeviceReset()
		{
		}
		
		public override void PostDeviceReset()
		{
			if (m_bRenderTarget)
			{
				// Only render targets rebuild here; file and default textures keep their existing
				// objects.
				InitRenderTarget();
			}
		}
	
		private CTexture(EAssetGroup eGroup, string szName, bool bMipMaps = true)
			: base(eGroup, szName)
		{		
			// Registration happens before loading. A failed load is only logged, leaving a
			// registered 16x16 asset with no texture that Bind skips.
			CAssetManager.AddAsset(this);
			
			m_iWidth = 16;
			m_iHeight = 16;
			m_PSMTexture = null;
			m_bRenderTarget = false;
			
			try
			{
				m_PSMTexture = new Sce.PlayStation.Core.Graphics.Texture2D("Application\\Content\\" + szName, false);
				m_iNumMipLevels = m_PSMTexture.LevelCount;
			}
			catch(System.Exception argh)
			{
				System.Console.WriteLine(argh.Message);
			}
			
			if (m_PSMTexture!=null)
			{
				m_iWidth  = m_PSMTexture.Width;
				m_iHeight = m_PSMTexture.Height;
			}
		}
		
		private CTexture(EAssetGroup eGroup, string szName, int iWidth, int iHeight, int iScreenSizeFraction = -1)
			: base(eGroup, szName)
		{		
			CAssetManager.AddAsset(this);
			
			m_bRenderTarget	= true;
			m_iWidth		= iWidth;
			m_iHeight		= iHeight;
			m_PSMTexture	= null;
			m_iScreenSizeFraction	= iScreenSizeFraction;
			
			InitRenderTarget();
		}
		
		private CTexture(EAssetGroup eGroup)
			: base(eGroup, "[default_texture]")
		{		
			CAssetManager.AddAsset(this);
			
			m_bRenderTarget	= false;
			m_iWidth		= 1;
			m_iHeight		= 1;
			m_iNumMipLevels	= 1;
			m_PSMTexture    = null;
			
			// make the default 'white' texture
			var format  = Sce.PlayStation.Core.Graphics.PixelFormat.Rgba;
			var device  = CRender.GetDevice();
	        m_PSMTexture	= new Sce.PlayStation.Core.Graphics.Texture2D(m_iWidth, m_iHeight, false, format);
			
			if (m_PSMTexture!=null)
			{
				var pixels = new uint[m_iWidth*m_iHeight];
				for (int i=0;i<m_iWidth*m_iHeight;++i)
				{
					// Every channel is 0xff, giving opaque white in Rgba.
					pixels[i] = 0xffffffff;
				}
				m_PSMTexture.SetPixels(0, pixels);
			}
		}
		
		public void InitRenderTarget()
		{
			var device  = CRender.GetDevice();
			
			// A positive fraction overrides the stored size. For example, a 960x544 screen with
			// fraction 4 gives 240x136, and each side is floored at 8.
			if (m_iScreenSizeFraction>0)
			{
				m_iWidth  = device.Screen.Width / m_iScreenSizeFraction;
				m_iHeight = device.Screen.Height / m_iScreenSizeFraction;
				if (m_iWidth<8)
					m_iWidth = 8;
				if (m_iHeight<8)
					m_iHeight = 8;
			}
			
			m_PSMFrameBuffer = new Sce.PlayStation.Core.Graphics.FrameBuffer();
			m_PSMTexture = new Sce.PlayStation.Core.Graphics.Texture2D(m_iWidth, m_iHeight, false, Sce.PlayStation.Core.Graphics.PixelFormat.Rgba, Sce.PlayStation.Core.Graphics.PixelBufferOption.Renderable);
			m_PSMDepthBuffer = new DepthBuffer(m_iWidth, m_iHeight, Sce.PlayStation.Core.Graphics.PixelFormat.Depth16);

			m_PSMFrameBuffer.SetColorTarget(m_PSMTexture, 0);
			m_PSMFrameBuffer.SetDepthTarget(m_PSMDepthBuffer);
		}
		
		public static CTexture GetCurrentRenderTarget()
		{
			return s_pCurrentRenderTarget;
		}
		
		public int GetWidth()
		{
			return m_iWidth;
		}
		
		public int GetHeight()
		{
			return m_iHeight;
		}
		
		public bool IsMipMapped()
		{
			// Render targets never set the level count, so it stays 0 and they report false.
			return m_iNumMipLevels>1;
		}
		
		public bool IsRenderTarget()
		{
			return m_bRenderTarget;
		}
	}

}
