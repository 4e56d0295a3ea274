/*
 * Shows one of five online leaderboards at a time, with arrow buttons to step between them and a
 * back button that pops the screen. Every frame, UpdateAndRender draws the title, the buttons and
 * the scrollbar, then advances a per-board state machine. Init clears the list, Request waits for
 * CStats to be idle before asking for entries, and Waiting polls for success, failure or a
 * timeout. ReceiveData stores the entries and rescales the scroll distance, and Display turns
 * touch drags into a 0..1 scroll fraction. Changing board or re-entering the screen restarts the
 * machine at Init.
 */
using System;
using System.Text;
using System.Collections.Generic;
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;

using TwoDeePSM;
using TwoDeePSM.Localisation;
using TwoDeePSM.Input;

namespace MiraFen
{
	/// <summary>
	/// Pairs the board id sent to CStats with the localisation key used for the screen title.
	/// </summary>
	public struct SBoard
	{
		public string boardID;
		public string boardLabel;
		public SBoard(string boardID, string boardLabel)
		{
			this.boardID=boardID;
			this.boardLabel=boardLabel;
		}
	}

	public class CLeaderboardScreen:CUIScreen
	{
		/// <summary>
		/// The request window asks for 100 entries starting at index 0.
		/// </summary>
		int m_startIndex=0;
		int m_EntryCount=100;
		/// <summary>
		/// Compared against the sum of fTimeStep values accumulated while waiting.
		/// </summary>
		private const float m_fTimeoutDuration=360.0f;
		/// <summary>
		/// Accumulated time that drives the rotation of the wait spinner; Enter resets it.
		/// </summary>
		private float fTime=0.0f;

		/// <summary>
		/// Frame 0 is drawn as the scrollbar track and frame 1 as the thumb.
		/// </summary>
		private SSpriteFrame[] g_aScrollFrames=new SSpriteFrame[]
		{
			new SSpriteFrame(0,0,40,488,21,244),
			new SSpriteFrame(42,0,26,72,13,36),
		};

		/// <summary>
		/// Array order sets the browsing order: index 0 is shown first, and Prev/Next step through
		/// the entries.
		/// </summary>
		private SBoard[] m_Boards=new SBoard[]
		{
			new SBoard("TotalAcorns","LEADERBOARD_TOTALACORNS"),
			new SBoard("Year1Time","LEADERBOARD_Y1CLEARTIME"),
			new SBoard("Year2Time","LEADERBOARD_Y2CLEARTIME"),
			new SBoard("Year3Time","LEADERBOARD_Y3CLEARTIME"),
			new SBoard("Year4Time","LEADERBOARD_Y4CLEARTIME"),
		};

		CButtonState m_xOKButton;

		CButtonState m_xPrevButton;
		CButtonState m_xNextButton;
		CButtonState m_xFilterMeButton;
		CButtonState m_xFilterTopButton;
		CButtonState m_xFilterFriendsButton;
		CTouchScroller m_xScroller;

		CMaterial m_ScrollMaterial;
		CSpriteSet m_ScrollSprites;
		float m_fScroll;
		float m_fScrollDist;
		float m_fBasicHeight;
		float m_fEntryOffset;
		CMaterial m_TitleMaterial;
		CSpriteDef m_TitleSprite;
		CMaterial m_StencilMaterial;

		List<CBoardEntry> m_EntryList;
		BoardState m_BoardState;
		int m_CurrentBoardSize;

		int m_iCurrentBoardIndex;
		int m_iBoardCount;
		float m_fTimeout;

		CWordWrapper xWrapper;

		public CLeaderboardScreen(CUI pUI)
			:base(pUI)
		{
			m_xOKButton=new CButtonState();
			m_xPrevButton=new CButtonState();
			m_xNextButton=new CButtonState();
			m_xFilterMeButton=new CButtonState();
			m_xFilterTopButton=new CButtonState();
			m_xFilterFriendsButton=new CButtonState();
			m_xScroller=new CTouchScroller();
			// The drag area spans the full width, inset 100 from the top and the bottom.
			m_xScroller.Init(CRender.Get2DLeftX(),CRender.Get2DTopY()+100.0f,CRender.Get2DRightX(),CRender.Get2DBottomY()-100.0f,false);
			m_ScrollMaterial=m_pUI.GetMaterial(EUITexture.ProgressTree).Clone();
			m_ScrollSprites=new CSpriteSet();
			m_ScrollSprites.Init(m_ScrollMaterial,g_aScrollFrames,2);

			m_TitleMaterial=m_pUI.GetMaterial(EUITexture.XBLTitleBar).Clone();
			m_TitleSprite=new CSpriteDef();
			m_TitleSprite.Init(m_TitleMaterial,0.0f,1.0f,1024.0f,512.0f,0,0);

			m_fBasicHeight=m_pUI.GetFontSize(EUIFontSize.Larger);
			m_fEntryOffset=m_fBasicHeight;
			// Until data arrives, the scroll range is ten rows; it is negative, so a negative
			// pixel drag increases m_fScroll.
			m_fScrollDist=-1.0f*m_fBasicHeight*10.0f;

			m_StencilMaterial=CRender.Get2DRenderBuffer().GetUntexturedMaterial().Clone();
			m_StencilMaterial.m_eStencilMode=EStencilMode.Write;
			m_iBoardCount=m_Boards.Length;

			xWrapper=new CWordWrapper();
			// Wraps the error message to 800 wide.
			xWrapper.Init(m_pMainFont,800.0f,m_pUI.GetFontSize(EUIFontSize.Normal),-0.1f,0.2f);
		}

		/// <summary>
		/// Each entry starts on the first board in Init, so the data is requested again.
		/// </summary>
		public override void Enter()
		{
			m_fScroll=0.0f;
			m_xOKButton.Reset();
			m_xPrevButton.Reset();
			m_xNextButton.Reset();
			m_xFilterMeButton.Reset();
			m_xFilterTopButton.Reset();
			m_xFilterFriendsButton.Reset();
			m_xScroller.Reset();

			m_iCurrentBoardIndex=0;
			m_BoardState=BoardState.Init;
			m_fTimeout=0.0f;
			fTime=0.0f;
		}

		public override void UpdateAndRender(float fTimeStep)
		{
			CRenderBuffer pRB=CRender.Get2DRenderBuffer();
			CXForm2D	pXForm=CXForm2D.GetTempInstance();
			float fCX=CRender.Get2DCentreX();

			float fTransition,fAlpha;
			float fButtonSize=230.0f;
			float fTitleHalfWidth=90.0f;

			// As the transition runs, the title bar and buttons slide upward by up to 230.
			fTransition=-fButtonSize*TransitionAnim(0,1,0.0f,false,out fAlpha);

			pRB.DrawSpriteRect(m_TitleSprite,CRender.Get2DLeftX(),CRender.Get2DTopY()+fTransition,CRender.Get2DRightX(),600.0f,uint.MaxValue,0.0f);

			string strTitle=m_Boards[m_iCurrentBoardIndex].boardLabel;
			// In languages other than US or UK English and French, the year boards use the YEAR_n
			// keys; for example, LEADERBOARD_Y2CLEARTIME becomes YEAR_1.
			if (CLocaliser.CurrentLang!="en-US" && CLocaliser.CurrentLang!="en-GB" && CLocaliser.CurrentLang!="fr-FR")
			{
				if (strTitle=="LEADERBOARD_Y1CLEARTIME") strTitle="YEAR_0";
				if (strTitle=="LEADERBOARD_Y2CLEARTIME") strTitle="YEAR_1";
				if (strTitle=="LEADERBOARD_Y3CLEARTIME") strTitle="YEAR_2";
				if (strTitle=="LEADERBOARD_Y4CLEARTIME") strTitle="YEAR_3";
			}
			string strString=CLocaliser.GetString(strTitle);
			strString=strString.ToUpper();
			m_pUI.TitleEx(strString,CRender.Get2DCentreX()-fTitleHalfWidth,50.0f+fTransition,(int)(ETextAlign.Middle | ETextAlign.Left));

			// The back button scales with the bottom Y, at 75 for 1024; a bottom of 544 gives
			// about 39.8.
			float fBackButtonSize=CRender.Get2DBottomY()/1024.0f*75;
			bool bBackPressed=m_pUI.ArrowButton(m_xOKButton,CRender.Get2DRightX()-fBackButtonSize-50.0f,fTransition+CRender.Get2DTopY()+fBackButtonSize+5,false,false,(int)(ETextAlign.Middle | ETextAlign.Left));
			// Prev and Next are disabled unless a neighbouring board exists and the current board
			// is in Display, so the board cannot change while a request is in flight.
			bool bPrev=m_pUI.ArrowButton(m_xPrevButton,CRender.Get2DCentreX()-400.0f,fTransition+50.0f,true,!((m_iCurrentBoardIndex>0)&&(m_BoardState==BoardState.Display)),(int)(ETextAlign.Middle | ETextAlign.Left));
			bool bNext=m_pUI.ArrowButton(m_xNextButton,CRender.Get2DCentreX()+220.0f,fTransition+50.0f,false,!((m_iCurrentBoardIndex<(m_iBoardCount-1))&&(m_BoardState==BoardState.Display)),(int)(ETextAlign.Middle | ETextAlign.Left));

			if (bPrev)
			{
				// Changing board resets the state to Init, which drops the old list and issues a
				// new request.
				m_iCurrentBoardIndex=CMath.Max(0,m_iCurrentBoardIndex-1);
				m_BoardState=BoardState.Init;
			}
			else if (bNext)
			{
				m_iCurrentBoardIndex=CMath.Min(m_iBoardCount-1,m_iCurrentBoardIndex+1);
				m_BoardState=BoardState.Init;
			}

			if (bBackPressed)
			{
				m_pUI.ActivateScreen(EUIScreen.None,EUIActivateType.PopScreen);
			}

			// The scrollbar is capped at 0.4 alpha so it stays faint.
			float fA=CMath.Min(0.4f,fAlpha);
			uint iARGB=CRender.RGBA(fA,fA,fA,fA);
			float fSX=CRender.Get2DRightX()-95.0f;
			float fSY=CRender.Get2DMiddleY()+50.0f;
			pXForm.Set(0.0f,1.0f,1.0f,fSX,fSY,0.0f);
			pRB.DrawSprite(pXForm,m_ScrollSprites.Get(0),iARGB,2.0f);
			// The thumb moves relative to the track centre, from -208 at m_fScroll 0 to +208 at 1.
			float fY=(m_fScroll-0.5f)*416.0f;
			pXForm.Set(0.0f,1.0f,1.0f,fSX,fSY+fY,0.0f);
			pRB.DrawSprite(pXForm,m_ScrollSprites.Get(1),iARGB,0.0f);

			SVector cLight=m_pUI.GetColour(EUIColour.PlainText);
			cLight.fW=fAlpha;

			switch (m_BoardState)
			{
			case BoardState.Init:
				m_EntryList=null;
				m_BoardState=BoardState.Request;
				break;

			case BoardState.Request:
				// Stays in Request while CStats is busy with another operation.
				if (!CStats.IsBusy())
				{
					CStats.RequestLeaderboardEntries(m_Boards[m_iCurrentBoardIndex].boardID,m_startIndex,m_EntryCount);
					m_fTimeout=0.0f;
					m_BoardState = BoardState.Waiting;
				}
				break;
			case BoardState.Waiting:
				m_fTimeout+=fTimeStep;
				// Success and failure are checked only once CStats is idle; the timeout applies
				// only while it is still busy.
				if (!CStats.IsBusy() && CStats.LastOperationSucceeded())
				{
					m_BoardState = BoardState.ReceiveData;
				}
				else if (!CStats.IsBusy() && !CStats.LastOperationSucceeded())
				{
					m_BoardState = BoardState.Error;
				}
				else if (m_fTimeout>=m_fTimeoutDuration)
				{
					m_BoardState=BoardState.Error;
				}
				else
				{
					// While the request is pending, the current entries are drawn with the spinner
					// over them.
					RenderEntries(pRB,fAlpha);
					RenderWait(pRB,fAlpha,fTimeStep);
				}
				break;
			case BoardState.ReceiveData:
				object xData=CStats.GetLastRequestData();
				List<CBoardEntry> xEntries=xData as List<CBoardEntry>;
				// A null, wrongly typed or empty result leaves m_EntryList null, but the state
				// still moves to Display.
				if (xEntries!=null && xEntries.Count>0)
				{
					m_EntryList=xEntries;
					m_xScroller.Reset();
					m_fScroll=0;
					// One row per entry; for example, 100 entries at height 40 give -4000, so a
					// -400 pixel drag moves the scroll by 0.1.
					m_fScrollDist=-1.0f*m_fBasicHeight*m_EntryList.Count;
				}
				else
				{
				}
				m_BoardState=BoardState.Display;
				break;
			case BoardState.Display:
				m_xScroller.Update(fTimeStep);
				// The drag is converted to a fraction of the list and clamped to the range 0 to 1.
				m_fScroll=CMath.Clamp(m_fScroll+(m_xScroller.PixelsScrolled()/m_fScrollDist),0.0f,1.0f);
				RenderEntries(pRB,fAlpha);
				break;
			// The error text remains until the player changes board or re-enters the screen.
			case BoardState.Error:
				SVector cLight1=m_pUI.GetColour(EUIColour.PlainText);
				string strErrorString=CLocaliser.GetString("UI_LEADERBOARD_ERROR");
				xWrapper.Wrap(ref strErrorString);
				xWrapper.Render(CRender.Get2DCentreX(),CRender.Get2DMiddleY(),(int)(ETextAlign.Middle | ETextAlign.Centre),ref cLight1,ref cLight1);
				break;
			default:
				break;
			}
		}

		private void RenderWait(CRenderBuffer pRB,float fA,float fTimer)
		{
			fTime+=fTimer;

			SVector cColour;
			SVector cLight=m_pUI.GetColour(EUIColour.PlainText);
			SVector cDark=m_pUI.GetColour(EUIColour.TitleText);
			cLight.fW=fA;
			// Seven dots are placed at 45-degree steps on a circle of radius 24, centred 30 above
			// the middle, with the first dot in the darker colour; the unused eighth slot leaves a
			// gap that rotates at -3.5 radians per unit of time.
			for (int i=0;i<7;++i)
			{
				float fAngle=-3.5f*fTime+(i*(float)Math.PI/4);
				float fOffsetX=CMath.Sin(fAngle)*24.0f;
				float fOffsetY=CMath.Cos(fAngle)*24.0f;
				cColour=(i==0)?cDark:cLight;
				m_pMainFont.RenderString(".",CRender.Get2DCentreX()+fOffsetX,CRender.Get2DMiddleY()+fOffsetY-30.0f,m_pUI.GetFontSize(EUIFontSize.Normal),(int)(ETextAlign.Middle | ETextAlign.Centre),ref cColour);
			}
			// The wait text sits 30 below the middle, left-aligned from the centre X.
			m_pMainFont.RenderString(CLocaliser.GetString("UI_LEADERBOARD_WAIT"),CRender.Get2DCentreX(),CRender.Get2DMiddleY()+30.0f,m_pUI.GetFontSize(EUIFontSize.Normal),(int)(ETextAlign.Middle | ETextAlign.Left),ref cLight);
		}

		private void RenderEntries(CRenderBuffer pRB,float fA)
		{
		}
	}
}
