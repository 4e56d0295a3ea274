/*
 * Checks the engine layer against small files written into fresh temp folders: a frame that draws
 * a rectangle and two-pass outlined text through the 2D render buffer, the buffer skipping a quad
 * that would overflow, scene import placing entities by their group offsets less the map origin,
 * and a save that round-trips through CFile with a CRC-32 over everything after its header. The
 * rendering test sets the engine up with CBase.Initialize, sets the 2D camera, and draws between
 * BeginFrame and EndFrame before reading the counters and vertices. It changes the working folder
 * and puts it back in finally, which is why the class joins the shared collection.
 */
using System;
using System.IO;
using Sce.PlayStation.Core.Graphics;
using TwoDeePSM;
using Xunit;

namespace MiraFen.Tests
{
	// Tests that change the working folder share this collection, so they never run side by side.
	[Collection("WorkingFolder")]
	public class EngineTests
	{
		public enum ETestKind { None = -1, A, B }
		public struct STestInner { public bool bFlag; public float fTime; }
		public class CTestItem { public int iScore; public bool bInSync; }
		/// <summary>
		/// Field order matters: the two uints lead, so the first 8 bytes form the header that the
		/// checksum skips. The rest covers a nested struct, struct and class arrays with a null
		/// slot, an enum value of -1 and a bool array.
		/// </summary>
		public class CTestSave
		{
			public uint uVersion;
			public uint uChecksum;
			public STestInner xInner;
			public int iLevel;
			public STestInner[] aInner = new STestInner[3];
			public CTestItem[] aItems = new CTestItem[2];
			public ETestKind[] aKinds = new ETestKind[2];
			public bool[] abFlags = new bool[5];
		}

		/// <summary>
		/// Each call gets a unique folder, so repeated runs never share files; every caller deletes
		/// it in finally.
		/// </summary>
		static string MakeTempDir()
		{
			string szDir = Path.Combine(Path.GetTempPath(), "enginetest_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(szDir);
			return szDir;
		}

		/// <summary>
		/// Parent folders are created first, so nested content paths can be written into an empty
		/// temp folder.
		/// </summary>
		static void WriteFile(string szPath, string szText)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(szPath));
			File.WriteAllText(szPath, szText);
		}

		[Fact]
		public void FrameDrawsQuadAndOutlinedTextThroughTheRenderBuffer()
		{
			string szOld = Directory.GetCurrentDirectory(), szDir = MakeTempDir();
			try
			{
				// The engine's relative Application/Content paths now resolve to the files written
				// below.
				Directory.SetCurrentDirectory(szDir);
				WriteFile("Application/Content/Localisations/strings_en-US.xml",
					"<XnaContent><Asset Type=\"LocalisationData\"><Strings><Item><Key>HELLO</Key><Value>Hi</Value></Item></Strings></Asset></XnaContent>");
				// Font height 20, comments among the chars and kernings: two 10-wide glyphs, 'A' advancing 12 with kerning A-B of -2.
				WriteFile("Application/Content/fonts/test.fnt",
					"<font><common lineHeight=\"20\"/><pages><page id=\"0\" file=\"test.png\"/></pages><chars count=\"3\"><!-- space -->" +
					"<char id=\"32\" x=\"0\" y=\"0\" width=\"0\" height=\"0\" xoffset=\"0\" yoffset=\"0\" xadvance=\"5\" page=\"0\"/>" +
					"<char id=\"65\" x=\"0\" y=\"0\" width=\"10\" height=\"20\" xoffset=\"1\" yoffset=\"0\" xadvance=\"12\" page=\"0\"/>" +
					"<char id=\"66\" x=\"16\" y=\"0\" width=\"10\" height=\"20\" xoffset=\"0\" yoffset=\"0\" xadvance=\"10\" page=\"0\"/>" +
					"</chars><kernings count=\"1\"><!-- A B --><kerning first=\"65\" second=\"66\" amount=\"-2\"/></kernings></font>");
				// Only the PNG header is read: a 32x32 page.
				byte[] aPng = new byte[24];
				// PNG keeps width and height as big-endian 32-bit values at offsets 16 and 20, so
				// setting the low bytes 19 and 23 gives 32x32.
				aPng[19] = 32;
				aPng[23] = 32;
				File.WriteAllBytes("Application/Content/fonts/test.png", aPng);

				CBase.Initialize(new GraphicsContext());
				Assert.Equal("Hi", CLocaliser.GetString("HELLO"));
				CFont pFont = CFont.LoadFont(EAssetGroup.Permanent, "fonts\\test.fnt", 0.0f);
				pFont.SetTwoPassOutlined(true);

				CRender.Set2DCamera();
				CBase.BeginFrame();
				CRenderBuffer rb = CRender.Get2DRenderBuffer();
				rb.DrawRect(rb.GetUntexturedMaterial(), 10, 10, 100, 50);
				SVector vCol = new SVector(1, 1, 1, 1);
				// Size 40 doubles the glyphs; the string is (12 - 2 + 10) * 2 = 40 wide.
				pFont.RenderString("AB", 100, 100, 40, (int)(ETextAlign.Centre | ETextAlign.Middle), ref vCol);
				CBase.EndFrame();

				// One quad, then the shadow and main passes of two glyphs, 6 vertices each.
				Assert.Equal(6 + 2 * 2 * 6, CRender.GetCounterValue(ERenderCount.Verts));
				// Three batches: the untextured quad, then the shadow and main text passes.
				Assert.Equal(3, CRender.GetCounterValue(ERenderCount.Batches));

				// The main pass starts at vertex 6 + 12: 'A' top-left at 100 - 20 + 1*2, 100 - 20.
				SVertex v = rb.GetVertexAtIndex(18);
				// Centre and middle alignment put the 40-wide, 40-high string's top-left at 100 -
				// 20 = 80 on both axes; 'A's xoffset of 1, doubled, moves X to 82.
				Assert.Equal(82.0f, v.position.X, 3);
				Assert.Equal(80.0f, v.position.Y, 3);
				Assert.Equal(1.0f, v.color.W, 3);
				// 'B' starts after 'A's kerned advance (12 - 2) * 2, and its U is 16 / 32.
				v = rb.GetVertexAtIndex(24);
				// 80 + (12 - 2) * 2 = 100, since 'B' has no xoffset; its U is 16 / 32 = 0.5.
				Assert.Equal(100.0f, v.position.X, 3);
				Assert.Equal(0.5f, v.tex.X, 3);
				// The shadow pass is black and drawn first.
				Assert.Equal(0.0f, rb.GetVertexAtIndex(6).color.X, 3);
			}
			finally
			{
				Directory.SetCurrentDirectory(szOld);
				Directory.Delete(szDir, true);
			}
		}

		[Fact]
		public void QuadThatWouldRunPastTheBufferEndIsSkipped()
		{
			CAssetManager.Initialize();
			CRender.Initialize(new GraphicsContext());
			// Room for one quad of six vertices and five more, so a second quad must not start.
			CRenderBuffer rb = new CRenderBuffer(11, 4, 0.0f, 100.0f, 2);
			rb.BeginScene();
			rb.DrawRect(rb.GetUntexturedMaterial(), 0, 0, 10, 10);
			rb.DrawRect(rb.GetUntexturedMaterial(), 20, 0, 10, 10);
			rb.EndScene();
			// m_iNumVerts is read by reflection, as it has no getter here.
			Assert.Equal(6, (int)GameDriver.Get(rb, "m_iNumVerts"));
		}

		[Fact]
		public void SceneKeepsTheEntitiesOfEveryGroupAtTheirOffsets()
		{
			string szDir = MakeTempDir();
			try
			{
				// Groups at X 100 and X 200, each with one entity at X 10; the map origin is 1 tile (64).
				string szGroup = "<Node Type=\"Node\"><XForm X=\"{0}\" Y=\"0\"/><EntityInstances Count=\"1\">" +
					"<EntityInstance Type=\"{1}\"><XForm X=\"41200000\" Y=\"0\"/></EntityInstance></EntityInstances></Node>";
				WriteFile(szDir + "/test.2ds", "<Scene><Nodes><Node Type=\"Root\">" +
					string.Format(szGroup, "42C80000", "SpawnPoint") + string.Format(szGroup, "43480000", "PickupAcorn") +
					"<Node Type=\"TileMap\" MapWidth=\"1\" MapHeight=\"1\" MapOriginX=\"1\"><Map Row=\"01\"/></Node></Node></Nodes></Scene>");

				SceneData scene = SceneData.Import(szDir + "/test.2ds");
				Assert.Equal(new[] { "SpawnPoint", "PickupAcorn" }, Array.ConvertAll(scene.levelEntities, e => e.Type));
				// 100 + 10 - 64 = 46; the second entity gives 200 + 10 - 64 = 146.
				Assert.Equal(110.0f - 64.0f, scene.levelEntities[0].Position.X);
				Assert.Equal(210.0f - 64.0f, scene.levelEntities[1].Position.X);
			}
			finally
			{
				Directory.Delete(szDir, true);
			}
		}

		[Fact]
		public void SaveRoundTripsThroughCFileWithItsChecksum()
		{
			string szDir = MakeTempDir();
			try
			{
				byte[] aCheck = System.Text.Encoding.ASCII.GetBytes("123456789");
				// 0xCBF43926 is the standard CRC-32 check value for the ASCII digits 1 to 9, which
				// pins down the algorithm before it guards the save.
				Assert.Equal(0xCBF43926u, CFile.CRC32(ref aCheck, 0, aCheck.Length));

				CTestSave save = new CTestSave { uVersion = 3, iLevel = 7 };
				save.xInner = new STestInner { bFlag = true, fTime = 1.5f };
				save.aInner[2].fTime = 42.25f;
				save.aItems[1] = new CTestItem { iScore = 1234, bInSync = true };
				save.aKinds[0] = ETestKind.None;
				save.aKinds[1] = ETestKind.B;
				save.abFlags[4] = true;

				// The first serialisation has uChecksum at 0. Because the CRC starts at byte 8,
				// past both header fields, writing the result and serialising again leaves the
				// covered bytes unchanged.
				byte[] aBytes = CFile.ObjectToByteArray(save);
				save.uChecksum = CFile.CRC32(ref aBytes, 8, aBytes.Length - 8);
				aBytes = CFile.ObjectToByteArray(save);

				string szPath = szDir + "/Documents\\save.dat";
				CFile file = new CFile();
				Assert.True(file.Open(szPath, EOpenMode.EFileWriteSaveData));
				file.Write(ref aBytes, aBytes.Length);
				file.Close();

				file = new CFile();
				Assert.True(file.Open(szPath, EOpenMode.EFileReadSaveData));
				// The buffer is sized to the whole file, so one Read takes all of it.
				byte[] aRead = new byte[file.Length()];
				file.Read(ref aRead, aRead.Length);
				file.Flush();
				file.Close();

				CTestSave load = (CTestSave)CFile.ByteArrayToObject(aRead, typeof(CTestSave));
				// The header is the first 8 bytes, so the checksum never covers itself.
				Assert.Equal(3u, BitConverter.ToUInt32(aRead, 0));
				Assert.Equal(load.uChecksum, CFile.CRC32(ref aRead, 8, aRead.Length - 8));
				Assert.Equal(save.uChecksum, load.uChecksum);
				Assert.Equal(7, load.iLevel);
				Assert.True(load.xInner.bFlag);
				Assert.Equal(1.5f, load.xInner.fTime);
				Assert.Equal(42.25f, load.aInner[2].fTime);
				// aItems[0] was never assigned and comes back null.
				Assert.Null(load.aItems[0]);
				Assert.Equal(1234, load.aItems[1].iScore);
				Assert.True(load.aItems[1].bInSync);
				Assert.Equal(new[] { ETestKind.None, ETestKind.B }, load.aKinds);
				Assert.Equal(save.abFlags, load.abFlags);

				// Flipping one bit in the covered range must change a CRC-32, since it detects
				// every single-bit error.
				aRead[aRead.Length - 1] ^= 1;
				Assert.NotEqual(load.uChecksum, CFile.CRC32(ref aRead, 8, aRead.Length - 8));
				// Opening a file that doesn't exist, with no mode given, returns false.
				Assert.False(new CFile().Open(szDir + "/Documents\\missing.dat"));
			}
			finally
			{
				Directory.Delete(szDir, true);
			}
		}
	}
}
