/*
 * Reads a unit's XML description into a Function model, and writes a starter unit XML in the same
 * shape. Parse first reads the optional interop and the ordered parameter list from the Parameters
 * children. It then reads up to six lifecycle sections (init, soft reset, destructor, body,
 * new-domain, status), and every one of them declares that same parameter list. Finally it derives
 * the input and output parameter collections from the socket and option parameters. Each parameter
 * element goes to a reader chosen by its element name, and a missing required attribute or an
 * unknown element name raises FormatException.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using GalnoZo.Embryo.Entities;
using Brirotra;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using static Drarelix.Viper.Model.Unit;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Functions.ImplementationConstraints;
using Drarelix.Viper.Services.Serialization.Helpers;
using Function = Drarelix.Viper.Model.Unit.Function;
using FunctionParameter = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter;
using ReturnSocket = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.ReturnSocket;
using InputSocket = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.InputSocket;
using OutputSocket = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.OutputSocket;
using Int32Option = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.Int32Option;
using BooleanOption = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.BooleanOption;
using DoubleOption = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.DoubleOption;
using RegularizerOption = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.RegularizerOption;
using StringOption = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.StringOption;
using FileOption = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.FileOption;
using DirectoryOption = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.DirectoryOption;
using Expression = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.Expression;
using External = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.External;
using Regularizer = Drarelix.Viper.Model.Regularizer;
using ShapeOption = Drarelix.Viper.Model.Deprecated.FunctionUnitParameter.ShapeOption;
using System.Xml.XPath;

namespace Drarelix.Viper.Services.Serialization.NativeUnit
{
    static class NativeUnitXml
    {
        /// <summary>
        /// Builds the unit's Function from its root element. Lifecycle sections that are absent
        /// come back null from ParseFunction and are passed on as null.
        /// </summary>
        public static Function Parse(UnitId id, XElement element)
        {
            // The parameters are parsed before any section because ParseFunction declares them on
            // each function it builds, and implementation call arguments are resolved against
            // those declarations.
            FunctionUnitInterop? @interface = ParseFunctionInterop(element);
            IImmutableList<FunctionParameter> parameters = ParseFunctionParameters(id, element.XPathSelectElements("Parameters/*"));
            // Section names come from the unit id. For an id of "Conv" they are "Conv_init",
            // "Conv_softReset" and "Conv_destruct", while body, new-domain and status all reuse
            // plain "Conv". Soft reset is tagged with the Init attribute, the same as init.
            Object.Functions.Function init = ParseFunction(id, id.Id + "_init", FunctionAttributes.Init, parameters, element.XPathSelectElement("Init"));
            Object.Functions.Function softReset = ParseFunction(id, id.Id + "_softReset", FunctionAttributes.Init, parameters, element.XPathSelectElement("SoftReset"));
            Object.Functions.Function destroy = ParseFunction(id, id.Id + "_destruct", FunctionAttributes.Destructor, parameters, element.XPathSelectElement("Destructor"));
            // The body is read from a Body element if there is one; otherwise the Implementations
            // element is read as the body. That container must itself hold the Factory or
            // Implementation children.
            Object.Functions.Function body = ParseFunction(id, id.Id, FunctionAttributes.None, parameters, element.XPathSelectElement("Body") ?? element.XPathSelectElement("Implementations"));
            Object.Functions.Function @new = ParseFunction(id, id.Id, FunctionAttributes.None, parameters, element.XPathSelectElement("NewDomain"));
            // Status is parsed with CanFail as its extra attribute, so it can fail even without
            // returnStatus="true".
            Object.Functions.Function status = ParseFunction(id, id.Id, FunctionAttributes.CanFail, parameters, element.XPathSelectElement("Status"));
            UnitInfo info = UnitInfoXml.Parse(id, element);

            if (init != null) { init.Attributes |= FunctionAttributes.None; }
            if (softReset != null) { softReset.Attributes |= FunctionAttributes.None; }
            if (destroy != null) { destroy.Attributes |= FunctionAttributes.None; }
            if (status != null) { status.Attributes |= FunctionAttributes.CanFail; }
            // The new-domain section was parsed with FunctionAttributes.None, so it gets CanFail
            // only at this step.
            if (@new != null) { @new.Attributes |= FunctionAttributes.CanFail; }

            // Each entry pairs a parameter's id with the parameter itself. These lists are loaded
            // into the keyed EntityCollections built in the return statement.
            var inputParameters = new List<(ParameterId Id, InputParameter Parameter)>();
            var outputParameters = new List<(ParameterId Id, OutputParameter Parameter)>();
            foreach (var parameter in parameters)
            {
                // Global parameters are kept in the full parameter list passed to the Function,
                // but they never become input or output parameters.
                if (parameter.Info.IsGlobal) continue;
                
                // Non-timestamp input sockets become tensor inputs. Each option kind keeps its
                // parsed value contract together with its name, display name and description.
                // Timestamp sockets, and any parameter kind not listed here, map to null and add
                // nothing to the inputs.
                InputParameter? input = parameter switch
                {
                    InputSocket { IsTimestamps: true } => null,
                    InputSocket socket => InputParameter.Tensor(socket.Info.Name, socket.Info.DisplayName, socket.Info.Description),
                    Int32Option int32 => InputParameter.Create(int32.Contract, int32.Info.Name, int32.Info.DisplayName, int32.Info.Description),
                    BooleanOption boolean => InputParameter.Create(boolean.Contract, boolean.Info.Name, boolean.Info.DisplayName, boolean.Info.Description),
                    DoubleOption real => InputParameter.Create(real.Contract, real.Info.Name, real.Info.DisplayName, real.Info.Description),
                    ShapeOption shape => InputParameter.Create(shape.Contract, shape.Info.Name, shape.Info.DisplayName, shape.Info.Description),
                    RegularizerOption regularizer => InputParameter.Create(regularizer.Contract, regularizer.Info.Name, regularizer.Info.DisplayName, regularizer.Info.Description),
                    StringOption @string => InputParameter.Create(@string.Contract, @string.Info.Name, @string.Info.DisplayName, @string.Info.Description),
                    FileOption file => InputParameter.Create(file.Contract, file.Info.Name, file.Info.DisplayName, file.Info.Description),
                    DirectoryOption directory => InputParameter.Create(directory.Contract, directory.Info.Name, directory.Info.DisplayName, directory.Info.Description),
                    _ => null,
                };
                if (input != null)
                {
                    inputParameters.Add((input.Id, input));
                }
                
                // Only return and output sockets produce outputs, and both become tensor outputs.
                // Timestamp variants are left out in the same way as on the input side.
                OutputParameter? output = parameter switch
                {
                    ReturnSocket { IsTimestamps: true } => null,
                    ReturnSocket socket => OutputParameter.Tensor(socket.Info.Name, socket.Info.DisplayName, socket.Info.Description),
                    OutputSocket { IsTimestamps: true } => null,
                    OutputSocket socket => OutputParameter.Tensor(socket.Info.Name, socket.Info.DisplayName, socket.Info.Description),
                    _ => null,
                };
                if (output != null)
                {
                    outputParameters.Add((output.Id, output));
                }
            }

            // The Function receives the complete parameter list, including global and timestamp
            // entries, next to the filtered input and output collections and the six sections,
            // some of which may be null.
            return new Function(id, info, @interface, parameters, EntityCollection<ParameterId, InputParameter>.Empty.AddRange(inputParameters), EntityCollection<ParameterId, OutputParameter>.Empty.AddRange(outputParameters), init, softReset, destroy, body, @new, status);
        }

        /// <summary>
        /// Produces a template unit named after unitId. It has one data input, one output with the
        /// same type and shape as the input, and a "count" expression. It also has a single C
        /// implementation that points at the given code fragment and calls mainMethod.
        /// </summary>
        public static XElement GenerateXml(UnitId unitId, CodeFragmentRef fragmentRef, string mainMethod, string unitName)
        {
            // Raw string literal; its closing quotes sit at column zero, so no indentation is
            // stripped from its lines.
            var description = """
This is a template unit that you can modify to suit your needs.
For more information on how to create custom layers or functions,
please refer to the following link: https://docs.example/edge-optimization/drarelix#creating-custom-layers-or-functions
""";

            // The fragment reference gets a bracketed unit prefix only when it names a different
            // unit. For the path "/src/main.c" and the name "run", the result is "src/main.c:run"
            // for the same unit and "[Other]/src/main.c:run" for unit "Other". TrimStart removes
            // every leading slash, not just one.
            var body = fragmentRef.UnitId is { } bodyFragmentUnitId && bodyFragmentUnitId != unitId
                ? $"[{bodyFragmentUnitId.Id}]/{fragmentRef.Path.Path.TrimStart('/')}:{fragmentRef.Name}"
                : $"{fragmentRef.Path.Path.TrimStart('/')}:{fragmentRef.Name}";

            // The layout matches what Parse reads back. OutputSocket carries the shape and type
            // attributes that ParseOutputSocketParameter requires. The call names input, output
            // and count, which are exactly the declared parameters, as ParseImplementation
            // demands. The Conditional child becomes an implementation constraint.
            return new XElement("Unit"
                , new XAttribute("name", unitId.Id)
                , new XElement("DisplayName", unitName)
                , new XElement("DisplayPath", "/My Units")
                , new XElement("Description", description)
                , new XElement("Parameters"
                    , new XElement("InputSocket"
                        , new XAttribute("name", "input")
                        , new XAttribute("pipe", "data")
                        )
                    , new XElement("OutputSocket"
                        , new XAttribute("name", "output")
                        , new XAttribute("pipe", "data")
                        , new XAttribute("type", "input.type")
                        , new XAttribute("shape", "input.shape")
                        )
                    , new XElement("Expression"
                        , new XAttribute("name", "count")
                        , new XAttribute("value", "input.shape.flat")
                        , new XAttribute("description", "Number of elements in input")
                        )
                    )
                , new XElement("Implementations"
                    , new XElement("Implementation"
                        , new XAttribute("language", "C")
                        , new XAttribute("fragment", body)
                        , new XAttribute("call", $"{mainMethod}(input, output, count)")
                        , new XElement("Conditional"
                            , new XAttribute("value", "input.type == System.Float32")
                            )
                        )
                    )
                );
        }

        private static IImmutableList<FunctionParameter> ParseFunctionParameters(UnitId unitId, IEnumerable<XElement> elements)
        {
            // Keeps document order, which later fixes the order in which parameters are declared
            // on every function. An empty Parameters element, or none at all, yields an empty
            // list.
            return ImmutableArray.ToImmutableArray(elements.Select(element => ParseFunctionParameter(unitId, element)));
        }
        
        private static FunctionParameter ParseFunctionParameter(UnitId unitId, XElement element)
        {
            // The shared info is read first, so an element without a name attribute fails before
            // its element name is checked.
            FunctionUnitParameterInfo info = ParseFunctionParameterInfo(unitId, element);

            // Dispatches on the element's local name. "BoolOption" and "BooleanOption" are read
            // alike, and "Hidden" is read as an Expression. Any other name throws a
            // FormatException that includes the unit id.
            return element.Name.LocalName switch
            {
                "ReturnSocket"      => ParseReturnSocketParameter(info, element),
                "OutputSocket"      => ParseOutputSocketParameter(info, element),
                "InputSocket"       => ParseInputSocketParameter(info, element),
                "Int32Option"       => ParseInt32OptionParameter(info, element),
                "BoolOption"        => ParseBooleanOptionParameter(info, element),
                "BooleanOption"     => ParseBooleanOptionParameter(info, element),
                "DoubleOption"      => ParseDoubleOptionParameter(info, element),
                "ShapeOption"       => ParseShapeOptionParameter(info, element),
                "RegularizerOption" => ParseRegularizerOptionParameter(info, element),
                "Expression"        => ParseExpressionParameter(info, element),
                "External"          => ParseExternalParameter(info, element),
                "Hidden"            => ParseExpressionParameter(info, element),
                "Handle"            => ParseHandleParameter(info, element),
                "Stream"            => ParseStreamParameter(info, element),
                "StringOption"      => ParseStringOptionParameter(info, element),
                "FileOption"        => ParseFileOptionParameter(info, element),
                "DirectoryOption"   => ParseDirectoryOptionParameter(info, element),
                "Settings"          => ParseSettingsOptionParameter(info, element),
                "Kernel"            => ParseKernelParameter(info, element),
                "Layer"             => ParseLayerParameter(info, element),
                _ => throw new FormatException($"Unit {unitId.Id!}: Unknown parameter type " + element.Name.LocalName)
            };
        }

        private static FunctionUnitParameterInfo ParseFunctionParameterInfo(UnitId unitId, XElement element)
        {
            // The name is the only required attribute. It also seeds the default display text.
            string name = element.Attribute("name")?.Value ?? throw new FormatException("Attribute 'name' is required for <" + element.Name.LocalName + ">-element.");
            // Without a text attribute the display text is the capitalized name, and both forms
            // pass through TrimLines.
            string text = (element.Attribute("text")?.Value ?? name.Capitalize()).TrimLines();
            // A Description child element takes precedence over a description attribute. When both
            // are absent the description stays null.
            string? description = (element.XPathSelectElement("Description")?.Value ?? element.Attribute("description")?.Value)?.TrimLines();
            string? json = element.Attribute("json")?.Value;
            // A parameter is global only when the global attribute parses to true; when the
            // attribute is absent it is not global.
            bool global = element.Attribute("global")?.Value.ParseBoolean() ?? false;
            string? path = element.Attribute("path")?.Value;

            return new(name, text, description, json, global, unitId, path);
        }

        private static ReturnSocket ParseReturnSocketParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // Only the timestamps flag is read, and it defaults to false.
            bool timestamps = element.Attribute("timestamps")?.Value.ParseBoolean() ?? false;

            return new(info, timestamps);
        }

        private static OutputSocket ParseOutputSocketParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // Shape and type are required and are kept as unparsed strings, such as the template's
            // "input.shape" and "input.type".
            string shape = element.Attribute("shape")?.Value ?? throw new FormatException("Unit " + info.UnitId!.Id + ": <OutputSocket> requires shape parameter");
            string type = element.Attribute("type")?.Value ?? throw new FormatException("Unit " + info.UnitId!.Id + ": <OutputSocket> requires type parameter");
            // Rate, shift, scale, offset and conditional are optional and stay null when absent.
            // The two flags default to false.
            string? rate = element.Attribute("rate")?.Value;
            string? shift = element.Attribute("shift")?.Value;
            string? scale = element.Attribute("scale")?.Value;
            string? offset = element.Attribute("offset")?.Value;
            bool rateIsApprox = element.Attribute("rateIsApprox")?.Value.ParseBoolean() ?? false;
            string? conditional = element.Attribute("conditional")?.Value;
            bool timestamps = element.Attribute("timestamps")?.Value.ParseBoolean() ?? false;
            return new(info, shape, type, rate, shift, scale, offset, rateIsApprox, conditional, timestamps);
        }

        private static InputSocket ParseInputSocketParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // When the optional attribute is absent, the socket is not optional.
            bool optional = element.Attribute("optional")?.Value.ParseBoolean() ?? false; // default is not optional
            bool timestamps = element.Attribute("timestamps")?.Value.ParseBoolean() ?? false;

            return new(info, optional, timestamps);
        }

        private static Int32Option ParseInt32OptionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // Without attributes the contract is default 0 over the full int range [int.MinValue,
            // int.MaxValue].
            int @default = element.Attribute("default")?.Value.ParseInteger() ?? default;
            int min = element.Attribute("min")?.Value.ParseInteger() ?? int.MinValue;
            int max = element.Attribute("max")?.Value.ParseInteger() ?? int.MaxValue;

            ValueOptions<int>? options = null;
            // A OneOf child turns the integer into a choice list. Without one, options stay null.
            if (element.XPathSelectElement("OneOf") is { } oneOf)
            {
                var list = new List<ValueOption<int>>();
                foreach (XElement item in oneOf.XPathSelectElements("Item"))
                {
                    var text = item.Attribute("text")?.Value ?? string.Empty;
                    // The item's text content is the value, and it falls back to 0 when
                    // ParseInteger yields null. For example, <Item text="Low">2</Item> gives
                    // ("Low", 2).
                    var value = item.Value.ParseInteger() ?? default(int);
                    list.Add(new(text, value));
                }
                    
                // The choices keep the order of the Item elements.
                options = new(ImmutableArray.ToImmutableArray(list));
            }

            return new(info, new ParameterValueContract.Integer(@default, min, max, options));
        }

        private static BooleanOption ParseBooleanOptionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // The default is false when the attribute is absent. No choice list is ever attached.
            bool @default = element.Attribute("default")?.Value.ParseBoolean() ?? default;

            return new(info, new ParameterValueContract.Boolean(@default, null));
        }

        private static DoubleOption ParseDoubleOptionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // Without attributes the default is 0.0 and the bounds are double.MinValue and
            // double.MaxValue, the most negative and most positive finite doubles.
            double @default = element.Attribute("default")?.Value.ParseDouble() ?? default;
            double min = element.Attribute("min")?.Value.ParseDouble() ?? double.MinValue;
            double max = element.Attribute("max")?.Value.ParseDouble() ?? double.MaxValue;

            // Each branch returns its own contract: with choices when a OneOf child exists, with
            // null choices otherwise.
            if (element.XPathSelectElement("OneOf") is { } oneOf)
            {
                var list = new List<ValueOption<double>>();
                foreach (XElement item in oneOf.XPathSelectElements("Item"))
                {
                    var text = item.Attribute("text")?.Value ?? string.Empty;
                    // A value that ParseDouble does not turn into a number becomes 0.0.
                    var value = item.Value.ParseDouble() ?? default;
                    list.Add(new(text, value));
                }
                    
                return new(info, new ParameterValueContract.Real(@default, min, max, new(ImmutableArray.ToImmutableArray(list))));
            }

            return new(info, new ParameterValueContract.Real(@default, min, max, null));
        }
        
        private static ShapeOption ParseShapeOptionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // The default shape stays null when the attribute is absent.
            Shape? @default = element.Attribute("default")?.Value.ParseShape();

            return new(info, new ParameterValueContract.Shape(@default, null));
        }

        private static RegularizerOption ParseRegularizerOptionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // Each of the two coefficients defaults to 0 when its attribute is absent.
            double defaultL1 = element.Attribute("l1")?.Value.ParseDouble() ?? default;
            double defaultL2 = element.Attribute("l2")?.Value.ParseDouble() ?? default;
            var regularizer = new Regularizer(defaultL1, defaultL2);
            
            return new(info, new ParameterValueContract.Regularizer(regularizer));
        }
        
        private static Expression ParseExpressionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // The value attribute wins. Otherwise the element's whole text content is the
            // expression, which is how <Hidden> elements written as text are read.
            string value = element.Attribute("value")?.Value ?? element.Value;
            string? conditional = element.Attribute("conditional")?.Value;

            return new(info, value, conditional);
        }

        private static External ParseExternalParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // Assembly, class and call are all required. Conditional is optional.
            string assembly = element.Attribute("assembly")?.Value ?? throw new FormatException("Attribute 'assembly' is required for <External>-element.");
            string @class = element.Attribute("class")?.Value ?? throw new FormatException("Attribute 'class' is required for <External>-element.");
            string call = element.Attribute("call")?.Value ?? throw new FormatException("Attribute 'call' is required for <External>-element.");
            string? conditional = element.Attribute("conditional")?.Value;
            // The call must look like name(arg, arg, ...) with names made of letters, digits and
            // underscores. ExplicitCapture keeps only the named groups. Each pass of the atomic
            // repeat adds one "param" capture, so "run(a, b)" gives the function "run" and the
            // parameters "a" and "b", while "run()" gives no parameters.
            Match match = Regex.Match(call, @"^\s?(?<function>[a-zA-Z0-9_]+)\(\s?(?>\s?(?<param>[a-zA-Z0-9_\s]+)\s?,?)*\s?\)\s?$", RegexOptions.ExplicitCapture);
            // Any call text that does not fully match, such as one with a dot in it, is rejected
            // here.
            if (!match.Success) { throw new FormatException("Failed to parse call: " + call); }
            string function = match.Groups["function"].Value;
            // Captures of the repeated group are listed in the order they appear in the call.
            IEnumerable<string> parameters = match.Groups["param"].Captures.Cast<Capture>().Select(x => x.Value);
            return new(info, assembly, @class, call, function, ImmutableArray.ToImmutableArray(parameters), conditional);
        }

        private static FunctionParameter.Handle ParseHandleParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // The size is required and is stored as an unparsed string.
            string size = element.Attribute("size")?.Value ?? throw new FormatException("Unit " + info.UnitId!.Id + ": size attribute is required for <Handle> element");
            return new(info, size);
        }

        private static FunctionParameter.Stream ParseStreamParameter(FunctionUnitParameterInfo info, XElement element)
        {
            var mode = element.Attribute("mode")?.Value ?? throw new FormatException("Attribute 'mode' is required for <Stream>-element.");
            // Only the exact, case-sensitive strings "read" and "write" are accepted; anything
            // else throws.
            var write = mode switch
            {
                "read" => false,
                "write" => true,
                _ => throw new FormatException("Attribute 'mode' value must be 'read' or 'write'")
            };
            return new(info, write);
        }
        
        private static StringOption ParseStringOptionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // The default is null when the attribute is absent.
            var @default = element.Attribute("default")?.Value;
            
            if (element.XPathSelectElement("OneOf") is { } oneOf)
            {
                var list = new List<ValueOption<string>>();
                foreach (XElement item in oneOf.XPathSelectElements("Item"))
                {
                    var text = item.Attribute("text")?.Value ?? string.Empty;
                    // Unlike the numeric readers, the item text is used as-is, so an empty Item
                    // gives an empty-string value.
                    var value = item.Value;
                    list.Add(new(text, value));
                }
                    
                // The third contract argument is passed as false in both branches.
                return new(info, new ParameterValueContract.String(@default, new(ImmutableArray.ToImmutableArray(list)), false));
            }
            
            return new(info, new ParameterValueContract.String(@default, null, false));
        }

        private static FunctionParameter.SettingsOption ParseSettingsOptionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // The editor attribute is required and is passed through as a string.
            string editor = element.Attribute("editor")?.Value ?? throw new FormatException("Attribute 'editor' is required for element <Settings>-element.");
            return new(info, editor);
        }
        
        private static FileOption ParseFileOptionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // No attributes are read. The contract is always an empty file reference.
            return new(info, new ParameterValueContract.FileReference());
        }
        
        private static DirectoryOption ParseDirectoryOptionParameter(FunctionUnitParameterInfo info, XElement element)
        {
            return new(info, new ParameterValueContract.DirectoryReference());
        }

        private static FunctionParameter.Kernel ParseKernelParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // Key and shape are required. The shape is kept as an unparsed string, and conditional
            // is optional.
            string key = element.Attribute("key")?.Value ?? throw new FormatException("Attribute 'key' is required for element <Kernel>-element.");
            string shape = element.Attribute("shape")?.Value ?? throw new FormatException("Unit " + info.UnitId!.Id + ": <Kernel> requires shape parameter");
            string? conditional = element.Attribute("conditional")?.Value;
            return new(info, key, shape, conditional);
        }

        private static FunctionParameter.Layer ParseLayerParameter(FunctionUnitParameterInfo info, XElement element)
        {
            // Carries only the shared info; no other attributes are read.
            return new(info);
        }

        private static FunctionUnitInterop? ParseFunctionInterop(XElement element)
        {
            // The Interop element is optional and the unit gets null without it. If it is present,
            // both assembly and class must be given.
            if (element.XPathSelectElement("Interop") is { } interop)
            {
                string assembly = interop.Attribute("assembly")?.Value ?? throw new FormatException("Attribute 'assembly' is required for <Interop>-element.");
                string @class = interop.Attribute("class")?.Value ?? throw new FormatException("Attribute 'class' is required for <Interop>-element.");
                return new(assembly, @class);
            }

            return null;
        }

        /// <summary>
        /// Turns one lifecycle section into a function, or null when the section is absent.
        /// Factories and implementations are mutually exclusive. Both kinds declare every unit
        /// parameter in document order, global ones included.
        /// </summary>
        private static Object.Functions.Function? ParseFunction(UnitId unitId, string name, FunctionAttributes extraAttributes, IImmutableList<FunctionParameter> unitParameters, XElement? element)
        {
            if (element == null)
            {
                return null;
            }

            // XPathSelectElements is lazy, so each Any, Count or Single call below runs the query
            // again over the same tree.
            var factories = element.XPathSelectElements("Factory");
            var implementations = element.XPathSelectElements("Implementation");

            FunctionAttributes attributes = extraAttributes;
            // returnStatus="true" adds CanFail on top of the attributes the caller passed in. Any
            // other value, or no attribute, leaves them unchanged.
            if (element.Attribute("returnStatus")?.Value.ParseBoolean() is true)
            {
                attributes |= FunctionAttributes.CanFail;
            }

            if (factories.Any())
            {
                // Exactly one Factory is allowed. Two or more throw, and so does a Factory that
                // appears next to any Implementation.
                if (factories.Count() != 1)
                {
                    throw new FormatException("Only one factory can be specified.");
                }
                if (implementations.Any())
                {
                    throw new FormatException("Unable to mix factories and implementations.");
                }

                XElement factory = factories.Single();
                string assembly = factory.Attribute("assembly")?.Value ?? throw new FormatException("Attribute 'assembly' is required for <Factory>-element.");
                string @class = factory.Attribute("class")?.Value ?? throw new FormatException("Attribute 'class' is required for <Factory>-element.");
                string call = factory.Attribute("call")?.Value ?? throw new FormatException("Attribute 'call' is required for <Factory>-element.");
                

                // The factory call string is stored as given; unlike External calls, it is not
                // parsed here.
                var function = new DotNetFunction(name, assembly, @class, call)
                {
                    Attributes = attributes,
                };

                foreach (var parameter in unitParameters)
                {
                    function.DeclareParameter(parameter.Info.Name, parameter.GetParameterAttributes(), parameter.Info.Description);
                }
                
                return function;
            }
            else if (implementations.Any())
            {
                var function = new NativeFunction(name)
                {
                    Attributes = attributes,
                };

                // The parameters must be declared before the implementations are parsed, because
                // ParseImplementation looks up each call argument in function.Parameters.
                foreach (var parameter in unitParameters)
                {
                    function.DeclareParameter(parameter.Info.Name, parameter.GetParameterAttributes(), parameter.Info.Description);
                }

                // Every Implementation child is added in document order.
                foreach (XElement implementation in implementations)
                {
                    FunctionImplementation impl = ParseImplementation(unitId, function.Parameters, implementation);
                    function.Add(impl);
                }

                return function;
            }
            else
            {
                // A section that is present but has neither kind of child is an error, not a null
                // function.
                throw new FormatException("Missing children <Factory> or <Implementation>");
            }
        }

        /// <summary>
        /// Reads one Implementation: its language, optional fragment and assembly, its call
        /// signature with arguments bound to declared parameters, and its constraints from child
        /// elements.
        /// </summary>
        private static FunctionImplementation ParseImplementation(UnitId unitId, IReadOnlyList<Object.Functions.FunctionParameter> functionParameters, XElement element)
        {
            // A non-blank conditional attribute is refused. Conditions must be written as
            // Conditional child elements instead, as in the template GenerateXml produces.
            if (!string.IsNullOrWhiteSpace(element.Attribute("conditional")?.Value))
            {
                throw new FormatException($"conditional attribute is deprecated.");
            }
            
            // Language is required. The parsing of its value is left to ParseFunctionLanguage.
            var language = (element.Attribute("language") ?? throw new FormatException("<Implementation> element requires 'language' attribute.")).Value.ParseFunctionLanguage(); // required
            string? fragment = element.Attribute("fragment")?.Value;
            string? assembly = element.Attribute("assembly")?.Value;
            // The call attribute is required. A call that ParseFunctionUnitFileCallSignature turns
            // into null is treated as missing.
            FunctionUnitFileCallSignature callSignature = element.Attribute("call")?.Value.ParseFunctionUnitFileCallSignature() ?? throw new FormatException("<Implementation> element requires 'call' attribute.");

            // resolving parameters
            var implementationParameters = new List<ImplementationParameter>();
            foreach (Model.Deprecated.FunctionUnitAliasParameter callParam in callSignature.Parameters)
            {
                // Each call argument must name exactly one declared parameter. No match throws a
                // FormatException, and SingleOrDefault throws InvalidOperationException if two
                // parameters share the name.
                Object.Functions.FunctionParameter? functionParameter = functionParameters.SingleOrDefault(p => p.Name == callParam.Parameter);
                if (functionParameter == null) { throw new FormatException("Unknown parameter " + callParam.Parameter); }
                // The resolved parameter is stored together with the alias used in the call.
                implementationParameters.Add(new(functionParameter, callParam.Alias));
            }
            
            // An absent or blank fragment attribute leaves the implementation without a fragment.
            CodeFragmentRef? fragmentRef = string.IsNullOrWhiteSpace(fragment) ? null : FragmentParserNew.ParseFragmentRef(unitId, fragment);
            // Every descendant element at any depth is treated as a constraint, so any nested
            // element other than Conditional throws. ToImmutableArray parses all of them at once.
            IEnumerable<ImplementationConstraint> constraints = element.DescendantNodes().OfType<XElement>().Select(ParseConstraint).ToImmutableArray();
            // The fragment is stored unresolved, as its optional unit id string and the text
            // "path:name" rebuilt from the parsed reference.
            var function = new FunctionImplementation(fragmentRef is { } fragmentValue ? new UnresolvedFragment(fragmentValue.UnitId?.Id, fragmentValue.Path.Path + ":" + fragmentValue.Name) : null, callSignature.FunctionName, language, implementationParameters.ToImmutableArray(), assembly, callSignature.ClassName);
            foreach (ImplementationConstraint constraint in constraints)
            {
                function.Constraints.Add(constraint);
            }

            return function;
        }

        private static ImplementationConstraint ParseConstraint(XElement element)
        {
            // Conditional is the only constraint kind recognized; any other element name throws.
            return element.Name.LocalName switch
            {
                "Conditional" => ParseConditionalConstraint(element),
                _ => throw new FormatException("Unknown implementation constraint type " + element.Name.LocalName),
            };
        }

        private static ConditionalConstraint ParseConditionalConstraint(XElement element)
        {
            // The condition is taken from the value attribute, or from the element's text when
            // that attribute is absent.
            return new(element.Attribute("value")?.Value ?? element.Value);
        }
    }
}
