/*
 * Shows a modal dialog with a title, a message, a details line and either OK and Cancel or only
 * OK, then reports which one was pressed. Callers set the texts and button layout with SetupDialog
 * before the screen is entered, because Enter reads the button type to choose which button gets
 * focus. Each frame UpdateAndRender slides the title down, slides the two text lines in from
 * opposite sides and draws the buttons. On a press it pops the screen and stores OK or Cancel as
 * the dialog result on the UI.
 */
using System;
using System.Linq;
using System.Text;

using TwoDeePSM;

namespace MiraFen
{
    public class CConfirmationDialogScreen : CUIScreen
    {
        /// <summary>
        /// These texts are empty until SetupDialog copies them in, and UpdateAndRender redraws them
        /// every frame.
        /// </summary>
        String m_szTitle;
        String m_szMessage;
        String m_szDetails;

        CButtonState m_xOKButton;
		CButtonState m_xCancelButton;

        /// <summary>
        /// Only OkCancel and Ok are handled. Any other value draws no buttons, and Enter then
        /// leaves focus unchanged.
        /// </summary>
        EButtonType m_eButtonType;

        public CConfirmationDialogScreen( CUI pUI ) : base(pUI)
        {
            m_szTitle = "";
            m_szMessage = "";
            m_szDetails = "";
            m_xOKButton = new CButtonState();
            m_xCancelButton = new CButtonState();
			// Focus starts on Cancel at construction, before any button type has been set.
			m_pUI.SetCurrentButton(m_xCancelButton);
        }

        public override void Enter()
        {
            m_xOKButton.Reset();
		    m_xCancelButton.Reset();
			
			// With both buttons showing, focus goes to Cancel. With OK alone, it goes to OK.
			if (m_eButtonType == EButtonType.OkCancel)
			{
				m_pUI.SetCurrentButton(m_xCancelButton);
			}
			else if (m_eButtonType == EButtonType.Ok)
			{
				m_pUI.SetCurrentButton(m_xOKButton);
			}
        }

        public void SetupDialog(String szTitle, String szMessage, String szDetails, EButtonType buttonType = EButtonType.OkCancel )
        {
            // String.Copy throws on a null argument, so callers must pass empty strings rather
            // than null for unused lines.
            m_szTitle = String.Copy(szTitle);
            m_szMessage = String.Copy(szMessage);
            m_szDetails = String.Copy(szDetails);

			m_eButtonType = buttonType;

        }

        public override void UpdateAndRender(float fTimeStep)
        {
            float fCX = CRender.Get2DCentreX();
            float fCY = CRender.Get2DMiddleY();

            float fA;
            float fSX;
            float SLIDIN_SPEED = 230.0f;

            SVector vSecondaryColour = m_pUI.GetColour(EUIColour.PlainText);
            SVector vMainColour = m_pUI.GetColour(EUIColour.TitleText);

            // Slide title in from top
            fSX = (- SLIDIN_SPEED ) * TransitionAnim(0, 1, 0.0f, false);

            m_pUI.Title(m_szTitle, 90.0f + fSX);

			// The message slides in from the right and the details from the left by the same
			// offset, because the details line subtracts fSX.
			fSX = (800.0f) * TransitionAnim(0, 1, 0.0f, true);

            m_pMainFont.RenderString(m_szMessage, fCX + fSX, fCY - 20, m_pUI.GetFontSize(EUIFontSize.Normal), 0x11, ref vMainColour, Single.MaxValue);
            m_pMainFont.RenderString(m_szDetails, fCX - fSX, fCY + 20, m_pUI.GetFontSize(EUIFontSize.Normal), 0x11, ref vSecondaryColour, Single.MaxValue);

            float fButtonWidth = 260;
            float fButtonHeight = 86 ;
            float fY = CRender.Get2DBottomY() - 90;

            // Button centres sit 270 apart (260 width plus a 10 gap), with Cancel on the left and
            // OK on the right.
            float fButtonX1 = fCX - ((fButtonWidth + 10) * 0.5f);
            float fButtonX2 = fCX + ((fButtonWidth + 10) * 0.5f);

            // OK and back buttons
            fSX = SLIDIN_SPEED * TransitionAnim(0, 1, 0.0f, false , out fA);

			bool bOKPressed = false;
			bool bCancelPressed = false;
			if (m_eButtonType == EButtonType.OkCancel)
			{
				// OK answers to touch or cross, and Cancel answers to touch or circle.
				bOKPressed = m_pUI.Button(m_xOKButton, CLocaliser.GetString("UI_GENERAL_OK"), fButtonX2, fY + fSX, fButtonWidth, fButtonHeight, fA, (int) PAD_INPUT.TOUCH_DOWN  | PAD_INPUT.CROSS);
				bCancelPressed = m_pUI.Button(m_xCancelButton, CLocaliser.GetString("UI_GENERAL_CANCEL"), fButtonX1, fY + fSX, fButtonWidth, fButtonHeight, fA, PAD_INPUT.TOUCH_DOWN|PAD_INPUT.CIRCLE );
			}
			else if (m_eButtonType == EButtonType.Ok)
			{
				bOKPressed = m_pUI.Button(m_xOKButton, CLocaliser.GetString("UI_GENERAL_OK"), fCX, fY + fSX, fButtonWidth, fButtonHeight, fA, PAD_INPUT.CROSS|PAD_INPUT.TOUCH_DOWN );
			}
				
			// OK is tested first, so if both buttons report a press in the same frame the result
			// is OK.
			if (  bOKPressed)
            {
                //  Tell the screen manager that we have finished with this screen.
                m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.PopScreen  );
                m_pUI.SetDialogResult(EUIDialogResult.OK);
            }
            else if (bCancelPressed)
            {
                m_pUI.ActivateScreen(EUIScreen.None, EUIActivateType.PopScreen);
                m_pUI.SetDialogResult(EUIDialogResult.Cancel);
            }



        }
    
    }
}
