/*
 * Holds a level's entities in one doubly linked list, sorted by descending update priority, along
 * with the entity materials and particle definitions built once in the constructor. SetupLevel
 * clears static state, rewrites the tile map, spawns one entity per level instance, and only then
 * resolves links and runs Init across the list. PreUpdate, Update and Render each walk the list
 * from head to tail. Update also sets each entity's visibility flag and unlinks any entity whose
 * own Update returns false. Entities reach the map, materials, player, exit and HUD through the
 * getters.
 */
using System;
using TwoDeePSM;

namespace MiraFen
{
	public class CEntityManager
	{
		public const int TILE_WIDTH = 64;	// matches the tile map
		
		protected CGame m_Game;
		protected CGameData m_GameData;
		protected CLevelData m_LevelData;
		/// <summary>
		/// Head of the entity list. Entities are chained through m_Next and m_Prev, highest update
		/// priority first.
		/// </summary>
		protected CEntity m_EntityList;
		protected CLevel m_Level;
		protected CTileMap m_Map;
		/// <summary>
		/// Sum of the time steps passed to Update since the last Reset. Entities read it through
		/// GetAbsoluteTime.
		/// </summary>
		protected float m_fAbsoluteTime;
		
		protected CSpriteSheet m_EntityParticleSprites;
		protected CSpriteSheet m_EntityParticleSpritesBrownRubble;
		
		/// <summary>
		/// The constructor builds one material per entry at the same index, and GetEntityMaterial
		/// indexes by EEntityTexture, so entries must stay in that enum's order. The final flag
		/// sets both U and V wrapping.
		/// </summary>
		private static SEntityTexture[] s_aEntityTextures = new SEntityTexture[]
		{
			new SEntityTexture("entities/mrsquirrel_spritesheet.png", EBlendMode.Standard, false),
			new SEntityTexture("entities/mrsquirrel_accessories.png", EBlendMode.Standard, false),
			new SEntityTexture("entities/mrsquirrel_exitmask.png", EBlendMode.Standard, false),
			new SEntityTexture("entities/pickups.png", EBlendMode.Standard, false),
			new SEntityTexture("entities/glow.png", EBlendMode.Add, false),
			new SEntityTexture("entities/powerupglow.png", EBlendMode.Add, false),
			new SEntityTexture("entities/moving_platform.png", EBlendMode.Standard, false),
			new SEntityTexture("entities/exit.png", EBlendMode.Standard, false),
			new SEntityTexture("entities/exitswirl.png", EBlendMode.Add, false),
			new SEntityTexture("entities/grapplepoint.png", EBlendMode.Standard, false),
			new SEntityTexture("entities/projectiles.png", EBlendMode.Standard, true),
			new SEntityTexture("entities/seasonalparticles.png", EBlendMode.Standard, false),
			new SEntityTexture("entities/entityparticles.png", EBlendMode.Standard, false),
			new SEntityTexture("entities/water.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/signpostghost.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/ghostlyeffect.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/babysquirrel.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/icyoverlay.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/spring.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/pathgroove.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/fragments.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/fragments_brown.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/arrowsign.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/enemies/conker.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/cannon.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/portal.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/ropes/rope.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/ropes/rope_pink.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/ropes/rope_snake.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/ropes/rope_rainbow.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/ropes/rope_bling.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/ropes/rope_retro.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/ropes/rope_mech.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/ropes/rope_pirate.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/spider.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/bee.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/bird.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/bat.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/raccoon.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/hedgehog.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/caterpillar.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/fishy.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/gator.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/enemies/wrecking_ball.png", EBlendMode.Standard, false ),
			new SEntityTexture("entities/enemies/mole.png", EBlendMode.Standard, false ),			
			new SEntityTexture("entities/enemies/bosses/bee.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/bosses/bat.png", EBlendMode.Standard, true ),
			new SEntityTexture("entities/enemies/bosses/spider.png", EBlendMode.Standard, true ),
		};
		
		/// <summary>
		/// Sized for one material per entry of the 48-entry texture table. Adding a texture without
		/// growing this array makes the constructor index past its end.
		/// </summary>
		protected CMaterial[] m_aEntityMaterials = new CMaterial[48];
		/// <summary>
		/// Scene render buffers for layers 0 and 1, fetched from the game in SetupLevel. Both are
		/// null until the first SetupLevel.
		/// </summary>
		protected CRenderBuffer[] m_aSceneRenderBuffers = new CRenderBuffer[2];
		
		/// <summary>
		/// Indexed by EParticleDef and filled once by InitParticleDefs.
		/// </summary>
		protected SParticleEmitterDef[]	m_aParticleDefs;
		
		public CEntityManager( CGame game, CLevelData leveldata, CGameData gamedata )
		{
			m_Game = game;
			m_GameData = gamedata;
			m_LevelData = leveldata;
			
			// Textures are loaded into the Permanent asset group, one material per table entry.
			for( int i=0; i<s_aEntityTextures.Length; ++i )
			{
				m_aEntityMaterials[i] = new CMaterial();
				m_aEntityMaterials[i].m_bUWrap = s_aEntityTextures[i].m_bUVWrap;
				m_aEntityMaterials[i].m_bVWrap = s_aEntityTextures[i].m_bUVWrap;
				m_aEntityMaterials[i].m_eBlendMode = s_aEntityTextures[i].m_eBlendMode;
				m_aEntityMaterials[i].m_Texture = CTexture.LoadTexture( EAssetGroup.Permanent, s_aEntityTextures[i].m_strFileName, true );
			}
			
			// Must follow the loop, because the particle sprite sheets take their materials from
			// m_aEntityMaterials.
			InitParticleDefs();
		}
		
		/// <summary>
		/// Drops the references to the current list, level and map and zeroes the absolute time, so
		/// a following SetupLevel starts from an empty manager.
		/// </summary>
		public void Reset()
		{
			m_EntityList = null;
			m_Level = null;
			m_Map = null;
			
			CEntity Ent = m_EntityList;
			while( Ent != null )
			{
				CEntity Next = Ent.m_Next;
				
				Ent.m_Next = null;
				Ent.m_Prev = null;
				Ent.m_LinkTarget = null;
				Ent.m_Manager = null;
				
				Ent = Next;
			}
			m_EntityList = null;
			
			m_fAbsoluteTime = 0.0f;
			
			// These class-level Reset calls run on every Reset, and so before every level setup.
			CEnemy.Reset();
			CMovingPlatformEntity.Reset();
			CGrapplePointEntity.Reset();
			CWaterEntity.Reset();
			CDestructableBlockEntity.Reset();
			CIceEntity.Reset();
			CToggleBlockEntity.Reset();
		}
		
		/// <summary>
		/// The order matters: Reset, fetch render buffers, rewrite the map and create tile-driven
		/// entities, spawn one entity per level instance, add the seasonal effect entity, then link
		/// and initialise. This way every entity exists before any link is resolved.
		/// </summary>
		public void SetupLevel( CLevel level )
		{
			Reset();
			
			m_Level = level;
			m_Map = level.GetTileMap();
			
			// Fetched before any entity is created, so GetSceneRenderBuffer already returns these
			// during entity construction.
			m_aSceneRenderBuffers[0] = m_Game.GetSceneRenderBuffer(0);
			m_aSceneRenderBuffers[1] = m_Game.GetSceneRenderBuffer(1);
			
			SetupMap();
			// i holds the entity count and n is the index. Each instance is passed to SpawnEntity
			// in level order.
			for( int i=m_Level.GetNumEntities(), n=0; n<i; ++n )
			{
				SpawnEntity( m_Level.GetEntity(n) );
			}
			// Seasonal FX
			new CSeasonalFXEntity( this, null );
			
			LinkAndInitEntities();
		}
		
		/// <summary>
		/// Hides the entity control tiles unless debug output is on, and turns special tiles into
		/// entities. It also replaces tile ids in two six-tile bands with varied ones before the
		/// map chunks are built.
		/// </summary>
		protected void SetupMap()
		{
			int MapWidth = m_Map.GetMapWidth();
			int MapHeight = m_Map.GetMapHeight();
			
			// Entity control tiles are editor guides; they stay visible only with debug output on.
			if (!CBase.ShowDebugOutput())
			{
				m_Map.GetTileDef( (int)ESpecialTile.EntityControl_TurnAround ).m_bVisible = false;
				m_Map.GetTileDef( (int)ESpecialTile.EntityControl_JumpAlways ).m_bVisible = false;
				m_Map.GetTileDef( (int)ESpecialTile.EntityControl_JumpIfRight ).m_bVisible = false;
				m_Map.GetTileDef( (int)ESpecialTile.EntityControl_JumpIfLeft ).m_bVisible = false;	
			}
			
			for( int py=0; py<MapHeight; ++py )
			{
				for( int px=0; px<MapWidth; ++px )
				{
					// TileID is read before any SetTile below, so each test sees the tile as it
					// was loaded.
					int TileID = m_Map.GetTile( px, py );
					
					// Create dissolving platforms
					if( TileID == (int)ESpecialTile.DissolvingPlatform )
					{
						// The reference is dropped here. This entity is only visited by the
						// manager later if it entered the list through AddEntity.
						new CDissolvingPlatformEntity( this, null, px, py );
						// Only this tile kind is rewritten; destructable and toggle block tiles
						// keep their map tile.
						m_Map.SetTile( px, py, (int)ESpecialTile.DissolvingPlatformInvis, true );
					}
					
					// Create destructable blocks
					if( TileID == (int)ESpecialTile.DestructableBlock )
					{
						new CDestructableBlockEntity( this, null, px, py );
					}
					
					// Toggle blocks
					if( TileID == (int)ESpecialTile.ToggleblockOn || TileID == (int)ESpecialTile.ToggleblockOff )
					{
						// The last argument tells the entity whether the tile was ToggleblockOn.
						new CToggleBlockEntity( this, null, px, py, ( TileID == (int)ESpecialTile.ToggleblockOn ) );
					}
					
					// The 2x2 tile pair coordinates are summed and masked to 0–3, with 3 folded to
					// 1, giving a base of 0–2. A non-negative RandomInt adds 0–3, for 0–5 in all.
					// Example: px=5, py=2 gives (2+1)&3=3, folded to 1; a random 2 makes iVar 3,
					// so a pub tile becomes 9 and an acorn tile 15.
					int iVar = ((px >> 1) + (py >> 1)) & 0x3;
					if( iVar == 3 ) iVar = 1;
					iVar += (CMath.RandomInt() % 4);
					int iNewTileID;
					
					// Random variation pubs
					if( TileID >= 6 && TileID < 12 )
					{
						iNewTileID = 6 + iVar;
						m_Map.SetTile( px, py, iNewTileID, true );
					}
					
					// Random variation acorns
					if( TileID >= 12 && TileID < 18 )
					{
						iNewTileID = 12 + iVar;
						m_Map.SetTile( px, py, iNewTileID, true );
					}
				}
			}
			
			// Buid tilemaps now the map is finalised
			m_Map.BuildChunks();
		}
		
		/// <summary>
		/// Creates the entity for one level instance by its type id. Player and exit entities are
		/// also registered with the level data, and pickups raise the level's counters. TextLabel
		/// and any unlisted type create nothing.
		/// </summary>
		private void SpawnEntity( CEntityInstanceData inst )
		{
			int iType = inst.GetTypeID();
			CEntity Ent = null;
			
			switch( (EEntityTypeID) iType )
			{
				case EEntityTypeID.SpawnPoint:
				{
					CPlayerEntity Player = new CPlayerEntity( this, inst );
					m_LevelData.SetPlayer( Player );
					Ent = Player;
				}
				break;

				case EEntityTypeID.PickupAcorn:
				case EEntityTypeID.PickupFruit1:
				case EEntityTypeID.PickupFruit2:
				case EEntityTypeID.PickupFruit3:
				case EEntityTypeID.PickupFruit4:
				case EEntityTypeID.PickupFruit5:
				case EEntityTypeID.PickupSpeed:
				case EEntityTypeID.PickupInvincibility:
				case EEntityTypeID.PickupSuperJump:
				case EEntityTypeID.PickupTime:
				{
					EPickup PickupType;
					
					if( iType == (int)EEntityTypeID.PickupTime )
					{
						PickupType = EPickup.Time;
					}
					else
					{
						// Maps each pickup to the EPickup at the same offset from PickupAcorn, so
						// those entity ids and EPickup must keep the same order. PickupTime is
						// handled above and never uses this offset.
						PickupType = (EPickup)( iType - (int)EEntityTypeID.PickupAcorn );
					}
					
					Ent = new CPickupEntity( this, inst, PickupType );
					
					// Every pickup counts toward total collectables, including speed,
					// invincibility, super jump and time. Only acorns and fruit also raise their
					// own totals.
					m_LevelData.IncTotalCollectables();	
		
					if( iType == (int)EEntityTypeID.PickupAcorn )
			        {
			            m_LevelData.IncTotalAcorns();
			        }
			
			        // This range test relies on PickupFruit1 to PickupFruit5 being consecutive
			        // ids.
			        if( iType >= (int)EEntityTypeID.PickupFruit1 && iType <= (int)EEntityTypeID.PickupFruit5 )
			        {
			            m_LevelData.IncTotalFruit();
			        }
				}
				break;
				
				case EEntityTypeID.Marker:
				{
					Ent = new CMarkerEntity( this, inst );
				}
				break;
				
				case EEntityTypeID.MovingPlatform:
				{
					Ent = new CMovingPlatformEntity( this, inst );
				}
				break;
				
				case EEntityTypeID.Exit:
				{
					CExitEntity ExitEnt = new CExitEntity( this, inst );
					m_LevelData.SetExit( ExitEnt );
					Ent = ExitEnt;
				}
				break;
				
				case EEntityTypeID.GrapplePoint:
				{
					Ent = new CGrapplePointEntity( this, inst );
				}
				break;
				
				case EEntityTypeID.EnemyBee:
				case EEntityTypeID.EnemySpider:
				case EEntityTypeID.EnemyHedgehog:
				case EEntityTypeID.EnemyBird:
				case EEntityTypeID.EnemyBat:
				case EEntityTypeID.EnemyRaccoon:
				case EEntityTypeID.EnemyGhost:
				case EEntityTypeID.Boss1:
				case EEntityTypeID.Boss2:
				case EEntityTypeID.Boss3:
				case EEntityTypeID.Boss4:
				case EEntityTypeID.BabySquirrel:
				case EEntityTypeID.EnemyCaterpillar:
				case EEntityTypeID.EnemyCactus:
				case EEntityTypeID.EnemyFish:
				case EEntityTypeID.EnemyUnused:
				case EEntityTypeID.EnemyConkerRaccoon:
				case EEntityTypeID.EnemyCroc:
				case EEntityTypeID.EnemyMole:
				case EEntityTypeID.EnemyWreckingBall:
				case EEntityTypeID.EnemyFrog:
				{
					// All enemy, boss and baby squirrel types go through CEnemy.Create with the
					// instance data.
					Ent = CEnemy.Create( this, inst );
				}
				break;
				
				// No entity is created here, so Ent stays null and no type id is stored.
				case EEntityTypeID.TextLabel:
				{
					
				}
				break;
				
				case EEntityTypeID.Water:
				{
					CWaterEntity wEnt = new CWaterEntity( this, inst );
					Ent = wEnt;
				}
				break;
				
				case EEntityTypeID.Signpost:
				{
					CSignpostEntity signEnt = new CSignpostEntity( this, inst );
					Ent = signEnt;
				}
				break;
				
				case EEntityTypeID.Ice:
				{
					CIceEntity Ice = new CIceEntity( this, inst );
					Ent = Ice;
				}
				break;
				
				case EEntityTypeID.Spring:
				{
					CSpringEntity Spring = new CSpringEntity( this, inst );
					Ent = Spring;
				}
				break;
				
				case EEntityTypeID.ArrowSign:
				{
					CArrowSignEntity ArrowSign = new CArrowSignEntity( this, inst );
					Ent = ArrowSign;
				}
				break;

				case EEntityTypeID.Cannon:
				{
					CCannonEntity Cannon = new CCannonEntity( this, inst );
					Ent = Cannon;
				}
				break;
				
				case EEntityTypeID.Portal:
				{
					CPortalEntity Portal = new CPortalEntity( this, inst );
					Ent = Portal;
				}
				break;
			}
				
			// Store the typeid so we can copy the entity later (debugging)
			if( Ent != null )
			{
				Ent.SetTypeID( (EEntityTypeID) iType );
			}
		}
		
		protected void LinkAndInitEntities()
		{
			// Do linking and init after we have spawned all entities as the entities may not be spawned in dependancy order
			// e.g. platform entity may be defined before the marker it references as it's link target
			CEntity Ent = m_EntityList;
			
			while( Ent != null )
		  	{
				// Get the next now incase init destroys the entity
				CEntity Next = Ent.m_Next;
				
				// Call after they have been added since Init may spawn new entities
				Ent.ResolveLinks();
				// An entity added by Init is placed by priority. If it lands after Next, this loop
				// links and initialises it; otherwise this loop does not visit it.
				Ent.Init();
				
				Ent = Next;
			}
		}
		
		/// <summary>
		/// Each entity gets PreUpdate in list order, before the visibility test and removal done in
		/// Update.
		/// </summary>
		public void PreUpdate( float fTimeStep )
		{
			CEntity Ent = m_EntityList;
			
			while( Ent != null )
		  	{
				// Get the next now incase update destroys the entity
				CEntity Next = Ent.m_Next;
				Ent.PreUpdate( fTimeStep );
				
				Ent = Next;
			}
		}
		
		/// <summary>
		/// For each entity, the visibility flag is set first, then Update runs, then the entity is
		/// removed if Update returned false. A removed entity is unlinked from both neighbours and
		/// has its link target and manager cleared.
		/// </summary>
		public void Update( float fTimestep )
		{
			// Bounds of the visible 2D area, read once per frame.
			SVector2D Min = CRender.GetTwoDeeMin();
			SVector2D Max = CRender.GetTwoDeeMax();
			
			CEntity Ent = m_EntityList;
			
			while( Ent != null )
		  	{
				// Get the next now incase update destroys the entity
				CEntity Next = Ent.m_Next;
				
				// Check if entity is onscreen
				float fRadius = Ent.GetVisCheckRadius();
				// A radius of zero or less marks an entity that is always treated as visible.
				if( fRadius > 0.0f )
				{
					// Just do bounding box test for now
					
					SVector2D Pos = Ent.GetPosition();
					bool bVis = true;
					// The entity is hidden when the square of half-width fRadius around Pos misses
					// the view on either axis. Example: Pos.fX=1000, fRadius=50 and Max.fX=900
					// give 950 > 900, so it is off screen.
					if(  Pos.fX - fRadius > Max.fX || (Pos.fX + fRadius) < Min.fX ) bVis = false;
					if(  Pos.fY - fRadius > Max.fY || (Pos.fY + fRadius) < Min.fY ) bVis = false;
					
					Ent.SetVisCheck( bVis );
				}
				else
				{
					Ent.SetVisCheck( true );
				}
				
				// The visibility flag set above is already in place when the entity's Update runs.
				if( !Ent.Update( fTimestep ) )
				{
					// Remove the entity
					if( Ent.m_Prev != null )
					{
						Ent.m_Prev.m_Next = Next;
						
						if( Next != null )
						{
							Next.m_Prev = Ent.m_Prev;
						}
					}
					else
					{
						// Removing the head moves the list start to Next.
						m_EntityList = Next;
						
						if( Next != null )
						{
							Next.m_Prev = null;
						}
					}
					
					Ent.m_Next = null;
					Ent.m_Prev = null;
					Ent.m_LinkTarget = null;
					Ent.m_Manager = null;
				}
				
				Ent = Next;
			}
			
			// Advanced after the loop, so every entity reads the same frame-start time during this
			// Update.
			m_fAbsoluteTime += fTimestep;
		}
		
		/// <summary>
		/// The first pass calls Render on visible entities and, when debug output is on,
		/// DebugRender on every entity, visible or not. A second full pass then calls RenderLate on
		/// visible entities.
		/// </summary>
		public void Render()
		{
			CEntity Ent = m_EntityList;
			
			while( Ent != null )
		  	{
				// Get the next now incase render destroys the entity
				CEntity Next = Ent.m_Next;
				
				// Render if onscreen
				if( Ent.GetVisCheck() )
				{
					Ent.Render();
				}
				
				if( CBase.ShowDebugOutput() )
				{
					Ent.DebugRender();
				}
				
				Ent = Next;
			}
			
			// Render to second pass, player will always be on layer 0 so
			// we can render it late and have things like the beehive stinger
			// inside the hive and also enemies over platforms 
			Ent = m_EntityList;
			
			while( Ent != null )
		  	{
				// Get the next now incase render destroys the entity
				CEntity Next = Ent.m_Next;
				
				// Render if onscreen
				if( Ent.GetVisCheck() )
				{
					Ent.RenderLate();
				}
								
				Ent = Next;
			}
			
		}
		
		/// <summary>
		/// Linear scan from the head. Returns the first entity whose UID matches, or null when none
		/// does.
		/// </summary>
		public CEntity FindEntityByUID( int iUID )
		{
			CEntity Ent = m_EntityList;
			
			while( Ent != null )
		  	{
				CEntity Next = Ent.m_Next;
				
				if( Ent.GetUID() == iUID )
				{
					return Ent;
				}
				
				Ent = Next;
			}
			
			return null;
		}
		
		/// <summary>
		/// Keeps the list sorted by descending update priority. A new entity goes in front of the
		/// first entity whose priority is less than or equal to its own, so among equal priorities
		/// the newest comes first. Example: priorities 5,3,1 plus a new 3 gives 5,3(new),3,1; a new
		/// 6, or any entity added to an empty list, becomes the head.
		/// </summary>
		public void AddEntity( CEntity ent )
		{
            int iPri = ent.GetUpdatePriority();
            bool bBeginning;
			
			if ( m_EntityList == null || m_EntityList.GetUpdatePriority() <= iPri )
            {
                bBeginning = true;
            }
            else
            {
                bBeginning = false;
            }
			
			if ( bBeginning )
            {
                if ( m_EntityList != null )
                    m_EntityList.m_Prev = ent;

                ent.m_Next = m_EntityList;
                ent.m_Prev = null;
                m_EntityList = ent;
                return;
            }
			
			// insert entity after position with equal or highest update priority
            CEntity prev = m_EntityList;
            CEntity next;
            // Stops at the first following entity with priority <= iPri, or appends at the tail
            // when there is none.
            for ( ; prev != null; prev = next )
            {
                next = prev.m_Next;
                if ( next == null || next.GetUpdatePriority() <= iPri )
                {
                    ent.m_Next = next;
                    ent.m_Prev = prev;
                    prev.m_Next = ent;
                    if ( next != null )
                        next.m_Prev = ent;
                    return;
                }
            }
		}
		
		/// <summary>
		/// Builds the two particle sprite sheets from entity materials, then fills each
		/// EParticleDef slot in place through ref.
		/// </summary>
		protected void InitParticleDefs()
		{
			m_EntityParticleSprites = new CSpriteSheet();
			m_EntityParticleSprites.Init( GetEntityMaterial( EEntityTexture.EntityParticles ), 16, 32, 32 );
			m_EntityParticleSpritesBrownRubble = new CSpriteSheet();
			m_EntityParticleSpritesBrownRubble.Init( GetEntityMaterial( EEntityTexture.FragmentsBrown ), 8, 32, 32 );
			
			// Length must cover every EParticleDef index filled below.
			m_aParticleDefs = new SParticleEmitterDef[18];
			
			// The dirt fragments are the only definition built on the brown rubble sheet.
			CParticleDefs.InitDirtFragmentParticles( ref m_aParticleDefs[(int)EParticleDef.DirtFragments], m_EntityParticleSpritesBrownRubble );
			CParticleDefs.InitAcornParticles( ref m_aParticleDefs[(int)EParticleDef.Acorn], m_EntityParticleSprites );
			CParticleDefs.InitDustParticles( ref m_aParticleDefs[(int)EParticleDef.Dust], m_EntityParticleSprites );
			CParticleDefs.InitSnowParticles( ref m_aParticleDefs[(int)EParticleDef.SnowSpray], m_EntityParticleSprites );
			CParticleDefs.InitPowerUpParticles( ref m_aParticleDefs[(int)EParticleDef.PowerUp], m_EntityParticleSprites );
			CParticleDefs.InitHUDParticles( ref m_aParticleDefs[(int)EParticleDef.HUDPopup], m_EntityParticleSprites );
			CParticleDefs.InitPoisonParticles( ref m_aParticleDefs[(int)EParticleDef.Poison], m_EntityParticleSprites );
			// PoisonSmall and ShotImpact both get the splat definition.
			CParticleDefs.InitSplatParticles( ref m_aParticleDefs[(int)EParticleDef.PoisonSmall], m_EntityParticleSprites );
			CParticleDefs.InitSplatParticles( ref m_aParticleDefs[(int)EParticleDef.ShotImpact], m_EntityParticleSprites );
			CParticleDefs.InitKillParticles( ref m_aParticleDefs[(int)EParticleDef.EnemyKill], m_EntityParticleSprites );
			CParticleDefs.InitToggleParticles( ref m_aParticleDefs[(int)EParticleDef.Toggle], m_EntityParticleSprites );
			CParticleDefs.InitBreakDustParticles( ref m_aParticleDefs[(int)EParticleDef.LandingDust], m_EntityParticleSprites );
			CParticleDefs.InitFruitParticles( ref m_aParticleDefs[(int)EParticleDef.Fruit], m_EntityParticleSprites );
			CParticleDefs.InitBabyParticles( ref m_aParticleDefs[(int)EParticleDef.Baby], m_EntityParticleSprites );
			CParticleDefs.InitProgTreeParticles( ref m_aParticleDefs[(int)EParticleDef.ProgTreeStars], m_EntityParticleSprites );
			CParticleDefs.InitSmallSplashParticles( ref m_aParticleDefs[(int)EParticleDef.SmallSplash], m_EntityParticleSprites );
			CParticleDefs.InitBigSplashAParticles( ref m_aParticleDefs[(int)EParticleDef.BigSplashA], m_EntityParticleSprites );
			CParticleDefs.InitBigSplashBParticles( ref m_aParticleDefs[(int)EParticleDef.BigSplashB], m_EntityParticleSprites );
		}
		
		/// <summary>
		/// Valid only for slots filled in InitParticleDefs.
		/// </summary>
		public SParticleEmitterDef GetParticleDef( EParticleDef eDef )
		{
			return m_aParticleDefs[(int)eDef];
		}
		
		/// <summary>
		/// Last material chosen by GetRopeMaterial.
		/// </summary>
		protected CMaterial m_xRopeMaterial;
		
		/// <summary>
		/// Reads the Rope customise slot from game data on every call and caches the pick in
		/// m_xRopeMaterial. Any element without a case gets the plain rope.
		/// </summary>
		public CMaterial GetRopeMaterial()
		{
			switch( m_GameData.GetCustomizeElement(ECustomizeSlot.Rope) )
			{
				case ECustomizeElement.RopePink:	m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopePink ); break;
				case ECustomizeElement.RopeSnake:	m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeSnake ); break;
				case ECustomizeElement.RopeBling:	m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeBling ); break;
				case ECustomizeElement.RopeRainbow:	m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeRainbow ); break;
				case ECustomizeElement.RopeRetro:	m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeRetro ); break;
				case ECustomizeElement.RopeMech:	m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopeMech ); break;
				case ECustomizeElement.RopePirate:	m_xRopeMaterial = GetEntityMaterial( EEntityTexture.RopePirate ); break;
			
				default:
					m_xRopeMaterial = GetEntityMaterial( EEntityTexture.Rope );				
				break;
			}
			
			return m_xRopeMaterial;
		}

		// Returns a value 0 - 1 representing how far through the level the position is
		// for use in boss races so boss knows how far the player has got in order to
		// try and chase
		public float CalcBossRaceProgress( SVector2D vPos )
		{
			// Returns 0 when the level has no player or no exit.
			if( m_LevelData.GetPlayer() == null || m_LevelData.GetExit() == null )
				return 0.0f;
			
			// Calculate line perpendicular to player <-> exit which at players' spawn position. Work out how far through the level
			// the current position is.
			SVector2D PlayerSpawnPos = m_LevelData.GetPlayerSpawnPos();
			
			SVector2D ExitPos = m_LevelData.GetExit().GetPosition();
			
			// Player spawn <- exit vector
			SVector2D PlayerExitVec = ExitPos - PlayerSpawnPos;
			// The value Normalize returns is used as the spawn-to-exit distance, while a and b
			// become the unit direction.
			float fLen = PlayerExitVec.Normalize();
			
			float a = PlayerExitVec.fX;
			float b = PlayerExitVec.fY;
			// c puts the line a*x + b*y + c = 0 through the spawn point, perpendicular to the
			// spawn-exit direction.
			float c = -( (PlayerSpawnPos.fX * a) + (PlayerSpawnPos.fY * b) );
			
			// Signed distance of vPos from that line along the exit direction; dividing by fLen
			// gives a fraction. Example: spawn (0,0), exit (100,0) and vPos (25,40) give a=1, b=0,
			// c=0, fDist 25, result 0.25. Points behind the spawn clamp to 0 and points past the
			// exit clamp to 1.
			float fDist = (vPos.fX * a) + (vPos.fY * b) + c;
			
			float fRes = fDist / fLen;
			return CMath.Clamp( fRes, 0.0f, 1.0f );
		}
		
		/// <summary>
		/// Converts a world position to tile coordinates through the map and returns the tile id
		/// there.
		/// </summary>
		public int GetTileAt( SVector2D vPos )
		{
			CTileMap pTileMap = m_Map;
			int iTileX = 0;
			int iTileY = 0;
			pTileMap.GetTileCoords (ref iTileX, ref iTileY, vPos );
			int TileID = pTileMap.GetTile( iTileX, iTileY );

			return TileID;
		}
		
		/// <summary>
		/// True when the tile definition under vPos is collidable.
		/// </summary>
		public bool IsTileSolidAt( SVector2D vPos )
		{
			int iTileX = 0;
			int iTileY = 0;
			
			m_Map.GetTileCoords( ref iTileX, ref iTileY, vPos );
			int TileID = m_Map.GetTile( iTileX, iTileY );
			
			return m_Map.GetTileDef( TileID ).m_bCollidable;
		}
		
		public float GetAbsoluteTime()
		{
			return m_fAbsoluteTime;
		}
		
		/// <summary>
		/// Only layers 0 and 1 exist, and both are filled by SetupLevel.
		/// </summary>
		public CRenderBuffer GetSceneRenderBuffer( int iLayer )
		{
			return m_aSceneRenderBuffers[iLayer];
		}
		
		/// <summary>
		/// Relies on EEntityTexture following the texture table order.
		/// </summary>
		public CMaterial GetEntityMaterial( EEntityTexture eMtl )
		{
			return m_aEntityMaterials[(int)eMtl];
		}
		
		public CTileMap GetMap()
		{
			return m_Map;
		}
		
		/// <summary>
		/// Player, boss and exit are held by the level data, not by this manager.
		/// </summary>
		public CPlayerEntity GetPlayer()
		{
			return m_LevelData.GetPlayer();
		}
		
		public CEntity GetBoss()
		{
			return m_LevelData.GetBoss();
		}
		
		public CExitEntity GetExit()
		{
			return m_LevelData.GetExit();
		}
		
		public CHUD GetHUD()
		{
			return m_Game.GetHUD();
		}
		
		public CGame GetGame()
		{
			return m_Game;
		}
		
		public CGameData GetGameData()
		{
			return m_GameData;
		}
		
		public CLevelData GetLevelData()
		{
			return m_LevelData;
		}
		
		/// <summary>
		/// The entityparticles sheet, which CExitEntity also uses to draw its stars.
		/// </summary>
		public CSpriteSheet GetParticleSprites()
		{
			return m_EntityParticleSprites;
		}
	}
}
