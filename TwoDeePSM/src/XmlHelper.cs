/*
 * Reads XML attributes by exact, case-sensitive name and returns them as a string, int or float,
 * giving an empty string or zero when the attribute is absent.
 */
using System;
using System.Xml;
using System.Globalization;

namespace TwoDeePSM
{
	public class XmlHelper
	{
		public static string GetAttributeValue(XmlNode node, string atrributeName)
		{
			foreach(XmlAttribute attribute in node.Attributes)
			{
				if(attribute.Name == atrributeName)
				{
					return attribute.Value;
				}
			}

			return "";
		}
		
		public static int GetAttributeIntValue(XmlNode node, string atrributeName)
		{
			int value = 0;
			string attributeValue = GetAttributeValue(node, atrributeName);
			if (!string.IsNullOrEmpty(attributeValue))
			{
				// A failed parse leaves value at 0, so text that will not parse also yields 0; the
				// float reader below works the same way.
				int.TryParse(attributeValue, out value);
			}
			return value;
		}

		public static float GetAttributeFloatValue(XmlNode node, string atrributeName)
		{
			float value = 0;
			string attributeValue = GetAttributeValue(node, atrributeName);
			if (!string.IsNullOrEmpty(attributeValue))
			{
				float.TryParse(attributeValue, out value);
			}
			return value;
		}
		
		public static float GetAttributeFloatValueFromHex(XmlNode node, string atrributeName)
		{
			float value = 0;
			string attributeValue = GetAttributeValue(node, atrributeName);
			if (!string.IsNullOrEmpty(attributeValue))
			{
				// Unlike the other readers, this one throws on text that is not hex. The 32-bit
				// pattern is read as an IEEE single, with the machine's byte order used in both
				// steps, so "3F800000" gives 1.0.
				uint number = uint.Parse(attributeValue, NumberStyles.HexNumber); //"BFC8F5C3"
				byte[] bytes = BitConverter.GetBytes(number);
				value = BitConverter.ToSingle(bytes, 0); // "-1.57" woo!
			}
			return value;
		}
	}
}
