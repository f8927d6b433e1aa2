/*
 * Extension methods that read typed values from XML elements and build element paths. Each getter
 * first moves root to the node its optional XPath selects. It treats a missing node or attribute,
 * or whitespace-only text, as absent and returns the caller's default delegate or the type's
 * default; otherwise it parses the text and throws FormatException on failure. The number readers
 * mostly parse with the invariant culture. The element-building helpers create each missing path
 * segment under the document.
 */
using System;
using System.Globalization;
using System.Xml;
using System.Linq;

namespace Brirotra.Xml
{
	/// <summary>
	/// Helper methods to get values from XML documents
	/// </summary>
	public static class XmlExtensions
	{
		/// <summary>
		/// Returns string value pointed to by xpath
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		public static string GetStringValue(this XmlElement root, string xpath = null, Func<String> defaultValue = null)
		{
			// If the XPath matches a node that is not an element, the cast throws
			// InvalidCastException. If nothing matches, root becomes null and the default branch
			// runs.
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var text = root?.InnerText;
			if (string.IsNullOrWhiteSpace(text))
			{
				// InnerText gathers the text of all descendants; a non-blank result is returned
				// untrimmed.
				return defaultValue == null ? null : defaultValue();
			}
			else
			{
				return text;
			}
		}

		/// <summary>
		/// Returns string value pointed to by xpath
		/// </summary>
		/// <param name="root">Xml Node</param>
		/// <param name="attribute">Attribute name</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		public static string GetStringAttribute(this XmlElement root, string attribute, string xpath = null, Func<String> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			// Both null-conditionals let a missing element, a node without attributes, or a
			// missing attribute all fall through to the default.
			var value = root?.Attributes?[attribute]?.Value;
			if (string.IsNullOrWhiteSpace(value))
			{
				return defaultValue == null ? null : defaultValue();
			}
			else
			{
				return value;
			}
		}

		/// <summary>
		/// Returns int32 value
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static int GetInt32Value(this XmlElement root, string xpath = null, Func<int> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var text = root?.InnerText;
			if (string.IsNullOrWhiteSpace(text))
			{
				// With no default delegate, a missing value reads as 0, indistinguishable from a
				// stored "0".
				return defaultValue == null ? 0 : defaultValue();
			}
			// Unlike GetInt32Attribute, this parse uses the current culture and default integer
			// styles.
			if (!int.TryParse(text, out int n))
			{
				throw new FormatException($"Unable to parse integer value '{text}' for node {xpath}");
			}
			return n;
		}

		/// <summary>
		/// Returns int32 value
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="attribute">Attribute name</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static int GetInt32Attribute(this XmlElement root, string attribute, string xpath = null, Func<int> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var value = root?.Attributes?[attribute]?.Value;
			if (string.IsNullOrWhiteSpace(value))
			{
				return defaultValue == null ? 0 : defaultValue();
			}
			// Invariant culture with NumberStyles.Integer accepts an optional sign and surrounding
			// whitespace but no group separators, so "1,000" throws.
			if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int n))
			{
				throw new FormatException($"Unable to parse int32 attribute '{attribute}' for node {xpath}");
			}
			return n;
		}

		/// <summary>
		/// Returns int64 value
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static Int64 GetInt64Value(this XmlElement root, string xpath = null, Func<Int64> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var text = root?.InnerText;
			if (string.IsNullOrWhiteSpace(text))
			{
				return defaultValue == null ? 0 : defaultValue();
			}
			// Parsed with the current culture, as in GetInt32Value.
			if (!long.TryParse(text, out long n))
			{
				throw new FormatException($"Unable to parse integer (64bit) value '{text}' for node {xpath}");
			}
			return n;
		}

		/// <summary>
		/// Returns int64 value
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="attribute">Attribute name</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static Int64 GetInt64Attribute(this XmlElement root, string attribute, string xpath = null, Func<Int64> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var value = root?.Attributes?[attribute]?.Value;
			if (string.IsNullOrWhiteSpace(value))
			{
				return defaultValue == null ? 0 : defaultValue();
			}
			if (!long.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out long n))
			{
				throw new FormatException($"Unable to parse int64 attribute '{attribute}' for node {xpath}");
			}
			return n;
		}

		/// <summary>
		/// Returns float value
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static float GetFloatValue(this XmlElement root, string xpath = null, Func<float> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			string text = root?.InnerText;
			if (string.IsNullOrWhiteSpace(text))
			{
				return defaultValue == null ? 0 : defaultValue();
			}
			// NumberStyles.Float allows a sign, a decimal point and an exponent. Under the
			// invariant culture "1.5e3" gives 1500, and "1,5" throws because ',' is not a decimal
			// separator there.
			if (!float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float n))
			{
				throw new FormatException($"Unable to parse double value '{text}' for XML element {xpath}");
			}
			return n;
		}

		/// <summary>
		/// Returns float value
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="attribute">Attribute name</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static float GetFloatAttribute(this XmlElement root, string attribute, string xpath = null, Func<float> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var value = root?.Attributes?[attribute]?.Value;
			if (string.IsNullOrWhiteSpace(value))
			{
				return defaultValue == null ? 0 : defaultValue();
			}
			if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out float n))
			{
				throw new FormatException($"Unable to parse double attribute '{attribute}' for XML element {xpath}");
			}
			return n;
		}

		/// <summary>
		/// Returns double value
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static double GetDoubleValue(this XmlElement root, string xpath = null, Func<double> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			string text = root?.InnerText;
			if (string.IsNullOrWhiteSpace(text))
			{
				return defaultValue == null ? 0 : defaultValue();
			}
			// Same parsing rules as the float reader, with double precision.
			if (!double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double n))
			{
				throw new FormatException($"Unable to parse double value '{text}' for XML element {xpath}");
			}
			return n;
		}

		/// <summary>
		/// Returns double value
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="attribute">Attribute name</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static double GetDoubleAttribute(this XmlElement root, string attribute, string xpath = null, Func<double> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var value = root?.Attributes?[attribute]?.Value;
			if (string.IsNullOrWhiteSpace(value))
			{
				return defaultValue == null ? 0 : defaultValue();
			}
			if (!double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out double n))
			{
				throw new FormatException($"Unable to parse double attribute '{attribute}' for XML element {xpath}");
			}
			return n;
		}

		/// <summary>
		/// Returns bool value
		/// </summary>
		/// <param name="root">XmlNode</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static bool GetBoolValue(this XmlElement root, string xpath = null, Func<bool> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			string text = root?.InnerText;
			if (string.IsNullOrWhiteSpace(text))
			{
				return defaultValue == null ? false : defaultValue();
			}
			// The lowercased text is checked against fixed words first: yes, on, true and 1 mean
			// true; no, off, false and 0 mean false. The match is exact, so surrounding whitespace
			// misses these cases.
			switch (text?.ToLower())
			{
				case "yes":
				case "on":
				case "true":
				case "1":
					return true;
				case "off":
				case "no":
				case "false":
				case "0":
					return false;
				default:
					// bool.TryParse ignores case and surrounding whitespace, so " TRUE " still
					// parses to true here; any other word throws.
					if (!bool.TryParse(text, out bool value))
					{
						throw new FormatException($"Unable to parse boolean value '{text}' for node {xpath}");
					}
					else
					{
						return value;
					}
			}
		}

		/// <summary>
		/// Returns bool value
		/// </summary>
		/// <param name="root">XmlElement</param>
		/// <param name="attribute">Attribute name</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static bool GetBoolAttribute(this XmlElement root, string attribute, string xpath = null, Func<bool> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			string text = root?.Attributes?[attribute]?.Value;
			if (string.IsNullOrWhiteSpace(text))
			{
				return defaultValue == null ? false : defaultValue();
			}
			// Same word table as GetBoolValue, applied to the attribute text.
			switch (text?.ToLower())
			{
				case "yes":
				case "on":
				case "true":
				case "1":
					return true;
				case "off":
				case "no":
				case "false":
				case "0":
					return false;
				default:
					if (!bool.TryParse(text, out bool value))
					{
						throw new FormatException($"Unable to parse boolean attribute '{attribute}' for node {xpath}");
					}
					else
					{
						return value;
					}
			}
		}


		/// <summary>
		/// Returns guid value
		/// </summary>
		/// <param name="root"></param>
		/// <param name="xpath"></param>
		/// <exception cref="NotSupportedException"></exception>
		public static System.Guid GetGuidValue(this XmlElement root, string xpath = null, Func<Guid> defaultValue = null)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns guid value
		/// </summary>
		/// <param name="root">XmlElement</param>
		/// <param name="attribute">Attribute name</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <returns></returns>
		/// <exception cref="FormatException"></exception>
		public static System.Guid GetGuidAttribute(this XmlElement root, string attribute, string xpath = null, Func<Guid> defaultValue = null)
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var s = root?.Attributes?[attribute]?.Value;
			if (string.IsNullOrWhiteSpace(s))
			{
				// Unlike the other getters, a missing GUID attribute throws unless a default
				// delegate is given.
				return defaultValue != null ? defaultValue() : throw new FormatException($"Unable to parse GUID attribute '{attribute}' for node {xpath}");
			}
			if (!Guid.TryParse(s, out Guid value))
			{
				throw new FormatException($"Unable to parse GUID attribute '{attribute}' for node {xpath}");
			}
			return value;
		}

		public static T GetEnumValue<T>(this XmlElement root, string xpath = null, Func<T> defaultValue = null) where T : struct, Enum
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var s = root?.InnerText;
			if (string.IsNullOrWhiteSpace(s))
			{
				// With no delegate, the enum's zero value is returned.
				return defaultValue?.Invoke() ?? default;
			}
			// Enum.TryParse also accepts numeric strings and comma-separated names, so "2" parses
			// even when no member has that value.
			if (!Enum.TryParse<T>(s, ignoreCase: true, out T value))
			{
				throw new FormatException($"Unable to enum value '{s}' for node {xpath}");
			}
			return value;
		}

		public static T GetEnumAttribute<T>(this XmlElement root, string attribute, string xpath = null, Func<T> defaultValue = null) where T : struct, Enum
		{
			if (root != null && xpath != null) root = (XmlElement)root.SelectSingleNode(xpath);
			var s = root?.Attributes?[attribute]?.Value;
			if (string.IsNullOrWhiteSpace(s))
			{
				return defaultValue?.Invoke() ?? default;
			}
			if (!Enum.TryParse<T>(s, ignoreCase: true, out T value))
			{
				throw new FormatException($"Unable to enum value '{s}' for node {xpath}");
			}
			return value;
		}

		/// <summary>
		/// The element is created in the parent's own document and appended after the parent's
		/// existing children.
		/// </summary>
		public static XmlElement AddElement(this XmlElement parent, string name)
		{
			var element = parent.OwnerDocument.CreateElement(name);
			parent.AppendChild(element);
			return element;
		}

		/// <summary>
		/// An empty or all-slash path makes the helper return the document itself, which the
		/// as-cast turns into null.
		/// </summary>
		public static XmlElement GetOrCreateElement(this XmlDocument doc, string xpath)
		{
			return GetOrCreateElement(doc, doc, xpath) as XmlElement;
		}

		/// <summary>
		/// Handles one segment per call and recurses on the rest. Example: "a/b" finds or appends a
		/// under the document, then b under a; the final call gets "", splits it to one empty
		/// segment, and returns the last parent.
		/// </summary>
		private static XmlNode GetOrCreateElement(XmlDocument doc, XmlNode parent, string xpath)
		{
			var path = xpath.Trim('/').Split('/');
			var elementName = path.First();
			if (string.IsNullOrEmpty(elementName))
			{
				return parent;
			}
			// The segment is evaluated as a relative XPath, so the first matching child is reused
			// rather than creating a duplicate.
			var elem = parent.SelectSingleNode(elementName);
			if (elem == null)
			{
				elem = parent.AppendChild(doc.CreateElement(elementName));
			}
			var rest = string.Join("/", path.Skip(1).ToArray());
			return GetOrCreateElement(doc, elem, rest);
		}	

		/// <summary>
		/// Returns <see cref="Version"/> value for an node
		/// </summary>
		/// <param name="root">XmlElement</param>
		/// <param name="attribute">Attribute name</param>
		/// <param name="xpath">NodeXPath</param>
		/// <param name="defaultValue">Default value</param>
		/// <exception cref="XmlException"></exception>
		public static Version GetVersionAttribute(this XmlElement root, string attribute, string xpath = null, Func<Version> defaultValue = null)
		{
			// The as-cast makes a non-element match behave like no match, instead of throwing like
			// the other getters.
			if (root != null && xpath != null) root = root.SelectSingleNode(xpath) as XmlElement;
			var text = root?.Attributes[attribute]?.Value;
			if (string.IsNullOrWhiteSpace(text))
			{
				// With no default delegate, a missing version is returned as null.
				return defaultValue?.Invoke() ?? null;
			}
			if (!Version.TryParse(text, out Version value))
			{
				throw new XmlException($"Unable to parse Version attribute '{attribute}' for node {xpath}");
			}
			return value;
		}
	}

}
