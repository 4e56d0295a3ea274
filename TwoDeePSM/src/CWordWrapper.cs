using System;
namespace TwoDeePSM
{
/// <summary>
/// Splits a string into at most MAX_WORDWRAP_LINES lines that fit a width for a given font size,
/// then draws them with alignment.
/// </summary>
public class CWordWrapper
{
	public const int	MAX_WORDWRAP_LINES		= 32;	// maximum number of lines for wordwrapper
	public int			NumLines()				{ return m_iNumLines;        	}
	protected CFont       m_pFont;				// font to use
	protected float         m_fWidth;				// width in real units
	protected float         m_fTextSize;			// size of the text
	protected float         m_fExtraSpacing;		// how much extra spacing do we add between lines (proportion 0-1)
	protected float         m_fParaSpacing;		// how much extra spacing do we add between paragraphs (proportion 0-1)
	protected char[] m_szText = new char[1024];  		// THE TEXT
	protected SWordWrapLine[]	m_aLines = new SWordWrapLine[MAX_WORDWRAP_LINES];	// an array of lines
	protected int			m_iNumLines;			// how many lines do we have?
	protected int			m_iNumParagraphs;		// how many paragraphs do we have?

	// constructor/destructor
	public CWordWrapper()
	{
		Init(null, 0.0f, 1.0f);
	}

	public void Dispose()
	{
	}

	public void Init(CFont pFont, float fWidth, float fTextSize, float fExtraSpacing = 0.0f, float fParaSpacing = 0.25f)
	{
		m_pFont = pFont;
		m_fWidth = fWidth;
		m_fTextSize = fTextSize;
		m_fExtraSpacing = fExtraSpacing;
		m_fParaSpacing = fParaSpacing;
		m_iNumParagraphs = 0;
		m_iNumLines = 0;
	}
	
	/// <summary>
	/// Returns the part of str before the first '\0', or all of it when there is none.
	/// </summary>
	private string NullString(string str)
	{
		int pos = str.Length;
		for (int i=0;i<str.Length;++i)
		{
			if ( str[i]=='\0' )
			{
				pos = i;
				break;
			}
		}
		
		// return substring
		return str.Substring(0,pos);
	}
	
	public void Wrap( ref string szText )
	{
		// A '\0' terminator is appended so the pass at i == iLength treats the end of the text as
		// a break.
		m_szText = szText.ToCharArray();
		System.Array.Resize (ref m_szText, m_szText.Length+1 );
		m_szText[m_szText.Length-1] = '\0';
		
		int iLength = szText.Length;
		int iStart = 0;
		int iLastSpace = 0;
		bool bSeenBreak = false;
		m_iNumParagraphs = 0;
		m_iNumLines = 0;
		
		for (int i =0; i<=iLength; i++)
		{
			// sort out a character
			char c = '\0';
			
			try
			{
				// Reading past the end at i == iLength throws, which leaves c as '\0' and triggers
				// the final break.
				c = szText[i];
			}
			catch(Exception )
			{
			}
				
			switch(c)
			{
				case '\0':		
				case ' ':
				case '#':	// HACK: using # to replace paragraphs ( '/n' doesn't work in dialogue text file :( )
				case '、':
				case '\n':
				case '\r':	
				{
					// is current string too big?
					m_szText[i] = '\0';
					
					var szString = new string(m_szText, iStart, m_szText.Length-iStart);
					bool bTooBig = m_pFont.GetStringLength( NullString(szString), m_fTextSize) > m_fWidth;
					m_szText[i] = c;
					
					//  is a new paragraph?
					bool bParagraph = m_szText[iLastSpace]=='#' || m_szText[iLastSpace]=='\n';
					
					if ((bTooBig && bSeenBreak) || bParagraph)
					{
						m_szText[iLastSpace] = '\0';
						szString = new string(m_szText, iStart, m_szText.Length-iStart);
						
						// Lines beyond the limit are dropped, but iStart still advances.
						if (m_iNumLines < MAX_WORDWRAP_LINES)
						{
							// add a new wordwrapped line
							m_aLines[m_iNumLines].szText = NullString(szString);
							m_aLines[m_iNumLines].bParagraph = bParagraph;
							if (m_aLines[m_iNumLines].bParagraph)
								m_iNumParagraphs++;
							m_iNumLines++;
						}

						// new start point
						iStart = iLastSpace+1;
					}
					
					if ( i == iLength )
					{
						if (m_iNumLines < MAX_WORDWRAP_LINES)
						{
							szString = new string(m_szText, iStart, m_szText.Length-iStart);
							m_aLines[m_iNumLines].szText = NullString(szString);
							m_aLines[m_iNumLines].bParagraph = false;
							m_iNumLines++;
						}
					}
					iLastSpace = i;
					bSeenBreak = true;
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Bit 16 centres the block vertically and bit 32 bottom-aligns it; eAlign is also passed
	/// through to each line for horizontal alignment.
	/// </summary>
	public void Render(float fX, float fY, uint eAlign, ref SVector vCol, ref SVector vFirstLineCol)
	{
		// which vertical alignment is specified?
		float fParaSpacing = m_fParaSpacing*m_fTextSize;
		float fExtraSpacing = m_fExtraSpacing*m_fTextSize;
		
		// what is the height of the whole string?
		float fHeight = (float)m_iNumLines*(fExtraSpacing+m_fTextSize);
		// Example: 3 lines at size 20 with no extra spacing and 1 paragraph at 0.25 spacing give a
		// height of 60 + 5 = 65.
		fHeight += ((float)m_iNumParagraphs*fParaSpacing);
		
		// get alignment	
		if ((eAlign & 16u) != 0u)
			fY -= fHeight*0.5f; // set so we render from a start point that will center it
		if ((eAlign & 32u) != 0u)
			fY -= fHeight; // set so we render from a start point that will bottom-align it
		
		for (int i=0; i<m_iNumLines; i++)
		{
			SVector vCol2 = i == 0 ? vFirstLineCol : vCol;
			
			m_pFont.RenderString(
				m_aLines[i].szText, 
				fX, 
				fY, 
				m_fTextSize, 
				(int)eAlign,
				ref vCol2,
				float.MaxValue
				);
			fY += (m_fTextSize+fExtraSpacing);
			if (m_aLines[i].bParagraph)
				fY += fParaSpacing;
		}
	}
}
}
