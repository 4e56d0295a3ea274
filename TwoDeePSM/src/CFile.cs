using System;
using System.IO;
using System.Linq;
using System.Reflection;

namespace TwoDeePSM
{
	/// <summary>
	/// A file under Application or Documents, relative to the working folder. Paths may use either
	/// separator.
	/// </summary>
	public class CFile
	{
		private FileStream m_Stream;

		/// <summary>
		/// Write modes create the folder and replace the file. Returns false if it cannot be opened.
		/// </summary>
		public bool Open(string szPath, EOpenMode eMode = EOpenMode.EFileRead)
		{
			szPath = szPath.Replace('\\', '/');
			bool bWrite = (eMode == EOpenMode.EFileWrite || eMode == EOpenMode.EFileWriteSaveData);
			try
			{
				if (bWrite)
				{
					Directory.CreateDirectory(Path.GetDirectoryName(szPath));
				}
				m_Stream = new FileStream(szPath, bWrite ? FileMode.Create : FileMode.Open, bWrite ? FileAccess.Write : FileAccess.Read);
			}
			catch (IOException)
			{
				return false;
			}
			return true;
		}

		public int Length()
		{
			return (int)m_Stream.Length;
		}

		public void Read(ref byte[] aBuffer, int iCount)
		{
			m_Stream.ReadExactly(aBuffer, 0, iCount);
		}

		public void Write(ref byte[] aBuffer, int iCount)
		{
			m_Stream.Write(aBuffer, 0, iCount);
		}

		public void Flush()
		{
			m_Stream.Flush();
		}

		public void Close()
		{
			m_Stream.Dispose();
			m_Stream = null;
		}

		/// <summary>
		/// The directory part with no trailing separator: "fonts" for "fonts\\a.fnt".
		/// </summary>
		public static void GetPath(ref string szOutDir, ref string szPath)
		{
			int i = szPath.LastIndexOfAny(new char[] { '\\', '/' });
			szOutDir = (i < 0) ? "" : szPath.Substring(0, i);
		}

		/// <summary>
		/// Writes the public instance fields in declaration order, with no header, so the first
		/// fields take the first bytes. Arrays lead with their length (-1 for null), and nested
		/// class instances with a present flag.
		/// </summary>
		public static byte[] ObjectToByteArray(object o)
		{
			MemoryStream ms = new MemoryStream();
			WriteFields(new BinaryWriter(ms), o);
			return ms.ToArray();
		}

		public static object ByteArrayToObject(byte[] aBytes, Type t)
		{
			object o = Activator.CreateInstance(t);
			ReadFields(new BinaryReader(new MemoryStream(aBytes)), o);
			return o;
		}

		private static FieldInfo[] GetFields(Type t)
		{
			return t.GetFields(BindingFlags.Public | BindingFlags.Instance).OrderBy(f => f.MetadataToken).ToArray();
		}

		private static void WriteFields(BinaryWriter w, object o)
		{
			foreach (FieldInfo f in GetFields(o.GetType()))
			{
				WriteValue(w, f.GetValue(o), f.FieldType);
			}
		}

		private static void ReadFields(BinaryReader r, object o)
		{
			foreach (FieldInfo f in GetFields(o.GetType()))
			{
				f.SetValue(o, ReadValue(r, f.FieldType));
			}
		}

		// Enums go as their underlying type, which GetTypeCode reports.
		private static void WriteValue(BinaryWriter w, object v, Type t)
		{
			switch (Type.GetTypeCode(t))
			{
				case TypeCode.Boolean: w.Write((bool)v); return;
				case TypeCode.Int32: w.Write(Convert.ToInt32(v)); return;
				case TypeCode.UInt32: w.Write(Convert.ToUInt32(v)); return;
				case TypeCode.Single: w.Write((float)v); return;
				case TypeCode.Object: break;
				default: throw new NotSupportedException(t.Name);
			}
			if (t.IsArray)
			{
				Array a = (Array)v;
				w.Write(a == null ? -1 : a.Length);
				for (int i = 0; a != null && i < a.Length; i++)
				{
					WriteValue(w, a.GetValue(i), t.GetElementType());
				}
				return;
			}
			if (!t.IsValueType)
			{
				w.Write(v != null);
				if (v == null) return;
			}
			WriteFields(w, v);
		}

		private static object ReadValue(BinaryReader r, Type t)
		{
			object v = null;
			switch (Type.GetTypeCode(t))
			{
				case TypeCode.Boolean: return r.ReadBoolean();
				case TypeCode.Int32: v = r.ReadInt32(); break;
				case TypeCode.UInt32: v = r.ReadUInt32(); break;
				case TypeCode.Single: return r.ReadSingle();
				case TypeCode.Object: break;
				default: throw new NotSupportedException(t.Name);
			}
			if (v != null)
			{
				return t.IsEnum ? Enum.ToObject(t, v) : v;
			}
			if (t.IsArray)
			{
				int n = r.ReadInt32();
				if (n < 0) return null;
				Array a = Array.CreateInstance(t.GetElementType(), n);
				for (int i = 0; i < n; i++)
				{
					a.SetValue(ReadValue(r, t.GetElementType()), i);
				}
				return a;
			}
			if (!t.IsValueType && !r.ReadBoolean())
			{
				return null;
			}
			v = Activator.CreateInstance(t);
			ReadFields(r, v);
			return v;
		}

		/// <summary>
		/// Standard CRC-32 (reflected polynomial 0xEDB88320) over length bytes from offset.
		/// </summary>
		public static uint CRC32(ref byte[] b, int iOffset, int iLength)
		{
			uint c = 0xffffffff;
			for (int i = iOffset; i < iOffset + iLength; i++)
			{
				c ^= b[i];
				for (int k = 0; k < 8; k++)
				{
					c = (c >> 1) ^ (0xEDB88320 & (0 - (c & 1)));
				}
			}
			return ~c;
		}
	}
}
