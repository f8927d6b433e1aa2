/*
 * Generates a C header for a compiled ObjectFile, writing into the TextWriter given to the
 * constructor through the Code helper inherited from CCodeWriterBase. WriteHFile is the single
 * entry point. It reads the object's input and output functions, metadata, memory map and options.
 * It then emits, in order: an include guard, optional confusion-matrix statistics, API-style,
 * symbol-map and model-id defines, per-parameter type and quantization defines, quantize and
 * dequantize macros, return codes and prototypes of public functions. The struct helper must run
 * before any table helper, because each table's static array is declared with the typedef it
 * emits.
 */
using Brirotra;
using ConfusionMatrix = Brirotra.ConfusionMatrix;
using Drarelix.Natrix.Object;
using ValueType = Drarelix.Natrix.Object.ValueType;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.ResourceManager.CodeResources;
using System.Collections.Immutable;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices.JavaScript;

namespace Drarelix.Natrix.Backends.C
{
    public class HFileWriter : CCodeWriterBase
    {
        public HFileWriter(TextWriter writer, ObjectFile obj, COptions? options = null) : base(writer, obj, options) { }

        /// <summary>
        /// Write the complete header file content into the specified textwriter.
        /// </summary>
        public void WriteHFile(string projectName)
        {
            // Maps a value type to its C define name, e.g. Int8 becomes DRARELIX_TYPES_INT8.
            string GetDefine(ValueType type) => $"DRARELIX_TYPES_{type.ToString().ToUpper()}";

            // The banner from the base class is optional and is written before the include guard,
            // so it sits outside it.
            if (_options.WriteHeader)
                WriteHeader();

            // Each lookup may return null when the object carries no matrix under that set name;
            // null sets are skipped below, and the same three names label the printed tables.
            var cmTest = GetConfusionMatrix("Tensorflow Test Set");
            var cmTrain = GetConfusionMatrix("Tensorflow Train Set");
            var cmValid = GetConfusionMatrix("Tensorflow Validation Set");


            // The guard name joins the raw ExternalPrefix with the project name, which
            // ObjectFileExtensions passes without directory or extension; IncludeGuardEnd at the
            // end of this method closes it, so all output below lands inside the guard.
            Code.IncludeGuardStart(_options.ExternalPrefix + projectName);
            Code.Line();
            Code.IncludeDirective("stdint.h", true);

            if (_options.WriteStatsDefines)
            {
                // The typedef is written once, and only when at least one set exists, because the
                // static array at the end of WriteStatsTableDefines is declared with this type.
                if (cmTest != null || cmTrain != null || cmValid != null)
                    WriteStatsTableDefineStruct();
            }

            // Test, train and validation are handled alike; the lower-case name passed to
            // WriteStatsTableDefines becomes part of both its macro names and its array name.
            if (cmTest != null)
            {
                if (_options.WriteStatsHeader)
                    WriteStatsTable(cmTest, "Tensorflow Test Set");
                if (_options.WriteStatsDefines)
                    WriteStatsTableDefines(cmTest, "test");
            }

            if (cmTrain != null)
            {
                if (_options.WriteStatsHeader)
                    WriteStatsTable(cmTrain, "Tensorflow Train Set");

                if (_options.WriteStatsDefines)
                    WriteStatsTableDefines(cmTrain, "train");
            }

            if (cmValid != null)
            {
                if (_options.WriteStatsHeader)
                    WriteStatsTable(cmValid, "Tensorflow Validation Set");

                if (_options.WriteStatsDefines)
                    WriteStatsTableDefines(cmValid, "validation");
            }

            var upperPrefix = _options.ExternalPrefix.ToUpper();
            // Picks one of three exclusive API defines: one function serving as both input and
            // output, an input function with a parameter named time_in, or otherwise a plain
            // queue. The tests run in this order, so a shared function that has time_in still gets
            // API_FUNCTION.
            if (Source.InputFunction == Source.OutputFunction)
            {
                Code.Line($"#define {upperPrefix}" + "API_FUNCTION");
            }
            else if (Source.InputFunction.HasParameter("time_in"))
            {
                Code.Line($"#define {upperPrefix}" + "API_QUEUE_TIME");
            }
            else
            {
                Code.Line($"#define {upperPrefix}" + "API_QUEUE");
            }
            Code.Line();

            // With a symbol map of cat and dog this writes the prefix, SYMBOL_MAP, then {"cat",
            // "dog"}; a metadata value that is not a string sequence writes nothing.
            if (Source.GetMergedMetaData().Objects.TryGetValue("Symbol Map", out var symbolMap))
            {
                if (symbolMap is IEnumerable<string> symbolMapArr)
                {
                    Code.LineComment("All symbols in order");
                    Code.Line($"#define {upperPrefix}" + "SYMBOL_MAP {" + string.Join(", ", symbolMapArr.Select(x => $"\"{x}\"")) + "}");
                    Code.Line();
                }
            }

            // An empty GUID means no model id, so the define is left out.
            if (Source.ModelId != Guid.Empty)
            {
                Code.LineComment("Model GUID (16 bytes)");
                // Bytes come in Guid.ToByteArray order, where the first three fields are
                // little-endian, so the array differs from the GUID's printed order; each byte is
                // two lower-case hex digits.
                Code.Line($"#define {upperPrefix}" + "MODEL_ID {" + string.Join(", ", Source.ModelId.ToByteArray().Select(x => $"0x{x:x2}")) + "}");
                Code.Line();
            }
            

            Code.LineComment("First nibble is bit encoding, second nibble is number of bytes");
            // One define per enum member, None included, with the raw value in upper-case hex
            // without padding: Int8 gives (0x21) and None gives (0x0).
            foreach (ValueType t in Enum.GetValues(typeof(ValueType)))
            {
                Code.Line($"#define {GetDefine(t)}\t(0x{(byte)t:X})");
            }
            Code.Line();

            // Write parameters of all functions.
            var functionParameters = Source.InputFunction.Parameters.Union(Source.OutputFunction.Parameters);

            // A parameter shared by the input and output functions gets a single block; with
            // prefix nn_ and a parameter named input the defines read NN_INPUT_COUNT,
            // NN_INPUT_TYPE and so on.
            foreach (var parameter in functionParameters.Distinct())
            {
                var tensor = parameter.Assignment;

                var prefix = upperPrefix + parameter.Name.ToUpper();

                Code.LineComment($"{parameter.Name} {tensor.Shape} ({tensor.ByteSize} bytes)");
                Code.Line($"#define {prefix}_COUNT ({tensor.Shape.Flat})");
                Code.Line($"#define {prefix}_TYPE " + tensor.Type.GetCType());
                Code.Line($"#define {prefix}_TYPE_ID {GetDefine(tensor.Type)}");
                // FormattableString.Invariant keeps a dot as the decimal separator whatever the
                // current culture, so the numbers stay valid C literals; without quantization data
                // the scale is 1 and the offset 0.
                Code.Line(FormattableString.Invariant($"#define {prefix}_SCALE ({tensor.Quantized?.Scale ?? 1})"));
                Code.Line(FormattableString.Invariant($"#define {prefix}_OFFSET ({tensor.Quantized?.Offset ?? 0})"));
                // This flag follows the value type, while SCALE and OFFSET follow the Quantized
                // data; the QUANTIZE and DEQUANTIZE macros below use the same type test.
                Code.Line($"#define {prefix}_IS_QUANTIZED ({(tensor.Type.IsQDyn() ? "1" : "0")})");
                Code.Line();
            }

            // Memory-map entries named K followed by a number count as keys, so K3 and K12 give
            // KEY_MAX (12). A name such as Kx makes int.Parse throw, and the Any check keeps Max
            // from being called on an empty list, where it would throw.
            var keys = Source.MemoryMap.Keys.Where(x => x.Name.StartsWith("K")).Select(x => int.Parse(x.Name.Substring(1))).ToList();
            if (keys.Any())
            {
                Code.Line($"#define {upperPrefix}" + $"KEY_MAX ({keys.Max()})");
                Code.Line();
            }

            // Extra fragments from the options are copied verbatim, each followed by a line break,
            // before the macros.
            foreach (var fragment in _options.ExtraHeaderFileFragments)
            {
                Code.Append(fragment.Code);
                Code.Line();
            }

            // The note is written when any input or output parameter has a QDyn type; the roundf
            // calls appear only in the input QUANTIZE macros that follow.
            if (functionParameters.Any(x => x.Assignment.Type.IsQDyn()))
            {
                Code.LineComment("Quantization macros - requires #include <math.h>");
            }

            // Inputs get a QUANTIZE macro that maps a real value to the stored type: with scale
            // 0.5 and offset 3, x = 2.0 gives roundf(4.0) + 3 = 7, cast to the parameter's _TYPE.
            foreach (var functionParameter in Source.InputFunction.Parameters)
            {
                var tensor = functionParameter.Assignment;
                var prefix = upperPrefix + functionParameter.Name.ToUpper();

                // dp->input_val = (int8_t)(roundf(value / INPUT_VAL_SCALE) + INPUT_VAL_OFFSET);
                if (tensor.Type.IsQDyn())
                    Code.Line($"#define {prefix}_QUANTIZE(x) (({prefix}_TYPE)(roundf((x)/{prefix}_SCALE)+({prefix}_OFFSET)))");
            }
            Code.Line();

            // Outputs get the inverse: DEQUANTIZE of 7 with the same scale and offset gives (7 -
            // 3) * 0.5 = 2.0. A parameter present in both functions gets both macros.
            foreach (var functionParameter in Source.OutputFunction.Parameters)
            {
                var tensor = functionParameter.Assignment;
                var prefix = upperPrefix + functionParameter.Name.ToUpper();

                // dp->temp_val =   ((int32_t)dp->pred_scores[0]    - TEMP_VAL_OFFSET) * TEMP_VAL_SCALE;
                if (tensor.Type.IsQDyn())
                    Code.Line($"#define {prefix}_DEQUANTIZE(x) (((x)-{prefix}_OFFSET)*{prefix}_SCALE)");
            }
            Code.Line();

            Code.LineComment("Return codes");
            // The three return codes are fixed constants, independent of the model; only success
            // is zero.
            Code.Line($"#define {upperPrefix}RET_SUCCESS 0");
            Code.Line($"#define {upperPrefix}RET_NODATA -1");
            Code.Line($"#define {upperPrefix}RET_NOMEM -2");
            Code.Line();

            Code.LineComment("Exported methods");
            // Only functions flagged Public are declared; AppendSignature from the base class
            // writes the signature, and the semicolon turns it into a prototype.
            foreach (var f in Source.Functions.Where(x => x.Attributes.HasFlag(FunctionAttributes.Public)))
            {
                AppendSignature(f);
                Code.Append(";");
                Code.LineFeed();
            }

            Code.Line();
            // Closes the guard opened at the start, after all other output.
            Code.IncludeGuardEnd();
        }

        /// <summary>
        /// Emits the typedef used by every stats table. The member names here must match the row
        /// names in WriteStatsTableDefines, because each row name is written as a field designator
        /// in its initializers.
        /// </summary>
        protected void WriteStatsTableDefineStruct()
        {
            var upperPrefix = _options.ExternalPrefix.ToUpper();

            Code.Line();
            Code.Append("typedef struct");
            Code.AppendBracketStart();
            Code.Line();

            Code.Line("char *name;");

            Code.Line("double TP; // True Positive or Correct Positive Prediction");
            Code.Line("double FN; // False Negative or Incorrect Negative Prediction");
            Code.Line("double FP; // False Positive or Incorrect Positive Prediction");
            Code.Line("double TN; // True Negative or Correct Negative Prediction");

            Code.Line("double TPR; // True Positive Rate or Sensitivity, Recall");
            Code.Line("double TNR; // True Negative Rate or Specificity, Selectivity");
            Code.Line("double PPV; // Positive Predictive Value or Precision");
            Code.Line("double NPV; // Negative Predictive Value");
            Code.Line("double FNR; // False Negative Rate or Miss Rate");
            Code.Line("double FPR; // False Positive Rate or Fall-Out");
            Code.Line("double FDR; // False Discovery Rate");
            Code.Line("double FOR; // False Omission Rate");

            Code.Line("double F1S; // F1 Score");

            Code.AppendBracketEnd();
            // The type name is the upper-cased prefix followed by stats, for example NN_stats for
            // prefix nn_.
            Code.Append(" " + upperPrefix + "stats;");
            Code.Line();
            Code.Line();
        }

        /// <summary>
        /// Writes average accuracy and F1 defines, then a macro holding one initializer entry per
        /// class, then a static array built from that macro under STATS_ENABLED. With name test and
        /// prefix nn_ these are NN_TEST_AVG_ACC, NN_TEST_STATS and NN_test_stats.
        /// </summary>
        protected void WriteStatsTableDefines(ConfusionMatrix.ConfusionMatrix matrix, string name)
        {
            var upperPrefix = _options.ExternalPrefix.ToUpper();
            var nameUpper = name.ToUpper();

            Code.Line();
            Code.Line($"#define {upperPrefix}{nameUpper}_AVG_ACC {matrix.Accuracy} // Accuracy");
            Code.Line($"#define {upperPrefix}{nameUpper}_AVG_F1S {matrix.F1Score} // F1 Score");
            Code.Line();

            // Each row pairs a struct member name with the function that formats that member for
            // one class; the name row wraps the class label in double quotes.
            var rows = new[]
            {
                new ClassStatsRow("name", x => "\"" + x.Class + "\""),
                new ClassStatsRow("TP", x => x.TruePositive, fixedPointPrecision: false),
                new ClassStatsRow("FN", x => x.FalseNegative, fixedPointPrecision: false),
                new ClassStatsRow("FP", x => x.FalsePositive, fixedPointPrecision: false),
                new ClassStatsRow("TN", x => x.TrueNegative, fixedPointPrecision: false),

                new ClassStatsRow("TPR", x => x.TruePositiveRate, fixedPointPrecision: false),
                new ClassStatsRow("TNR", x => x.TrueNegativeRate, fixedPointPrecision: false),
                new ClassStatsRow("PPV", x => x.PositivePredictiveValue, fixedPointPrecision: false),
                new ClassStatsRow("NPV", x => x.NegativePredictiveValue, fixedPointPrecision: false),
                new ClassStatsRow("FNR", x => x.FalseNegativeRate, fixedPointPrecision: false),
                new ClassStatsRow("FPR", x => x.FalsePositiveRate, fixedPointPrecision: false),
                new ClassStatsRow("FDR", x => x.FalsDiscoveryRate, fixedPointPrecision: false),
                new ClassStatsRow("FOR", x => x.FalseOmissionRate, fixedPointPrecision: false),

                new ClassStatsRow("F1S", x => x.F1Score, fixedPointPrecision: false)
            };

            // The macro spans several lines, so each class entry ends with a backslash before its
            // newline, and the closing brace line ends the macro.
            Code.Line($"#define {upperPrefix}" + nameUpper + "_STATS { \\");

            IReadOnlyList<ConfusionMatrix.ConfusionMatrixClass> classes = matrix.Classes;

            // When a symbol map exists, classes follow its order, and symbols with no matching
            // class or classes absent from the map are dropped. Labels on both sides are passed
            // through fo before comparison, and if two classes match one symbol, SingleOrDefault
            // throws.
            if(Source.GetMergedMetaData().Objects.TryGetValue("Symbol Map", out var symbolMap))
            {
                if (symbolMap is IEnumerable<string> symbolMapArr)
                {
                    classes = symbolMapArr
                          .Select(x => matrix.Classes.SingleOrDefault(y => fo(y.Class) == fo(x)))
                          .Where(x => x != null)
                          .ToList()!;
                }
            }

            foreach (var c in classes)
            {
                Code.Append(" {");
                foreach (var row in rows)
                {
                    // Each entry reads like {name: "cat", TP: ..., F1S: ..., }, with a trailing
                    // comma after every member.
                    Code.Append(row.Name + ": " + row.Get(c).Trim() + ", ");
                }
                Code.Append("}, \\\n");
            }

            Code.Line("}");
            Code.Line();

            // The array is compiled only when prefix plus STATS_ENABLED is defined, so including
            // the header alone creates no data.
            Code.Line("#ifdef " + upperPrefix + "STATS_ENABLED");
            Code.Line($"static const {upperPrefix}stats {upperPrefix}{name}_stats[] = {upperPrefix}{nameUpper}_STATS;");
            Code.Line("#endif");
            Code.Line();
        }

        /// <summary>
        /// Trims spaces and parentheses from both ends before normalizing, so " (cat) " and "cat"
        /// compare equal; it is applied to both sides of the symbol-map match.
        /// </summary>
        internal static string fo(string s)
        {
            return ConfusionMatrix.ConfusionMatrix.NormalizeUnlabeledLabel(s.Trim(' ', '(', ')'));
        }
    }
}
