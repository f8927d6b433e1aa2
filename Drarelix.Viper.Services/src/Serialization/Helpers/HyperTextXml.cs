/*
 * Converts between the XML description markup of a unit and the HyperText item model. Parse walks
 * the child nodes of an element in document order, skipping comments, and hands each one to a
 * reader chosen by node kind and element name. GetXml does the reverse and wraps each item's XML
 * in a <Description> element. Each reader has a matching writer that uses the same element and
 * attribute names, so a change to one needs the same change in the other. Image paths, and Inline
 * fragments without their own unit prefix, are resolved against the unit id passed to Parse.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Xml.Linq;
using Brirotra;
using Drarelix.Viper.Model;
using Language = Drarelix.Viper.Language;

using HyperText = Drarelix.Viper.Model.HyperText;

namespace Drarelix.Viper.Services.Serialization.Helpers
{
	static class HyperTextXml
	{
		public static HyperText.Container Parse(UnitId unitId, XElement element)
		{
			// A missing element yields a null container rather than an empty one, so callers must
			// handle null.
			if (element is null)
				return null;

			var items = new List<HyperText>();

			foreach (var node in element.Nodes().Where(n => n is not XComment))
			{
				// The true switch with guards lets each case test both node type and element name.
				// A <LineBreak/> becomes a plain TextBlock holding a newline, so on writing it
				// comes back as <Text>. Bare text nodes also come back as <Text>. Any other
				// element name throws FormatException.
				var item = true switch
				{
					_ when node is XText text          => (HyperText)new HyperText.TextBlock(text.Value.TrimLines(), false, false, false),
					_ when node is XElement e && e.Name.LocalName == "Header"   => ParseHeaderBlock(e),
					_ when node is XElement e && e.Name.LocalName == "LineBreak" => new HyperText.TextBlock("\n", false, false, false),
					_ when node is XElement e && e.Name.LocalName == "Text"     => ParseTextBlock(e),
					_ when node is XElement e && e.Name.LocalName == "Image"    => ParseImage(unitId, e),
					_ when node is XElement e && e.Name.LocalName == "Code"     => ParseCodeBlock(e),
					_ when node is XElement e && e.Name.LocalName == "Inline"   => ParseCodeFragment(unitId, e),
					_ => throw new FormatException("Unknown element type")
				};

				items.Add(item);
			}

			return new HyperText.Container(items.ToImmutableArray());
		}

		public static XElement GetXml(HyperText.Container container)
		{
			var element = new XElement("Description");

			foreach (var item in container.Items)
			{
				// Any item type without a case here throws ArgumentOutOfRangeException, so a new
				// HyperText kind needs its own writer.
				element.Add(
					item switch
					{
						HyperText.CodeBlock codeBlock         => CreateCodeBlockElement(codeBlock),
						HyperText.CodeFragment codeFragment   => CreateCodeFragmentElement(codeFragment),
						HyperText.Image image                 => CreateImageElement(image),
						HyperText.HeaderBlock headerBlock     => CreateHeaderBlockElement(headerBlock),
						HyperText.TextBlock textBlock         => CreateTextBlockElement(textBlock),
						_ => throw new ArgumentOutOfRangeException(nameof(item))
					});
			}

			return element;
		}

		static HyperText.HeaderBlock ParseHeaderBlock(XElement text)
			=> new(text.Value.TrimLines());

		static XElement CreateHeaderBlockElement(HyperText.HeaderBlock text)
			=> new("Header", text.Text);

		static HyperText.TextBlock ParseTextBlock(XElement text)
		{
			// Only the exact value "true" sets a flag, so "True" or "1" leave it false. The writer
			// emits bool attributes, which XML writes as "true", so the flags survive a round
			// trip.
			var bold = text.Attribute("bold")?.Value == "true";
			var italic = text.Attribute("italic")?.Value == "true";
			var underline = text.Attribute("underline")?.Value == "true";
			return new(text.Value.TrimLines(), bold, italic, underline);
		}

		static XElement CreateTextBlockElement(HyperText.TextBlock text)
		{
			var xml = new XElement("Text", text.Text);
			if (text.Bold)
				xml.Add(new XAttribute("bold", true));
			if (text.Italic)
				xml.Add(new XAttribute("italic", true));
			if (text.Underline)
				xml.Add(new XAttribute("underline", true));
			return xml;
		}

		private static HyperText.Image ParseImage(UnitId id, XElement image)
		{
			var path = image.Attribute("file")?.Value ?? throw new FormatException("<Image> element requires a 'file' attribute");
			var resourceRef = new UnitResourceRef(id, new Brirotra.FileSystemPath(path));
			// Width and height are read as doubles and cast to int, so "12.7" becomes 12. A
			// missing or unparseable value gives null, not an error.
			var width = (int?)image.Attribute("width")?.Value.ParseDouble();
			var height = (int?)image.Attribute("height")?.Value.ParseDouble();
			return new(resourceRef, width, height);
		}

		private static XElement CreateImageElement(HyperText.Image image)
		{
			// Only the path is written; on parsing, the unit comes from the id given to Parse.
			var xml = new XElement("Image", new XAttribute("file", image.ResourceRef.Path));
			if (image.Width.HasValue)
				xml.Add(new XAttribute("width", image.Width));
			if (image.Height.HasValue)
				xml.Add(new XAttribute("height", image.Height));
			return xml;
		}

		private static HyperText.CodeBlock ParseCodeBlock(XElement code)
		{
			// A missing attribute throws FormatException, but an unrecognised language value
			// throws ArgumentException from ParseFunctionLanguage.
			var language = code.Attribute("language")?.Value.ParseFunctionLanguage() ?? throw new FormatException("<Code> element requires a 'language' attribute");
			return new(language, code.Value.TrimCode());
		}

		private static XElement CreateCodeBlockElement(HyperText.CodeBlock code)
		{
			// The language is written in its string form, which must read back as 'C' or 'Python',
			// in any case, for Parse to accept it.
			return new XElement("Code",
				new XAttribute("language", code.Language),
				code.Code
			);
		}

		private static HyperText.CodeFragment ParseCodeFragment(UnitId unitId, XElement inline)
		{
			var language = inline.Attribute("language")?.Value.ParseFunctionLanguage() ?? throw new FormatException("<Inline> element requires a 'language' attribute");
			var path = inline.Attribute("fragment")?.Value ?? throw new FormatException("<Inline> element requires a 'fragment' attribute");
			// A fragment value that starts with "[unit]" names its own unit; otherwise the
			// fragment belongs to the unit passed in.
			var codeFragmentRef = FragmentParserNew.ParseFragmentRef(unitId, path);
			return new(language, codeFragmentRef);
		}

		private static XElement CreateCodeFragmentElement(HyperText.CodeFragment fragment)
		{
			// Builds "[unit]/path:name" with slashes trimmed from both ends of the path. For a
			// unit whose string form is u1, path "/dir/f.c" and name "main", this gives
			// "[u1]/dir/f.c:main", which ParseFragmentRef splits again at the bracket and the last
			// colon.
			var path = "";
			if (fragment.CodeFragmentRef.UnitId.HasValue)
				path += $"[{fragment.CodeFragmentRef.UnitId.Value}]/";
			path += fragment.CodeFragmentRef.Path.Path.Trim('/', '\\');
			path += $":{fragment.CodeFragmentRef.Name}";

			return new XElement("Inline",
				new XAttribute("language", fragment.Language),
				new XAttribute("fragment", path)
			);
		}
	}
}
