using System;
using System.Linq;

namespace MiraFen
{
	using Sce.PlayStation.Core;
    using Sce.PlayStation.Core.Graphics;
    using Sce.PlayStation.Core.Input;

    using TwoDeePSM;

	/// <summary>
	/// Grid of tiles, each 64 world units wide and 48 high, split into 8x8-tile chunks that each
	/// own one contiguous range of a single shared vertex buffer.
	/// </summary>
	public class CTileMap	// a grid of tiles
	{
        protected const int NumTiles = 24;     //how many tiles we have

		protected const int ChunkWidth = 8;				// width of a chunk (in attributes)
		protected const int ChunkHeight = 8;			// height of a chunk (in attributes

		protected CLevel m_Level;
		protected SceneData m_SceneData;				// data from the PSMPack file that holds the level info

		protected int m_iWidth;							// tileMap width
		protected int m_iHeight;						// tileMap height
		protected byte[] m_MapData;						// raw tile map data

		protected int m_iWidthInChunks;					// map width in chunks
		protected int m_iHeightInChunks;				// map height in chunks
		protected CTileMapChunk[] m_aChunks;			// chunk grid data

		protected CTileDef[] m_TileDefs;		// definitions for each type of tile

		protected SVector2D m_vExtentsMin;				// map extents
		protected SVector2D m_vExtentsMax;				// map extents

		protected VertexBuffer m_VertexBuffer;			// mesh data for the whole level
		protected int m_iTempVertexDataSize;			// used to grab enough "temporary" data for each chunk to process.
		protected int m_iTempIndexDataSize;

		// these "temporary" buffers are used to store the data for 1 chunk as we process it.
		// once processed, the raw data is copies into the large VertexBuffer.
		protected ushort[] m_TempIndices;
		protected SVertex[] m_TempVertices;

		protected CMaterial m_MtlBorder;
		protected CMaterial m_MtlOpaqueTiles;
		protected CMaterial m_MtlAlphaTiles;

		// Debug
		protected int m_iNumVertices = 0;

		public int GetNumVerts()
		{
			return m_iNumVertices;
		}

		public CTileMap( CLevel parent )
		{
			m_Level = parent;
			SceneData sceneData = m_Level.GetSceneData();
			m_iWidth = sceneData.tileMapWidth;
			m_iHeight = sceneData.tileMapHeight;
			m_MapData = sceneData.tileMap;

			// build all the tile definitions
			InitTileDefs();

			// map boundaries
			m_vExtentsMin.fX = m_vExtentsMin.fY = 0.0f;
			// Extents are in world units, so a 10x5-tile map spans 640 x 240.
			m_vExtentsMax.fX = (float)(m_iWidth * 64);
			m_vExtentsMax.fY = (float)(m_iHeight * 48);

			// load textures
			CGameData gamedata = CGame.GetInstance().GetGameData();
			String style = gamedata.GetStyleName( gamedata.GetLevelStyle( gamedata.GetCurrentLevel() ) );

			// border tile texture and material
			m_MtlBorder = new CMaterial();
			m_MtlBorder.m_Texture = CTexture.LoadTexture( EAssetGroup.Level, "levels/" + style + "/bgpattern.png", true );
			m_MtlBorder.m_eBlendMode = EBlendMode.Off;
			m_MtlBorder.m_bUWrap = m_MtlBorder.m_bVWrap = true;

			// opaque tile texture and material
			m_MtlOpaqueTiles = new CMaterial();
			m_MtlOpaqueTiles.m_Texture = CTexture.LoadTexture( EAssetGroup.Level, "levels/" + style + "/tileset.png", true );
			m_MtlOpaqueTiles.m_eBlendMode = EBlendMode.Off;
			m_MtlOpaqueTiles.m_bUWrap = m_MtlOpaqueTiles.m_bVWrap = false;
			
			// alpha tile texture and material
			m_MtlAlphaTiles = m_MtlOpaqueTiles.Clone();	// this guarantees identical texture settings
			m_MtlAlphaTiles.m_eBlendMode = EBlendMode.Standard;
		}

		/// <summary>
		/// Must run after the constructor has loaded the map data. It allocates the vertex buffer
		/// and the shared temporary arrays that rendering and tile edits depend on.
		/// </summary>
		public void BuildChunks()
		{
			// create all the chunks
			m_iWidthInChunks = (m_iWidth + ChunkWidth - 1) / ChunkWidth;
			m_iHeightInChunks = (m_iHeight + ChunkHeight - 1) / ChunkHeight;

			int iNumChunks = m_iWidthInChunks * m_iHeightInChunks;

			// do 3 passes.
			// first pass: create the chunks
			// second pass: calculate the size of the vertex buffer we'll need to store the data for this whole level
			// third pass: build  the actual mesh data and copy it into the video memory
			int iFirstVertex = 0;
			int iFirstIndex = 0;
			m_iTempVertexDataSize = 0;
			m_iTempIndexDataSize = 0;
			m_aChunks = new CTileMapChunk[iNumChunks];
			// The passes must stay in order. Pass 1 gives each chunk its vertex offset and sizes
			// the buffers, the buffers are created between passes 1 and 2, and pass 2 writes into
			// them.
			for ( int iPass = 0; iPass < 3; iPass++ )
			{
				for ( int iY = 0; iY < m_iHeightInChunks; iY++ )
				{
					for ( int iX = 0; iX < m_iWidthInChunks; iX++ )
					{
						switch ( iPass )
						{
							case 0:
							{
								// create the chunk
								m_aChunks[ iX + iY * m_iWidthInChunks ] = new CTileMapChunk( this,
																							 iX * ChunkWidth,
																							 iY * ChunkHeight,
																							 ChunkWidth,
																							 ChunkHeight );
								break;
							}
							case 1:
							{
								// get the maximum number of verts / indices we will need for this chunk
								int iMaxVerts = 0;
								int iMaxIndices = 0;
								// Counts are added onto the zeroed locals, and the running totals
								// become this chunk's first vertex and index.
								m_aChunks[ iX + iY * m_iWidthInChunks ].GetMaxBufferSize( iFirstVertex, iFirstIndex, ref iMaxVerts, ref iMaxIndices );

								// the next chunk will start at the next empty vertex
								iFirstVertex += iMaxVerts;
								iFirstIndex += iMaxIndices;

								// keep track of the max number of verts we will need
								m_iTempVertexDataSize = CMath.Max( iMaxVerts, m_iTempVertexDataSize );
								m_iTempIndexDataSize = CMath.Max( iMaxIndices, m_iTempIndexDataSize );

								// if there are no verts in this chunk, we can get rid of it.
								if ( iMaxVerts == 0 )
								{
									m_aChunks[ iX + iY * m_iWidthInChunks ] = null;
								}
								break;
							}
							case 2:
							{
								CTileMapChunk chunk = m_aChunks[ iX + iY * m_iWidthInChunks ];
								if ( chunk != null )
								{
									// Geometry is built into the shared temporary array starting
									// at index 0, so it must be copied out before the next chunk
									// is built over it.
									chunk.UpdateGeometry();

									// debug
									m_iNumVertices = chunk.NumVertices();

									if ( chunk.NumVertices() > 0 )
									{
										// copy data directly into video memory
										int iStrideInBytes = 36;
										m_VertexBuffer.SetVertices( 0, m_TempVertices, VertexFormat.Float3,	Vector4.Zero, Vector4.One, 0,  iStrideInBytes, chunk.FirstVertex(), 0, chunk.NumVertices() );
										m_VertexBuffer.SetVertices( 1, m_TempVertices, VertexFormat.Float2,	Vector4.Zero, Vector4.One, 12, iStrideInBytes, chunk.FirstVertex(), 0, chunk.NumVertices() );
										m_VertexBuffer.SetVertices( 2, m_TempVertices, VertexFormat.Float4,	Vector4.Zero, Vector4.One, 20, iStrideInBytes, chunk.FirstVertex(), 0, chunk.NumVertices() );
									}

									chunk.MarkAsDirty( false );
								}
								break;
							}
						}
					}
				}
				switch ( iPass )
				{
					case 1:
					{
						// create the entire mesh memory
						GraphicsContext gc = CRender.GetDevice();
						VertexFormat[] format = new VertexFormat[3];
						format[0] = VertexFormat.Float3;
						format[1] = VertexFormat.Float2;
						format[2] = VertexFormat.Float4;
						// Sized from the sum of every chunk's upper-bound count, so a rebuilt
						// chunk always fits inside its own range.
						m_VertexBuffer = new VertexBuffer( iFirstVertex, format );

						// these temporary buffers are stored here to avoid constantly re-creation them
						// each time rendering is called
						m_TempVertices = new SVertex[ m_iTempVertexDataSize ];
						m_TempIndices = new ushort[ m_iTempIndexDataSize ];
					}
					break;
				}
				
			}
		}

		public void Dispose()
		{
			m_VertexBuffer.Dispose();

			m_SceneData = null;
			m_Level = null;
		}

		/// <summary>
		/// Rebuilds and draws only the chunks overlapping the visible 2D area. Dirty chunks off
		/// screen stay dirty until they come into view.
		/// </summary>
		public void Render()
		{
			// find chunks that are currently visible on-screen
			SVector2D twoDeeMin = CRender.GetTwoDeeMin();
			SVector2D twoDeeMax = CRender.GetTwoDeeMax();

			// One chunk covers 512 x 384 world units, so a view starting at x = 600 begins in
			// chunk column 1.
			int iMinX = (int)( twoDeeMin.fX / (ChunkWidth * 64) );
			int iMaxX = (int)( twoDeeMax.fX / (ChunkWidth * 64) );
			int iMinY = (int)( twoDeeMin.fY / (ChunkHeight * 48) );
			int iMaxY = (int)( twoDeeMax.fY / (ChunkHeight * 48) );

			// make sure the chunk coords do not go out-of-range
			iMinX = CMath.Clamp( iMinX, 0, m_iWidthInChunks - 1 );
			iMaxX = CMath.Clamp( iMaxX, 0, m_iWidthInChunks - 1 );
			iMinY = CMath.Clamp( iMinY, 0, m_iHeightInChunks - 1 );
			iMaxY = CMath.Clamp( iMaxY, 0, m_iHeightInChunks - 1 );

			// update the video memory data for the chunks that are visible on-screen
			for ( int iY = iMinY; iY <= iMaxY; iY++ )
			{
				for ( int iX = iMinX; iX <= iMaxX; iX++ )
				{
					CTileMapChunk chunk = m_aChunks[ iX + iY * m_iWidthInChunks ];
					if ( chunk != null )
					{
						if ( chunk.IsDirty() )
						{
							// Same rebuild and copy sequence as in BuildChunks. The temporary
							// array is shared, so each chunk is copied before the next one is
							// built.
							chunk.UpdateGeometry();

							if ( chunk.NumVertices() > 0 )
							{
								int iStrideInBytes = 36;
								m_VertexBuffer.SetVertices( 0, m_TempVertices, VertexFormat.Float3,	Vector4.Zero, Vector4.One, 0,  iStrideInBytes, chunk.FirstVertex(), 0, chunk.NumVertices() );
								m_VertexBuffer.SetVertices( 1, m_TempVertices, VertexFormat.Float2,	Vector4.Zero, Vector4.One, 12, iStrideInBytes, chunk.FirstVertex(), 0, chunk.NumVertices() );
								m_VertexBuffer.SetVertices( 2, m_TempVertices, VertexFormat.Float4,	Vector4.Zero, Vector4.One, 20, iStrideInBytes, chunk.FirstVertex(), 0, chunk.NumVertices() );
							}

							chunk.MarkAsDirty( false );
						}
					}
				}
			}

			// set graphics context up
			GraphicsContext gc = CRender.GetDevice();

			gc.SetVertexBuffer( 0, m_VertexBuffer );

			// draw the background tiles
			m_MtlBorder.Set( 0 );
			gc.SetShaderProgram( CRender.s_SimpleShader );
			for ( int iY = iMinY; iY <= iMaxY; iY++ )
			{
				for ( int iX = iMinX; iX <= iMaxX; iX++ )
				{
					CTileMapChunk chunk = m_aChunks[ iX + iY * m_iWidthInChunks ];
					if ( chunk != null )
					{
						int iNumVerts = chunk.NumBorderVertices();
						if ( iNumVerts > 0 )
						{
							// Border and opaque geometry are plain triangle lists of 6 vertices
							// per rectangle, drawn without indices.
							int iCount = iNumVerts / 3;
							try 
							{
								gc.DrawArrays( DrawMode.Triangles, chunk.FirstVertex(), 3, iCount );
							}
							catch ( Exception e )
							{
								Console.WriteLine("border" + e.Message );
							}
								
						}
					}
				}
			}

			// draw the opaque tiles
			m_MtlOpaqueTiles.Set( 0 );
			for ( int iY = iMinY; iY <= iMaxY; iY++ )
			{
				for ( int iX = iMinX; iX <= iMaxX; iX++ )
				{
					CTileMapChunk chunk = m_aChunks[ iX + iY * m_iWidthInChunks ];
					if ( chunk != null )
					{
						// select vertices
						int iFirstVertex = chunk.FirstVertex() + chunk.NumBorderVertices();
						int iNumVerts = chunk.NumOpaqueVertices();
						int iCount = iNumVerts / 3;
						if ( iNumVerts > 0 )
						{
							try 
							{
								gc.DrawArrays( DrawMode.Triangles, iFirstVertex, 3, iCount );
							}
							catch ( Exception e )
							{
								Console.WriteLine("opaque" + e.Message );
							}

						}
					}
				}
			}

			// draw the blended tiles
			m_MtlAlphaTiles.Set( 0 );
			for ( int iY = iMinY; iY <= iMaxY; iY++ )
			{
				for ( int iX = iMinX; iX <= iMaxX; iX++ )
				{
					CTileMapChunk chunk = m_aChunks[ iX + iY * m_iWidthInChunks ];
					if ( chunk != null )
					{
						// select vertices
						int iFirstVertex = chunk.FirstVertex() + chunk.FirstAlphaVertex();
						int iNumVerts = chunk.NumAlphaVertices();
						if ( iNumVerts > 0 )
						{
							try 
							{
								// All alpha pieces of a chunk are drawn as one triangle strip. The
								// repeated vertices at each piece's ends produce zero-area
								// triangles that keep neighbouring tiles from joining.
								gc.DrawArrays( DrawMode.TriangleStrip, iFirstVertex, iNumVerts );
							}
							catch ( Exception e )
							{
								Console.WriteLine("alpha:" + e.Message );
							}
						}
					}
				}
			}

			gc.SetVertexBuffer( 0, null );
		}

		public void InitTileDefs()
		{
			m_TileDefs = new CTileDef[NumTiles];

            // Branch order matters: ids above 19 are matched before the gem range, and any id not
            // matched falls into the last branch as a visible, collidable tile.
            for ( int iTile = 0; iTile < NumTiles; iTile++ )
			{
				// blank tile
				if ( iTile == 0 )
				{
					m_TileDefs[ iTile ] = new CTileDef(
						iTile, 
						false, // not collidable
						false, // not visible
						false, 
						24.0f, 
						48.0f 	);
				}
				// collidable tile
				else if ( iTile == 1 )
				{
					m_TileDefs[ iTile ] = new CTileDef(
						iTile, 
						true, // is collidable
						true, // is visible
						false, 
						24.0f, 
						48.0f );
				}
				// Invisible tiles that are only used to trigger something
				else if ( iTile > 19 )
				{
					m_TileDefs[ iTile ] = new CTileDef(
						iTile, 
						false, // not collidable
						false, // not visible
						false, 
						24.0f, 
						48.0f );
				}
				else if (iTile == 18)
				{
					//media gate
					m_TileDefs[iTile] = new CTileDef(
						iTile, 
						true,	// collidable
						false,
						false, 
						24.0f, 
						48.0f,
						true);	// full tile
				}
				else if ( iTile == 4 )
				{
					//zooper gate
					m_TileDefs[ iTile ] = new CTileDef(
						iTile, 
						false, // not collidable
						true, // is visible
						true,	//one way
						24.0f, 
						48.0f );
				}
				//gems
				else if ( iTile >= 12 && iTile < 18 )
				{
					// Gems (12 to 17) are the only full-alpha tiles, so they are drawn only in the
					// blended pass and never in the opaque pass.
					m_TileDefs[ iTile ] = new CTileDef(										
						iTile, 
						true, // is collidable
						true, // is visible
						true, // full alpha
						10.5f, 
						21.0f,
						true );	// full tile
				}
				else
				{
					// all other tiles
					m_TileDefs[ iTile ] = new CTileDef( 
						iTile, 
						true, 
						true, 
						false, 
						24.0f, 
						48.0f );
				}
			}
		}

		public int			GetTile( int iTX, int iTY ) 
		{
			// Coordinates outside the map read as tile 0 (blank), which also makes a row's right
			// edge act as the end of a run for neighbour checks.
			if ( iTX < 0 || iTY < 0 ) return 0;
			if ( iTX >= m_iWidth || iTY >= m_iHeight ) return 0;

            return m_MapData[iTY * m_iWidth + iTX];
        }

        /// <summary>
        /// Only chunks that survived BuildChunks are rebuilt. The rebuild is deferred until that
        /// chunk is next visible in Render.
        /// </summary>
        public void SetTile(int iTX, int iTY, int iTile, bool bMarkMeshAsDirty = true)
        {
			// out-of-range tiles are ignored
			if ( iTX < 0 || iTY < 0 )
			{
				return;
			}
			if ( iTX >= m_iWidth || iTY >= m_iHeight )
			{
				return;
			}

            // Stored as a byte, so only ids 0 to 255 keep their value.
            m_MapData[iTY * m_iWidth + iTX] = (byte)iTile;

            if ( bMarkMeshAsDirty )
			{
				int iChunkX = iTX / ChunkWidth;
				int iChunkY = iTY / ChunkHeight;
				MarkChunkAsDirty( iChunkX, iChunkY );
			}
        }

		private void MarkChunkAsDirty( int iChunkX, int iChunkY )
		{
			if ( iChunkX < 0 || iChunkY < 0 )
				return;
			if ( iChunkX >= m_iWidthInChunks || iChunkY > m_iHeightInChunks )
				return;

			int iIDX = iChunkX + iChunkY * m_iWidthInChunks;
			if ( m_aChunks[iIDX] != null )
			{
				m_aChunks[iIDX].MarkAsDirty( true );
			}
		}

		// convert from world position to tile position
		public void GetTileCoords( ref int iTX, ref int iTY, SVector2D vPos )
		{
			// The cast comes before the division, so positions from -63 to 63 all map to tile 0.
			iTX = (int)vPos.fX / 64;
			iTY = (int)vPos.fY / 48;
		}

		public SVector2D GetTileTopLeftPos( int iTX, int iTY )
		{
			SVector2D tl;
			tl.fX = (float)( 64 * iTX );
			tl.fY = (float)( 48 * iTY );
			return tl;
		}

		public CTileDef				GetTileDef( int iTileIdx )
		{
			// No range check is made, so the index must be below NumTiles (24).
			return m_TileDefs[iTileIdx];
		}

		public SVector2D			GetMinExtents()
		{
			return m_vExtentsMin;
		}

		public SVector2D			GetMaxExtents()
		{
			return m_vExtentsMax;
		}

		public int					GetTileWidth()
		{
			return 64;
		}

		public int					GetTileHeight()
		{
			return 48;
		}

		public int					GetMapWidth()
		{
			return m_iWidth;
		}

		public int					GetMapHeight()
		{
			return m_iHeight;
		}

		/// <summary>
		/// These return the shared temporary arrays that every chunk writes into while it rebuilds.
		/// </summary>
		public ushort[]				GetIndexData()
		{
			return m_TempIndices;
		}

		public SVertex[]			GetVertexData()
		{
			return m_TempVertices;
		}

		public CMaterial			GetAlphaMtl()
		{
			return m_MtlAlphaTiles;
		}
	}
}
