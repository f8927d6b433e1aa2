/*
 * Writes the leading block comment of a generated C file and the C function signatures and
 * statistics tables that derived writers need. The constructor wraps the given TextWriter in one
 * CWriter, and every method writes through it. WriteHeader reads version info, memory segments,
 * metadata, layers and public functions from Source and prints them as plain text inside a block
 * comment. It calls AppendSignature to list each public function, so that list uses the same
 * declaration format the derived writers use. GetConfusionMatrix looks up a metric set in the
 * merged metadata, and its result is meant for WriteStatsTable.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Reflection;
using ParameterAttributes = Drarelix.Natrix.Object.Functions.ParameterAttributes;
using Brirotra.ConfusionMatrix;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Utils;

namespace Drarelix.Natrix.Backends.C
{
    public abstract class CCodeWriterBase : IDisposable
    {
        protected readonly COptions _options;
        protected readonly CWriter Code;
        protected readonly ObjectFile Source;

        protected CCodeWriterBase(TextWriter writer, ObjectFile obj, COptions? options = null)
        {
            // A null options argument falls back to a default COptions, so _options is never null
            // after construction.
            _options = options ?? new COptions();
            Code = new CWriter(writer);
            Source = obj;
        }

        public void Dispose()
        {
            Code?.Dispose();
        }

        /// <summary>
        /// The whole header sits inside one block comment. Sections come in a fixed order (version,
        /// timestamp, model ID, memory, metadata, layers, exported functions, disclaimer) and are
        /// separated by empty lines.
        /// </summary>
        protected void WriteHeader()
        {
            Code.BlockCommentBegin();

            var assembly = FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location);
            Code.Line($"{assembly.ProductName} {assembly.ProductVersion}");
            Code.Line($"{assembly.LegalCopyright}");
            Code.Line("");

            // The local time is converted to UTC and then formatted with the current culture's
            // default DateTime format.
            Code.Line($"Generated at {DateTime.Now.ToUniversalTime()} UTC. Any changes will be lost.");
            Code.Line("");

            // An empty Guid means no model ID is known, so the line is left out.
            if (Source.ModelId != Guid.Empty)
            {
                Code.Line("Model ID  " + Source.ModelId);
                Code.Line("");
            }


            // Memory report
            {
                // Stack is filtered out here, so the Stack case below never fires; any segment not
                // listed in the switch throws ArgumentOutOfRangeException.
                var memory = Source.MemorySegments
                    .Where(x => x.Key != MemorySegment.Stack)
                    .ToList();

                if (memory.Any())
                {
                    Code.Line($"Memory    {"Size", -25} Efficiency");
                    foreach (var item in memory)
                        switch (item.Key)
                        {
                            case MemorySegment.Buffer:
                                // The size text is left-aligned in a 25-character column.
                                // Efficiency uses P0 under the current culture, so 0.875 prints as
                                // 88 percent with no decimals.
                                Code.Line($"Buffers   {(item.Value.Size + " bytes (RAM)"), -25} {item.Value.Efficiency:P0}");
                                break;
                            case MemorySegment.Static:
                                Code.Line($"State     {(item.Value.Size + " bytes (RAM)"), -25} {item.Value.Efficiency:P0}");
                                break;
                            case MemorySegment.ReadOnly:
                                Code.Line($"Readonly  {(item.Value.Size + " bytes (Flash)"), -25} {item.Value.Efficiency:P0}");
                                break;
                            case MemorySegment.Stack:
                                break;

                            default:
                                throw new ArgumentOutOfRangeException();
                        }

                    Code.Line("");
                }
            }

            // Info section
            {
                // Description
                var meta = Source.GetMergedMetaData();
                // Only string-valued metadata entries are printed, each with its key padded to 20
                // characters; other value types are skipped here.
                if (meta.Objects.Any())
                {
                    foreach (var object_ in meta.Objects)
                    {
                        if (object_.Value is string str)
                            Code.Line($"{object_.Key.PadRight(20)} {str}");
                    }

                    Code.Line("");

                    // Each symbol label is printed with its position, counting from 0 and
                    // left-aligned in an 11-character column. For labels cat and dog this gives
                    // rows 0 | cat and 1 | dog.
                    if (meta.Objects.TryGetValue("Symbol Map", out var symbols) &&
                        symbols is IEnumerable<string> symbolList)
                    {
                        Code.Line("Class Index | Symbol Label");
                        int index = 0;
                        foreach (string label in symbolList)
                            Code.Line($"{index++,-11} | {label}");

                        Code.Line("");
                    }
                }

                // Nodes (layers)
                var layers = new[] {Source.InputFunction, Source.OutputFunction}
                    .Distinct()
                    .SelectMany(x => x.Meta.Layers.Select(y => (y, x)));
                // Distinct lists the layers only once when the input and output function are the
                // same object. Each tuple pairs a layer with its owning function. The query is
                // lazy, so Any and foreach each enumerate it again.
                if (layers.Any())
                {
                    Code.Line($"{"Layer", -30} {"Shape", -15} {"Type", -10} Function");
                    foreach (var layer in layers)
                    {
                        Code.Line($"{layer.Item1.Unit.DisplayName, -30} {layer.Item1.Output.Shape, -15} {layer.Item1.Output.Type.GetCType(), -10} {layer.Item2.Name}");
                        foreach (var argument in layer.Item1.Arguments)
                        {
                            // Null arguments and the four input/output argument keys are skipped.
                            if (argument.Value == null ||
                                new[] {"time_input", "time_output", "input", "output"}.Contains(argument.Key))
                                continue;

                            // Array arguments are shown as the element C type plus a shape string
                            // built with "[", "]" and "," rather than by their contents.
                            if (argument.Value is Array arrayArgument)
                            {
                                var cType = arrayArgument.GetValueType().GetCType();
                                var cArray = new Shape(arrayArgument).GetShapeString("[", "]", ",");

                                Code.Line($"   {argument.Key} = {cType}{cArray}");
                            }
                            else
                            {
                                Code.Line($"   {argument.Key} = {argument.Value}");
                            }
                        }
                    }

                    Code.Line("");
                }
            }

            // Function Signatures
            Code.Line("Exported functions:");

            // The model counts as quantized if any parameter buffer of the input or output
            // function has a QDyn type.
            bool IsQuantizedBuffer(IArrayBuffer buffer) => buffer.Type.IsQDyn();
            if (Source.InputFunction.Parameters.Any(y => IsQuantizedBuffer(y.Assignment)) ||
                Source.OutputFunction.Parameters.Any(y => IsQuantizedBuffer(y.Assignment)))
            {
                Code.Line($"NOTE! Model is quantized. Use *_QUANTIZE() and *_DEQUANTIZE() macros on input and output data.");
            }


            Code.Line("");

            var publicFunctions = Source.Functions
                .Where(x => x.Attributes.HasFlag(FunctionAttributes.Public));

            foreach (var function in publicFunctions)
            {
                // Each public function gets one indented signature line, followed by optional
                // description lines and one line per parameter.
                Code.Indent();
                AppendSignature(function);
                Code.LineFeed();

                // Print extra optional information
                if (!string.IsNullOrEmpty(function.Description))
                 {
                     // A multi-line description is split on '\n' so that every row gets the same
                     // prefix inside the block comment.
                     foreach (var descriptionRow in function.Description.Split('\n'))
                         Code.Line("   Description: " + descriptionRow);
                 }

                foreach (var parameter in function.Parameters)
                {
                    // Only these four exact values pass. A combined flag value or any other value
                    // throws, which aborts header generation.
                    switch (parameter.Attributes)
                    {
                        case ParameterAttributes.Input:
                        case ParameterAttributes.Output:
                        case ParameterAttributes.Reference:
                        case ParameterAttributes.Handle:
                            break;
                        default:
                            throw new ArgumentOutOfRangeException();
                    }

                    // A parameter without an assigned buffer throws ArgumentException.
                    if (parameter.Assignment is { } buffer)
                    {
                        Code.Line($"   Parameter {parameter.Name} is {parameter.Attributes} " +
                                  $"of size {buffer.Type.GetCType()}{buffer.Shape.GetShapeString("[", "]", ",")}.");
                    }
                    else
                    {
                        throw new ArgumentException();
                    }
                }

                Code.Line("");
            }

            Code.Line("");

            Code.Line("Disclaimer:");
            Code.Line("  The generated code relies on the optimizations done by the C compiler.");
            Code.Line("  For example many for-loops of length 1 must be removed by the optimizer.");
            Code.Line("  This can only be done if the functions are inlined and simplified.");
            Code.Line("  Check disassembly if unsure.");
            Code.Line("  tl;dr Compile using gcc with -O3 or -Ofast");

            Code.BlockCommentEnd();
            Code.Line("");
        }

        /// <summary>
        /// Builds only the declaration, with no semicolon or body. Non-public functions become
        /// static inline. CanFail functions return int and all others return void.
        /// </summary>
        protected void AppendSignature(Function fn)
        {
            if (!fn.Attributes.HasFlag(FunctionAttributes.Public))
                Code.Append("static inline ");


            if (fn.Attributes.HasFlag(FunctionAttributes.CanFail))
                Code.Append("int ");
            else
                Code.Append("void ");

            // Only public functions other than main get the external prefix; a null prefix adds
            // nothing. With prefix model_ and name predict, the output so far reads
            // model_predict(.
            if (fn.Attributes.HasFlag(FunctionAttributes.Public) && fn.Name != "main")
                Code.Append(_options.ExternalPrefix ?? "");

            Code.Append(fn.Name + "(");

            // The last parameter is kept so the loop can tell, by reference, where to stop writing
            // commas.
            var arg = fn.Parameters.LastOrDefault();
            // An empty list is written as (void) in C. In object-oriented mode the handle
            // parameter is always present, so void is not written.
            if (!fn.Parameters.Any() && !_options.ObjectOriented)
            {
                Code.Append("void");
            }
            else
            {
                if (_options.ObjectOriented)
                {
                    // The handle comes first as a char pointer named from the options. A comma
                    // follows it only when more parameters follow.
                    Code.Append("char *" + _options.HandleName);
                    if (fn.Parameters.Any())
                        Code.Append(", ");
                }

                foreach (var x in fn.Parameters)
                {
                    var type = x.Assignment.Type;

                    // Parameters without the Output flag become const. Every parameter is a
                    // restrict pointer, so an input float x prints as const float *restrict x.
                    if (!x.Attributes.HasFlag(ParameterAttributes.Output))
                        Code.Append("const ");

                    Code.Append(type.GetCType() + " *restrict " + x.Name);

                    if (!ReferenceEquals(x, arg))
                        Code.Append(", ");
                }
            }

            Code.Append(")");
        }

        /// <summary>
        /// Prints overall accuracy and F1 score with P3, then a table with one metric per row and
        /// one class per column. Row labels are padded to 52 characters and each cell is preceded
        /// by two spaces.
        /// </summary>
        protected void WriteStatsTable(ConfusionMatrix matrix, string title)
        {
            Code.BlockCommentBegin();
            Code.Line(title);
            Code.Line("");
            Code.Line($"(ACC) Accuracy {matrix.Accuracy:P3}");
            Code.Line($"(F1S) F1 Score {matrix.F1Score:P3}");
            Code.Line("");

            // The array order is the printed row order. Count rows pass false, so they print as
            // plain numbers instead of percentages.
            var rows = new[]
            {
                new ClassStatsRow("Name of class", x => x.Class),
                new ClassStatsRow("(TP) True Positive or Correct Positive Prediction", x => x.TruePositive, false),
                new ClassStatsRow("(FN) False Negative or Incorrect Negative Prediction", x => x.FalseNegative, false),
                new ClassStatsRow("(FP) False Positive or Incorrect Positive Prediction", x => x.FalsePositive, false),
                new ClassStatsRow("(TN) True Negative or Correct Negative Prediction", x => x.TrueNegative, false),
                new ClassStatsRow("(TPR) True Positive Rate or Sensitivity, Recall", x => x.TruePositiveRate),
                new ClassStatsRow("(TNR) True Negative Rate or Specificity, Selectivity", x => x.TrueNegativeRate),
                new ClassStatsRow("(PPV) Positive Predictive Value or Precision", x => x.PositivePredictiveValue),
                new ClassStatsRow("(NPV) Negative Predictive Value", x => x.NegativePredictiveValue),
                new ClassStatsRow("(FNR) False Negative Rate or Miss Rate", x => x.FalseNegativeRate),
                new ClassStatsRow("(FPR) False Positive Rate or Fall-Out", x => x.FalsePositiveRate),
                new ClassStatsRow("(FDR) False Discovery Rate", x => x.FalsDiscoveryRate),
                new ClassStatsRow("(FOR) False Omission Rate", x => x.FalseOmissionRate),
                new ClassStatsRow("(F1S) F1 Score", x => x.F1Score),
            };

            foreach (var stat in rows)
            {
                Code.Indent();
                Code.Append(stat.Name.PadRight(52));
                foreach (var cls in matrix.Classes)
                {
                    Code.Append("  ");
                    Code.Append(stat.Get(cls));
                }
                Code.LineFeed();
            }

            Code.BlockCommentEnd();
            Code.Line("");
        }

        /// <summary>
        /// Each row holds a label and a formatter. Get returns exactly Width characters for every
        /// class, so the table columns stay aligned.
        /// </summary>
        protected readonly struct ClassStatsRow
        {
            public readonly string Name;
            public readonly Func<ConfusionMatrixClass, string> Get;

            public ClassStatsRow(string name, Func<ConfusionMatrixClass, string> get)
            {
                Name = name;
                // String-valued rows, such as class names, go through PadCutEllipsis instead of
                // plain truncation.
                Get = x => PadCutEllipsis(get(x));
            }

            /// <summary>
            /// Rates are printed with "P2" under the invariant culture, so 0.1234 becomes "12.34
            /// %". Raw counts pass fixedPointPrecision = false and use the default numeric format.
            /// </summary>
            public ClassStatsRow(string name, Func<ConfusionMatrixClass, double> get, bool fixedPointPrecision = true)
            {
                Name = name;
                Get = x => PadCut(get(x).ToString(fixedPointPrecision ? "P2" : "", CultureInfo.InvariantCulture));
            }

            private const int Width = 15;
            /// <summary>
            /// Short values are right-aligned. Longer ones are truncated to 15 characters with no
            /// marker, so a 17-character value loses its last two characters.
            /// </summary>
            private static string PadCut(string x)
            {
                if (x.Length <= Width)
                    return x.PadLeft(Width);
                else
                    return x.Substring(0, Width);
            }

            /// <summary>
            /// For a long quoted value the quotes are kept and the inner text is cut. An
            /// 18-character quoted name with 16 inner characters becomes its first 10 inner
            /// characters plus ..., wrapped in quotes, for exactly 15 characters. Long unquoted
            /// values keep 12 characters plus ....
            /// </summary>
            private static string PadCutEllipsis(string x)
            {
                if (x.Length <= Width)
                    return x.PadLeft(Width);
                else if (x.Length >= 2 && x[0] == '"' && x[x.Length - 1] == '"')
                {
                    // 13 is Width minus the two quote characters, so a cut inner text of 10
                    // characters plus ... fills the cell exactly.
                    const int innerMaxLength = 13;
                    var inner = x.Substring(1, x.Length - 2);
                    var innerCut = inner.Length > innerMaxLength ? inner.Substring(0, innerMaxLength - 3) + "..." : inner;
                    var outer = $"\"{innerCut}\"";
                    if (outer.Length >= Width)
                        return outer;
                    else
                        return outer.PadLeft(Width);
                }
                else
                    return x.Substring(0, 12) + "...";
            }
        }

        /// <summary>
        /// Returns null when WriteStatsHeader is off, when there is no Confusion Matrices entry,
        /// when that entry is not a Dictionary&lt;string, ConfusionMatrix&gt;, or when setName is
        /// not among its keys.
        /// </summary>
        protected ConfusionMatrix? GetConfusionMatrix(string setName)
        {
            if (_options.WriteStatsHeader &&
                Source.GetMergedMetaData().Objects.TryGetValue("Confusion Matrices", out var opaqueMatrix) &&
                opaqueMatrix is Dictionary<string, ConfusionMatrix> confusionMatrices &&
                confusionMatrices.TryGetValue(setName, out var matrix))
            {
                return matrix;
            }

            return null;
        }
    }
}
