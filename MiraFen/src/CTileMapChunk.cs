using System.Linq;

namespace MiraFen
{
	using TwoDeePSM;

	/// <summary>
	/// One rectangular block of tiles. Its vertex range in the shared buffer is fixed by
	/// GetMaxBufferSize, and its contents are rebuilt by UpdateGeometry.
	/// </summary>
	public class CTileMapChunk
	{
		protected CTileMap m_Map;
		protected int m_iX;					// top left corner of this chunk in tiles
		protected int m_iY;
		protected int m_iW;					// chunk width in tiles
		protected int m_iH;					// chunk height in tiles

		protected bool m_bDirty;			// whether the mesh data for this chunk should be updated before rendering

		protected int m_iFirstVertex;		// each chunk has its own part of the mesh
		protected int m_iNumVertices;
		protected int m_iFirstIndex;
		protected int m_iNumIndices;

		protected int m_iNumBorderVertices;		// sections of our vertex buffer that need to be rendered separately
		protected int m_iNumOpaqueVertices;
		protected int m_iFirstOpaqueIndex;
		protected int m_iFirstAlphaVertex;
		protected int m_iNumAlphaVertices;

		public CTileMapChunk( CTileMap parent, int iX, int iY, int iW, int iH )
		{
			m_Map = parent;
			m_iX = iX;
			m_iY = iY;
			m_iW = iW;
			m_iH = iH;
			m_bDirty = false;
		}

		/// <summary>
		/// Records where this chunk starts in the shared buffer and adds a worst-case count onto
		/// the ref totals. The real geometry built later must never exceed this count.
		/// </summary>
		public void GetMaxBufferSize( int iFirstVertex, int iFirstIndex, ref int iMaxVerts, ref int iMaxIndices )
		{
			m_iFirstVertex = iFirstVertex;
			m_iFirstIndex = iFirstIndex;

			// check for borders
			for ( int iTY = 0; iTY < m_iH; iTY++ )
			{
				for ( int iTX = 0; iTX < m_iW; iTX++ )
				{
					int iTile = m_Map.GetTile( m_iX + iTX, m_iY + iTY );
					if ( iTile == 1 )
					{
						// A border rectangle is counted once per run of tile 1, at the tile where
						// the run ends.
						if ( iTX == m_iW - 1 || m_Map.GetTile( m_iX + iTX + 1, m_iY + iTY ) != 1 )
						{
							// add rect for border
							iMaxVerts += 6;
							iMaxIndices += 6;
						}
					}
				}
			}

			// tile quad
			for ( int iTY = 0; iTY < m_iH; iTY++ )
			{
				for ( int iTX = 0; iTX < m_iW; iTX++ )
				{
					int iTile = m_Map.GetTile( m_iX + iTX, m_iY + iTY );
					// Each tile counted here reserves 6 vertices for its opaque rectangle plus 12
					// for its alpha strip, the larger of the two alpha shapes.
					if ( iTile > 1 )
					{
						// add rect for tile
						iMaxVerts += 6;
						iMaxIndices += 6;


						// add strip for alpha
						iMaxVerts += 12;
					}
				}
			}
		}

		/// <summary>
		/// Writes into the shared temporary array from index 0. Counts and section starts are
		/// relative to this chunk's first vertex.
		/// </summary>
		public void UpdateGeometry()
		{
			m_iNumVertices = 0;
			m_iNumIndices = 0;

			// border
			for ( int iTY = 0; iTY < m_iH; iTY++ )
			{
				int iX0 = 0;
				bool bInside = false;
				for ( int iTX = 0; iTX < m_iW; iTX++ )
				{
					int iTile = m_Map.GetTile( m_iX + iTX, m_iY + iTY );
					if ( iTile == 1 )
					{
						// Consecutive tile-1 cells in a row merge into one rectangle, e.g. tiles
						// at columns 2 to 4 give one rectangle 3 tiles wide.
						if ( iTX == 0 || bInside == false )
						{
							// store coordinate of start (left edge) of border
							iX0 = iTX;
							bInside = true;
						}
						// A run also ends at the chunk edge, so runs never cross into the next
						// chunk.
						if ( iTX == m_iW - 1 || m_Map.GetTile( m_iX + iTX + 1, m_iY + iTY ) != 1 )
						{
							// add rect for border (from start to here)
							AddBorderRect( iX0 + m_iX, iTY + m_iY, (iTX - iX0) + 1 );
							bInside = false;
						}
					}
				}
			}
			// Section sizes are recorded in this order because Render finds each section's offset
			// from the previous ones.
			m_iNumBorderVertices = m_iNumVertices;


			// opaque tiles
			m_iFirstOpaqueIndex = m_iNumIndices;
			for ( int iTY = 0; iTY < m_iH; iTY++ )
			{
				for ( int iTX = 0; iTX < m_iW; iTX++ )
				{
					int iTile = m_Map.GetTile( m_iX + iTX, m_iY + iTY );
					// Tiles 0 and 1 are skipped here, since tile 1 is drawn only as border and
					// tile 0 is blank.
					if ( iTile > 1 )
					{
						CTileDef def = m_Map.GetTileDef( iTile );
						if ( def.m_bVisible && !def.m_bFullAlpha )
						{
							AddTileOpaqueRect( def, iTX + m_iX, iTY + m_iY );
						}
					}
				}
			}
			m_iNumOpaqueVertices = m_iNumVertices - m_iNumBorderVertices;


			// alpha tiles
			// alpha tiles use `fake` alpha - using a zig-zag strip pattern of vertices that follow
			// the outline of an opaque portion of a tile.
			m_iFirstAlphaVertex = m_iNumVertices;
			for ( int iTY = 0; iTY < m_iH; iTY++ )
			{
				for ( int iTX = 0; iTX < m_iW; iTX++ )
				{
					int iTile = m_Map.GetTile( m_iX + iTX, m_iY + iTY );
					if ( iTile > 1 )
					{
						CTileDef def = m_Map.GetTileDef( iTile );
						if ( def.m_bVisible )
						{
							if ( def.m_bFullAlpha )
							{
								AddTileAlphaQuad( def, iTX + m_iX, iTY + m_iY );
							}
							else
							{
								AddTileAlphaStrip( def, iTX + m_iX, iTY + m_iY );
							}
						}
					}
				}
			}
			m_iNumAlphaVertices = m_iNumVertices - m_iFirstAlphaVertex;
		}

		protected void AddBorderRect( int iX, int iY, int iW )
		{
			SVertex[] av = m_Map.GetVertexData();
			ushort[] ai = m_Map.GetIndexData();
			int iVID = m_iNumVertices;
			int iIID = m_iNumIndices;

			// outer edge
			float fBorderWidth = 2.0f;
			// The rectangle extends 2 units beyond the run on every side, e.g. a 3-tile run at x =
			// 2 spans from 126 to 322.
			float fX0 = iX * 64 - fBorderWidth;
			float fX1 = ( iX + iW ) * 64 + fBorderWidth;
			float fY0 = iY * 48 - fBorderWidth;
			float fY1 = ( iY + 1 ) * 48 + fBorderWidth;
			// UVs come from world position, so the wrapped pattern lines up across runs and
			// chunks, e.g. x = 128 gives u = 0.5.
			float fUVScale = 1.0f / 256.0f;
			SVertex v0 = new SVertex( fX0, fY0, 0.0f, fX0 * fUVScale, fY0 * fUVScale, 0xffffffff );
			SVertex v1 = new SVertex( fX1, fY0, 0.0f, fX1 * fUVScale, fY0 * fUVScale, 0xffffffff );
			SVertex v2 = new SVertex( fX1, fY1, 0.0f, fX1 * fUVScale, fY1 * fUVScale, 0xffffffff );
			SVertex v3 = new SVertex( fX0, fY1, 0.0f, fX0 * fUVScale, fY1 * fUVScale, 0xffffffff );
			av[ iVID + 0 ] = v0;
			av[ iVID + 1 ] = v1;
			av[ iVID + 2 ] = v2;
			av[ iVID + 3 ] = v2;
			av[ iVID + 4 ] = v3;
			av[ iVID + 5 ] = v0;
			m_iNumVertices += 6;
			m_iNumIndices += 6;
		}

		protected void AddTileOpaqueRect( CTileDef def, int iX, int iY )
		{
			SVertex[] av = m_Map.GetVertexData();
			ushort[] ai = m_Map.GetIndexData();
			int iVID = m_iNumVertices;
			int iIID = m_iNumIndices;

			// translate vertices to the correct position
			float fX = (float)( iX * 64 );
			float fY = (float)( iY * 48 );

			// fetch the 4 verts for the opaque rect from the tile def
			SVertex v0 = def.m_aVerts[ 4 ];
			SVertex v1 = def.m_aVerts[ 5 ];
			SVertex v2 = def.m_aVerts[ 6 ];
			SVertex v3 = def.m_aVerts[ 7 ];

			av[iVID] = v0;
			av[iVID + 1] = v1;
			av[iVID + 2] = v2;
			av[iVID + 3] = v2;
			av[iVID + 4] = v3;
			av[iVID + 5] = v0;

			for ( int iV = 0; iV < 6; iV++ )
			{
				av[ iVID + iV ].position.X += fX;
				av[ iVID + iV ].position.Y += fY;
			}

			m_iNumVertices += 6;
			m_iNumIndices += 6;
		}

		protected void AddTileAlphaStrip( CTileDef def, int iX, int iY )
		{
			SVertex[] av = m_Map.GetVertexData();
			ushort[] ai = m_Map.GetIndexData();
			int iVID = m_iNumVertices;
			int iIID = m_iNumIndices;

			// translate vertices
			float fX = (float)( iX * 64 );
			float fY = (float)( iY * 48 );

			// fetch the vertices for the strip
			// this is quite complicated, so it makes more sense to pre-compute the data when the tile def is first created
			// the ordering of the vertices makes a zig-zag pattern around the opaque region of the tile

			// degenerate left edge
			av[ iVID + 0 ] = def.m_aVerts[ 0 ];
			av[ iVID + 1 ] = def.m_aVerts[ 0 ];
			av[ iVID + 2 ] = def.m_aVerts[ 4 ];

			av[ iVID + 3 ] = def.m_aVerts[ 1 ];
			av[ iVID + 4 ] = def.m_aVerts[ 5 ];

			av[ iVID + 5 ] = def.m_aVerts[ 2 ];
			av[ iVID + 6 ] = def.m_aVerts[ 6 ];

			av[ iVID + 7 ] = def.m_aVerts[ 3 ];
			av[ iVID + 8 ] = def.m_aVerts[ 7 ];

			// degenerate right edge
			av[ iVID + 9 ] = def.m_aVerts[ 0 ];
			av[ iVID + 10 ] = def.m_aVerts[ 4 ];
			av[ iVID + 11 ] = def.m_aVerts[ 4 ];

			for ( int iV = 0; iV < 12; iV++ )
			{
				av[ iVID + iV ].position.X += fX;
				av[ iVID + iV ].position.Y += fY;
			}
			m_iNumVertices += 12;
		}

		protected void AddTileAlphaQuad( CTileDef def, int iX, int iY )
		{
			SVertex[] av = m_Map.GetVertexData();
			ushort[] ai = m_Map.GetIndexData();
			int iVID = m_iNumVertices;
			int iIID = m_iNumIndices;

			// translate vertices
			float fX = (float)( iX * 64 );
			float fY = (float)( iY * 48 );

			// fetch the vertices from the tile def
			av[ iVID + 0 ] = def.m_aVerts[ 0 ];
			av[ iVID + 1 ] = def.m_aVerts[ 0 ];
			av[ iVID + 2 ] = def.m_aVerts[ 3 ];
			av[ iVID + 3 ] = def.m_aVerts[ 1 ];
			av[ iVID + 4 ] = def.m_aVerts[ 2 ];
			av[ iVID + 5 ] = def.m_aVerts[ 2 ];

			for ( int iV = 0; iV < 6; iV++ )
			{
				av[ iVID + iV ].position.X += fX;
				av[ iVID + iV ].position.Y += fY;
			}
			m_iNumVertices += 6;
		}

		public int FirstVertex()
		{
			return m_iFirstVertex;
		}

		public int NumVertices()
		{
			return m_iNumVertices;
		}

		public int FirstIndex()
		{
			return m_iFirstIndex;
		}

		public int NumIndices()
		{
			return m_iNumIndices;
		}

		public int NumBorderVertices()
		{
			return m_iNumBorderVertices;
		}

		public int NumOpaqueVertices()
		{
			return m_iNumOpaqueVertices;
		}

		public int FirstOpaqueIndex()
		{
			return m_iFirstOpaqueIndex;
		}

		public int FirstAlphaVertex()
		{
			return m_iFirstAlphaVertex;
		}

		public int NumAlphaVertices()
		{
			return m_iNumAlphaVertices;
		}

		public bool IsDirty()
		{
			return m_bDirty;
		}

		public void MarkAsDirty( bool bDirty )
		{
			m_bDirty = bDirty;
		}
	}
}
