/*
 * Converts image labels to and from XML in which each label is an Annotations/Annotation/Object
 * element holding Name, Confidence, Comment and an optional Bndbox. Read loads the whole stream
 * and builds a box label when Bndbox is present, otherwise a plain label. Write builds the
 * document through the private Create helpers and saves it to the stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Globalization;
using System.Linq;
using MiveLia.Track.Repositories;
using System.Xml;
using Brirotra.Xml;

namespace MiveLia.Track.Io
{
	public class XmlLabelFile
	{
		/// <summary>
		/// Any exception while loading or parsing discards the labels read so far and yields an
		/// empty sequence, so callers cannot tell a bad file from an empty one.
		/// </summary>
		public static IEnumerable<IImageLabel> Read(Stream source)
		{
			try {
				var returnValue = new List<IImageLabel>();
				var xmlDoc = new XmlDocument();
				xmlDoc.Load(source);

				var objectNodes = xmlDoc.SelectNodes("Annotations/Annotation/Object");

				if (objectNodes is null)
				{
					return Enumerable.Empty<IImageLabel>();
				}

				// Objects are read in document order, so labels come back in the order Write
				// enumerated them.
				foreach (XmlElement objectNode in objectNodes)
				{
					var name = objectNode.GetStringValue("Name");

					var confidence = objectNode.GetDoubleValue("Confidence");
					var comment = objectNode.GetStringValue("Comment");

					if (objectNode.SelectSingleNode("Bndbox") is XmlElement boundingBoxNode)
					{
						var xMin = boundingBoxNode.GetDoubleValue("X");
						// A negative Y is raised to 0, for example -3.5 becomes 0, while X, Width
						// and Height are kept as read.
						var yMin = Math.Max(0, boundingBoxNode.GetDoubleValue("Y"));
						var width = boundingBoxNode.GetDoubleValue("Width");
						var height = boundingBoxNode.GetDoubleValue("Height");

						returnValue.Add(new BoundingBoxLabelModel(name, confidence, comment, xMin, yMin, width, height));
					}
					else
					{
						returnValue.Add(new ImageLabel(name, confidence, comment));
					}
				}
				return returnValue;
			}
			catch (Exception)
			{
				return Enumerable.Empty<IImageLabel>();
			}
		}

		/// <summary>
		/// Each label gets its own Annotation element holding a single Object, which is the path
		/// Read queries.
		/// </summary>
		public static void Write(Stream stream, IEnumerable<IImageLabel> annotations)
		{
			var xmlDoc = new XmlDocument();

			XmlNode docNode = xmlDoc.CreateXmlDeclaration("1.0", "UTF-8", null);
			xmlDoc.AppendChild(docNode);

			XmlElement rootNode = xmlDoc.CreateElement("Annotations");
			xmlDoc.AppendChild(rootNode);

			foreach (var annotation in annotations)
            {
				CreateImageAnnotation(rootNode, annotation);
			}

			xmlDoc.Save(stream);
		}

		static void CreateImageAnnotation(XmlElement root, IImageLabel imageAnnotation)
		{
			var annotation = root.AddElement("Annotation");
			var objectElement = annotation.AddElement("Object");

			// Confidence and Comment are written as Read parses them; a comment that is empty or only
			// whitespace reads back as null.
			CreateObjectName(objectElement, imageAnnotation.Text);
			objectElement.AddElement("Confidence").InnerText = imageAnnotation.Confidence.ToString(CultureInfo.InvariantCulture);
			objectElement.AddElement("Comment").InnerText = imageAnnotation.Comment ?? string.Empty;

			// Only labels implementing IBoundingBoxLabel get a Bndbox, which is what makes Read
			// rebuild them as BoundingBoxLabelModel rather than ImageLabel.
			if (imageAnnotation is IBoundingBoxLabel boundingBox) {
				CreateObjectBoundingBox(objectElement, boundingBox);
			}
		}

		static void CreateObjectBoundingBox(XmlElement objectElement, IBoundingBoxLabel boundingBox)
		{
			var bndbox = objectElement.AddElement("Bndbox");
			// Values are written with the invariant culture, so the decimal separator does not
			// depend on the machine writing the file.
			bndbox.AddElement("X").InnerText = boundingBox.X.ToString(CultureInfo.InvariantCulture);
			bndbox.AddElement("Y").InnerText = boundingBox.Y.ToString(CultureInfo.InvariantCulture);
			bndbox.AddElement("Width").InnerText = boundingBox.Width.ToString(CultureInfo.InvariantCulture);
			bndbox.AddElement("Height").InnerText = boundingBox.Height.ToString(CultureInfo.InvariantCulture);
		}

		static void CreateObjectName(XmlElement objectElement, string name)
		{
			// A null name is written as an empty element rather than omitted, so every Object has
			// a Name.
			objectElement.AddElement("Name").InnerText = name ?? string.Empty;
		}
	}
}
