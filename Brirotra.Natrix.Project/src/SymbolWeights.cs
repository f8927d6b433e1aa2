/*
 * Holds a weight for each symbol string and converts it to and from XML: ParseXml replaces the
 * entries with those read from SymbolWeight child elements, and UpdateXml rewrites an element from
 * the current entries.
 */
using Brirotra.Xml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Xml;

namespace Brirotra.Natrix.Project
{
	public class SymbolWeights : Dictionary<string, double>
	{
		public SymbolWeights() : base()
		{

		}

		public SymbolWeights(Dictionary<string, double> items) : base (items)
		{

		}

		public SymbolWeights Clone()
		{
			// Copies through the dictionary copy constructor, and because the values are doubles
			// the clone shares no state with this instance.
			return new SymbolWeights(this);
		}

		public void ParseXml(XmlElement element)
		{
			// Clearing first makes parsing a full replacement, so a null element leaves the
			// collection empty rather than unchanged.
			this.Clear();

			if (element == null)
				return;

			foreach (XmlElement node in element.SelectNodes("SymbolWeight"))
			{
				// A missing symbol or weight attribute throws FormatException, and a repeated
				// symbol makes Add throw, so parsing stops partway and keeps the entries added
				// before it.
				this.Add(node.GetStringAttribute("symbol", null, () => throw new FormatException("<SymbolWeights> element requires attribute symbol'")),
						 node.GetDoubleAttribute("weight", null, () => throw new FormatException("<SymbolWeights> element requires attribute weight'")));
			}
		}

		public void UpdateXml(XmlElement element, bool? doOverride)
		{
			// RemoveAll drops attributes as well as children, so the override attribute is present
			// only when doOverride has a value.
			element.RemoveAll();

			if (doOverride.HasValue)
				element.SetAttribute("override", doOverride.ToString());

			foreach (var term in this)
			{
				var node = element.AddElement("SymbolWeight");
				node.SetAttribute("symbol", term.Key);
				node.SetAttribute("weight", term.Value.ToString(CultureInfo.InvariantCulture));
			}
		}
	}
}
