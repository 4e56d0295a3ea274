/*
 * Animates and draws a caterpillar-style ground enemy from a nine-frame sprite sheet. Init binds
 * the enemy helper, loads the sprites, picks the facing from the placed instance's X scale and
 * creates a landing-dust emitter. Update defers to the enemy helper and the ground-enemy base,
 * then, while active and visible, dies on a KillJumpOn or KillInvuln player collision. Render
 * rebuilds a transform tree each frame from the walk cycle and the player's position.
 * AdjustAttachedPickup places a carried pickup using the same walk-cycle phase.
 */
using System;
using Sce.PlayStation.Core;
using TwoDeePSM;

namespace MiraFen
{
	public class CCaterpillarEntity : CGroundEnemyEntity
	{
		/// <summary>
		/// Nine frames, and Init passes the count 9 with this table, so adding or removing a frame
		/// means changing both. Indices 7 and 8 are used directly by Render for the two antennae.
		/// </summary>
		private SSpriteFrame[] g_aCaterpillarFrames = new SSpriteFrame[] {
			new SSpriteFrame( 12,  20, 36, 44, 18, 42 ),
			new SSpriteFrame( 48,  21, 20, 43, 10, 41 ),
			new SSpriteFrame( 68,  22, 20, 42, 10, 40 ),
			new SSpriteFrame( 88,  24, 20, 40, 10, 38 ),
			new SSpriteFrame(108,  26, 20, 38, 10, 36 ),
			new SSpriteFrame(  8,   0, 36, 18, 18, 11 ),
			new SSpriteFrame( 44,   4, 28, 10, 22,  5 ),
			new SSpriteFrame( 89,   0, 16, 26, 11, 20 ),
			new SSpriteFrame(109,   0, 16, 26,  3, 20 )
		};





		protected CSpriteSet		m_xSprites;
		protected CParticleEmitter	m_pDustParticles;

		/// <summary>
		/// The collision bounds set here are replaced by the call at the end of Init.
		/// </summary>
		public CCaterpillarEntity( CEntityManager mgr, CEntityInstanceData inst )
			:
			base( mgr, inst )
		{
			SetCollisionBounds( 28.0f, 28.0f, 28.0f, 28.0f );
			m_fVisCheckRadius = 64.0f;
			m_fSpeed = inst.GetSpeed();
			m_xSprites = new CSpriteSet();
		}

		override public void Init()
		{
			m_Enemy.Init( this );

			base.Init();

			m_fSpeedScale = 80.0f;

			m_xSprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.EnemyCaterpillar ), g_aCaterpillarFrames, 9 );

			// A negative X scale on the placed instance gives direction +1; any other value, zero
			// included, gives -1.
			m_fDirection = m_InstanceData.GetXForm().m_fXScale < 0.0f ? 1.0f : -1.0f;
			m_fJumpVelocity = 0.0f;

			m_pDustParticles = new CParticleEmitter( m_Manager, m_Manager.GetParticleDef( EParticleDef.LandingDust ), m_vPos );

			SetCollisionBounds( 40.0f, 40.0f, 30.0f, 0.0f );
		}

		override public bool Update( float fTimeStep )
		{
			// A false result ends the update and is passed back to the caller, and the dust
			// emitter is not advanced on that frame.
			if( !m_Enemy.InternalUpdate( fTimeStep ) )
				return false;

			base.Update( fTimeStep );

			if( m_Enemy.GetState() == EnemyState.Active )
			{
				if(  m_bVisCheck )
				{
					EPlayerEnemyCollision eCollision = m_Manager.GetPlayer().EnemyCollisionTest( this, true, true );
					if( eCollision == EPlayerEnemyCollision.KillJumpOn || eCollision == EPlayerEnemyCollision.KillInvuln )
					{
						m_Enemy.SetDead( false );
					}
				}

				// Dust fires when the entity is grounded while the airborne timer is above 0.1 s,
				// so shorter airborne spells make no puff.
				if( m_bOnGround && m_fTimeAirborne > 0.1f )
				{
					m_pDustParticles.SetPosition( m_vPos );
					m_pDustParticles.Trigger();
				}
			}

			// This runs outside the Active check, so puffs already emitted keep animating after
			// the enemy leaves that state.
			m_pDustParticles.Update( fTimeStep, 1.0f );

			return true;
		}

		override public void Render() {
			// Both values are forced on every frame, so the sway and wiggle below run at full
			// strength and every m_fBodyStretch term comes out as zero.
			m_fWalkCycleBlend = 1.0f;
			m_fBodyStretch = 0.0f;

			float fPitch = CMath.SmoothStep( m_fJumpTimer );

			CRenderBuffer pSceneBuffer = m_Manager.GetSceneRenderBuffer( 0 );

			CXForm2D xRoot = CXForm2D.GetTempInstance();
			CXForm2D xBaseBody = CXForm2D.GetTempInstance();
			CXForm2D xSegment = CXForm2D.GetTempInstance();
			CXForm2D xHead = CXForm2D.GetTempInstance();
			CXForm2D xBeard = CXForm2D.GetTempInstance();
			CXForm2D xAntenna = CXForm2D.GetTempInstance();

			const float fValknutZOfs = 30.0f;

			float fRollAng = -m_fDirection * fPitch * ( 360.0f );
			float fSway = 6.0f * m_fWalkCycleBlend * CMath.Cos( m_fWalkCycle * CMath.Pi * 6.0f );

			// The direction is doubled before clamping, so an X component of 0.5 or more
			// saturates. For example, a player straight ahead gives 2, which clamps to 1, so fDirX
			// is 3. The sign is flipped for direction +1 to match the root's X scale of
			// -m_fDirection.
			SVector2D vTargetDir = m_Manager.GetPlayer().GetPosition() - m_vPos; vTargetDir.Normalize(); vTargetDir *= 2.0f;
			float fDirX = 3.0f * CMath.Clamp( vTargetDir.fX, -1.0f, 1.0f );
			float fDirY = 2.0f;
			if( m_fDirection > 0.0f ) fDirX = -fDirX;

			// The root is offset by -30 in Y and carries the death spin and facing flip. The body
			// child adds the 30 back, so the spin pivots at the offset point while the sprites
			// stay anchored at m_vPos.
			xRoot.Set( m_Enemy.m_fDeathSpin, -m_fDirection, 1.0f, m_vPos.fX, m_vPos.fY - fValknutZOfs, 0.0f );
			xBaseBody.Set( 0.0f, 1.0f, 1.0f, 0.0f, fValknutZOfs, 0.0f, xRoot );

			float fLegSpreadBack = (1.0f - 0.3f*m_fBodyStretch) * (-20.0f + 4.0f * CMath.Cos( m_fWalkCycle * CMath.Pi * 6.0f ));
			float fLegSpreadFore = (1.0f - 0.3f*m_fBodyStretch) * ( 20.0f + 4.0f * CMath.Cos( ( m_fWalkCycle + 0.25f ) * CMath.Pi * 6.0f ));
			float fLegSpreadAvg = (fLegSpreadBack + fLegSpreadFore) * 0.5f;
			float fBackZ = -22.0f - 6.0f * CMath.Sin( m_fWalkCycle * CMath.Pi * 6.0f );
			float fForeZ = 38.0f + 6.0f * CMath.Cos( m_fWalkCycle * CMath.Pi * 6.0f );
			// Segments run from fForeZ at i = 0 (fAmt 1) towards fBackZ, stopping at fAmt 1/7 at i
			// = 6. Each one is drawn over the previous, ending with BodySeg1.
			for( int i = 0 ; i <= 6 ; i++ )
			{
				float fAmt = 1.0f - (float)i / 7.0f;
				float fZOfs = CMath.Lerp( fBackZ, fForeZ, fAmt );

				ECaterpillarSprite[] aSegments = new ECaterpillarSprite[] { ECaterpillarSprite.BodySeg4, ECaterpillarSprite.BodySeg4, ECaterpillarSprite.BodySeg3, ECaterpillarSprite.BodySeg3, ECaterpillarSprite.BodySeg2, ECaterpillarSprite.BodySeg2, ECaterpillarSprite.BodySeg1 };

				// The phase shifts by fAmt*0.225 per segment, so a ripple travels along the body.
				// The Y scale gains the wiggle while the X scale loses half of it.
				float fWiggle = 0.06f * m_fWalkCycleBlend * CMath.Cos( (fAmt*0.225f + m_fWalkCycle) * CMath.Pi * 6.0f );
				float fSx = 1.0f - m_fBodyStretch * 0.15f - fWiggle*0.5f, fSy = 1.0f + m_fBodyStretch*0.3f + fWiggle;
				xSegment.Set( 0.0f, fSx, fSy, fZOfs, 0.0f, 0.0f, xBaseBody );
				pSceneBuffer.DrawSprite( xSegment, m_xSprites.Get( (int)aSegments[ i ] ), m_Enemy.m_uCol, 10.0f );
			}

			float fWiggle1 = 0.06f * m_fWalkCycleBlend * CMath.Cos( (0.0f + m_fWalkCycle) * CMath.Pi * 6.0f );
			float fSx1 = 1.0f - m_fBodyStretch * 0.15f - fWiggle1*0.5f, fSy1 = 1.0f + m_fBodyStretch*0.3f + fWiggle1;
			// The head group sits 9 units past the back end and uses the wiggle for fAmt 0.
			float fZOfs1 = fBackZ - 9.0f;
			xSegment.Set( 0.0f, fSx1, fSy1, fZOfs1, 0.0f, 0.0f, xBaseBody );
			// The antennae sit 6 units either side of fZOfs1 - 2, at 40 times the head's Y scale,
			// and sway in opposite directions.
			xAntenna.Set( fSway, 1.0f, 1.0f, (fZOfs1 - 2.0f) - 6.0f,  fSy1 * -40.0f, 0.0f, xBaseBody );
			pSceneBuffer.DrawSprite( xAntenna, m_xSprites.Get( 7 ), m_Enemy.m_uCol, 10.0f );
			xAntenna.Set( -fSway, 1.0f, 1.0f, (fZOfs1 - 2.0f) + 6.0f,  fSy1 * -40.0f, 0.0f, xBaseBody );
			pSceneBuffer.DrawSprite( xAntenna, m_xSprites.Get( 8 ), m_Enemy.m_uCol, 10.0f );

			pSceneBuffer.DrawSprite( xSegment, m_xSprites.Get( (int)ECaterpillarSprite.Head ), m_Enemy.m_uCol, 10.0f );



			// Head

			xHead.Set( 0.0f, 1.0f, 1.0f, fZOfs1 - 7.0f, fSy1 * -22.0f, 0.0f, xBaseBody );
			// The pupils hang off the head and shift by fDirX toward the player. fDirY is fixed,
			// so their Y offset is 0.
			xBeard.Set( 0.0f, 1.0f, 1.0f, fDirX + 6.0f, fDirY - 2.0f, 0.0f, xHead );

			// While blinking, the eyes are drawn in 0xFF000000 instead of the enemy colour and the
			// pupils are skipped.
			if( m_Enemy.m_xBlinker.Blink() )
			{
				pSceneBuffer.DrawSprite( xHead, m_xSprites.Get( (int)ECaterpillarSprite.Eyes ), 0xFF000000, 10.0f );
			}
			else
			{
				pSceneBuffer.DrawSprite( xHead, m_xSprites.Get( (int)ECaterpillarSprite.Eyes ), m_Enemy.m_uCol, 10.0f );
				pSceneBuffer.DrawSprite( xBeard, m_xSprites.Get( (int)ECaterpillarSprite.Pupils ), m_Enemy.m_uCol, 10.0f );
			}


			// Particles
			m_pDustParticles.Render( pSceneBuffer );
		}

		override public void AdjustAttachedPickup( ref SVector2D rvPos, ref float rfRot )
		{
			// This uses the body's 6π frequency with a small phase lead. For example, with fSway
			// at 2 and zero stretch, X moves by 2, fY drops by 50, and the rotation is -10 times
			// the direction.
			float fSway = 2.0f * m_fWalkCycleBlend * CMath.Cos( (0.05625f + m_fWalkCycle) * CMath.Pi * 6.0f );
			rfRot = -m_fDirection * 10.0f;
			rvPos = m_vPos;
			rvPos.fX += fSway;
			rvPos.fY -= ( 48.0f + fSway + m_fBodyStretch*16.0f );
		}
	}
}
