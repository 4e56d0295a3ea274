// Stands in for the PlayStation Mobile SDK: maths types and the host's file and dialog basics.
using System;
using System.IO;

namespace Sce.PlayStation.Core
{
	public struct Vector2
	{
		public float X, Y;
		public static readonly Vector2 Zero = new Vector2(0, 0);
		public Vector2(float x, float y) { X = x; Y = y; }
	}

	public struct Vector3
	{
		public float X, Y, Z;
		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
	}

	public struct Vector4
	{
		public float X, Y, Z, W;
		public static readonly Vector4 Zero = new Vector4 { };
		public static readonly Vector4 One = new Vector4 { X = 1, Y = 1, Z = 1, W = 1 };
	}

	public struct Matrix4
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;
		public static readonly Matrix4 Identity = new Matrix4 { M11 = 1, M22 = 1, M33 = 1, M44 = 1 };

		float[] Elements() { return new[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 }; }

		// Row-major product: element [r,c] is row r of a times column c of b.
		public static Matrix4 operator *(Matrix4 a, Matrix4 b)
		{
			float[] x = a.Elements(), y = b.Elements(), m = new float[16];
			for (int i = 0; i < 16; ++i)
			{
				for (int k = 0; k < 4; ++k)
				{
					m[i] += x[i / 4 * 4 + k] * y[k * 4 + i % 4];
				}
			}
			return new Matrix4 { M11 = m[0], M12 = m[1], M13 = m[2], M14 = m[3], M21 = m[4], M22 = m[5], M23 = m[6], M24 = m[7],
				M31 = m[8], M32 = m[9], M33 = m[10], M34 = m[11], M41 = m[12], M42 = m[13], M43 = m[14], M44 = m[15] };
		}
	}

	static class Host
	{
		// Opens an application file, relative to the working folder; the device takes either separator.
		public static byte[] Read(string path, int max)
		{
			path = path.Replace('\\', '/');
			if (!File.Exists(path)) throw new FileNotFoundException("File not found: " + path, path);
			using (FileStream f = File.OpenRead(path))
			{
				byte[] b = new byte[Math.Min(max, f.Length)];
				f.ReadExactly(b);
				return b;
			}
		}

		public static int BigEndian(byte[] b, int i) { return b.Length < i + 4 ? 0 : b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]; }
	}
}

namespace Sce.PlayStation.Core.Environment
{
	public enum CommonDialogState { None, Running, Finished }
	public enum CommonDialogResult { OK, Canceled }
}

// Imported by the code but unused; an empty namespace would not reach other assemblies, so it holds one hidden type.
namespace Sce.PlayStation.Core.Imaging
{
	static class Unused { }
}
