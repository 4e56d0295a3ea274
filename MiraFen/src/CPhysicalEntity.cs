using TwoDeePSM;

namespace MiraFen
{
	public class CWorldCollisionRect
	{
		public float fX0, fX1;
		public float fY0, fY1;
		public uint uFlags;
		public bool bJumpThrough;
		public bool bCanBreak;
		public int iTile;
		public int iTX, iTY;
		public CMovingPlatformEntity movingPlatform;
		public CWorldCollisionRect()
		{
			fX0			= fX1		= fY0		= fY1		= 0;
			bJumpThrough	= false;
			uFlags		= 0;
			movingPlatform = null;

			iTile		= iTY		= iTX		= 0;

			bCanBreak	= false;
		}
	};



	/// <summary>
	/// Base entity that moves from m_vPos toward m_vTargetPos against tiles, jump-through tiles,
	/// moving platforms and breakable blocks.
	/// </summary>
	public class CPhysicalEntity : CEntity
	{
		public const int MaxCollisionRects	= 20;
		public const int CollisionFlagMovingPlatform = 1;
		protected SVector2D m_vPrevPos;
		protected SVector2D m_vTargetPos;
		protected SVector2D m_vVel;

		protected SVector2D m_vMovingPlatformDelta;
		protected SVector2D m_vPrevMovingPlatformDelta;

		protected bool m_bTopCollision, m_bBottomCollision, m_bLeftCollision, m_bRightCollision;
		protected float m_fRecentTopCollision;
		protected bool m_bOnGround;
		protected float m_fAirborneTimer;
		protected float m_fOnGroundTimer;

		protected bool m_bOnMovingPlatform;
		protected CMovingPlatformEntity m_CurrentMovingPlatform;

		protected bool m_bCanBreakDestructableBlocks;

		protected int m_iNumWorldRects;
		protected CWorldCollisionRect[] m_aWorldRects;

		private CCollisionRect m_xRect;		// cache for temp use







		public CPhysicalEntity( CEntityManager mgr, CEntityInstanceData inst ) : base(mgr,inst)
		{
			// Pre-create world rects
			m_aWorldRects	= new CWorldCollisionRect[MaxCollisionRects];
			for ( int i=0; i<MaxCollisionRects; i++ )
				m_aWorldRects[i]	= new CWorldCollisionRect();


			m_fAirborneTimer	= m_fOnGroundTimer	= 0;
			m_bOnGround			= false;

			m_vMovingPlatformDelta	= new SVector2D( 0, 0 );
			m_fRecentTopCollision	= 0;
			m_bOnMovingPlatform		= false;
			m_CurrentMovingPlatform	= null;

			m_bCanBreakDestructableBlocks	= false;

			m_xRect				= new CCollisionRect();
		}



		/// <summary>
		/// Only runs when the entity was grounded last frame. It finds the platform under its feet
		/// and queues that platform's motion since last frame as a move offset.
		/// </summary>
		public override void PreUpdate( float fTimeStep )
		{
			// can do terrain-independant collisions here, before controllers are run
			m_bOnMovingPlatform		= false;
			m_CurrentMovingPlatform	= null;

			if ( m_bOnGround )
			{
				// attempt to find a moving platform
				SVector2D vBestOfs	= new SVector2D( 0, float.MaxValue );
				float fClosest		= float.MaxValue;
				bool bCol			= false;

				SVector2D vMyPos	= GetPosition();
				CCollisionRect xMyB = GetCollisionBounds();
				// vMyPos becomes the foot position, the bottom of the bounds.
				vMyPos.fY			+= xMyB.fY1;

				float fSpan0		= xMyB.fX0;
				float fSpan1		= xMyB.fX1;

				int iNum			= CMovingPlatformEntity.GetCount();
				for ( int i=0; i<iNum; i++ )
				{
					CMovingPlatformEntity pMP	= CMovingPlatformEntity.Get(i);
					if ( pMP.IsActive() )
					{
						SVector2D vMPPrevPos	= pMP.GetPrevPosition();
						CCollisionRect xMPBounds= pMP.GetCollisionBounds();

						// Overlap test for the entity's horizontal span against the platform's
						// previous span, using the platform's previous position.
						if ( vMyPos.fX - fSpan0 > vMPPrevPos.fX + xMPBounds.fX0 && vMyPos.fX - fSpan1 < vMPPrevPos.fX + xMPBounds.fX1 )
						{
							// could collide with ourself, use y distance to test which is best
							float fYD		= vMyPos.fY - vMPPrevPos.fY;


							// at the moment its a threshold test - either on (within threshold y) or off (not) - no ramping.
							if ( vMyPos.fY < vMPPrevPos.fY + 3 && vMyPos.fY > vMPPrevPos.fY - 3 )
							{
								if ( m_vVel.fY >= 0 )
								{
									// Assuming the plaform has moved since last frame, create an offset vector to share with our real movement function
									SVector2D vOfsVec = pMP.GetPosition() - vMPPrevPos;

									// Local lateral test
									if ( vOfsVec.fY < vBestOfs.fY )
									{
										vBestOfs	= vOfsVec;
										fClosest	= CMath.FAbs( vMyPos.fX - vMPPrevPos.fX );
									}
									else if ( vOfsVec.fY == vBestOfs.fY )
									{
										// tiebreak - closest platform to our x
										float fX	= CMath.FAbs( vMyPos.fX - vMPPrevPos.fX );
										if ( fX < fClosest )
										{
											vBestOfs	= vOfsVec;
											fClosest	= fX;
										}
									}

									bCol	= true;
								}
							}
						}
					}
				}



				// Actually do the movement
				if ( bCol )
				{
					m_bOnMovingPlatform	= true;
					AddMovingPlatformDelta( vBestOfs );
				}
			}
		}



		/// <summary>
		/// Resolves the move to m_vTargetPos by moving on X first and then on Y against the tile
		/// and platform rects swept this frame. It sets the side collision flags.
		/// </summary>
		protected void DoTileCollisions( float fTimeStep )
		{
			// make sure collision flags are cleared
			// (done while setting them, so looks unneccessary now, but is kept
			// for safety)
			m_bTopCollision		= false;
			m_bBottomCollision	= false;
			m_bLeftCollision	= false;
			m_bRightCollision	= false;


			// Slowly decay the timer for when dropping through a platform, is reset when bottom collision occurs
			m_fRecentTopCollision	= CMath.Max( 0, m_fRecentTopCollision - fTimeStep ); 





			// merge moving platform delta into our movement request
			// used to be added by grapple, but now also used by moving platform client
			m_vTargetPos			+= m_vMovingPlatformDelta;

			m_vPrevMovingPlatformDelta	= m_vMovingPlatformDelta;
			m_vMovingPlatformDelta.fX	= 0;
			m_vMovingPlatformDelta.fY	= 0;






			// World collision testing / solving
			CTileMap map			= m_Manager.GetMap();		// cache this!

			int iTX0	= 0, iTY0 = 0;
			int iTX1	= 0, iTY1 = 0;
			SVector2D vV0, vV1;
			vV0	= SVector2D.Min( ref m_vPos, ref m_vTargetPos );
			vV1	= SVector2D.Max( ref m_vPos, ref m_vTargetPos );

			// The tile range covers the bounds at both the start and end of the move, so the whole
			// swept box is gathered.
			map.GetTileCoords( ref iTX0, ref iTY0, vV0 + new SVector2D( m_Bounds.fX0, m_Bounds.fY0 ) );
			map.GetTileCoords( ref iTX1, ref iTY1, vV1 + new SVector2D( m_Bounds.fX1, m_Bounds.fY1 ) );


			int iTW				= map.GetTileWidth();
			int iTH				= map.GetTileHeight();
			float fTW			= iTW;
			float fTH			= iTH;


			// fetch all required world rects
			m_iNumWorldRects	= 0;
			for ( int iTY=iTY0; iTY<=iTY1; iTY++ )
			{
				for ( int iTX=iTX0; iTX<=iTX1; iTX++ )
				{
					int iTile	= map.GetTile( iTX, iTY );
					if ( iTile <= 0 )
						continue;

					// Get def
					CTileDef pTile		= map.GetTileDef( iTile );
					if ( !pTile.m_bCollidable )
						continue;


					// At most MaxCollisionRects rects are gathered. Tiles or platforms past that
					// limit are skipped for this frame.
					if ( m_iNumWorldRects < MaxCollisionRects )
					{
						CWorldCollisionRect pWR	= m_aWorldRects[m_iNumWorldRects];

						pWR.fX0				= iTX * iTW;
						pWR.fY0				= iTY * iTH;
						pWR.fX1				= pWR.fX0 + fTW;
						pWR.fY1				= pWR.fY0 + fTH;
						pWR.bJumpThrough	= pTile.m_bJumpThrough;
						pWR.movingPlatform	= null;

						if ( pWR.bJumpThrough )
						{
							// tidy up bounds for a jump through tile
							pWR.fY1				= pWR.fY0 + fTH/4;
						}

						pWR.iTile			= iTile;
						pWR.iTX				= iTX;
						pWR.iTY				= iTY;
						// Tile type 3 is the breakable block. It is left out of solid resolution
						// only when this entity can break blocks.
						pWR.bCanBreak		= (m_bCanBreakDestructableBlocks && iTile == 3);
						if ( pWR.bCanBreak )
						{
							// if not below us, disable collision test, only when current frame will be foot level with tile
							if ( m_bOnGround || (m_vVel.fY > 0 && m_vVel.fY < 300) )
							{
								// When grounded or falling slowly, a breakable block at or below
								// foot level still acts solid, so the entity can stand on it.
								if ( pWR.fY0 > m_vPos.fY - 8 )
									pWR.bCanBreak	= false;
							}
						}
						pWR.uFlags			= 0;

						m_iNumWorldRects++;
					}
				}
			}


			int iNumPlats				= CMovingPlatformEntity.GetCount();
			for ( int i=0; i<iNumPlats; i++ )
			{
				CMovingPlatformEntity pMP	= CMovingPlatformEntity.Get(i);

				SVector2D vCurPos			= pMP.GetPosition();
				SVector2D vPrevPos			= pMP.GetPrevPosition();
				CCollisionRect xBounds		= pMP.GetCollisionBounds();

				if ( pMP.IsActive() )
				{
					if ( m_iNumWorldRects < MaxCollisionRects )
					{
						CWorldCollisionRect pWR	= m_aWorldRects[m_iNumWorldRects];

						pWR.fX0				= vCurPos.fX + xBounds.fX0;
						pWR.fY0				= vCurPos.fY + xBounds.fY0;
						pWR.fX1				= vCurPos.fX + xBounds.fX1;
						// A platform rect runs from its current top to its previous top plus extra
						// depth. The depth is its full bounds height when this entity moved down
						// last step and 4 units otherwise, so a fast fall cannot pass through.
						pWR.fY1				= vPrevPos.fY + xBounds.fY0;

						if ( m_vPos.fY > m_vPrevPos.fY )
							pWR.fY1 += xBounds.fY1;
						else
							pWR.fY1	+= 4.0f;

						pWR.bCanBreak		= false;
						pWR.iTile			= 0;
						pWR.iTX				= 0;
						pWR.iTY				= 0;
						pWR.bJumpThrough	= true;
						pWR.uFlags			= CollisionFlagMovingPlatform;
						pWR.movingPlatform	= pMP;

						m_iNumWorldRects++;
					}
				}
			}





			m_vPrevPos				= m_vPos;
			m_vPos.fX				= m_vTargetPos.fX;

			// fetch intermediate X position bounds
			m_xRect.fX0	= m_Bounds.fX0 + m_vPos.fX;
			m_xRect.fX1	= m_Bounds.fX1 + m_vPos.fX;
			m_xRect.fY0	= m_Bounds.fY0 + m_vPos.fY;
			m_xRect.fY1	= m_Bounds.fY1 + m_vPos.fY;

			float fLArb			= 0;
			float fRArb			= 0;
			float fFudge		= 0.01f;

			for ( int i=0; i<m_iNumWorldRects; i++ )
			{
				CWorldCollisionRect pWR		= m_aWorldRects[i];
				if ( pWR.bCanBreak )
					continue;


				if ( !pWR.bJumpThrough )
				{
					// check that we span on Y in each case, otherwise a collision is not happening
					if ( m_xRect.fY1 > pWR.fY0 && m_xRect.fY0 < pWR.fY1 )
					{
						// Pushout is the largest penetration from each side. The deeper side wins,
						// and fFudge leaves a 0.01 gap so the next test does not start
						// overlapping.
						if ( m_xRect.fX0 < pWR.fX1 && m_xRect.fX0 > pWR.fX0 )	fLArb = CMath.Max( pWR.fX1 - m_xRect.fX0, fLArb );
						if ( m_xRect.fX1 > pWR.fX0 && m_xRect.fX1 < pWR.fX1 )	fRArb = CMath.Max( m_xRect.fX1 - pWR.fX0, fRArb );
					}
				}
			}

			if ( fLArb > 0 && fLArb > fRArb )
			{
				m_vPos.fX += fLArb + fFudge;
				m_bLeftCollision = true;
			}
			else if ( fRArb > 0 )
			{
				m_vPos.fX -= fRArb + fFudge;
				m_bRightCollision = true;
			}


			// vIV keeps the post-X position, so jump-through tests use last frame's foot Y.
			SVector2D vIV				= m_vPos;
			m_vPos.fY					= m_vTargetPos.fY;

			m_xRect.fX0	= m_Bounds.fX0 + m_vPos.fX;
			m_xRect.fX1	= m_Bounds.fX1 + m_vPos.fX;
			m_xRect.fY0	= m_Bounds.fY0 + m_vPos.fY;
			m_xRect.fY1	= m_Bounds.fY1 + m_vPos.fY;


			float fTArb			= 0;
			float fBArb			= 0;

			for ( int i=0; i<m_iNumWorldRects; i++ )
			{
				CWorldCollisionRect pWR		= m_aWorldRects[i];
				if ( pWR.bCanBreak )
					continue;


				if ( m_xRect.fX1 > pWR.fX0 && m_xRect.fX0 < pWR.fX1 )
				{
					if ( !pWR.bJumpThrough )
					{
						// check that we span on X in each case, otherwise a collision is not happening
						if ( m_xRect.fY0 < pWR.fY1 && m_xRect.fY0 > pWR.fY0 )	fTArb = CMath.Max( pWR.fY1 - m_xRect.fY0, fTArb );
						if ( m_xRect.fY1 > pWR.fY0 && m_xRect.fY1 < pWR.fY1 )	fBArb = CMath.Max( m_xRect.fY1 - pWR.fY0, fBArb );
					}
					else
					{
						float fWRY1				= pWR.fY1;
						float fWRY0				= pWR.fY0;

						float fMyPrevY			= vIV.fY + m_Bounds.fY1;
						float fMyCurY			= m_xRect.fY1;

						// Jump-through rects only stop an entity whose previous feet were above
						// the rect's bottom, so it can pass up through from below.
						if ( fMyPrevY < fWRY1 )
						{
							if ( fMyCurY >= fWRY0 )
							{
								fBArb = CMath.Max( m_xRect.fY1 - pWR.fY0, fBArb );

								if ( (pWR.uFlags & CollisionFlagMovingPlatform) > 0 )
								{
									m_bOnMovingPlatform = true;
									m_CurrentMovingPlatform = pWR.movingPlatform;
								}
							}
						}
					}
				}
			}

			if ( fTArb > 0 )
			{
				m_vPos.fY += fTArb + fFudge;
				m_bTopCollision = true;
				// Hitting a ceiling opens a 1/12 second window in which a floor contact nudges the
				// entity up by 2 units instead of snapping it onto the floor.
				m_fRecentTopCollision = 1/12.0f;
			}
			else if ( fBArb > 0 )
			{
				// attempt jump through platform slide?
				if ( m_fRecentTopCollision > 0 )
				{
					m_vMovingPlatformDelta.fY	= -2;
					m_bTopCollision				= true;
				}
				else
				{
					m_vPos.fY -= fBArb + fFudge;
				}

				m_bBottomCollision = true;
			}





			if ( m_bCanBreakDestructableBlocks )
			{
				// fetch intermediate Y position bounds
				m_xRect.fX0	= m_Bounds.fX0 + m_vPos.fX;
				m_xRect.fX1	= m_Bounds.fX1 + m_vPos.fX;
				m_xRect.fY0	= m_Bounds.fY0 + m_vPos.fY;
				m_xRect.fY1	= m_Bounds.fY1 + m_vPos.fY;

				// Blocks are broken after resolution, testing against the final position.
				for ( int i=0; i<m_iNumWorldRects; i++ )
				{
					CWorldCollisionRect pWR		= m_aWorldRects[i];
					if ( pWR.iTile != 3 )
						continue;

					// check that we span on Y in each case, otherwise a collision is not happening
					if ( m_xRect.fY1 > pWR.fY0 && m_xRect.fY0 < pWR.fY1 )
					{
						if ( m_xRect.fX1 > pWR.fX0 && m_xRect.fX0 < pWR.fX1 )
						{
							// Collision!
							CDestructableBlockEntity.Destroy( pWR.iTX, pWR.iTY );
						}
					}
				}				
			}



			return;				// done!
		}



		public override bool Update( float fTimeStep )
		{
			return true;
		}



		public override void DebugRender()
		{
			uint uCol1	= 0xFFFF00FF;

			// World tiles that need checking this frame


			// Draw our whole bounds
			CRenderBuffer RB = m_Manager.GetSceneRenderBuffer(1);

			for ( int i=0; i<m_iNumWorldRects; i++ )
			{
				SVector2D p0 = new SVector2D(m_aWorldRects[i].fX0, m_aWorldRects[i].fY0);
				SVector2D p1 = new SVector2D(m_aWorldRects[i].fX1, m_aWorldRects[i].fY1);

				RB.DrawAABB( p0, p1, 0xFFFFFFFF, -20 );
			}

			RB.DrawAABB( m_vPos + new SVector2D(m_Bounds.fX0, m_Bounds.fY0), m_vPos + new SVector2D(m_Bounds.fX1, m_Bounds.fY1), uCol1 );
		}



		public SVector2D GetVelocity() { return m_vVel; }



		// Called by other things like the grapple - moves us our char to keep up with the target.
		public void AddMovingPlatformDelta( SVector2D vOfs )
		{
			m_vMovingPlatformDelta	+= vOfs;
		}



		public CMovingPlatformEntity GetCurrentMovingPlatform()
		{
			return m_CurrentMovingPlatform;
		}
	};
}
