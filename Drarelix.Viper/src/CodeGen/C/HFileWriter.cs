/*
 * Generates the C header for a compiled object through the base class's Code writer, using Source
 * for the model and _options for settings. The output has, in order: an optional header block and
 * include guard, stdint.h, one API macro chosen from the object's EdgeApi, and Q-format typedefs.
 * Then come optional symbol map and model id macros, a type-id macro for every ImValueType, and
 * tensor macros for the parameters of public statement-list functions. These are followed by the
 * largest K key, extra fragments, return codes and prototypes of public functions. A reflection
 * section written by WriteApiDef closes the file.
 */
using Brirotra;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Functions.ImplementationConstraints;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drarelix.Viper.CodeGen.C
{
    public class HFileWriter : CCodeWriterBase
    {
        public HFileWriter(System.IO.TextWriter writer, ObjectFile obj, COptions options = null) : base(writer, obj, options)
        {
        }

        /// <summary>
        /// When projectName is null or whitespace, no include guard is written at all.
        /// </summary>
        public void WriteHFile(IFragmentResolver fragmentReader, string projectName = null)
        {
            // Macro name for a value type, e.g. Float32 gives DRARELIX_TYPES_FLOAT32.
            static string GetDefine(ImValueType type)
            {
                return "DRARELIX_TYPES_" + type.ToString().ToUpper();
            }

            if (_options.WriteHeader)
            {
                WriteHeader();
            }

            if(!string.IsNullOrWhiteSpace(projectName))
            {
                // The guard name combines the prefix and the project, e.g. "IMAI_" + "demo" gives
                // _IMAI_DEMO_H_.
                Code.IncludeGuardStart(_options.ExternalPrefix + projectName);
                Code.Line("");
            }
            Code.IncludeDirective("stdint.h", true);

            var fnPref = _options.ExternalPrefix.ToUpper();
            // Each known EdgeApi writes its own API macro and then jumps to the Undefined case,
            // which writes all the shared content; Undefined itself writes no API macro, and any
            // other value throws.
            switch (Source.EdgeApi)
            {
                case EdgeApi.Synchronous:
                    Code.Line($"#define {fnPref}API_FUNCTION");
                    goto case EdgeApi.Undefined;
                case EdgeApi.AsynchronousNoTime:
                    Code.Line($"#define {fnPref}API_QUEUE");
                    goto case EdgeApi.Undefined;
                case EdgeApi.AsynchronousTime:
                    Code.Line($"#define {fnPref}API_QUEUE_TIME");
                    goto case EdgeApi.Undefined;
                case EdgeApi.UserDefined:
                    Code.Line($"#define {fnPref}API_USER_DEFINED");
                    goto case EdgeApi.Undefined;
                case EdgeApi.Undefined:
                    Code.Line();

                    Code.Line("typedef int8_t q7_t;         // 8-bit fractional data type in Q1.7 format.");
                    Code.Line("typedef int16_t q15_t;       // 16-bit fractional data type in Q1.15 format.");
                    Code.Line("typedef int32_t q31_t;       // 32-bit fractional data type in Q1.31 format.");
                    Code.Line("typedef int64_t q63_t;       // 64-bit fractional data type in Q1.63 format.");
                    Code.Line("");

                    // The symbol map is written only when the merged metadata holds "Symbol Map"
                    // as a sequence of strings, with each entry quoted; e.g. a, b gives {"a",
                    // "b"}.
                    if (Source.GetMergedMetaData().Objects.TryGetValue("Symbol Map", out var symbolMapObject))
                    {
                        if (symbolMapObject is IEnumerable<string> symbolMapList)
                        {
                            Code.LineComment("All symbols in order");
                            Code.Line($"#define {fnPref}SYMBOL_MAP {{{string.Join(", ", symbolMapList.Select(x => "\"" + x + "\""))}}}");
                            Code.Line("");
                        }
                    }

                    // An empty GUID writes no MODEL_ID. Otherwise the bytes appear in
                    // Guid.ToByteArray order as two-digit lowercase hex, such as 0x0a.
                    if (Source.ModelId != Guid.Empty)
                    {
                        Code.LineComment("Model GUID (16 bytes)");
                        Code.Line($"#define {fnPref}MODEL_ID {{{string.Join(", ", Source.ModelId.ToByteArray().Select(x => $"0x{x:x2}"))}}}");
                        Code.Line("");
                    }

                    Code.LineComment("First nibble is bit encoding, second nibble is number of bytes");
                    // Each enum value is printed as uppercase hex without padding; e.g. Float32
                    // gives (0x14) and None gives (0x0).
                    foreach (var type in Enum.GetValues(typeof(ImValueType)))
                    {
                        Code.Line($"#define {GetDefine((ImValueType)type)}\t(0x{(byte)(int)type:X})");
                    }

                    Code.Line("");

                    // Only public StatementListFunction instances contribute parameters. Distinct
                    // (default equality) keeps a parameter shared by several functions from being
                    // written twice, and only parameters assigned an ITensor get macros.
                    var functionParameters = Source.Functions.OfType<StatementListFunction>().Where(x => x.Attributes.HasFlag(FunctionAttributes.Public)).SelectMany(x => x.Parameters).Distinct();
                    foreach (var param in functionParameters)
                    {
                        if (param.Assignment is ITensor tensor)
                        {
                            // Macro stem is the prefix plus the upper-cased parameter name, e.g.
                            // "IMAI_" and "input" give IMAI_INPUT_RANK, IMAI_INPUT_SHAPE and so
                            // on.
                            var name = fnPref + param.Name.ToUpper();
                            Code.LineComment($"{param.Name} {tensor.Shape} ({tensor.ByteSize} bytes)");

                            Code.Line($"#define {name}_RANK ({tensor.Shape.Count})");
                            // SHAPE is a C compound literal of the dimension sizes, while COUNT is
                            // Shape.Flat.
                            Code.Line($"#define {name}_SHAPE (((int[]){{{string.Join(", ", tensor.Shape.Select(x => x.Size))}}}))");
                            Code.Line($"#define {name}_COUNT ({tensor.Shape.Flat})");
                            Code.Line($"#define {name}_TYPE {tensor.Type.GetCType()}");
                            Code.Line($"#define {name}_TYPE_ID {GetDefine(tensor.Type)}");

                            // Missing quantization values fall back to shift 0, offset 0 and scale
                            // 1.0.
                            Code.Line($"#define {name}_SHIFT {tensor.Shifted ?? 0}");
                            Code.Line($"#define {name}_OFFSET {tensor.Offset ?? 0}");
                            // Scale is formatted with the invariant culture so it prints a dot
                            // decimal separator.
                            Code.Line(FormattableString.Invariant($"#define {name}_SCALE {tensor.Scale ?? 1.0}"));

                            // Symbols come from the first dimension's index names; when there is
                            // no dimension, no names or an empty list, the macro expands to empty
                            // braces.
                            if (tensor.Shape.FirstOrDefault()?.IndexNames is { } indexNames && indexNames.Count > 0)
                            {
                                Code.Line($"#define {name}_SYMBOLS {{{string.Join(", ", indexNames.Select(x => "\"" + x + "\""))}}}");
                            }
                            else
                            {
                                Code.Line($"#define {name}_SYMBOLS {{ }}");
                            }
                            Code.Line("");
                        }
                    }

                    // Memory map names beginning with "K" are parsed as integers after the K, e.g.
                    // "K12" gives 12. A name like "Kx" makes int.Parse throw FormatException.
                    var keys = Source.MemoryMap.Keys
                                    .Where(x => x.Name.StartsWith("K"))
                                    .Select(x => int.Parse(x.Name[1..]))
                                    .ToList();

                    // KEY_MAX is written only when at least one K key exists, since Max would
                    // throw on an empty list.
                    if (keys.Any())
                    {
                        Code.Line($"#define {fnPref}KEY_MAX ({keys.Max()})");
                        Code.Line("");
                    }

                    foreach (var kvp in _options.ExtraHeaderFileFragments)
                    {
                        Code.Append(kvp.Code);
                        Code.Line("");
                    }

                    Code.LineComment("Return codes");
                    Code.Line($"#define {fnPref}RET_SUCCESS 0");
                    Code.Line($"#define {fnPref}RET_NODATA -1");
                    Code.Line($"#define {fnPref}RET_ERROR -2");
                    Code.Line($"#define {fnPref}RET_STREAMEND -3");
                    Code.Line("");
                    // deprecated old return codes
                    Code.Line("#define IPWIN_RET_SUCCESS 0");
                    Code.Line("#define IPWIN_RET_NODATA -1");
                    Code.Line("#define IPWIN_RET_ERROR -2");
                    Code.Line("#define IPWIN_RET_STREAMEND -3");
                    Code.Line("");


                    // Prototypes cover every public function, not only statement-list ones, and
                    // AppendSignature writes each signature, which is then closed with a
                    // semicolon.
                    Code.LineComment("Exported methods");

                    // FUNCTION SIGNATURES //
                    foreach (var fn in Source.Functions.Where(x => x.Attributes.HasFlag(FunctionAttributes.Public)))
                    {
                        AppendSignature(fn, true);
                        Code.Append(";");
                        Code.LineFeed();

                    }

                    Code.Line("");
                    Code.Line("");

                    WriteApiDef();

                    Code.Line("");

                    // This condition must stay in step with the one that opened the guard,
                    // otherwise IncludeGuardEnd would pop an empty stack.
                    if (!string.IsNullOrWhiteSpace(projectName))
                    {
                        Code.IncludeGuardEnd();
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Writes the reflection typedefs, which are compiled only when &lt;PREFIX&gt;REFLECTION is
        /// defined. Each struct or enum body is indented by raising and lowering IndentCount by
        /// hand.
        /// </summary>
        private void WriteApiDef()
        {
            var fnPref = _options.ExternalPrefix.ToUpper();

            Code.Line("#ifdef " + fnPref + "REFLECTION");
            Code.Line("");
            Code.Line("typedef enum {");
            Code.IndentCount++;
            // These numbers match ParameterAttributes: Input 1, Output 2, Reference 3 and Handle
            // 7, which is 0x04 combined with Reference. Change both together.
            Code.Line(fnPref + "PARAM_UNDEFINED = 0,");
            Code.Line(fnPref + "PARAM_INPUT = 1,");
            Code.Line(fnPref + "PARAM_OUTPUT = 2,");
            Code.Line(fnPref + "PARAM_REFERENCE = 3,");
            Code.Line(fnPref + "PARAM_HANDLE = 7,");
            Code.IndentCount--;
            Code.Line("} " + fnPref + "param_attrib;");
            Code.Line("");
            Code.Line("typedef char *label_text_t;");
            Code.Line("");
            Code.Line("typedef struct {");
            Code.IndentCount++;
            Code.Line("char* name;");
            Code.Line("int size;");
            Code.Line("label_text_t *labels;");
            Code.IndentCount--;
            Code.Line("} " + fnPref + "shape_dim;");
            Code.Line("");
            Code.Line("typedef struct {");
            Code.IndentCount++;

            Code.Line("char* name;");
            Code.Line(fnPref + "param_attrib attrib;");
            Code.Line("int32_t rank;");
            Code.Line(fnPref + "shape_dim *shape;");
            Code.Line("int32_t count;");
            Code.Line("int32_t type_id;");
            Code.Line("float frequency;");
            Code.Line("int shift;");
            Code.Line("float scale;");
            Code.Line("long offset;");

            Code.IndentCount--;
            Code.Line("} " + fnPref + "param_def;");
            Code.Line("");
            Code.Line("typedef enum {");
            Code.IndentCount++;
            // These numbers match FunctionAttributes CanFail, Public, Init and Destructor;
            // ImplementationOptional (0x10) has no C value here.
            Code.Line(fnPref + "FUNC_ATTRIB_NONE = 0,");
            Code.Line(fnPref + "FUNC_ATTRIB_CAN_FAIL = 1,");
            Code.Line(fnPref + "FUNC_ATTRIB_PUBLIC = 2,");
            Code.Line(fnPref + "FUNC_ATTRIB_INIT = 4,");
            Code.Line(fnPref + "FUNC_ATTRIB_DESTRUCTOR = 8,");
            Code.IndentCount--;
            Code.Line("} " + fnPref + "func_attrib;");
            Code.Line("");
            Code.Line("typedef struct {");
            Code.IndentCount++;
            Code.Line("char* name;");
            Code.Line("char* description;");
            Code.Line("void* fn_ptr;");
            Code.Line(fnPref + "func_attrib attrib;");
            Code.Line("int32_t param_count;");
            Code.Line(fnPref + "param_def *param_list;");
            Code.IndentCount--;
            Code.Line("} " + fnPref + "func_def;");
            Code.Line("");
            Code.Line("typedef struct {");
            Code.IndentCount++;
            Code.Line("uint32_t size;");
            Code.Line("uint32_t peak_usage;");
            Code.IndentCount--;
            Code.Line("} " + fnPref + "mem_usage;");
            Code.Line("");
            Code.Line("typedef enum {");
            Code.IndentCount++;
            // Values 0 to 4 follow the declaration order of EdgeApi: Undefined, Synchronous,
            // AsynchronousNoTime, AsynchronousTime and UserDefined.
            Code.Line(fnPref + "API_TYPE_UNDEFINED = 0,");
            Code.Line(fnPref + "API_TYPE_FUNCTION = 1,");
            Code.Line(fnPref + "API_TYPE_QUEUE = 2,");
            Code.Line(fnPref + "API_TYPE_QUEUE_TIME = 3,");
            Code.Line(fnPref + "API_TYPE_USER_DEFINED = 4,");
            Code.IndentCount--;
            Code.Line("} " + fnPref + "api_type;");
            Code.Line("");
            Code.Line("typedef struct {");
            Code.IndentCount++;
            Code.Line("uint32_t api_ver;");
            Code.Line("uint8_t id[16];");
            Code.Line(fnPref + "api_type api_type;");
            Code.Line("char* prefix;");
            Code.Line(fnPref + "mem_usage buffer_mem;");
            Code.Line(fnPref + "mem_usage static_mem;");
            Code.Line(fnPref + "mem_usage readonly_mem;");
            Code.Line("int32_t func_count;");
            Code.Line(fnPref + "func_def *func_list;");
            Code.IndentCount--;
            Code.Line("} " + fnPref + "api_def;");
            Code.Line("");
            // The header holds only the prototype of the accessor that returns the api_def.
            Code.Line(fnPref + "api_def *" + fnPref + "api(void);");

            Code.Line("#endif /* " + fnPref + "REFLECTION */");
        }
    }
}
