using System;
using System.Linq;
using System.Text;

using TwoDeePSM;

namespace MiraFen
{
    /// <summary>
    /// Credits screen. It reads credits.txt once, when the screen is built, into lines, groups and
    /// items, then scrolls them past on a timer.
    /// </summary>
    public class CCreditsScreen : CUIScreen
    {
        /// <summary>
        /// All three arrays have fixed sizes. A file with more than 500 non-empty lines, 32 groups
        /// or 128 items overruns them and throws while the screen is being built.
        /// </summary>
        private string[] m_aszCreditsLines;
        public const int MAX_CREDITS_LINES = 500;
        
        public const int MAX_CREDITS_GROUPS = 32;
        private SCreditsGroup[] m_aGroups;

        public const int MAX_CREDITS_ITEMS = 128;
        private SCreditsItem[] m_aItems;
            
        //  Pressing the skip button will record it here, until it is recognised at the time of rendering
		//  the arrow button foro exit!
        private CButtonState m_xSkipButton;

        byte[] m_pszCreditsData;
        int m_iNumCreditsLines;
        int m_iNumGroups;
        int m_iNumItems;
        float m_fTimer;
        
        /// <summary>
        /// A method to convert a byte[] to a string (up to the first zero encountered).
        /// </summary>
        /// <param name="array">The byte array to convert.</param>
        /// <param name="index">Start position in array</param>
		private string ByteArrayToString(ref byte[] array, int index )
        {
			System.Text.StringBuilder sb = new System.Text.StringBuilder();

			for (int i = index; i < array.Length; i++)
            {
                if (array[i] != 0)
                {
					sb.Append((char)array[i]);
                }
                else
                {
                    break;
                }
            }
			
			return sb.ToString();
        }


        //--------------------------------------------------------------------------------------------------

        public CCreditsScreen( CUI pUI )  : base(pUI)
        {
            m_aszCreditsLines = new String[MAX_CREDITS_LINES];
            m_aGroups = new SCreditsGroup[MAX_CREDITS_GROUPS];
            m_aItems = new SCreditsItem[MAX_CREDITS_ITEMS];
            int iLen;

            m_iNumCreditsLines = 0;
            CFile pFile = new CFile();

			if ( pFile.Open( "Application\\Content\\credits.txt" ) )
            {
                //  Program memory for holding the credits
                iLen = pFile.Length();
                // One extra byte is added as a 0 terminator, so the last line is closed even when
                // the file has no trailing newline.
                m_pszCreditsData = new byte[ iLen + 1 ];
                m_pszCreditsData[ iLen ] = 0;
                pFile.Read(ref m_pszCreditsData, iLen);
                pFile.Close();

                //  Scan the credits and build individual lines out of them
                int i = 0;
                int iStart = 0;
                // The loop runs to iLen inclusive so that it reaches the terminator. Each newline
                // is overwritten with 0, so ByteArrayToString stops at the end of the line.
                while (i <= iLen)
                {
                    char c = '\0';
                    try
                    {
                        c = (char)m_pszCreditsData[i];
                    }
                    catch ( Exception e )
                    {
						// Guards against out-of-range reads.
                    }
					if (c == '\n' || c == '\r' || i == iLen)
					{
                        m_pszCreditsData[ i ] = 0;

                        //  Do not provide empty lines
                        if ( i > iStart )
                        {
                            m_aszCreditsLines[m_iNumCreditsLines] = ByteArrayToString(ref m_pszCreditsData, iStart);

							if (String.Compare(m_aszCreditsLines[m_iNumCreditsLines], "") != 0)
							{
								++m_iNumCreditsLines;
							}
                        }
                        // If the file cannot be opened, the line count stays 0 and the screen has
                        // no groups or items.
                        iStart = i + 1;
                    }
                    ++i;
                }
            }

            //  Now process through the list of lines, character by character. 
            //  Header lines start with a '$', item title lines start with a '!', lines of dashes separate groups 
            //  of credit items.
            m_iNumGroups = 0;
            m_iNumItems = 0;
            for ( int i = 0; i < m_iNumCreditsLines; ++i )
            {
				bool bHandled = false;

                string szName = m_aszCreditsLines[i];

				// Handle localised tags %NAME_OF_TAG%
				if (szName.Contains("%"))
				{
					// Everything from the first '%' to the end of the line is replaced with the
					// localised string. The tag passed is the rest of the line, including any
					// closing '%'.
					int iLoc = szName.IndexOf('%');
					string sz = szName.Substring( iLoc, szName.Length-iLoc);

					string tag = szName.Substring(iLoc+1);
					szName = szName.Replace(sz, CLocaliser.GetString(tag));
					m_aszCreditsLines[i] = szName;
				}

                //  Three or more dashes are the groupbreaker
				if (szName.Contains("---"))
				{
                    // A separator only starts a new group when the current one has items, so
                    // back-to-back separators do not make empty groups. The new group's first item
                    // is the next item index.
                    if (m_aGroups[m_iNumGroups].iNumItems > 0)
                    {
                        m_iNumGroups++;
                    }
					m_aGroups[m_iNumGroups].iFirstItem = m_iNumItems;
					bHandled = true;
				}
                

                //  Dollars for group title
                if ( szName[0] == '$' )
                {
                    m_aGroups[m_iNumGroups].szHeadline = szName.Substring(1);
					bHandled = true;
                }
                
                //  Exclamation mark for item title, which is like a group title but only shown briefly
                if (szName[0] == '!')
                {
                    m_aGroups[m_iNumGroups].iNumItems++;
                    m_aItems[m_iNumItems].szTitle = szName.Substring(1);
                    m_iNumItems++;
					bHandled = true;
                }

                // Any other line is a credit string for the most recent item, and lines before the
                // first '!' are dropped. An iFirstString of 0 counts as "unset", which is only
                // valid because line 0 can never follow a '!' title.
                if (!bHandled )
                {
                    if ( m_iNumItems > 0 )
                    {
                        if ( m_aItems[m_iNumItems-1].iFirstString == 0 )
                            m_aItems[m_iNumItems-1].iFirstString = i;
                        m_aItems[m_iNumItems-1].iNumStrings ++;
                    }
				}

            }
            if (m_aGroups[m_iNumGroups].iNumItems > 0)
            {
                m_iNumGroups++;
            }
            m_xSkipButton = new CButtonState();
        }



//--------------------------------------------------------------------------------------------------

        public override void Enter()
        {
            m_xSkipButton.Reset();
            m_fTimer = 0.0f;
        }
        
//--------------------------------------------------------------------------------------------------

        public override void UpdateAndRender(float fTimeStep)
        {
            float fBarX = CRender.Get2DCentreX();
            

            float fSX, fA;
            
            SVector vSecondaryColour = m_pUI.GetColour( EUIColour.PlainText );

            //  Render exit button
            float fBarY = CRender.Get2DBottomY() - 90;                  //  Go back button and height

			// Make arrow buttons a little smaller; a bit odd for Vita, but works nicely.
			float fSize = (CRender.Get2DBottomY() / 1024.0f) * 75.0f;

            // The skip arrow sits in the bottom-right corner and slides down by up to 100 units
            // during the transition.
            fSX = (+100.0f ) * TransitionAnim(0, 1, 0.0f, false , out fA);

            bool bExit = m_pUI.ArrowButton( m_xSkipButton,
								 CRender.Get2DRightX() - fSize,
								 fSX + CRender.Get2DBottomY() - fSize,
                                 false,
                                 false, 
                                 (int)EUIIcon.SkipVideo );


            bool bTimeout = false;
            //  Update timer
            m_fTimer += fTimeStep;
            
            bool bSkipTouch = false;
            // A touch held anywhere speeds up the scroll, but only once the screen is fully shown
            // and not while the skip button is animating its press.
            if ( m_xSkipButton.fPressAnim <= 0.0f && base.GetState() == EUIScreenState.Active )
            {
                for ( int i = 0; i < 1; ++i )
                {
                    if (CInput.GetTouch(i).bDown )
                    {
                        bSkipTouch = true;
                    }
                }
                
            }

            if ( bSkipTouch )
            {
                // Holding a touch makes time run 3× normal speed: the base step plus 2 × step.
                m_fTimer += 2.0f * fTimeStep;
            }

            //  Display each headline & set of credits in turn.
            float fTime = 10.0f;
            // Item i starts at i × 3.6 s and crosses the screen over 10 s. For example, item 2
            // starts at 7.2 s and is centred (t = 0.5) at 12.2 s.
            float ftoFull = 3.6f;   //  length of end and start lines
            for ( int i = 0; i < m_iNumGroups; ++i )
            {
                int iStart = m_aGroups[i].iFirstItem;
                int iEnd = iStart + m_aGroups[i].iNumItems - 1;

                float fStart = (float)(iStart)*ftoFull;
                float t = (float)(m_fTimer - fStart) / fTime;

                float fEnd = (float)(iEnd)*ftoFull;
                float t2 = (float)(m_fTimer - fEnd) / fTime;
                // A group title enters with its first item, then holds at centre (t = 0.5) until
                // its last item reaches centre, and only then leaves with it.
                if (t > 0.5f)
                {
                    if (t2 > 0.5f) t = t2;
                    else t = 0.5f;
                }

                RenderCreditsTitle(i, t);
            }


            //  Display each credits item in turn. Each string in a group (a headline plus its credits)
            //  stays on screen, but separate groups always scroll away
            for (int i = 0; i < m_iNumItems; i++)
            {
                float fStart = (float)(i) * ftoFull;
                float t = (float)(m_fTimer - fStart) / fTime;

                //  Last item stays on for longer. Also, alpha is calculated differently.
                if (t > 0.0f && t <= 1.0f || i == m_iNumItems - 1)
                {
                    RenderCreditsItem(i, t);
                }
            }

            //  Finished? Timeout after the last item shows, or skip button pressed
            bTimeout = (m_fTimer > ( m_iNumItems - 1)*ftoFull + fTime );
            if ( (bExit || bTimeout) && base.GetState() == EUIScreenState.Active)
            {
                //  Go back to main menu
                m_pUI.SetExitCode( EUIExitCode.QuitToTitleScreen );
                m_pUI.ActivateScreen( EUIScreen.None, EUIActivateType.Exit );
            }
        }
        

//--------------------------------------------------------------------------------------------------
//  Render the credits item, which involves a headline line & an initial blank, then a string of values
//--------------------------------------------------------------------------------------------------

        private void RenderCreditsItem( int iItem, float fT )
        {
            CRenderBuffer pBuffer = CRender.Get2DRenderBuffer();
            float fCX = CRender.Get2DCentreX();
            float fCY = CRender.Get2DMiddleY();
            SVector vColour = m_pUI.GetColour( EUIColour.PlainText );
            SVector vMainColour = m_pUI.GetColour( EUIColour.TitleText );
            CFont pFont = m_pUI.GetFont();
            


            //  pause at the end of sequence
            bool bFinalItem = ( iItem == m_iNumItems - 1);
            // The final item stops at centre (t = 0.5) instead of scrolling off.
            if ( bFinalItem && fT > 0.5f )
            {
                fT = 0.5f;
            }

            //  X pos lerps from offscreen on one side to offscreen on the other
            float fX = fCX + ( 0.5f - fT ) * (CRender.GetVirtualWidth() + CRender.GetVirtualHeight() )/1.2f;
            float fY = fCY;


            int iStart = m_aItems[iItem].iFirstString;
            int iNum = m_aItems[iItem].iNumStrings;
            float linewidth = 40;

			float fAlpha = GetFadeValue();

            //  See if this item has a title. If so, we need to include this line in the first group
            String szTitle = m_aItems[iItem].szTitle;
            // The title is drawn as row 0, so the range is moved back one place. Index iStart + i
            // is never read for i == 0 when a title is present.
            if ( !String.IsNullOrEmpty( szTitle ) )
            {
                --iStart;
                ++iNum;
            }

            for (int i = 0; i < iNum; ++i)
            {
                float a = i;
                float c = iNum;
                // v centres the rows vertically. For example, with 3 rows, v = −1, 0, 1.
                float v = (c - 1) * -0.5f + a;

                // All rows of the final item are drawn at the same Y, so they overlap.
                if (bFinalItem)
                {
                    fY = fCY;
                }
                else
                {
                    fY = fCY + 50.0f + v * linewidth*fAlpha;
                }
                

                if ( i ==0 && !String.IsNullOrEmpty( szTitle ) )
                {
                    pFont.RenderString(szTitle,  fX, fY, 36.0f * fAlpha,0x11, ref vMainColour, Single.MaxValue );
                }
                else
                {
                    pFont.RenderString( m_aszCreditsLines[iStart + i] , fX, fY, 36.0f * fAlpha,0x11, ref vColour, Single.MaxValue);
                }
            }
        }
        
//--------------------------------------------------------------------------------------------------
//  Render a headline which has no credits
//--------------------------------------------------------------------------------------------------

        private void RenderCreditsTitle(int iGroup, float fT)
        {
            CRenderBuffer pBuffer = CRender.Get2DRenderBuffer();
            float fCX = CRender.Get2DCentreX();
            float fCY = CRender.Get2DMiddleY();
            SVector vColour = m_pUI.GetColour(EUIColour.PlainText);
            CFont pFont = m_pUI.GetTitleFont();

            float fX = fCX + ( 0.5f - fT ) * (CRender.GetVirtualWidth() + CRender.GetVirtualHeight() )/1.2f;
			float fY = fCY - 100;
			float fAlpha = GetFadeValue();


            if ( !String.IsNullOrEmpty( m_aGroups[iGroup].szHeadline ) )
            {
				float fHeaderSize = 75.0f;
				// Some languages have letters that go below the line, so for anything other than
				// English we make the headline a bit smaller.
				if ( CLocaliser.CurrentLang != "en-GB" && CLocaliser.CurrentLang != "en-US" )
					fHeaderSize = 55.0f;
                pFont.RenderString(m_aGroups[iGroup].szHeadline, fX, fY, fHeaderSize * fAlpha, 0x11, ref vColour, Single.MaxValue );
            }
        }

		
	} // class CCreditsScreen

} // namespace MiraFen
