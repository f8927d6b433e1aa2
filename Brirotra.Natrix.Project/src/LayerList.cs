using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;
using Brirotra.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Globalization;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Brirotra.Natrix.Project
{
    using Shape = Drarelix.Natrix.Object.Shape;

    /// <summary>
    /// A list of layers.
    /// </summary>
    public class LayerList : List<Layer>, ILayerListInput
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LayerList"/> class.
        /// </summary>
        public LayerList()
        {
            // Defaults give a 128,3 float input at frequency 1 and a 10-element float output, so a
            // new list is usable before any project file is read.
            ListReadOnly = false;
            InputShape = new Shape("128,3");
            InputFrequency = 1;

            InputType = ValueType.Float32;
            OutputShape = new Shape("10");
            OutputType = ValueType.Float32;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="LayerList"/> class.
        /// </summary>
        /// <param name="inputShape">Input shape.</param>
        /// <param name="inputType">Input value type.</param>
        /// <param name="outputShape">Output shape.</param>
        /// <param name="outputType">Output value type.</param>
        public LayerList(Shape inputShape, ValueType inputType, Shape outputShape, ValueType outputType)
        {
            // The properties are assigned before the null checks, so a null inputShape is stored
            // before the exception is thrown; the OutputShape setter throws on null first anyway.
            ListReadOnly = false;
            this.InputShape = inputShape;
            this.InputType = inputType;
            this.OutputShape = outputShape;
            this.OutputType = outputType;

            if (inputShape == null)
                throw new ArgumentNullException("inputShape");

            if (outputShape == null)
                throw new ArgumentNullException("outputShape");
        }

        /// <summary>
        /// Gets the shape of the input for this layer sequence.
        /// </summary>
        public Shape InputShape { get; set; }

        /// <summary>
        /// Gets the value type of the input for this layer sequence.
        /// </summary>
        public ValueType InputType { get; set; }

        /// <summary>
        /// Gets or sets input frequency.
        /// </summary>
        public double InputFrequency { get; set; }

        private Shape _outputShape;

        /// <summary>
        /// Gets the shape of the output of this layer sequence.
        /// This value is computed when building, or the value defined in the project file is loaded.
        /// </summary>
        public Shape OutputShape
        {
            get
            {
                return _outputShape;
            }
            set
            {
                // The field is set before the null check, so a failed assignment still leaves the
                // shape null.
                _outputShape = value;
                if (value == null)
                    throw new ArgumentNullException();
            }
        }

        /// <summary>
        /// Gets the value type of the output of this layer sequence.
        /// </summary>
        public ValueType OutputType { get; set; }

        /// <summary>
        /// Gets value indicating if this list was predefined in the project.
        /// </summary>
        public bool ListReadOnly { get; set; }

        /// <summary>
        /// Creates a copy of each layer in this instance, and adds theme to a new instance.
        /// </summary>
        /// <returns>A new list of layers.</returns>
        public LayerList Clone()
        {
            // Clone carries over shapes, types and InputFrequency but not ListReadOnly, which
            // takes its default in the copy.
            var result = new LayerList(InputShape, InputType, OutputShape, OutputType);
            result.InputFrequency = InputFrequency;
            foreach (var item in this)
            {
                result.Add(item.Clone());
            }
            return result;
        }

        /// <summary>
        /// Creates a new stream from the layer list.
        /// </summary>
        /// <param name="factory">Stream factory.</param>
        public void Build(IFactoryScope factory)
        {
            // The input pipe must be created before the layers build, since each layer is called
            // in order against the same factory scope.
            var inPipe = factory.CreatePipe(InputShape, InputType, "data");
            inPipe.DataRateFactor = InputFrequency;

            IArrayBuffer expression = null;

            foreach (var layer in this)
            {
                // Only the last layer's result is kept; it decides the output shape and type.
                expression = layer.Build(factory);
            }

            // With layers present but a null final result, the previous output shape and type are
            // left unchanged.
            if (expression != null)
            {
                OutputShape    = expression.Shape;
                OutputType     = expression.Type;
            }
            else if (Count == 0)
            {
                // An empty list passes its input straight through, so output equals input.
                OutputShape    = InputShape;
                OutputType     = InputType;
            }
        }

        /// <summary>
        /// Load a list of layer from project file.
        /// </summary>
        /// <param name="element"></param>
        public void ParseXml(XmlElement element)
        {
            if (element == null)
                return;

            ValueType temp;
            // The intype attribute must exist or this line throws; an unknown short name keeps the
            // current type instead of failing.
            if (ValueTypeExtension.TryParseShortName(element.Attributes["intype"].Value, out temp))
            {
                this.InputType = temp;
            }

            // inshape is required, readonly defaults to false and infreq to 1 when missing.
            this.InputShape = element.GetShapeAttribute("inshape", null, () => { throw new FormatException($"<{element.Name}> element requires 'inshape' attribute."); });
            this.ListReadOnly = element.GetBoolAttribute("readonly", null, () => false);
            this.InputFrequency = element.GetDoubleAttribute("infreq", null, () => 1);

            // Only valid for all layer list elements after the first (input list)
            if (element.HasAttribute("outtype"))
            {
                // outtype and outshape are read only when outtype is present; then outshape
                // becomes required.
                if (ValueTypeExtension.TryParseShortName(element.Attributes["outtype"].Value, out temp))
                {
                    this.OutputType = temp;
                }
                this.OutputShape = element.GetShapeAttribute("outshape", null, () => { throw new FormatException($"<{element.Name}> element requires 'outshape' attribute."); });
            }

            var layerTemplates = element.SelectNodes("Unit").Cast<XmlElement>();
            foreach (XmlElement et in layerTemplates)
            {
                // Each Unit element needs an id; a repeated param name inside one unit throws from
                // the dictionary.
                var layer = new Layer(et.GetStringAttribute("id", null, () => { throw new FormatException($"Unit id attribute is required."); }));

                var args = et.SelectNodes("Argument").Cast<XmlElement>();
                foreach (var arg in args)
                {
                    string key = arg.GetStringAttribute("param", null, () => { throw new FormatException($"<Argument> element requires 'param' attribute."); });
                    var value = ArgumentElementHelper.ParseValue(arg);
                    layer.Add(key, value);
                }

                this.Add(layer);
            }

            // Legacy Layer elements are read after Unit elements, so they are always appended
            // after them whatever their order in the file.
            ReadLegacyXml(element);
        }

        /// <summary>
        /// Write a list of layer configurations to a project file.
        /// </summary>
        /// <param name="element">Where to write.</param>
        /// <param name="doOverride">If layers should be overridden.</param>
        public void UpdateXml(XmlElement element, bool? doOverride)
        {
            // Clears all existing children and attributes so the element holds only the current
            // list.
            element.RemoveAll();
            if (doOverride != null)
                element.SetAttribute("override", doOverride.ToString());

            if (ListReadOnly)
                element.SetAttribute("readonly", ListReadOnly.ToString());

            element.SetAttribute("inshape", InputShape.ToString());
            element.SetAttribute("intype", InputType.ToString());
            // Invariant culture keeps the decimal point stable, e.g. 1.5 is written as 1.5 and
            // never as 1,5.
            element.SetAttribute("infreq", InputFrequency.ToString(CultureInfo.InvariantCulture));

            element.SetAttribute("outshape", OutputShape.ToString());
            element.SetAttribute("outtype", OutputType.ToString());

            foreach (var layer in this)
            {
                XmlElement layerElement = element.AddElement("Unit");
                layerElement.SetAttribute("id", layer.UnitName);

                foreach (var arg in layer.Arguments)
                {
                    // Array values are skipped and so never reach the project file; reloading
                    // drops them.
                    if (arg.Value is Array)
                        continue;

                    // Output nothing for none regularizers
                    if (arg.Value is Regularizer r && r.L1 == 0 && r.L2 == 0)
                        continue;

                    // Null values are also left out, so after a reload such a parameter is absent
                    // rather than null.
                    if (arg.Value == null)
                        continue;

                    XmlElement element1 = layerElement.AddElement("Argument");
                    element1.SetAttribute("param", arg.Key);
                    ArgumentElementHelper.WriteValue(element1, arg.Value);
                }
            }
        }

        void ReadLegacyXml(XmlElement element)
        {
            var nodes = element.SelectNodes("Layer").Cast<XmlElement>();
            foreach (XmlElement node in nodes)
            {
                // Each legacy element needs a type attribute; an unrecognized type is ignored
                // without error.
                switch (node.GetStringAttribute("type", null, () => { throw new FormatException($"Unit type attribute is required."); }))
                {
                    case "AverageSubtractLayer":
                        Add(
                            new Layer("Core.Math.SubAvg")
                            {
                                { "axis", 0 }
                            }
                        );
                        break;
                    case "HanningWindowLayer":
                        Add(
                            new Layer("Core.Math.Hann")
                        );
                        break;
                    case "FftLayer":
                        Add(
                            new Layer("Core.Math.Fft.RealFft")
                            {
                                { "axis", 0 }
                            }
                        );
                        break;
                    case "ComplexAbsoluteLayer":
                        Add(
                            new Layer("Core.Math.Norm")
                            {
                                { "axis", 0 }
                            }
                        );
                        break;
                    // Sum uses axis 1 while the other legacy math layers use axis 0.
                    case "SumLayer":
                        Add(
                            new Layer("Core.Math.Sum")
                            {
                                { "axis", 1 }
                            }
                        );
                        break;
                    // SlidingWindow reads its three settings from child values and fails if any is
                    // missing.
                    case "SlidingWindowLayer":
                        Add(
                            new Layer("Core.Queues.SlidingWindow")
                            {
                                { "window_shape", node.GetShapeValue("WindowShape", () => { throw new FormatException($"WindowShape is required."); }) },
                                { "stride", node.GetInt32Value("Stride", () => { throw new FormatException($"Stride is required."); }) },
                                { "buffer_multiplier", node.GetDoubleValue("BufferMultiplier", () => { throw new FormatException($"BufferMultiplier is required."); }) }
                            }
                        );
                        break;
                }
            }
        }
    }
}
