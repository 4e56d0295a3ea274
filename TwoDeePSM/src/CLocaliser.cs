using System;
using System.Collections.Generic;
using System.Xml;

namespace TwoDeePSM
{
	
	/** 
	 * Parses a LocalisationData type xml file into a data struct
	 */
	public class LocalisationData
	{
		/** Dictionary filled with the data */
		// <ID, Textvalue>
		public Dictionary<string, string> Strings;
		
		/** Parses a Key and value node from a localisation file and saves it to the given Dictionary*/
		public static void  ParseDictEntry(XmlNode node, Dictionary<string, string> dict)
		{
			string key = "";
			string txt = "";
			
			//Search for nodes and fill data
			for (XmlNode n = node.FirstChild; n != null; n = n.NextSibling)
			{
				if (n.Name == "Key")
				{
					// If a Key or Value node repeats, the last one wins.
					key = n.InnerText;
				}
				else if (n.Name == "Value")
				{
					txt = n.InnerText;
				}
			}
			
			//Add to dict if name or text are not empty
			if (!String.IsNullOrEmpty(key) && !String.IsNullOrEmpty(txt))
			{
				// Dictionary.Add throws on a duplicate key, so a repeated Key aborts the import,
				// and the loader's catch then drops the whole file.
				dict.Add(key, txt);
			}
		}
		
		/** Parses a LocalisationData type xml file at a given path and returns the data */
		public static LocalisationData Import(string filename)
		{
			LocalisationData data = null;
			
			XmlDocument doc = new XmlDocument();
			// With no resolver set, external DTDs and entities are not fetched while loading.
			doc.XmlResolver = null;
			
			doc.Load(filename.Replace('\\', '/'));
			if (doc.DocumentElement.Name == "XnaContent")
			{
				//Find data in xml
				XmlNode assetNode = doc.DocumentElement.FirstChild;
				// Only the first child of the root and of the Asset node is checked, so a comment
				// or whitespace node placed first fails these checks.
				if (assetNode.Name == "Asset" && XmlHelper.GetAttributeValue(assetNode, "Type").Contains("LocalisationData"))
				{
					XmlNode stringsNode = assetNode.FirstChild;
					if (stringsNode.Name == "Strings")
					{
						Dictionary<string, string> dict = new Dictionary<string, string>();
						
						//Parse all Text Entries
						for (XmlNode n = stringsNode.FirstChild; n != null; n = n.NextSibling)
						{
							if (n.Name == "Item")
							{
								ParseDictEntry(n, dict);
							}
						}
						
						// If the first child is not Strings, no exception is thrown and null is
						// returned.
						data = new LocalisationData();
						data.Strings = dict;
					}
				}
				else
				{
					doc = null;
					throw new FormatException("not valid LocalisationData");
				}
			}
			else
			{
				doc = null;
				throw new FormatException("not valid XnaContent");
			}
			
			doc = null;
			return data;
		}
	}
	/** 
	 * Handles Localisation (language/string) loading and string access
	 */
	public class CLocaliser
	{
		/** The Localisation that gets loaded */
		public static Dictionary<string, string> strings = null;
		
		/** The (ISO 639-1 and ISO 639-2 (ISO 3166) compliant) Trigram that specifies the language of the default Localisation file */
		public static string DefaultLang = "en-US";
		
		/** Gets the (ISO 639-1 and ISO 639-2 (ISO 3166) compliant) Trigram of the currently loaded Localisation */
		public static string CurrentLang
		{
			get
			{
				return s_currentLang;
			}
		}
		
		/** The (ISO 639-1 and ISO 639-2 (ISO 3166) compliant) Trigram of the currently loaded Localisation */
		private static string s_currentLang;
		
		/** A array of all supported languages */
		private static string[]               s_AvailableLanguages = new string[]{"en-US", "en-GB", "fr-FR", "it-IT", "de-DE", "es-ES", "pt-BR", "ru-RU", "ja-JP"};
		
		/** The index of the current language in s_AvailableLanguage */
		private static int                    s_CurrentLangIndex = 0;
		
		/** Picks the next supported Language */
		public static void  SwitchLocalisation()
		{
			//switch to next language availabe
			int i = s_CurrentLangIndex + 1;
			// The index wraps back to the first language after the last.
			if (i >= s_AvailableLanguages.Length)
			{
				i = 0;
			}
			LoadLocalisation(s_AvailableLanguages[i]);
		}
		
		/** Finds the index of a language string (e.g. en-US) in the AvailableLanguages Arrays */
		private static int FindLanguageIndex(string name)
		{
			for (int i = 0; i < s_AvailableLanguages.Length; i++)
			{
				if (String.Compare(s_AvailableLanguages[i], name) == 0)
				{
					return i;
				}
			}
			// An unknown name maps to index 0, the same as the default language.
			return 0;
		}
		
		/** Loads a Localisation by a language string (e.g. en-US) */
		public static void  LoadLocalisation(string name)
		{
			LocalisationData data = null;

			try {
			//Try to load the requested language
			data = LocalisationData.Import("Application\\Content\\Localisations\\strings_" + name + ".xml");
			s_currentLang = name;
			// If Import throws, these lines are skipped, so the current language and index only
			// change on a successful load.
			s_CurrentLangIndex = FindLanguageIndex(name);
			} catch(Exception e) { }
			//if loading fails, fall back to default language
			if (data == null)
			{
				try {
				// The fallback also runs when Import returns null without throwing.
				data = LocalisationData.Import("Application\\Content\\Localisations\\strings_" + DefaultLang + ".xml");
				s_currentLang = DefaultLang;
				s_CurrentLangIndex = 0;
				}catch(Exception e) {}

			}
			
			//Set strings to texts
			strings = data.Strings;
		}
		
		/** Gets the text of a requested Text ID */
		public static string GetString(string id)
		{
			string s = "";
			if (strings != null)
			{
				strings.TryGetValue(id, out s);
			}
			// An empty value, or one equal to its own ID, counts as not translated.
			if (String.IsNullOrEmpty(s) || s.CompareTo(id) == 0)
			{
				return "MISSING";
			}
			return s;
		}
	}
}
