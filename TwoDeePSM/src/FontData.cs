/*
 * Reads an XML bitmap-font description into line height, page file names, per-character glyph
 * records and kerning pairs. Import checks that the root element is "font", then walks its
 * children in document order and hands each section to a helper. Before calling the char and
 * kerning helpers, it sizes the arrays from each section's count attribute.
 */
using System;
using System.Xml;
using System.Collections.Generic;
namespace TwoDeePSM
{
	public class FontData
	{
	    public float fHeight;
		public string[] pages;
		public FontChar[] chars;
		public FontKerning[] kernings;
	
		static void ProcessPages(XmlNode parent, FontData output)
		{
	        XmlNode pNode = parent.FirstChild;
			List<string> pages = new List<string>();
	        while (pNode != null)
	        {
				if(pNode.Name == "page")
				{ 
					pages.Add(XmlHelper.GetAttributeValue(pNode, "file"));
				}
				
				pNode = pNode.NextSibling;
	        }
			
			// The array length follows the number of page elements found, not the count attribute.
			output.pages = pages.ToArray();
		}
		
		static void ProcessChars(XmlNode parent, FontData output)
		{
	        // The index advances only on "char" elements, so a comment or whitespace node between
	        // chars takes no slot.
	        XmlNode pNode = parent.FirstChild;
			int i = 0;
	        while (pNode != null)
	        {
				if(pNode.Name == "char")
				{
 					// The array was sized by Import. More char elements than its count throw
 					// IndexOutOfRangeException, and fewer leave default-valued entries at the end.
 					output.chars[i].id	   = XmlHelper.GetAttributeIntValue(pNode, "id");
					output.chars[i].fX     = XmlHelper.GetAttributeFloatValue(pNode, "x");
					output.chars[i].fY     = XmlHelper.GetAttributeFloatValue(pNode, "y");
					output.chars[i].fWidth = XmlHelper.GetAttributeFloatValue(pNode, "width");
					output.chars[i].fHeight= XmlHelper.GetAttributeFloatValue(pNode, "height");
					output.chars[i].fXOfs = XmlHelper.GetAttributeFloatValue(pNode, "xoffset");
					output.chars[i].fYOfs = XmlHelper.GetAttributeFloatValue(pNode, "yoffset");
					output.chars[i].fXAdvance = XmlHelper.GetAttributeFloatValue(pNode, "xadvance");
					output.chars[i].iPage  = XmlHelper.GetAttributeIntValue(pNode, "page");
					i++;
				}
				
				pNode = pNode.NextSibling;
	        }
		}
		
		static void ProcessKernings(XmlNode parent, FontData output)
		{
	        // Like ProcessChars, the index counts only "kerning" elements.
	        XmlNode pNode = parent.FirstChild;
			int i = 0;
	        while (pNode != null)
	        {
				if(pNode.Name == "kerning")
				{
					output.kernings[i].iFirst  = XmlHelper.GetAttributeIntValue(pNode, "first");
 					output.kernings[i].iSecond = XmlHelper.GetAttributeIntValue(pNode, "second");
					output.kernings[i].fKern = XmlHelper.GetAttributeFloatValue(pNode, "amount");
					i++;
				}
				
				pNode = pNode.NextSibling;
	        }
		}
		
		public static FontData Import(string filename)
		{
			FontData output = null;
			
			// load the file
			XmlDocument doc = new XmlDocument();
			// Backslashes are converted to forward slashes before the path reaches
			// XmlDocument.Load.
			doc.Load(filename.Replace('\\', '/'));
			
			// check root node - make sure it's a valid font file
			if (doc.DocumentElement.Name == "font")
			{
				XmlNode pNode = doc.DocumentElement.FirstChild;
				int count = 0;
				output = new FontData();
				while (pNode != null)
				{
					if( pNode.Name == "info")
					{
					}
					else if( pNode.Name == "common")
					{
						output.fHeight = 0.0f;
						output.fHeight = XmlHelper.GetAttributeFloatValue(pNode, "lineHeight");
					}
					else if( pNode.Name == "pages")
					{
						count = XmlHelper.GetAttributeIntValue(pNode, "count");
						ProcessPages(pNode, output);
					}
					else if( pNode.Name == "chars")
					{
						count = XmlHelper.GetAttributeIntValue(pNode, "count");
						// Allocated just before filling, so a chars section without a usable count
						// fails here rather than in ProcessChars.
						output.chars = new FontChar[count];
						ProcessChars(pNode, output);
		
					}
					else if( pNode.Name == "kernings")
					{
						count = XmlHelper.GetAttributeIntValue(pNode, "count");
						output.kernings = new FontKerning[count];
						ProcessKernings(pNode, output);
		
					}
					
					pNode = pNode.NextSibling;
				}
			}
			else
			{
				throw new FormatException("XML is not valid font");
			}
			// The result is non-null here, but chars or kernings stay null if their sections are
			// absent.
			return output;
		}
	}

}
