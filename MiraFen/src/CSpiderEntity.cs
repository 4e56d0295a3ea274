/*
 * Drives and draws a spider enemy that rises and falls on a web thread between two points found in
 * the tile map. Init scans down for a floor and up for a ceiling to fix the thread anchor and both
 * ends of travel, then sizes the visibility radius from that span. Update turns absolute time into
 * a looping phase and plays sounds at phase crossings. It also places the body with an eased curve
 * plus a damped bounce and tests the player for a kill. Render hangs every sprite off one root
 * transform and draws the thread.
 */
using System;
using System.Linq;
using TwoDeePSM;

namespace MiraFen
{
	public class CSpiderEntity : CEntity
	{
		public CSpiderEntity (CEntityManager mgr, CEntityInstanceData inst)
			: base (mgr, inst)
		{
			m_fSpeed = inst.GetSpeed ();
			m_fPhase = inst.GetPhase ();

			m_Enemy = new CEnemy ();
		}

		public override void Init ()
		{
			m_Enemy.Init (this);

			m_xSprites = new CSpriteSet ();
			m_xSprites.Init (m_Manager.GetEntityMaterial (EEntityTexture.EnemySpider), g_aSpiderFrames, 6);

			SetCollisionBounds (20, 20, 16, 22);

			// The spawn moves down 36, and the probe point is taken a further 32 below it.
			m_vPos.fY += 36;

			int iX = 0, iY = 0, iMax = 32;
			SVector2D vPos = m_vPos + new SVector2D (0, 32);
			CTileMap rMap = m_Manager.GetMap ();

			m_vPosA = m_vPos;
			m_vPosB = m_vPos;
			m_vPosTop = m_vPos;

			rMap.GetTileCoords (ref iX, ref iY, vPos);

			// Scans down up to 32 tiles for the first tile above zero. The lower end sits 38 above
			// that tile's top, and if no such tile is found it stays at the spawn position.
			for (int i = 0; i < iMax; ++i)
			{
				if (rMap.GetTile (iX, iY + i) > 0)
				{
					m_vPosB.fY = rMap.GetTileTopLeftPos (iX, iY + i).fY - 38;
					break;
				}
			}

			rMap.GetTileCoords (ref iX, ref iY, vPos);

			// The upward scan includes the probe tile at i = 0. The top of the tile below the hit
			// is the ceiling's underside: the thread anchor sits 4 above it and the upper end 28
			// below it, both raised 30 more for a jump-through tile.
			for (int i = 0; i < iMax; ++i)
			{
				int iTile = rMap.GetTile (iX, iY - i);

				if (iTile > 0)
				{
					m_vPosTop.fY = rMap.GetTileTopLeftPos (iX, iY - i + 1).fY - 4;
					m_vPosA.fY = rMap.GetTileTopLeftPos (iX, iY - i + 1).fY + 28;

					if (rMap.GetTileDef (iTile).m_bJumpThrough)
					{
						m_vPosTop.fY -= 30;
						m_vPosA.fY -= 30;
					}

					break;
				}
			}

			float fRangeMagSq = (m_vPosB - m_vPosA).MagnitudeSquared ();
			float fRangeMag = 0.0f;

			if (fRangeMagSq > 0) fRangeMag = CMath.Sqrt (fRangeMagSq);

			// For example, a 200 unit span gives a radius of 264. The square root is skipped when
			// the span is zero.
			m_fVisCheckRadius = 64 + fRangeMag;

			// The value -1 marks that no phase has been seen yet, so no sound plays on the first
			// active frame.
			m_fPrevT = -1;
		}

		public override bool Update (float fTimeStep)
		{
			if (!m_Enemy.InternalUpdate (fTimeStep))
			{
				return false;
			}

			if (m_Enemy.GetState () == EnemyState.Active)
			{
				float fT = m_Manager.GetAbsoluteTime ();
				float fRope = 4.0f;
				// With speed 2 one cycle lasts 4 / 2 = 2 seconds, and m_fPhase shifts where in the
				// cycle the spider starts.
				float fPeriod = fRope / m_fSpeed;
				float fPhase = CMath.FMod (m_fPhase + fT / fPeriod, 1.0f);

				if (m_fPrevT >= 0)
				{
					// A wrap from above 0.95 to below 0.05 marks the start of a new drop.
					if (fPhase < 0.05f && m_fPrevT > 0.95f)
					{
						CGameSounds.Play (EGameSound.SpiderDrop, 1.0f, 1.0f, m_vPos);
					}

					if (fPhase >= 0.25f && m_fPrevT < 0.25f)
					{
						CGameSounds.Play (EGameSound.SpiderBounce, 1.0f, 1.0f, m_vPos);
					}
				}

				m_fPrevT = fPhase;

				float fBounce;

				// fBounce falls linearly from 1 at phase 0.25 to 0 at 0.75, so phase 0.5 gives
				// 0.5.
				if (fPhase > 0.25f && fPhase < 0.75f)
				{
					float fBouncePhaseT = fPhase - 0.25f;

					fBounce = 1.0f - (fBouncePhaseT * 2.0f);
				}
				else
				{
					fBounce = 0;
				}

				// The first quarter of the cycle covers half of the eased curve, so the fall takes
				// a quarter of the period and the climb three quarters. For example, phase 0.625
				// maps to 0.5 + 0.5 * 0.5 = 0.75.
				if (fPhase < 0.25f)
				{
					fPhase *= 2.0f;
				}
				else
				{
					float fT2 = (fPhase - 0.25f) / (0.75f);

					fPhase = 0.5f + fT2 * 0.5f;
				}

				// The cosine ease gives 0 at A and 1 at B, which is reached at remapped phase 0.5
				// (raw 0.25), then eases back to 0.
				float fTimeWarp = (float)(0.5f * (1.0f - CMath.Cos (fPhase * CMath.Pi * 2.0f)));

				m_vPos = m_vPosA.Lerp (m_vPosB, fTimeWarp);

				float fBlearghMagBackUp = 16;

				// The result is zero or negative: it is 0 when fBounce is 0 or 1, and at fBounce
				// 1/6 it is -1/3, which lifts the body by about 5.3 units.
				m_fBounce = CMath.Cos (fBounce * CMath.Pi * 6) * fBounce - fBounce;

				m_vPos.fY += m_fBounce * fBlearghMagBackUp;

				// m_vPos is rebuilt from the lerp every frame, so this sway never builds up. It
				// grows toward B to at most 12.5 units and is skipped unless B lies below A, which
				// also keeps the divisor nonzero.
				if (m_bVisCheck)
				{
					if (m_vPosB.fY > m_vPosA.fY)
					{
						float fProg = (m_vPos.fY - m_vPosA.fY) / (m_vPosB.fY - m_vPosA.fY);

						m_vPos.fX += fProg * 12.5f * CMath.Sin (GetAbsoluteTime () * 3.5f);
					}

					EPlayerEnemyCollision eCol = m_Manager.GetPlayer ().EnemyCollisionTest (this, true, true);

					// Being jumped on, or touched while the player is invulnerable, kills the
					// spider.
					if (eCol == EPlayerEnemyCollision.KillJumpOn
						|| eCol == EPlayerEnemyCollision.KillInvuln)
					{
						m_Enemy.SetDead (false);
					}
				}
			}

			return true;
		}

		public override void Render ()
		{
			CRenderBuffer rRend = m_Manager.GetSceneRenderBuffer (0);
			float fTAbs = GetAbsoluteTime () * 5;

			float fSpitePos = CMath.Sin (fTAbs) * 5.0f;
			float fSpiderPos = GetAbsoluteTime () * 3.0f;

			float fMoveUp = CMath.Sin (fTAbs) * 10.0f;
			float fMoveDown = CMath.Cos (fTAbs) * 10.0f;

			SVector2D vPlayerDir = m_Manager.GetPlayer ().GetPosition () - m_vPos;
			vPlayerDir.Normalize ();

			// Shifts the fly sprite up to 5 units toward the player's side.
			float fPlayDir = vPlayerDir.fX * 5.0f;

			float fBounce2 = 0.03f * CMath.Sin (GetAbsoluteTime () * 6);

			// m_fBounce is never positive, so subtracting it stretches the knees sprite wider and
			// flatter during a bounce.
			fBounce2 -= m_fBounce * 0.09f;

			// Every transform hangs off xOverall, and xSpider hangs off xFly, so moving or
			// spinning the root carries all parts. A -1 X scale mirrors a sprite for the opposite
			// side.
			CXForm2D xOverall = CXForm2D.GetTempInstance ();
			CXForm2D xKnees = CXForm2D.GetTempInstance ();
			CXForm2D xAbdomen = CXForm2D.GetTempInstance ();
			CXForm2D xLegs2 = CXForm2D.GetTempInstance ();
			CXForm2D xLegs3 = CXForm2D.GetTempInstance ();
			CXForm2D xLegs4 = CXForm2D.GetTempInstance ();
			CXForm2D xFly = CXForm2D.GetTempInstance ();
			CXForm2D xSpider = CXForm2D.GetTempInstance ();

			xOverall.Set (fSpitePos + m_Enemy.m_fDeathSpin, 1, 1, m_vPos.fX, m_vPos.fY, 0, null);
			xKnees.Set (0, 1 + fBounce2, 1 - fBounce2, 0, 0, 0, xOverall);
			xLegs2.Set (fMoveDown - m_fBounce * 10, 1, 1, 20, 9, 0, xOverall);
			xLegs3.Set (-fMoveDown + m_fBounce * 10, -1, 1, -20, 9, 0, xOverall);
			xLegs4.Set (fMoveUp, 1, 1, 4, 28, 0, xOverall);
			xAbdomen.Set (-fMoveUp, -1, 1, -4, 28, 0, xOverall);
			xFly.Set (-fSpitePos * 0.5f, 1, 1, 0, (1 - fBounce2) * 23, 0, xOverall);
			xSpider.Set (0, 1, 1, fPlayDir, -3, 0, xFly);

			// The web polyline
			m_aWebPoints [0] = m_vPosTop;
			m_aWebPoints [1] = m_vPos;

			uint uWebColour = uint.MaxValue;

			if (m_Enemy.GetState () == EnemyState.Dying)
			{
				m_aWebPoints [1] = m_Enemy.m_vDeathPos;

				// While dying, the thread ends at the death position and its alpha is (timer -
				// 0.5) * 2, floored at 0, so a timer of 0.75 gives 0.5.
				uWebColour = CRender.ReplaceAlpha (uWebColour, CMath.Max (0, (m_Enemy.m_fStateTimer - 0.5f) * 2.0f));
			}

			rRend.DrawThickLine (m_Manager.GetEntityMaterial (EEntityTexture.EnemySpider), m_aWebPoints, 2, 10.0f, 10.2f, uWebColour,
				0.9f, 1.0f, 0.0f, 1.0f);

			rRend.DrawSprite (xLegs2, m_xSprites.Get (1), m_Enemy.m_uCol, 10.0f);
			rRend.DrawSprite (xLegs3, m_xSprites.Get (1), m_Enemy.m_uCol, 10.0f);
			rRend.DrawSprite (xLegs4, m_xSprites.Get (2), m_Enemy.m_uCol, 10.0f);
			rRend.DrawSprite (xAbdomen, m_xSprites.Get (2), m_Enemy.m_uCol, 10.0f);
			rRend.DrawSprite (xKnees, m_xSprites.Get (0), m_Enemy.m_uCol, 10.0f);
			rRend.DrawSprite (xFly, m_xSprites.Get (m_Enemy.m_xBlinker.Blink () ? 3 : 4), m_Enemy.m_uCol, 10.0f);
			rRend.DrawSprite (xSpider, m_xSprites.Get (5), m_Enemy.m_uCol, 10.0f);
		}

		private SVector2D m_vPosA;
		private SVector2D m_vPosB;
		private SVector2D m_vPosTop;
		private float m_fSpeed;
		private float m_fPhase;
		private float m_fPrevT;

		private CSpriteSet m_xSprites;

		private float m_fBounce;

		private SVector2D[] m_aWebPoints = new SVector2D[2];

		/// <summary>
		/// Six frames, matching the count passed to Init. Render uses indices 0 to 5.
		/// </summary>
		private static SSpriteFrame[] g_aSpiderFrames =
		{
			new SSpriteFrame( 4, 4, 56, 60, 28, 30 ), // Body

			new SSpriteFrame( 64, 12, 38, 69, 10, 27 ), // Leg

			new SSpriteFrame( 64, 80, 20, 20, 7, 4 ),

			new SSpriteFrame( 8, 97, 42, 20, 23, 10 ), // Back
			new SSpriteFrame( 8, 65, 42, 20, 23, 10 ), // Front

			new SSpriteFrame( 18, 86, 28, 10, 13, 5 ), // Fly
		};
	}
}
