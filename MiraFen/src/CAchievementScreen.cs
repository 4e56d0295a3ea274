/*
 * Builds and draws a scrolling list of achievements. Enter gathers each achievement whose
 * definition and state are both available and that is not hidden, marks it earned from its
 * progress, and works out the scroll range from the row count. Each frame, UpdateAndRender moves
 * the header with the screen transition and draws the awarded and total points, a scroll bar and a
 * stencil Clear band over the header. A small state machine then picks between the list, a waiting
 * spinner and an error message, and the arrow button pops the screen.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Environment;

using TwoDeePSM;

namespace MiraFen
{
	public class CAchievementScreen : CUIScreen
	{

		/// <summary>
		/// Compared with m_fTimeout, which gathers fTimeStep in the WaitingForLive state;
		/// RenderAchievements also uses it as the left offset of the list columns.
		/// </summary>
		private const float m_fTimeoutDuration = 360.0f;

		private const float PI = CMath.Pi;

		private CButtonState m_xOKButton;
		
		/// <summary>
		/// The touch area spans the full width but leaves out 100 pixels at the top and bottom;
		/// PixelsScrolled from it drives m_fScroll.
		/// </summary>
		private CTouchScroller m_xScroller;

		private CMaterial m_ScrollMaterial;
		private CSpriteSet m_ScrollSprites;

		/// <summary>
		/// m_fScroll is a fraction from 0 to 1. m_fScrollDist is the negative pixel distance of a
		/// full scroll, so pixels divided by it give the change in that fraction.
		/// </summary>
		private float m_fScroll;
		private float m_fScrollDist;
		private float m_fAdjust;

		private float m_fBasicHeight;
		private float m_fDescriptionHeight;
		/// <summary>
		/// Row pitch: one name line, one description line, plus m_fAdjust as a gap.
		/// </summary>
		private float m_fAchiOffset;

		private CMaterial m_TitleMaterial;
		private CSpriteDef m_TitleSprite;

		private CMaterial m_IconMaterial;
		private CSpriteSet m_IconSprites;

		private CMaterial m_StencilMaterial;

		private List<SAchievement> m_AchievementList;
		private int m_GamerScore;

		private EAchievementScreenState m_ScreenState;
		private float m_fTimeout;
		/// <summary>
		/// Gathered only in RenderWait, where it sets the angle of the spinner.
		/// </summary>
		private float fTime;

		private CWordWrapper xWrapper;

		/// <summary>
		/// Indexed by EIconSprite values and by AchievementDef.iIcon; the five frames match the
		/// count given to Init below.
		/// </summary>
		private SSpriteFrame[] g_aIconFrames = new SSpriteFrame[]
		{
			new SSpriteFrame (   0,   0, 74, 74, 37, 37),
			new SSpriteFrame (   0,  74, 74, 74, 37, 37),
			new SSpriteFrame (   0, 148, 74, 74, 37, 37),
			new SSpriteFrame (   0, 222, 74, 74, 37, 37), // AchievementLocked
			new SSpriteFrame (   0, 310, 42, 44, 20, 22), // AchievementScore
		};

		/// <summary>
		/// Frame 0 is the scroll track and frame 1 the thumb, as drawn in UpdateAndRender.
		/// </summary>
		private SSpriteFrame[] g_aScrollFrames = new SSpriteFrame[]
		{
			new SSpriteFrame (   0,   0,  40, 488,  21, 244),
			new SSpriteFrame (  42,   0,  26,  72,  13,  36),
		};

		public CAchievementScreen(CUI pUI) : base(pUI)
		{
			m_fAdjust = 10.0f;
			fTime = 0.0f;

			m_xOKButton = new CButtonState();

			m_xScroller = new CTouchScroller ();
			m_xScroller.Init( 
				CRender.Get2DLeftX(), 
				CRender.Get2DTopY() + 100, 
				CRender.Get2DRightX(), 
				CRender.Get2DBottomY() - 100, 
				false );

			m_ScrollMaterial = m_pUI.GetMaterial(EUITexture.ProgressTree).Clone();
			m_ScrollSprites = new CSpriteSet();
			m_ScrollSprites.Init(m_ScrollMaterial, g_aScrollFrames, 2);

			m_IconMaterial = m_pUI.GetMaterial(EUITexture.Achievements).Clone();
			m_IconMaterial.m_eStencilMode = EStencilMode.Test;
			m_IconSprites = new CSpriteSet();
			m_IconSprites.Init(m_IconMaterial, g_aIconFrames, 5);

			m_TitleMaterial = m_pUI.GetMaterial(EUITexture.XBLTitleBar).Clone();
			m_TitleSprite = new CSpriteDef();
			m_TitleSprite.Init(m_TitleMaterial, 0.0f, 1.0f, 1024.0f, 512.0f, 0.0f, 0.0f);

			m_fBasicHeight = m_pUI.GetFontSize( EUIFontSize.Small );
			m_fDescriptionHeight = m_pUI.GetFontSize ( EUIFontSize.Smaller );
			m_fAchiOffset = m_fBasicHeight + m_fDescriptionHeight + m_fAdjust; 

			// Placeholder range for 20 rows; Enter works it out again from the real row count.
			m_fScrollDist = -1.0f * ( m_fBasicHeight + m_fDescriptionHeight ) * 20.0f;

			m_StencilMaterial = CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
			m_StencilMaterial.m_eStencilMode = EStencilMode.Clear;

			m_AchievementList = new List<SAchievement>(20);
			m_GamerScore = 0;

			xWrapper = new CWordWrapper();
			xWrapper.Init( m_pMainFont, 800, m_pUI.GetFontSize (EUIFontSize.Normal), -0.1f, 0.2f );

		}

		/// <summary>
		/// Resets scroll and button state, rebuilds the list from the game data and restarts the
		/// state machine at Init.
		/// </summary>
		public override void Enter()
		{
			m_fScroll = 0.0f;
			m_xOKButton.Reset();
			m_xScroller.Reset ();

			// Fill list
			m_AchievementList.Clear();

			for( int i = 0; i < (int)EAchievement.NUM_ACHIEVEMENTS; i++ )
			{
				SAchievement Achievement = new SAchievement();
				CAchievementDef AchievementDef = CAchievements.GetAchievementDef( (EAchievement)i );
				CAchievementState AchievementState = m_pUI.GetGameData().GetAchievementState( (EAchievement)i );
				if( (AchievementDef!=null) && (AchievementState!=null) )
				{
					bool bIsEnabled = true;
					// With bIsEnabled set to true, this is just AchievementDef.bHidden.
					bool bIsHidden = AchievementDef.bHidden && bIsEnabled;
					if( !bIsHidden )
					{					
						Achievement.AchievementDef = AchievementDef;
						Achievement.State = AchievementState;
						// Earned once progress reaches or passes the target, for example 5 of 5 or
						// 6 of 5.
						Achievement.bEarned = AchievementState.iLocalProgress >= AchievementDef.iTargetProgress;

						m_AchievementList.Add ( Achievement );
					}
				}
			}


			// Six rows fit in view, so only the rows beyond six scroll. With 10 rows and a pitch
			// of 50, the distance is -50 * 4 = -200.
			m_fScrollDist = -1.0f * m_fAchiOffset * ( m_AchievementList.Count - 6 );
			m_GamerScore = CAchievements.GetAwardedPoints();
			m_ScreenState = EAchievementScreenState.Init;
		}

		public override void Exit()
		{
		}

		public override void UpdateAndRender(float fTimeStep)
		{
			if( m_ScreenState == EAchievementScreenState.Display )
			{
				// Touch input is only advanced while the list is shown.
				m_xScroller.Update(fTimeStep);
			}
			// Pixels are turned into a fraction and clamped. With m_fScrollDist at -200, a
			// movement of -20 pixels adds 0.1.
			m_fScroll = CMath.Clamp(m_fScroll + m_xScroller.PixelsScrolled() / m_fScrollDist, 0.0f, 1.0f);

			CRenderBuffer pRB = CRender.Get2DRenderBuffer();
			CXForm2D pTransform = CXForm2D.GetTempInstance();

			float fA,fY;
			float fYOffset = 230.0f;
			float fBanner = 240;

			// fY is -230 times the factor returned by TransitionAnim, which lifts the header and
			// every control placed relative to it; fA is the alpha used later for the list and
			// scroll bar.
			fY = -fYOffset * TransitionAnim (0, 1, 0.0f, false, out fA);

			pRB.DrawSpriteRect(m_TitleSprite,
				CRender.Get2DLeftX(),
				CRender.Get2DTopY() + fY,
				CRender.Get2DRightX(),
				600,
				0xffffffff,
				0.0f);

			SVector cTitleText = m_pUI.GetColour(EUIColour.PlainText);

			m_pUI.TitleEx (CLocaliser.GetString ("UI_ACHIEVEMENTS_TITLE"), CRender.Get2DCentreX () - fBanner, 50.0f + fY, ((int)ETextAlign.Middle | (int)ETextAlign.Centre));


			// Scales a 75-pixel offset by the screen height against 1024; a bottom of 512 would
			// give 37.5.
			float fIconSizeOffset = CRender.Get2DBottomY () / 1024.0f * 75.0f;
			bool bOK = m_pUI.ArrowButton( m_xOKButton,
				CRender.Get2DRightX () - fIconSizeOffset - 50,
				fY + CRender.Get2DTopY () + fIconSizeOffset + 5.0f,
				false, false, ((int)ETextAlign.Middle | (int)ETextAlign.Centre));

			m_pMainFont.RenderString(string.Format ("{0}/{1}", m_GamerScore, CAchievements.GetTotalPoints()),
				CRender.Get2DRightX () - fIconSizeOffset - 185.0f,
				fY + CRender.Get2DTopY () + fIconSizeOffset - 17.5f,
				m_pUI.GetFontSize (EUIFontSize.Button),
				2,
				ref cTitleText,
				float.MaxValue);
			
			pTransform.Set(0, 1.0f, 1.0f, CRender.Get2DRightX () - fIconSizeOffset - 155, fY + CRender.Get2DTopY () + fIconSizeOffset + 5.00f, 0, null);
			pRB.DrawSprite(pTransform, m_IconSprites.Get((int)EIconSprite.GScore), cTitleText.ToARGB(), 0.0f);

			// The scroll bar fades with the transition but never goes above 40% alpha.
			float fC = CMath.Min (0.4f, fA);
			uint ui32Col2 = CRender.RGBA( fC, fC, fC, fC);

			float fScrollX = CRender.Get2DRightX () - 96.0f;

			float fScrollY = CRender.Get2DMiddleY () + 50.0f;
				

			pTransform.Set(0, 1.0f, 1.0f, fScrollX, fScrollY, 0, null); 
			pRB.DrawSprite(pTransform, m_ScrollSprites.Get(0), ui32Col2, 2.0f);

			// The thumb slides up to 208 pixels either side of the track centre: a scroll of 0
			// gives -208, 0.5 gives 0 and 1 gives +208.
			float fSlide = (m_fScroll - 0.5f) * 416.0f;
		
			pTransform.Set(0, 1.0f, 1.0f, fScrollX, fScrollY + fSlide, 0, null);
			pRB.DrawSprite(pTransform, m_ScrollSprites.Get(1), ui32Col2, 0);


			// Drawn with the stencil Clear material across the top 97.5 pixels before the rows,
			// whose icons and text are drawn with stencil testing.
			pRB.DrawRect(
				m_StencilMaterial,
				CRender.Get2DLeftX(),
				CRender.Get2DTopY(),
				CRender.Get2DRightX(),
				CRender.Get2DTopY() + 97.5f,
				0xffffffff,
				0.0f);

			switch (m_ScreenState) 
			{
				case EAchievementScreenState.Init:
				{
					// Init leaves only when stats are idle and authenticated; the list is kept on
					// the device, so it shows at once. WaitingForLive is not entered.
					if( !CStats.IsBusy() && CStats.IsAuthenticated() )
					{
						m_ScreenState = EAchievementScreenState.Display;
					}
					break;
				}
				case EAchievementScreenState.WaitingForLive:
				{
					// Adds time while waiting; at m_fTimeoutDuration the state switches to Error
					// instead of drawing the spinner.
					m_fTimeout += fTimeStep;
					if( m_fTimeout >= m_fTimeoutDuration )
					{
						// too much time, simply fail
						m_ScreenState = EAchievementScreenState.Error;
					}
					else
					RenderWait(pRB, fA, fTimeStep);
					break;
				}
				case EAchievementScreenState.Display:
				{
					RenderAchievements(pRB, fA);
					break;
				}
				case EAchievementScreenState.Error:
				{		
					string szLeaderboardError = CLocaliser.GetString("UI_LEADERBOARD_ERROR");		
					xWrapper.Wrap(ref szLeaderboardError);
					xWrapper.Render( CRender.Get2DCentreX(), CRender.Get2DMiddleY(), 17, ref cTitleText, ref cTitleText);

					break;
				}
			}

			// The press is acted on only after the whole frame has been drawn.
			if (bOK)
			{
				m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
			}

		}

		/// <summary>
		/// Lays out the rows from 200 pixels above the middle, one pitch apart and shifted by the
		/// scroll. The icon is drawn left of fXL, the name and description at fXL, and the points
		/// and score icon at fXR, 720 pixels to the right. Font stenciling is turned on for the
		/// loop and off again afterwards.
		/// </summary>
		public void RenderAchievements( CRenderBuffer pRB, float fA )
		{
			// Data
			float fXL = CRender.Get2DCentreX () - m_fTimeoutDuration;
			float fXR = fXL + 720;
			float fY = CRender.Get2DMiddleY () - 200.0f;
			
			uint ui32Col = CRender.RGBA(fA, fA, fA, fA);
		
			SVector cPlainText = m_pUI.GetColour(EUIColour.PlainText);	
			SVector cTitleText = m_pUI.GetColour(EUIColour.TitleText);		
			SVector cGreyedOut = m_pUI.GetColour (EUIColour.GreyedText);

			// Turns the fraction back into a pixel offset; m_fScrollDist is negative, so the rows
			// move up as the fraction grows.
			float fScroll = m_fScroll * m_fScrollDist;
			
		
			m_pMainFont.SetStencil(true);
		
			CXForm2D pTransform = CXForm2D.GetTempInstance();

			int iCount = m_AchievementList.Count;
			for( int i = 0; i < iCount; i++ )
			{
				CAchievementDef AchievementDef = m_AchievementList[i].AchievementDef;
				CAchievementState State = m_AchievementList[i].State;
				if( (AchievementDef!=null) && (State!=null) )
				{
					float fYOffset = fY + i * m_fAchiOffset + fScroll;
					
					// A row is skipped when its top is below the bottom edge or less than 40
					// pixels below the top edge.
					bool bInRange = !(fYOffset > CRender.Get2DBottomY() || fYOffset < CRender.Get2DTopY() + 40.0f); 

					// Rows not yet earned show the locked icon, the locked description and greyed
					// name and points.
					int iIcon = !m_AchievementList [i].bEarned ? (int)EIconSprite.Locked : AchievementDef.iIcon;
					string szDesc = iIcon == (int)EIconSprite.Locked  ? AchievementDef.szLockedDesc : AchievementDef.szDescription;
					string szPoints = string.Format ("{0}", AchievementDef.iPoints);

					SVector cDesc = iIcon == (int)EIconSprite.Locked  ? cGreyedOut : cTitleText;
					SVector cPoints = iIcon == (int)EIconSprite.Locked  ? cGreyedOut : cPlainText;
					SVector cLockedDesc = cPlainText;

					cDesc.fW = fA;
					cPoints.fW = fA;
					cLockedDesc.fW = fA;

					// Icon
					if (bInRange)
					{
						pTransform.Set(0, 0.9f, 0.9f, fXL - 50, fYOffset + 31.0f, 0.0f, null);
						pRB.DrawSprite(pTransform, m_IconSprites.Get(iIcon), ui32Col, 0);
					}

					// Name
					if (bInRange)
					{
						m_pMainFont.RenderString(AchievementDef.szShortName,
							fXL,
							fYOffset,
							m_fBasicHeight,
							0,
							ref cDesc,
							float.MaxValue);
					}

					// Score
					if (bInRange)
					{
						m_pMainFont.RenderString(szPoints,
						                         fXR,
						                         fYOffset,
						                         m_fBasicHeight,
						                         2,
						                         ref cPoints,
						                         float.MaxValue);
					}

					// Description
					if (bInRange)
					{
						float fYHeight = m_fDescriptionHeight;
						// Russian descriptions are drawn 6 pixels taller.
						if( CLocaliser.CurrentLang == "ru-RU" )
							fYHeight += 6;

						m_pMainFont.RenderString(szDesc,
							fXL,
							fYOffset + m_fBasicHeight,
							fYHeight,
							0,
							ref cLockedDesc,
							float.MaxValue);
					}
					// Score icon
					if (bInRange)
					{
						pTransform.Set(0, 0.8f, 0.8f, fXR + 27, fYOffset + 17.5f, 0, null);

						SVector cIconCol = cPoints;
						// The colour channels are multiplied by alpha, so the score icon fades
						// with the transition as the text does.
						cIconCol.fX = cIconCol.fX * cPoints.fW;
						cIconCol.fY = cIconCol.fY * cPoints.fW;
						cIconCol.fZ = cIconCol.fZ * cPoints.fW;

						pRB.DrawSprite(pTransform, m_IconSprites.Get((int)EIconSprite.GScore), cIconCol.ToARGB(), 0.0f);
					}

				}
			}

			m_pMainFont.SetStencil(false);

		}


		/// <summary>
		/// Draws seven dots on a circle of radius 24, spaced 45 degrees apart, so one slot of eight
		/// stays empty. The circle turns by -3.5 radians per unit of fTime, and the first dot is
		/// drawn in the title colour.
		/// </summary>
		private void RenderWait(CRenderBuffer pRB, float fA, float fTimer )
		{
			fTime += fTimer; 
			SVector cDarkBlue = m_pUI.GetColour(EUIColour.PlainText);
			SVector cLightBlue = m_pUI.GetColour(EUIColour.TitleText);			
			cDarkBlue.fW = fA;
		
			for( int i= 0 ; i < 7; ++ i)
			{	
				float fAngle = (fTime * -3.5f) + ((float)i * PI /4.0f);
				float fX = CMath.Sin(fAngle)*24.0f;
				float fY = CMath.Cos(fAngle)*24.0f;	
				
				SVector cColour = i == 0 ? cLightBlue : cDarkBlue;
				m_pMainFont.RenderString(".", CRender.Get2DCentreX() + fX, CRender.Get2DMiddleY() + fY - 30.0f, m_pUI.GetFontSize (EUIFontSize.Normal), ((int)(ETextAlign.Middle) | (int)ETextAlign.Centre), ref cColour, float.MaxValue);
			}

			m_pMainFont.RenderString(CLocaliser.GetString("UI_LEADERBOARD_WAIT"), CRender.Get2DCentreX(), CRender.Get2DMiddleY() + 30.0f, m_pUI.GetFontSize (EUIFontSize.Normal), (int)ETextAlign.Centre, ref cDarkBlue, float.MaxValue);
			
		}

	};


}
