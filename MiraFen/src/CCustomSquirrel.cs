/*
 * Draws a customisable squirrel character from two sprite sheets: a base sheet for the body, tail,
 * eyes and state effects, and an accessory sheet for equipped cosmetics. The static tables define
 * the sprite frames and one definition per cosmetic element, looked up by casting the element enum
 * to an index. Render builds a chain of parented 2D transforms each frame: position and rotation,
 * then overall scale, then body and eyes, then overlays. It then draws each layer at stepped
 * depths, choosing frames from the squirrel state and from the slots saved in the game data.
 * Transforms are reused member objects, so every Render call overwrites the previous call's
 * values.
 */
using TwoDeePSM;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Input;

namespace MiraFen
{
	public class CCustomSquirrel
	{
		/// <summary>
		/// Twelve base-sheet frames, which Render picks by index. The count passed to Init in the
		/// constructor must match this array's length.
		/// </summary>
		private static SSpriteFrame[] s_aSquirrelFrames = new[]	{
			new SSpriteFrame(0, 0, 56, 80, 28, 78),		new SSpriteFrame(60, 30, 52, 50, 18, 48),		new SSpriteFrame(112, 0, 56, 80, 28, 78),		new SSpriteFrame(176, 0, 72, 43, 34, 25),
			new SSpriteFrame(168, 54, 58, 28, 28, 26),		new SSpriteFrame(177, 44, 41, 12, 21, 28),		new SSpriteFrame(176, 62, 64, 22, 32, 4),		new SSpriteFrame(4, 84, 44, 34, 29, 7),
			new SSpriteFrame(54, 84, 44, 34, 29, 7),		new SSpriteFrame(104, 84, 44, 34, 29, 7),		new SSpriteFrame(154, 84, 44, 34, 29, 7),		new SSpriteFrame(66, 6, 26, 10, 27, 6),
		};

		/// <summary>
		/// Twenty-four accessory-sheet frames, indexed by each element's iSprite and by the dino
		/// tail's fixed index 19. Init is given the count 24, which must match this array's length.
		/// </summary>
		private static SSpriteFrame[] s_aSquirrelAccessoryFrames = new[]	{
			new SSpriteFrame(80, 144, 40, 30, 19, 25),		new SSpriteFrame(26, 148, 24, 22, 13, 18),		new SSpriteFrame(200, 150, 40, 14, 20, 8),		new SSpriteFrame(54, 150, 16, 16, 8, 8),
			new SSpriteFrame(128, 138, 60, 35, 31, 30),		new SSpriteFrame(6, 150, 16, 30, 7, 4),		new SSpriteFrame(0, 212, 60, 44, 31, 39),		new SSpriteFrame(76, 196, 50, 58, 30, 62),
			new SSpriteFrame(0, 256, 62, 60, 27, 25),		new SSpriteFrame(128, 172, 80, 64, 32, 26),		new SSpriteFrame(158, 79, 76, 52, 38, 38),		new SSpriteFrame(78, 104, 48, 26, 24, 24),
			new SSpriteFrame(22, 103, 45, 29, 26, 17),		new SSpriteFrame(32, 0, 74, 50, 35, 26),		new SSpriteFrame(170, 8, 80, 56, 36, 27),		new SSpriteFrame(2, 2, 30, 32, 27, 5),
			new SSpriteFrame(6, 182, 44, 28, 34, 15),		new SSpriteFrame(66, 254, 82, 40, 46, 26),		new SSpriteFrame(38, 52, 58, 32, 29, 29),		new SSpriteFrame(113, 2, 52, 50, 12, 53),
			new SSpriteFrame(98, 52, 58, 34, 29, 32),		new SSpriteFrame(184, 240, 68, 46, 36, 41),		new SSpriteFrame(192, 286, 58, 24, 26, 10),		new SSpriteFrame(188, 312, 62, 34, 32, 16),
		};

		/// <summary>
		/// Indexed directly by (int)ECustomizeElement in GetElement and Render, so entry order must
		/// follow the enum's value order. Inserting or reordering entries would attach the wrong
		/// definitions to saved selections.
		/// </summary>
		private static CCustomizeElement[] s_aCustomizeElementDefs = new[] 	{
			new CCustomizeElement(1, ECustomizeSlot.Head,	CLocaliser.GetString("CUSTOM_HEAD_1"), true, 1, -2, -66, true, true, true),
			new CCustomizeElement(5, ECustomizeSlot.Head,	CLocaliser.GetString("CUSTOM_HEAD_2"), true, 0, -5, -65, true, true, true),
			new CCustomizeElement(7, ECustomizeSlot.Head,	CLocaliser.GetString("CUSTOM_HEAD_3"), true, 8, -4, -69, true, true, true),
			new CCustomizeElement(13,ECustomizeSlot.Head,CLocaliser.GetString("CUSTOM_HEAD_4"), true, 9, -6, -65, false, true, true),
			new CCustomizeElement(15,ECustomizeSlot.Head,CLocaliser.GetString("CUSTOM_HEAD_5"), true, 10, -1, -52, true, true, false),
			new CCustomizeElement(17,ECustomizeSlot.Head,CLocaliser.GetString("CUSTOM_HEAD_6"), true, 11, -3, -65, true, true, true),
			new CCustomizeElement(20,ECustomizeSlot.Head,CLocaliser.GetString("CUSTOM_HEAD_7"), true, 13, -3, -65, false, true, false),
			new CCustomizeElement(25,ECustomizeSlot.Head,CLocaliser.GetString("CUSTOM_HEAD_8"), true, 14, -3, -67, true, true, true),
			new CCustomizeElement(0, ECustomizeSlot.Head,CLocaliser.GetString("CUSTOM_HEAD_9"), true, 21,0,-63, true, true, true),
			new CCustomizeElement(2, ECustomizeSlot.Face,CLocaliser.GetString("CUSTOM_FACE_1"), true, 2, -14, 18, true, false, true ),
			new CCustomizeElement(6, ECustomizeSlot.Face,CLocaliser.GetString("CUSTOM_FACE_2"), true, 3, -16, 12, true, false, false ),
			new CCustomizeElement(9, ECustomizeSlot.Face,CLocaliser.GetString("CUSTOM_FACE_3"), true, 12, 0, 6, true, false, true ),
			new CCustomizeElement(19,ECustomizeSlot.Face,CLocaliser.GetString("CUSTOM_FACE_4"), true, 15, 3, 1, true, false, true ),
			new CCustomizeElement(24,ECustomizeSlot.Face,CLocaliser.GetString("CUSTOM_FACE_5"), true, 16, 1, 4, true, false, true ),
			new CCustomizeElement(0, ECustomizeSlot.Face,CLocaliser.GetString("CUSTOM_FACE_6"), true, 22, 0, 0, true, false, true ),
			new CCustomizeElement(3, ECustomizeSlot.Body,CLocaliser.GetString("CUSTOM_BODY_1"), true, 5,-16, -28, false, false, false),
			new CCustomizeElement(8, ECustomizeSlot.Body,CLocaliser.GetString("CUSTOM_BODY_2"), true, 4, 0, 0, false, false, false),
			new CCustomizeElement(10,ECustomizeSlot.Body,CLocaliser.GetString("CUSTOM_BODY_3"), true, 6, 0, 0, false, false, false),
			new CCustomizeElement(12,ECustomizeSlot.Body,CLocaliser.GetString("CUSTOM_BODY_4"), true, 7, 5, 0, false, false, false),
			new CCustomizeElement(16,ECustomizeSlot.Body,CLocaliser.GetString("CUSTOM_BODY_5"), true, 17, 0,-10, true, false, false),
			new CCustomizeElement(21,ECustomizeSlot.Body,CLocaliser.GetString("CUSTOM_BODY_6"), true, 18, 0, 0, false, false, false),
			new CCustomizeElement(23,ECustomizeSlot.Body,CLocaliser.GetString("CUSTOM_BODY_7"), true, 20, 0, 0, false, false, false),
			new CCustomizeElement(0, ECustomizeSlot.Body,CLocaliser.GetString("CUSTOM_BODY_8"), true, 23, 0,-18, false, false, true),
			new CCustomizeElement(4, ECustomizeSlot.Rope,CLocaliser.GetString("CUSTOM_ROPE_1"), false, 1, 0, 0, false, false, false),
			new CCustomizeElement(11,ECustomizeSlot.Rope,CLocaliser.GetString("CUSTOM_ROPE_2"), false, 2, 0, 0, false, false, false),
			new CCustomizeElement(14,ECustomizeSlot.Rope,CLocaliser.GetString("CUSTOM_ROPE_3"), false, 3, 0, 0, false, false, false),
			new CCustomizeElement(18,ECustomizeSlot.Rope,CLocaliser.GetString("CUSTOM_ROPE_4"), false, 4, 0, 0, false, false, false),
			new CCustomizeElement(22,ECustomizeSlot.Rope,CLocaliser.GetString("CUSTOM_ROPE_5"), false, 5, 0, 0, false, false, false),
			new CCustomizeElement(26,ECustomizeSlot.Rope,CLocaliser.GetString("CUSTOM_ROPE_6"), false, 6, 0, 0, false, false, false),
			new CCustomizeElement(0, ECustomizeSlot.Rope,CLocaliser.GetString("CUSTOM_ROPE_7"), false, 7, 0, 0, false, false, false),
		};

		/// <summary>
		/// None maps to null rather than to an index; any other value indexes the table without a
		/// bounds check.
		/// </summary>
		public static CCustomizeElement GetElement( ECustomizeElement eElt )
		{
			if ( eElt == ECustomizeElement.None )
				return null;

			return s_aCustomizeElementDefs[(int)eElt];
		}

		/// <summary>
		/// None counts as unlocked, so an empty slot is always selectable; other elements defer to
		/// the saved game data.
		/// </summary>
		public static bool ElementUnlocked( ECustomizeElement eElt )
		{
			if ( eElt == ECustomizeElement.None )
				return true;

			return CGame.GetInstance().GetGameData().CustomizationElementUnlocked( eElt );
		}

		private CEntityManager m_Manager;

		private CSpriteSet m_Sprites;
		private CSpriteSet m_AccessorySprites;

		private CXForm2D m_xfOrigin = new CXForm2D();
		private CXForm2D m_xfTail = new CXForm2D();
		private CXForm2D m_xfBody = new CXForm2D();
		private CXForm2D m_xfEyes = new CXForm2D();
		private CXForm2D m_xfRot = new CXForm2D();
		private CXForm2D m_xfPupils = new CXForm2D();
		private CXForm2D m_xfOverlay = new CXForm2D();
		private CXForm2D m_xfHat = new CXForm2D();

		/// <summary>
		/// Both sprite sets take their materials from the entity manager, which is kept for the
		/// clock used by the super-jump animation.
		/// </summary>
		public			CCustomSquirrel( CEntityManager mgr )
		{
			m_Manager = mgr;

			m_Sprites = new CSpriteSet();
			m_Sprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.Player ), s_aSquirrelFrames, 12 );

			m_AccessorySprites = new CSpriteSet();
			m_AccessorySprites.Init( m_Manager.GetEntityMaterial( EEntityTexture.PlayerAccessories ), s_aSquirrelAccessoryFrames, 24 );
		}

		/// <summary>
		/// Returns the m_xfBody member itself, which the next Render call re-sets, so callers must
		/// read it before rendering again.
		/// </summary>
		public			CXForm2D Render( CRenderBuffer RB, CSquirrelRenderInfo info, bool bScissor = false, Rect scissorRect = null )
		{
			// Layers are offset from this base depth: tail +0.1, body 0, eyes -0.1, overlays and
			// effects -0.15. fZBias moves them all together.
			float fZ = 8.0f + info.fZBias;

			// These feed the body's two scale arguments. A stretch of 1 gives 0.9 and 1.2, a
			// stretch of 0 gives 1 and 1.
			float fOverallYScale = 1.0f - info.fBodyStretch * 0.1f;
			float fRunY = 1.0f + info.fBodyStretch * 0.2f;

			// fWalkCycle is measured in whole cycles; the eye and tail-whip terms lag it by 0.025
			// and 0.125 of a cycle. A fWalkCycleBlend of 0 removes every oscillation.
			float fJumpTailOscillate = 0.035f * info.fWalkCycleBlend * CMath.Sin( info.fWalkCycle * CMath.TwoPi );
			float fJumpEyeOscillate = 0.05f * info.fWalkCycleBlend * CMath.Sin( (info.fWalkCycle + 0.025f) * CMath.TwoPi );
			float fTailWhip = info.fWalkCycleBlend * CMath.Sin( (info.fWalkCycle + 0.125f) * CMath.TwoPi );

			fRunY += fJumpTailOscillate;

			CGameData gameData = CGame.GetInstance().GetGameData();

			// Scissor state is written on every call, so a call without a rectangle clears one
			// left by an earlier call.
			m_AccessorySprites.m_Material.m_bScissor = bScissor;
			m_AccessorySprites.m_Material.m_ScissorRect = scissorRect;

			m_Sprites.m_Material.m_bScissor = bScissor;
			m_Sprites.m_Material.m_ScissorRect = scissorRect;

			// Look direction is doubled and clamped to ±1, then scaled to at most 3 units. For
			// example, x = 0.25 gives 1.5, and x = 0.7 gives 1.4, which clamps to 1 and yields 3.
			float fX = 3.0f * CMath.Clamp( info.vLookDir.fX * 2.0f, -1.0f, 1.0f );
			float fY = 3.0f * CMath.Clamp( info.vLookDir.fY * 2.0f, -1.0f, 1.0f );

			// The parent is placed at render position plus centre offset, and the child moves back
			// by that offset. Rotation and overall scale therefore pivot on vCentreOffset.
			m_xfRot.Set( info.fOverallRotation, 1.0f, 1.0f, info.vRenderPos.fX + info.vCentreOffset.fX, info.vRenderPos.fY + info.vCentreOffset.fY, 0, null );
			m_xfOrigin.Set( 0, info.fOverallScaleX, info.fOverallScaleY, -info.vCentreOffset.fX, -info.vCentreOffset.fY, 0, m_xfRot );

			m_xfBody.Set( 0, fOverallYScale, fRunY, 0, 0, 0, m_xfOrigin );
			// The eyes rise with stretch: 0 stretch with no bob gives -55, and stretch 1 gives
			// -68.75.
			m_xfEyes.Set( 0, 1, 1, -3.0f, -55.0f * (1.0f + info.fBodyStretch * 0.25f + fJumpEyeOscillate), 0, m_xfOrigin );
			m_xfPupils.Set( 0, 1, 1, fX + 3.0f, fY + 4.0f, 0, m_xfEyes );

			uint iCol = info.uCol;

			ECustomizeElement eBody = gameData.GetCustomizeElement( ECustomizeSlot.Body );
			ECustomizeElement eFace = gameData.GetCustomizeElement( ECustomizeSlot.Face );

			bool bStarGlasses = eFace == ECustomizeElement.StarGlasses;
			bool bZombie = eFace == ECustomizeElement.ZombieFace;

			// The dino body swaps in an accessory tail with a different pivot and a smaller swing
			// (15 and 3.5 against 27.5 and 5).
			if ( eBody == ECustomizeElement.DinoBody )
			{	
				m_xfTail.Set( info.fTailJumpOffset * 15.0f + fTailWhip * 3.5f, 1, 1, 22.0f, 5.0f, 0, m_xfOrigin );
				RB.DrawSprite( m_xfTail, m_AccessorySprites.Get( 19 ), iCol, fZ + 0.1f );
			}
			else	
			{
				m_xfTail.Set( info.fTailJumpOffset * 27.5f + fTailWhip * 5.0f, 1, 1, 24.0f, 0, 0, m_xfOrigin );
				RB.DrawSprite( m_xfTail, m_Sprites.Get( 1 ), iCol, fZ + 0.1f );
			}

			int iBody = info.bSuperSpeed ? 2 : 0;
			RB.DrawSprite( m_xfBody, m_Sprites.Get( iBody ), iCol, fZ );

			// The zombie face hides the eyes and pupils altogether.
			if ( !bZombie )
			{
				// Cough outranks blink, which outranks open eyes; super speed then overrides all
				// three with frame 10.
				int iEyes = info.bCough ? 8 : info.bBlink ? 9 : 7;
			
				if ( info.bSuperSpeed )
					iEyes = 10;
				
				RB.DrawSprite( m_xfEyes, m_Sprites.Get( iEyes ), iCol, fZ-0.1f );

				// Pupils are drawn only over the open-eye frame 7, shifted by the clamped look
				// offset.
				if ( iEyes == 7 )
					RB.DrawSprite( m_xfPupils, m_Sprites.Get( 11 ), iCol, fZ-0.1f );
			}

			// Only slots 0 to 2 are visited. With star glasses, slots 1 and 2 are submitted in
			// reverse order at the same depth.
			for ( int i = 0; i < 3; ++i )
			{
				int iElt = i;

				if ( bStarGlasses )
				{
					if ( iElt == 2 ) iElt = 1;
					else if ( iElt == 1 ) iElt = 2;
				}

				ECustomizeElement eElt = gameData.GetCustomizeElement( (ECustomizeSlot)iElt );

				if ( eElt == ECustomizeElement.None )
					continue;

				CCustomizeElement elt = s_aCustomizeElementDefs[(int)eElt];

				// Hat-type elements give way while invincible or super-jumping, because those
				// states draw their own frames above the head. Mask-type elements give way during
				// super speed. Non-overlay elements are never drawn here.
				bool bSkip = elt.bRemoveWithHat && (info.bInvincible || info.bSuperJump);
				bSkip |= elt.bRemoveWithMask && info.bSuperSpeed;
				bSkip |= !elt.bOverlay;

				if ( bSkip )
					continue;

				// Non-rigid overlays inherit the body's stretch.
				if ( !elt.bRigid )
				{
					m_xfOverlay.Set( 0, 1, 1, elt.fXO, elt.fYO, 0, m_xfBody );
				}
				else
				{
					// Rigid face items follow the eye transform, so they bob with the eyes.
					if ( elt.eSlot == ECustomizeSlot.Face )
					{
						m_xfOverlay.Set( 0, 1, 1, elt.fXO, elt.fYO, 0, m_xfEyes );
					}
					else
					{
						// Other rigid items sit on the origin with offsets scaled by the body
						// factors. They track the stretched body's position while the sprite
						// itself stays unscaled.
						m_xfOverlay.Set( 0, 1, 1, elt.fXO * fOverallYScale, elt.fYO * fRunY, 0, m_xfOrigin );
					}
				}

				RB.DrawSprite( m_xfOverlay, m_AccessorySprites.Get( elt.iSprite ), iCol, fZ - 0.15f );
			}

			if ( info.bSuperJump )
			{
				// The invincible effect sits on the head, so the super-jump frames are raised 6
				// units to clear it.
				float fOffset = 0;
				if ( info.bInvincible )
					fOffset = 6;

				m_xfHat.Set( 0, 1, 1, -1.0f, -62.0f - fOffset, 0, m_xfBody );
				RB.DrawSprite( m_xfHat, m_Sprites.Get( 4 ), iCol, fZ - 0.15f );

				// sin(t·6π) repeats every third of a time unit. Used as the first scale argument,
				// it swings frame 5 between -1 and 1, passing through zero.
				float fOscillate = CMath.Sin( m_Manager.GetAbsoluteTime() * CMath.Pi * 6.0f );

                m_xfHat.Set( 0, fOscillate, 1, 0.0f, -61.0f - fOffset, 0, m_xfBody );
				RB.DrawSprite( m_xfHat, m_Sprites.Get( 5 ), iCol, fZ - 0.15f );
			}
			if ( info.bInvincible )
			{
				// Uses 0.65 of the eye bob and is parented to the origin, so it follows head
				// height without the body scale.
				m_xfHat.Set( 0, 1, 1, -1.0f, -55.0f * (1.0f + info.fBodyStretch * 0.25f + fJumpEyeOscillate*0.65f), 0, m_xfOrigin );
				RB.DrawSprite( m_xfHat, m_Sprites.Get( 3 ), iCol, fZ - 0.15f );
			}

			return m_xfBody;
		}
	}
}
