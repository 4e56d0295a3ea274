/*
 * Plays the intro video when the screen is entered and, once the video reports it has finished
 * while the screen is active, moves on to the intro-controls screen. Enter sizes a half-width,
 * aspect-limited video area and keeps half of its vertical margin in m_fButtonOfs. UpdateAndRender
 * polls CBase.VideoFinished every frame and chooses how the next screen is activated from where
 * the intro was launched.
 */
using Sce.PlayStation.Core;
using Sce.PlayStation.Core.Graphics;
using Sce.PlayStation.Core.Environment;

using TwoDeePSM;
using TwoDeePSM.Localisation;
using TwoDeePSM.Input;

namespace MiraFen
{
	public class CIntroMovieScreen:CUIScreen
	{
		private CButtonState m_xSkipButton;
		private float m_fButtonOfs;

		public CIntroMovieScreen(CUI pUI):base(pUI)
		{
			m_xSkipButton=new CButtonState();
			SetFadeSpeeds(2.5f,2.5f);
		}

		public override void Enter()
		{
			int iW=CRender.GetScreenWidth();
			int iH=CRender.GetScreenHeight();
			int iVWidth=iW/2;
			int iXOfs=0;
			// The video area is half the screen width, centred vertically by splitting the
			// leftover height into equal top and bottom margins.
			int iYOfs=(iH-iVWidth)/2;
			float fAspectRatio=0.775f;
			// The width is capped at 0.775 of the height; for example, 960x544 gives 480 against
			// 421.6, so the width becomes 421 and the vertical offset becomes 61.
			if (iVWidth>(iH*fAspectRatio))
			{
				iVWidth=(int)(iH*fAspectRatio);
				iYOfs=(iH-iVWidth)/2;
				iXOfs=(iW-(iVWidth*2))/2;
				iW=iVWidth*2;
			}
			CBase.PlayVideo("intro\\intro.mp4");
			iW=(int)CRender.GetVirtualWidth();
			iH=(int)CRender.GetVirtualHeight();
			iVWidth=iW/2;
			iYOfs=(iH-iVWidth)/2;
			if (iVWidth>(iH*fAspectRatio))
			{
				iVWidth=(int)(iH*fAspectRatio);
				iYOfs=(iH-iVWidth)/2;
			}
			// Integer halving of the vertical margin, so a 61 margin gives 30.
			m_fButtonOfs=iYOfs/2;
			m_xSkipButton.Reset();
		}

		public override void Exit()
		{
		}

		public override void UpdateAndRender(float fTimeStep)
		{
			float fCX=CRender.Get2DCentreX();

			float fTransition,fAlpha;
			float fButtonSize=230.0f;
			SVector cDark=m_pUI.GetColour(EUIColour.PlainText);
			SVector cLight=m_pUI.GetColour(EUIColour.TitleText);

			fTransition=-fButtonSize*TransitionAnim(0,1,0.0f,false);
			float fBaseline=CRender.Get2DBottomY()-110;
			fTransition=100.0f*TransitionAnim(0,1,0.0f,false,out fAlpha);

			bool bSkipPressed=false;
			bool bFinished=CBase.VideoFinished();
			bool bActivateMenuScreen=false;

			fTransition=fButtonSize*TransitionAnim(0,1,0.0f,false,out fAlpha);
			switch (GetState())
			{
			case EUIScreenState.Active:
				// Moving on happens only in the Active state, so the video is never cut short
				// during a fade.
				if (bFinished)
				{
					m_pUI.ActivateScreen(EUIScreen.IntroControls,EUIActivateType.PushScreenNoTransition);
					bActivateMenuScreen=true;
				}
				else
				{
					if (bSkipPressed)
					{
						bActivateMenuScreen=true;
					}
				}
				break;
			}
			if (bActivateMenuScreen)
			{
				// An intro replayed from the options menu sets the quit-to-title exit code and
				// makes the controls screen the initial screen instead of pushing it.
				if (CGame.GetInstance().WasIntroFromOptionsScreen())
				{
					m_pUI.SetExitCode(EUIExitCode.QuitToTitleScreen);
					m_pUI.ActivateScreen(EUIScreen.IntroControls,EUIActivateType.InitialScreen);
				}
				else
				{
					m_pUI.ActivateScreen(EUIScreen.IntroControls,EUIActivateType.PushScreenNoTransition);
				}
			}
		}

	}
}
