// Stands in for the PlayStation Mobile SDK renderer: it keeps state and checks draws, but nothing is drawn.
using System;

namespace Sce.PlayStation.Core.Graphics
{
	public enum PixelFormat { Rgba, Depth16 }
	public enum PixelBufferOption { Renderable }
	public enum VertexFormat { Float2, Float3, Float4 }
	public enum DrawMode { Lines, Triangles, TriangleStrip }
	public enum EnableMode { Blend, ScissorTest, StencilTest }
	public enum BlendFuncMode { Add }
	public enum BlendFuncFactor { Zero, One, SrcAlpha, OneMinusSrcAlpha, DstColor }
	public enum StencilFuncMode { Always, Equal }
	public enum StencilOpMode { Keep, Replace }
	public enum ColorMask { Rgba, None }
	public enum CullFaceMode { Back }
	public enum CullFaceDirection { Ccw }
	public enum ClearMask { All }
	public enum TextureWrapMode { Repeat, ClampToEdge }

	public class GraphicsContext
	{
		/// <summary>
		/// The screen is always 960 by 544 here; the SDK reports the display's own size.
		/// </summary>
		FrameBuffer m_screen = new FrameBuffer(960, 544), m_frameBuffer;
		VertexBuffer m_vertexBuffer;
		ShaderProgram m_shader;
		Texture2D[] m_textures = new Texture2D[8];
		ColorMask m_colorMask;
		int m_enabled;
		double m_nextFrameMs;
		static readonly System.Diagnostics.Stopwatch s_clock = System.Diagnostics.Stopwatch.StartNew();

		public FrameBuffer Screen { get { return m_screen; } }

		// The display shows 60 frames a second: a swap waits for the next one, as the device's vsync does.
		public void SwapBuffers()
		{
			double now = s_clock.Elapsed.TotalMilliseconds;
			m_nextFrameMs = Math.Max(m_nextFrameMs + 1000.0 / 60, now);
			System.Threading.Thread.Sleep((int)Math.Ceiling(m_nextFrameMs - now));
		}
		public void SetClearColor(float r, float g, float b, float a) { }
		public void SetClearStencil(int s) { }
		public void Clear() { }
		public void Clear(ClearMask mask) { }
		public void SetFrameBuffer(FrameBuffer buffer) { m_frameBuffer = buffer; }
		public void SetVertexBuffer(int index, VertexBuffer buffer) { m_vertexBuffer = buffer; }
		public void SetShaderProgram(ShaderProgram program) { m_shader = program; }
		public void SetTexture(int index, Texture2D texture) { m_textures[index] = texture; }
		public void DrawArrays(DrawMode mode, int first, int count) { DrawArrays(mode, first, count, 1); }

		public void DrawArrays(DrawMode mode, int first, int count, int repeat)
		{
			if (m_shader == null || m_vertexBuffer == null) throw new InvalidOperationException("DrawArrays needs a shader program and a vertex buffer");
			if (first < 0 || count < 0 || repeat < 0 || first + count * repeat > m_vertexBuffer.VertexCount) throw new InvalidOperationException("DrawArrays reads past the vertex buffer");
		}

		public void Enable(EnableMode mode) { m_enabled |= 1 << (int)mode; }
		public void Disable(EnableMode mode) { m_enabled &= ~(1 << (int)mode); }
		public void SetBlendFunc(BlendFuncMode mode, BlendFuncFactor src, BlendFuncFactor dst) { }
		public void SetStencilFunc(StencilFuncMode mode, int reference, int readMask, int writeMask) { }
		public void SetStencilOp(StencilOpMode fail, StencilOpMode depthFail, StencilOpMode pass) { }
		public void SetColorMask(ColorMask mask) { m_colorMask = mask; }
		public void SetCullFace(CullFaceMode mode, CullFaceDirection direction) { }
		public void SetScissor(int x, int y, int w, int h) { }
	}

	public class FrameBuffer
	{
		int m_width, m_height;

		public FrameBuffer() { }
		internal FrameBuffer(int w, int h) { m_width = w; m_height = h; }

		public int Width { get { return m_width; } }
		public int Height { get { return m_height; } }

		public void SetColorTarget(Texture2D texture, int level) { m_width = texture.Width; m_height = texture.Height; }
		public void SetDepthTarget(DepthBuffer buffer) { }
		public void Dispose() { }
	}

	public class DepthBuffer
	{
		public DepthBuffer(int w, int h, PixelFormat format) { }
		public void Dispose() { }
	}

	public class Texture2D
	{
		int m_width, m_height;

		// The size is read from the PNG header: IHDR width and height, big-endian at bytes 16 and 20.
		public Texture2D(string file, bool mipmap)
		{
			byte[] b = Sce.PlayStation.Core.Host.Read(file, 24);
			// A file under 24 bytes gives a height of 0 here, and one under 20 bytes a width of 0,
			// where the SDK would fail to load it.
			m_width = Sce.PlayStation.Core.Host.BigEndian(b, 16);
			m_height = Sce.PlayStation.Core.Host.BigEndian(b, 20);
		}

		public Texture2D(int w, int h, bool mipmap, PixelFormat format) { m_width = w; m_height = h; }
		public Texture2D(int w, int h, bool mipmap, PixelFormat format, PixelBufferOption option) : this(w, h, mipmap, format) { }

		public int Width { get { return m_width; } }
		public int Height { get { return m_height; } }
		/// <summary>
		/// This is always 1 here, even when mipmaps are asked for; the SDK texture then holds the
		/// whole chain of levels.
		/// </summary>
		public int LevelCount { get { return 1; } }

		/// <summary>
		/// The pixels are dropped here; the SDK uploads them to the texture.
		/// </summary>
		public void SetPixels(int level, Array pixels) { }
		public void SetWrap(TextureWrapMode s, TextureWrapMode t) { }
		public void Dispose() { }
	}

	public class VertexBuffer
	{
		internal int VertexCount;

		public VertexBuffer(int vertexCount, params VertexFormat[] formats) { VertexCount = vertexCount; }

		public void SetVertices(int stream, Array vertices, int offset, int stride) { }
		public void SetVertices(int stream, Array vertices, VertexFormat format, Sce.PlayStation.Core.Vector4 trans, Sce.PlayStation.Core.Vector4 scale, int offset, int stride, int to, int from, int count) { }
		public void Dispose() { }
	}

	public class ShaderProgram
	{
		byte[] m_code;
		string[] m_names = new string[8];
		Sce.PlayStation.Core.Matrix4[] m_values = new Sce.PlayStation.Core.Matrix4[8];

		public ShaderProgram(byte[] code) { m_code = code; }

		public void SetUniformBinding(int index, string name) { m_names[index] = name; }
		public void SetUniformValue(int index, ref Sce.PlayStation.Core.Matrix4 value) { m_values[index] = value; }
	}
}
