/*
 * Lets the player choose a costume element for each of four slots with back and forward buttons,
 * and writes each choice straight into the game data. Enter loads the current selections from the
 * game data, counts the available elements per slot and installs a 5×2 button grid for pad
 * navigation, which Exit removes again. Each frame UpdateAndRender draws the title, a swinging
 * squirrel and the four quadrants. It passes button presses to ChangeOption and labels each choice
 * through GetItemName and GetIndex. On OK it saves the game data and then either exits the UI or
 * pops back. The shop button pushes the shop screen instead.
 */
using System;
using System.Linq;
using System.Text;

using TwoDeePSM;

namespace MiraFen
{
    public class CCustomizationScreen : CUIScreen
    {
        //  The OK button
        CButtonState m_xOKButton;

        //  Which options are currently selected
        int[] m_aSelections;

        //  Back/forward buttons
        CButtonState[] m_axFwdButton;
        /// <summary>
        /// The forward and back arrays are indexed by quadrant number i. UpdateAndRender uses the
        /// same i for the buttons and for part[i].
        /// </summary>
        CButtonState[] m_axBackButton;

        //  Common unlock counts 
        string[] m_aszUnlockedCounts;



        //  Timing/animation
        float m_fTimer;


        /// <summary>
        /// This grid is handed to the UI in Enter for directional navigation between buttons. Cell
        /// [2,0] is never filled and stays null.
        /// </summary>
        CButtonMap[,] m_ButtonGrid;
        //--------------------------------------

        public CCustomizationScreen( CUI pUI) : base(pUI)
        {
			m_xOKButton = new CButtonState();
			// Each of these arrays has four entries, one per slot, matching PARTITIONS in
			// UpdateAndRender and the loop bound in Enter.
			m_axBackButton = new CButtonState[ 4 ];
            m_axFwdButton = new CButtonState[ 4 ];
			m_aSelections = new int[ 4 ];
			m_aszUnlockedCounts = new String[4];
            
            for ( int i = 0; i < 4; ++i )
            {
                m_axBackButton[i] = new CButtonState();
                m_axFwdButton[i] = new CButtonState();
            }

			m_ButtonGrid = new CButtonMap[5, 2];


			// The first index runs left to right across the screen: back and forward for the left
			// quadrants, then OK in the middle column, then back and forward for the right
			// quadrants. The second index picks the top row or the bottom row, which matches
			// quadrants 0/1 on top and 2/3 below.
			m_ButtonGrid[2, 1] = new CButtonMap();
			m_ButtonGrid[2, 1].buttonState = m_xOKButton;
			m_ButtonGrid[2, 1].bEnabled = true;
            
			m_ButtonGrid[0, 0] = new CButtonMap();
			m_ButtonGrid[0, 0].buttonState = m_axBackButton[0];
			m_ButtonGrid[0, 0].bEnabled = true;

			m_ButtonGrid[1, 0] = new CButtonMap();
			m_ButtonGrid[1, 0].buttonState = m_axFwdButton[0];
			m_ButtonGrid[1, 0].bEnabled = true;

			m_ButtonGrid[0, 1] = new CButtonMap();
			m_ButtonGrid[0, 1].buttonState = m_axBackButton[2];
			m_ButtonGrid[0, 1].bEnabled = true;

			m_ButtonGrid[1, 1] = new CButtonMap();
			m_ButtonGrid[1, 1].buttonState = m_axFwdButton[2];
			m_ButtonGrid[1, 1].bEnabled = true;

			m_ButtonGrid[3, 0] = new CButtonMap();
			m_ButtonGrid[3, 0].buttonState = m_axBackButton[1];
			m_ButtonGrid[3, 0].bEnabled = true;

			m_ButtonGrid[4, 0] = new CButtonMap();
			m_ButtonGrid[4, 0].buttonState = m_axFwdButton[1];
			m_ButtonGrid[4, 0].bEnabled = true;

			m_ButtonGrid[3, 1] = new CButtonMap();
			m_ButtonGrid[3, 1].buttonState = m_axBackButton[3];
			m_ButtonGrid[3, 1].bEnabled = true;

			m_ButtonGrid[4, 1] = new CButtonMap();
			m_ButtonGrid[4, 1].buttonState = m_axFwdButton[3];
			m_ButtonGrid[4, 1].bEnabled = true;

		}

        //--------------------------------------------------------------------------------------------------

        // The shop icon shows in the full version while some accessory is still locked.
        public override bool ShowIAPIcon()
        {
            return m_pUI.GetGameData().IsFullVersion() && !m_pUI.GetGameData().AllCostumesUnlocked();
        }

        public override void Enter()
		{
            m_xOKButton.Reset();
            m_fTimer = 0.0f;
            for ( int i = 0; i < 4; ++i )
            {
                m_axBackButton[i].Reset();
                m_axFwdButton[i].Reset();
                // Selections start from what the game data holds, so choices made on an earlier
                // visit reappear.
                m_aSelections[i] = (int)m_pUI.GetGameData().GetCustomizeElement( (ECustomizeSlot) i );
				
				//  Find how many items are available in this cateogry and how many are actually unlocked
				int iAvail = 0;
				int iUnlocked = 0;
				// Per slot, an unlocked element counts as both available and unlocked. A locked
				// element counts as available only if its iUnlockAt is above zero. For example,
				// one unlocked element, a locked one with iUnlockAt 5 and a locked one with
				// iUnlockAt 0 give iAvail 2 and iUnlocked 1.
				for ( int j = 0; j < (int)(ECustomizeElement.Count); ++j )
                {
                    if ( i == (int)CCustomSquirrel.GetElement( (ECustomizeElement)j ).eSlot )
                    {
                        bool bFree = CCustomSquirrel.GetElement( ( ECustomizeElement ) j ).iUnlockAt <= 0;
                        bool bPaid = CCustomSquirrel.ElementUnlocked( ( ECustomizeElement ) j );
                        if ( bPaid )
                        {
                            ++iAvail;
                            ++iUnlocked;
                        }
                        else
                        {
                            if ( !bFree )
                            {
                                ++iAvail;
                            }
                        }
                    }
                }

				m_aszUnlockedCounts[i] = String.Format( "{0}",
					                                     iAvail );


            }
			
            // The grid and focus are set again on every entry, and Exit sets the grid back to
            // null.
            m_pUI.SetButtonGrid( m_ButtonGrid );
			m_pUI.SetCurrentButton(m_xOKButton);   

        }

		public override void Exit()
		{
			m_pUI.SetButtonGrid(null);
		}

        //--------------------------------------------------------------------------------------------------

        bool GetItemName( ref String szBuf, int iSlot )
        {
            // Fills szBuf with the label for the slot's current choice. It returns false only when
            // the chosen element is still locked, and UpdateAndRender greys the label in that
            // case.
            bool bUnlocked = true;
            ECustomizeElement eElement = ( ECustomizeElement )m_aSelections[ iSlot ];
            if ( eElement == ECustomizeElement.None )
            {
                bUnlocked = true;
                // For the rope slot the empty choice is labelled as default rather than none.
                if ( iSlot == (int)ECustomizeSlot.Rope )
                    szBuf = CLocaliser.GetString("UI_CUSTOM_DEFAULT");
                else

                    szBuf = CLocaliser.GetString("UI_CUSTOM_NONE");
            }
            else
            {
                if ( CCustomSquirrel.ElementUnlocked(eElement) )
                {
                    CCustomizeElement pPtr = CCustomSquirrel.GetElement(eElement);

                    if ( pPtr != null )
                    {
                        bUnlocked = true;
                        // An unlocked element shows as "index: name", where the index is the
                        // position that GetIndex computes among this slot's elements.
                        szBuf = String.Format("{0}: {1}", GetIndex((ECustomizeSlot)iSlot), pPtr.strName);
                    }
                    else
                    {
                        //  Shouldn't really happen except if no data has been added
                        szBuf = "NULL";
                    }
                }
                else
                {
					bUnlocked = false;
                    // A locked element hides its name, and the localised format receives only the
                    // index.
                    szBuf = String.Format(CLocaliser.GetString("UI_CUSTOM_LOCKED"), GetIndex((ECustomizeSlot)iSlot));
                }
            }

            return bUnlocked;
        }


        //--------------------------------------------------------------------------------------------------

        void ChangeOption( ECustomizeSlot eSlot, int iDelta )
        {
            // The loop steps the slot's selection by iDelta until it lands on -1 or on an element
            // of this slot that is not skipped. With steps of ±1 it always reaches -1 within one
            // pass of the element list, so the loop ends.
            bool bFound = false;
            //  Very simple linear search for the next element
            while ( !bFound )
            {
                // Values wrap through -1. With Count 10, stepping +1 from 9 gives 10, which
                // becomes -1. Stepping -1 from -1 gives -2, which becomes 9.
                m_aSelections[ ( int ) eSlot ] += iDelta;
                if ( m_aSelections[ ( int ) eSlot ] < -1 ) m_aSelections[ ( int ) eSlot ] = ( int ) ( ECustomizeElement.Count) - 1;
                if ( m_aSelections[ ( int ) eSlot ] >= (int)ECustomizeElement.Count ) m_aSelections[ ( int ) eSlot ] = -1;

                //  -1 is the 'none' element which we just accept as a stop condition
                if ( m_aSelections[ ( int ) eSlot ] == -1 )
                {
                    bFound = true;
                }
                else
                {

                    //  Scan: is it the right slot, and is it unlocked?
                    CCustomizeElement pPtr = CCustomSquirrel.GetElement( ( ECustomizeElement )m_aSelections[ ( int ) eSlot ] );
                    bFound = ( pPtr.eSlot == eSlot );

                    // An element whose iUnlockAt is zero or less is skipped unless it is already
                    // unlocked. A locked element with iUnlockAt above zero is still stopped on, so
                    // it can be shown as locked.
                    if ( pPtr.iUnlockAt <= 0 && !CCustomSquirrel.ElementUnlocked( ( ECustomizeElement )m_aSelections[ ( int ) eSlot ] ) )
                    {
                        bFound = false;
                    }

                }
            }


            //  If it's unavailable, store none in its place
            bool bAvail = true;
            // A locked element the loop stopped on stays as the on-screen selection but is stored
            // as None. This method therefore only ever writes an unlocked element or None to the
            // game data.
            if ( m_aSelections[ ( int ) eSlot ] == -1 )
            {
                bAvail = true;
            }
            else
            {
                bAvail = CCustomSquirrel.ElementUnlocked( ( ECustomizeElement ) ( m_aSelections[ ( int ) eSlot ] ) );
            }
            

            //  This stores the actual selection for the game actors
            m_pUI.GetGameData().SetCustomizeElement(eSlot, bAvail ? ( ECustomizeElement )m_aSelections[ ( int ) eSlot ] : ECustomizeElement.None );
            
        }



        //--------------------------------------------------------------------------------------------------

        int GetIndex( ECustomizeSlot eSlot )
        {
            // Counts this slot's elements from index 0 up to the selected one that have iUnlockAt
            // above zero or are unlocked in the game data, which gives the selection's 1-based
            // position. No selection gives 0. For example, counted elements at 2, 5 and 7 with
            // selection 7 give 3.
            int count = 0;
            int iIndex = m_aSelections[ ( int ) eSlot ];
            if ( iIndex < 0 )
                return 0;

            for ( int i = 0; i <= iIndex; ++i )
            {
                CCustomizeElement pElement = CCustomSquirrel.GetElement( (ECustomizeElement) i );
                if ( pElement.eSlot == eSlot )
                {
                    if ( pElement.iUnlockAt > 0 || m_pUI.GetGameData().CustomizationElementUnlocked( (ECustomizeElement) i ) )
                    {
                        count++;
                    }
                }

            
            }
            return count;
        }

        //--------------------------------------------------------------------------------------------------

        public override void UpdateAndRender(float fTimeStep)
        {
            float fCY;
            float fCX = CRender.Get2DCentreX();

			float fSX;
            float fA = 1.0f;
            float SLIDIN_SPEED = 230.0f;
            
            SVector vColour = m_pUI.GetColour( EUIColour.PlainText );
            SVector vMainColour = m_pUI.GetColour( EUIColour.TitleText );
            SVector vSecondaryColour = m_pUI.GetColour( EUIColour.GreyedText );

            // Slide title in from top
            fSX = ( - SLIDIN_SPEED ) * TransitionAnim(0, 1, 0.0f, false);

            m_pUI.Title(CLocaliser.GetString("UI_CUSTOM_TITLE"), 90.0f + fSX);

            //  Animate and draw squirrel
            m_fTimer += fTimeStep;
            // m_fTimer is used only for the squirrel's swing, and Enter resets it so the swing
            // restarts on each visit.
            SVector2D vPos = new SVector2D( fCX, 90.0f + fSX );
            // The squirrel's size scales with GetFadeValue.
            m_pUI.UpdateAndRenderSwingingSquirrel( m_fTimer, vPos, 230.0f * GetFadeValue() );

            CFont pFont = m_pUI.GetFont();
            float fFontSize = m_pUI.GetFontSize( EUIFontSize.Normal );
            float fFontSize2 = m_pUI.GetFontSize( EUIFontSize.Small );
            const int PARTITIONS = 4;
            String[] tag = new string[PARTITIONS];
            tag[0] = CLocaliser.GetString("UI_CUSTOM_PART1");
            tag[1] = CLocaliser.GetString("UI_CUSTOM_PART2");
			tag[2] = CLocaliser.GetString("UI_CUSTOM_PART3");
			tag[3] = CLocaliser.GetString("UI_CUSTOM_PART4");


            //  Button sizes
            float fButtonWidth = 70;
            float fButtonHeight = 80;

            // The quadrants slide in horizontally by 450 times the transition value. Left
            // quadrants are pushed further left and right quadrants further right.
            fSX = ( TransitionAnim( 0, 1, 0.0f, false) * 450.0f);

            String szBuf;

			int i;
            for ( i = 0; i < PARTITIONS; ++i )
            {
                ECustomizeSlot[] part = {	ECustomizeSlot.Head,
											ECustomizeSlot.Face,
											ECustomizeSlot.Body,
											ECustomizeSlot.Rope
                                        };

                // Bit 0 of i picks left or right of centre, at 26% of the virtual width. Bit 1
                // picks 85 units above or below a point 30 above the middle. So 0 is top-left, 1
                // top-right, 2 bottom-left and 3 bottom-right.
                float fCXTmp = CRender.GetVirtualWidth() * 0.26f;
                float fCYTmp = CRender.Get2DMiddleY() - 30.0f;
                float fPosY = 85;

                //  Calculate the position of each of the quadrant texts
                float fPosX = ( ( ( i & 1 ) > 0 ) ? fCX + fCXTmp + fSX : fCX - fCXTmp - fSX );
                float fPosY2 = ( ( ( i >> 1 & 1 ) > 0 ) ? fCYTmp + fPosY : fCYTmp - fPosY );

                pFont.RenderString( tag[ i ], fPosX, fPosY2, fFontSize, 0x11, ref vMainColour, Single.MaxValue );

                //  Back (less than sign) and forward buttons
				bool bBack = m_pUI.Button( m_axBackButton [ i ], "<", fPosX - 135, fPosY2, fButtonWidth, fButtonHeight, fA, 
                                         PAD_INPUT.TOUCH_DOWN |
                                         PAD_INPUT.LEFT | PAD_INPUT.SQUARE);
				bool bFwd = m_pUI.Button( m_axFwdButton [ i ], ">", fPosX + 135, fPosY2, fButtonWidth, fButtonHeight, fA, 
                                         PAD_INPUT.TOUCH_DOWN | 
                                         PAD_INPUT.RIGHT | PAD_INPUT.SQUARE);
				

                // Each press moves one step through ChangeOption, which writes the result into the
                // game data at once, so there is no separate apply step.
                if ( bFwd )
                    ChangeOption( part[ i ], 1 );
                if ( bBack )
                    ChangeOption( part[ i ], -1 );

                //  Show current option name
                szBuf = "";
                // The label is read after any change, so it shows the new choice in the same
                // frame.
                bool bAvailable = GetItemName( ref szBuf, (int)part[ i ] );

                if (bAvailable)
                {
                    pFont.RenderString(szBuf, fPosX, fPosY2 + 70, fFontSize, 0x11, ref vColour, Single.MaxValue);
                }
                else
                {
                    pFont.RenderString(szBuf, fPosX, fPosY2 + 70, fFontSize, 0x11, ref vSecondaryColour, Single.MaxValue);
                }
				
            }
            float fButtonWidth2 = 360;
            float fButtonHeight2 = 86;
            float fY = CRender.Get2DBottomY() - 90;
            // The OK button slides in from below by 230 times the transition value, and its alpha
            // fA comes from the same call.
            fSX = ( SLIDIN_SPEED ) * TransitionAnim(0, 1, 0.0f, false , out fA);
            bool bPressed = m_pUI.Button( m_xOKButton, CLocaliser.GetString("UI_GENERAL_OK"), fCX, fY + fSX, fButtonWidth2, fButtonHeight2, fA, ( int )PAD_INPUT.TOUCH_DOWN | PAD_INPUT.CROSS | PAD_INPUT.START );

			// The shop is tested first. A shop press in the same frame as OK pushes the shop and
			// skips the save.
			bool bShop = m_pUI.IAPButtonPressed();

			if (bShop)
			{
				m_pUI.ActivateScreen(EUIScreen.Shop, EUIActivateType.PushScreen);
			}
			else if ( bPressed )
            {
                // The exit path depends on CustomizeFromResultsScreen. In that case the whole UI
                // exits with ToProgressTree. Otherwise only this screen is popped.
                if ( m_pUI.CustomizeFromResultsScreen() )
                { //  Go back to progress tree
					m_pUI.GetGameData().Save();
                    m_pUI.SetExitCode( EUIExitCode.ToProgressTree );
                    m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );

                }
                else
                {
					m_pUI.GetGameData().Save();
					// Go back to options menu
                    m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.PopScreen );
                }
            }
			
        }

    } // class CCustomizationScreen
    
} // namespace MiraFen
