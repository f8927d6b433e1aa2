/*
 * Holds a name-keyed collection of units and fills it by parsing XML unit definition files.
 * ParseUnitFile is a lazy iterator that passes each Function or Unit, Queue and Composite element
 * under the Drarelix root to a parser for that kind. Each parser registers its new unit in the
 * shared dictionary first, then parses parameters, declares them on the unit's functions, attaches
 * implementations whose code comes from the supplied fragment dictionary, and reads contracts.
 * Descriptions become formatted text blocks, images are loaded through the LoadBinary callback,
 * and relative fragment and image paths are resolved against the unit file's directory.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using Brirotra;
using Brirotra.Io;
using Brirotra.Xml;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Contracts;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Functions.ImplementationConstraints;
using Drarelix.Natrix.ResourceManager.CodeResources;
using Drarelix.Natrix.Utils;
using ValueType = Drarelix.Natrix.Object.ValueType;

namespace Drarelix.Natrix.ResourceManager
{
    public class UnitLibrary : IUnitLibrary
    {
        /// <summary>
        /// Keyed by unit name with the default string comparer, so lookups are ordinal and
        /// case-sensitive. Add, Clear and the three Parse*Xml methods are the only code here that
        /// changes it.
        /// </summary>
        private readonly Dictionary<string, Unit> _units;


        /// <summary>
        /// A live view of the dictionary rather than a snapshot, so enumerating it while
        /// ParseUnitFile is adding units throws InvalidOperationException.
        /// </summary>
        public IEnumerable<string> Keys => _units.Keys;


        public IEnumerable<Unit> Values => _units.Values;


        /// <summary>
        /// Two failure cases give two different DrarelixException messages: a name that is not
        /// registered, and a unit that is registered but is not a T. A subclass of T passes the
        /// pattern test.
        /// </summary>
        public T ResolveUnit<T>(string name) where T : Unit
        {
            if (!TryGetValue(name, out var action))
                throw new DrarelixException("Unable to resolve unit '" + name + "'");

            if (action is T t)
                return t;

            throw new DrarelixException($"Expected unit of type '{typeof(T)}' but found '{action.GetType()}'.");
        }


        public int Count => _units.Count;


        /// <summary>
        /// Unlike ResolveUnit and TryGetValue, an unknown name here throws KeyNotFoundException
        /// from the dictionary.
        /// </summary>
        public Unit this[string unit] => _units[unit];


        public UnitLibrary()
        {
            _units = new Dictionary<string, Unit>();
        }


        public void Clear()
        {
            _units.Clear();
        }


        /// <summary>
        /// Keyed by unit.Key, and a duplicate key throws ArgumentException. Only the XML parsers
        /// offer the allowUnitReplace path.
        /// </summary>
        public void Add(Unit unit)
        {
            _units.Add(unit.Key, unit);
        }


        /// <summary>
        /// Because this is an iterator, nothing is loaded or registered until the caller enumerates
        /// it, and invalid XML surfaces on the first MoveNext, not at the call. If the caller stops
        /// early, later elements are never parsed and never added to the library. With
        /// allowUnitReplace set, a unit whose name is already registered is removed and replaced;
        /// otherwise the duplicate throws FormatException.
        /// </summary>
        public IEnumerable<LibraryUnit> ParseUnitFile(string path, string content, ICodeFragmentDictionary fragments, 
            LoadBinary loadBinary, bool allowUnitReplace)
        {
            var document = new XmlDocument();
            try
            {
                document.LoadXml(content);
            }
            catch (XmlException e)
            {
                // Wraps the parser error with the file path so the message names the file that
                // failed. The original exception is not passed on as an inner exception.
                throw new FormatException("Invalid XML in file " + path + ". " + e.Message);
            }

            var rootElem = document.DocumentElement;
            if (rootElem == null)
            {
                throw new FormatException("Root element is missing in file " + path + ".");
            }

            // The absolute XPath only matches direct children of a root element named Drarelix.
            // Results come out grouped by kind rather than in document order: a file holding a
            // Queue and then a Function yields the Function first.
            var functions = rootElem.SelectNodes("/Drarelix/Function|/Drarelix/Unit");
            if (functions != null)
            {
                foreach (XmlElement element in functions)
                {
                    yield return ParseFunctionXml(path, fragments, element, 
                        loadBinary, allowUnitReplace);
                }
            }

            var queues = rootElem.SelectNodes("/Drarelix/Queue");
            if (queues != null)
            {
                foreach (XmlElement element in queues)
                {
                    yield return ParseQueueXml(path, fragments, element, 
                        loadBinary, allowUnitReplace);
                }
            }

            var composites = rootElem.SelectNodes("/Drarelix/Composite");
            if (composites != null)
            {
                foreach (XmlElement element in composites)
                {
                    yield return ParseCompositeXml(path, fragments, element, 
                        loadBinary, allowUnitReplace);
                }
            }
        }


        /// <summary>
        /// A Description child element takes priority over a description attribute. TrimText turns
        /// a missing or blank value into null.
        /// </summary>
        private static string GetDescription(XmlElement element)
        {
            return TrimText(element.GetStringValue("Description") ?? element.GetStringAttribute("description"));
        }


        /// <summary>
        /// The name attribute is read and capitalized only when there is no text attribute, because
        /// ?? does not evaluate its right side otherwise.
        /// </summary>
        private static string GetDisplayName(XmlElement element)
        {
            return TrimText(element.GetStringAttribute("text") ?? element.GetStringAttribute("name").Capitalize());
        }


        /// <summary>
        /// Turns each child of a Parameters element into a typed parameter and adds it to the unit
        /// in document order. In every case the last lambda argument supplies the value for a
        /// missing attribute (sortOrder defaults to 0) or throws for a required one. A null
        /// sequence means the unit had no Parameters element and is accepted as an empty list.
        /// </summary>
        private static void ParseParameters(LibraryUnit unit, IEnumerable<XmlElement> elements)
        {
            if (elements == null)
            {
                return;
            }

            foreach (var element in elements)
            {
                // Every parameter element must carry a name attribute, because it is read through
                // the raw attribute collection and not through a helper with a fallback.
                var name = element.Attributes["name"].Value;
                // Each recognised case ends with continue, so control only reaches the throw after
                // the switch for an element name that matches no case.
                switch (element.Name)
                {
                    case "ReturnSocket":
                        var rs = new ReturnSocketParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetStringAttribute("pipe"),
                            element.GetStringAttribute("shape", null, () =>
                            {
                                // ReturnSocket and DataSet report missing attributes with
                                // ArgumentNullException and Hidden, Lazy and Handle with
                                // ArgumentException, while the other kinds use FormatException. A
                                // caller that catches only FormatException will not see these.
                                throw new ArgumentNullException("Unit " + unit.Key + " declares <ReturnSocket> requires 'shape' attribute");
                            }));
                        // Set after construction because the constructor takes no override
                        // expression. An absent attribute leaves it as whatever GetStringAttribute
                        // returns with no fallback.
                        rs.ParameterOverrideExpression = element.GetStringAttribute("parameterOverride");
                        unit.Add(rs);
                        continue;
                    case "OutputSocket":
                        unit.Add(new OutputSocketParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetStringAttribute("shape", null, () => throw new FormatException($"Unit {unit.Key}: <OutputSocket> requires shape parameter")),
                            element.GetStringAttribute("type", null, () => throw new FormatException($"Unit {unit.Key}: <OutputSocket> requires type parameter")),
                            element.GetStringAttribute("rate"),
                            element.GetStringAttribute("conditional"),
                            element.GetStringAttribute("pipe")));
                        continue;
                    case "InputSocket":
                        unit.Add(new InputSocketParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetStringAttribute("pipe"),
                            element.GetBoolAttribute("optional")));
                        continue;
                    case "Int32Option":
                        var int32Option = new Int32OptionParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetInt32Attribute("default"),
                            element.GetInt32Attribute("min", null, () => int.MinValue),
                            element.GetInt32Attribute("max", null, () => int.MaxValue),
                            element.GetEnumAttribute("ui", null, () => Int32UiType.TextBox),
                            element.GetStringAttribute("json"));
                        unit.Add(int32Option);
                        // The OneOf list is created on the first Item only. An option without
                        // OneOf/Item children keeps OneOf as null, not as an empty list.
                        foreach (XmlElement item in element.SelectNodes("OneOf/Item"))
                        {
                            int32Option.OneOf ??= new List<OneOfInt32Item>();
                            int32Option.OneOf.Add(new OneOfInt32Item(GetDisplayName(item), item.GetInt32Value()));
                        }
                        continue;
                    case "BoolOption":
                        unit.Add(new BoolOptionParameter(
                            name, 
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0), 
                            unit, 
                            element.GetBoolAttribute("default"),
                            element.GetStringAttribute("json")));
                        continue;
                    case "DoubleOption":
                        var doubleOption = new DoubleOptionParameter(
                            name, 
                            GetDisplayName(element), 
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0), 
                            unit, 
                            element.GetDoubleAttribute("default"),
                            element.GetDoubleAttribute("min", null, () => double.MinValue),
                            element.GetDoubleAttribute("max", null, () => double.MaxValue),
                            element.GetEnumAttribute("ui", null, () => DoubleUiType.TextBox),
                            element.GetStringAttribute("json"));
                        unit.Add(doubleOption);
                        foreach (XmlElement item in element.SelectNodes("OneOf/Item"))
                        {
                            doubleOption.OneOf ??= new List<OneOfDoubleItem>();
                            doubleOption.OneOf.Add(new OneOfDoubleItem(GetDisplayName(item), item.GetDoubleValue()));
                        }
                        continue;
                    case "ShapeOption":
                        unit.Add(new ShapeOptionParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetShapeAttribute("default"),
                            element.GetStringAttribute("json")));
                        continue;
                    case "RegularizerOption":
                        unit.Add(new RegularizerOptionParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetDoubleAttribute("l1", null, () => 0d),
                            element.GetDoubleAttribute("l2", null, () => 0d),
                            element.GetStringAttribute("json")));
                        continue;
                    // Expression and Hidden are the same parameter kind. Both build a
                    // HiddenParameter with identical rules.
                    case "Expression":
                    case "Hidden":
                        unit.Add(new HiddenParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetStringValue("Value") ?? element.GetStringAttribute("value", null,
                                () => throw new ArgumentException("Unit " + unit.Key + ": value attribute is required for <Hidden> element"))));
                        continue;
                    case "Lazy":
                        unit.Add(new LazyParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetStringAttribute("value", null,
                                () => throw new ArgumentException("Unit " + unit.Key + ": value attribute is required for <Hidden> element"))));
                        continue;
                    case "External":
                        unit.Add(new ExternalParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetStringAttribute("assembly", null,
                                () => throw new FormatException("Attribute 'assembly' is required for <External>-element.")),
                            element.GetStringAttribute("class", null,
                                () => throw new FormatException("Attribute 'class' is required for <External>-element.")),
                            element.GetStringAttribute("call", null,
                                () => throw new FormatException("Attribute 'call' is required for <External>-element.")),
                            element.GetStringAttribute("conditional")));
                        continue;
                    case "Handle":
                        unit.Add(new HandleParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetStringAttribute("size", null,
                                () => throw new ArgumentException("Unit " + unit.Key + ": size attribute is required for <Handle> element"))));
                        continue;
                    case "StringOption":
                        var stringOption = new StringOptionParameter(
                            name, 
                            GetDisplayName(element), 
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0), 
                            unit,
                            element.GetStringAttribute("default"),
                            element.GetStringAttribute("json"));
                        unit.Add(stringOption);
                        foreach (XmlElement item in element.SelectNodes("OneOf/Item"))
                        {
                            stringOption.OneOf ??= new List<OneOfStringItem>();
                            stringOption.OneOf.Add(new OneOfStringItem(
                                GetDisplayName(item),
                                item.GetStringAttribute("json"),
                                item.GetStringValue()));
                        }
                        continue;
                    case "DataSet":
                        unit.Add(new DataSetParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetStringAttribute("key", null, () => throw new ArgumentNullException("Attribute 'key' is required for element <DataSet>")),
                            element.GetStringAttribute("conditional"),
                            element.GetStringAttribute("shape", null, () => throw new ArgumentNullException("Unit " + unit.Key + " declares <DataSet> requires 'shape' attribute"))));
                        continue;
                    case "Layer":
                        unit.Add(new LayerParameter(
                            name,
                            GetDisplayName(element),
                            GetDescription(element),
                            element.GetInt32Attribute("sortOrder", null, () => 0),
                            unit,
                            element.GetStringAttribute("json")));
                        continue;
                }
                // Only reached through an unmatched element name. Comment nodes are not
                // XmlElements and never get here, but any unexpected tag aborts parsing of the
                // unit.
                throw new FormatException("Unit " + unit.Key + ": Unknown parameter type " + element.Name);
            }
        }


        /// <summary>
        /// Builds one FunctionImplementation per element and adds it to the given function. Every
        /// parameter named in the call signature must already be declared on the function, so
        /// callers declare parameters before calling this. A failing element throws before
        /// function.Add, leaving earlier implementations attached and that one missing.
        /// </summary>
        private void ParseImplementations(Unit unit, string basePath, ExternalFunction function,
            IEnumerable<XmlElement> elements, ICodeFragmentDictionary fragments, 
            FunctionAttributes functionAttributes)
        {
            if (elements == null)
            {
                return;
            }

            foreach (var element in elements)
            {
                // A non-blank conditional attribute is rejected outright. Conditions now go in a
                // Conditional child element, handled in the constraint switch below.
                if (!string.IsNullOrWhiteSpace(element.GetStringAttribute("conditional")))
                {
                    throw new FormatException("conditional attribute is deprecated.");
                }

                var language = element.GetEnumAttribute<Language>(
                    "language", null,
                    () => throw new FormatException("<Implementation> element requires 'language' attribute."));
                // A relative file part before the colon is resolved against the unit file's
                // directory, so the lookup key matches how fragments are addressed from other
                // files.
                var fragment = ResolveFragment(basePath,
                    element.GetStringAttribute("fragment", null, () => throw new FormatException("<Implementation> element requires 'fragment' attribute."))); 
                var parser = UnitFileCallSignature.Parse(element.GetStringAttribute("call", null,
                    () => throw new FormatException("<Implementation> element requires 'call' attribute.")));
                // Only the resolved key is tried. A fragment registered under a different spelling
                // of the same path is not found.
                if (!fragments.TryGetValue(fragment, out var code))
                {
                    throw new FormatException("Unknown fragment " + fragment);
                }

                var parameters = new List<ImplementationParameter>();
                // Each call parameter maps to a declared function parameter and keeps its alias. A
                // name the function never declared fails here, not when the code is generated
                // later.
                foreach (var param in parser.Parameters)
                {
                    if (!function.TryGetParameter(param.Parameter, out var outParam))
                    {
                        throw new FormatException("Unknown parameter " + param.Parameter);
                    }

                    parameters.Add(new ImplementationParameter(outParam, param.Alias));
                }

                var implementation = new FunctionImplementation(code, parser.ClassName, parser.FunctionName, parameters, language);

                // Every child element of the Implementation is treated as a constraint. Unknown
                // tags throw instead of being ignored.
                foreach (var constraint in element.ChildNodes.OfType<XmlElement>())
                {
                    switch (constraint.Name)
                    {
                        case "Conditional":
                            implementation.Constraints.Add(new ConditionalConstraint(constraint.GetStringAttribute("value", null, () => 
                                throw new FormatException("<Conditional> element requires 'value' attribute."))));
                            continue;
                        case "TensorType":
                            implementation.Constraints.Add(new TensorTypeConstraint(
                                constraint.GetStringAttribute("tensor", null, () => throw new FormatException("<TensorType> element requires 'tensor' attribute.")),
                                constraint.GetStringAttribute("type", null, () => "").Split(',')));
                            continue;
                        case "ConstantType":
                            var typeName = constraint.GetStringAttribute("type", null, 
                                () => throw new FormatException("<ConstantType> element requires 'type' attribute."));
                            if (!ValueTypeExtension.TryParseShortName(typeName, out var argType))
                            {
                                throw new FormatException("Unknown type " + typeName);
                            }

                            var constant = constraint.GetStringAttribute("constant", null, 
                                () => throw new FormatException("<ConstantType> element requires 'constant' attribute."));
                            implementation.Constraints.Add(new ConstantTypeConstraint(constant, argType));

                            // Besides the type constraint, a warn or warning value adds a
                            // rounding-error check without optimisation, and rounding adds it with
                            // optimisation. The default none adds nothing extra.
                            var optimize = constraint.GetStringAttribute("optimize", null, () => "none");
                            switch (optimize)
                            {
                                case "warn":
                                case "warning":
                                    implementation.Constraints.Add(new QRoundingErrorConstraint(constant, unit) { Optimize = false });
                                    break;
                                case "rounding":
                                    implementation.Constraints.Add(new QRoundingErrorConstraint(constant, unit) { Optimize = true });
                                    break;
                                case "none":
                                    // Inside the inner switch this continue moves to the next
                                    // constraint element, the same effect as the
                                    // break-then-continue path of the other values.
                                    continue;
                                default:
                                    throw new FormatException($"<ConstantType> has an unknown optimization {optimize}");
                            }

                            continue;
                        case "QSameScale":
                            implementation.Constraints.Add(new QSameScaleConstraint(
                                constraint.GetStringAttribute("tensors", null, () => throw new FormatException("<QSameScale> element requires 'tensors' attribute.")).Split(new[] { ',', ' ' })));
                            continue;
                        case "QSameScaleAndOffset":
                            implementation.Constraints.Add(new QSameScaleAndOffset(
                                constraint.GetStringAttribute("tensors", null, () => throw new FormatException("<QSameScaleAndOffset> element requires 'tensors' attribute.")).Split(new[] {',', ' '})));
                            continue;
                        default:
                            throw new FormatException("Unknown implementation constraint type " + constraint.Name);
                    }
                }

                // Added only after all constraints parsed, so a bad constraint means this
                // implementation is never attached.
                function.Add(implementation);
            }
        }

        /// <summary>
        /// Only Assert elements are accepted. A missing test or error attribute is passed on as
        /// null instead of being rejected here.
        /// </summary>
        private void ParseContracts(LibraryUnit unit, IEnumerable<XmlElement> elements)
        {
            if (elements == null)
            {
                return;
            }

            foreach (var element in elements)
            {
                if (element.Name == "Assert")
                {
                    // Attribute values are read through the null-conditional operator, so absent
                    // attributes do not throw at this point.
                    unit.Contracts.Add(new ExpressionContract(element.Attributes["test"]?.Value, element.Attributes["error"]?.Value));
                }
                else
                {
                    throw new FormatException("Unknown contract type " + element.Name);
                }
            }
        }

        /// <summary>
        /// Hidden parameters are declared as inputs just like input sockets. Every kind not listed,
        /// including options, return sockets, data sets and layers, gets None.
        /// </summary>
        private ParameterAttributes GetParameterAttributes(UnitParameter parameter)
        {
            return parameter switch
            {
                OutputSocketParameter _ => ParameterAttributes.Output,
                InputSocketParameter _ => ParameterAttributes.Input,
                HandleParameter _ => ParameterAttributes.Handle,
                HiddenParameter _ => ParameterAttributes.Input,
                _ => ParameterAttributes.None
            };
        }


        /// <summary>
        /// Always returns a dictionary, empty when there is no Tags element, so units never carry
        /// null Tags from this parser.
        /// </summary>
        private Dictionary<string, string> ParseTags(XmlElement element)
        {
            var tags = new Dictionary<string, string>();
            if (element != null)
            {
                foreach (var child in element.ChildNodes.OfType<XmlElement>())
                {
                    // Keys are child element local names, and a repeated tag name throws
                    // ArgumentException from Dictionary.Add.
                    tags.Add(child.LocalName, child.InnerText);
                }
            }

            return tags;
        }


        /// <summary>
        /// A queue gets three external functions, named with the _init, _enqueue and _dequeue
        /// suffixes, that share one parameter list. Each of them receives implementations from its
        /// own section of the element.
        /// </summary>
        private QueueUnit ParseQueueXml(string path, ICodeFragmentDictionary fragments, XmlElement element, 
            LoadBinary loadBinary, bool allowUnitReplace)
        {
            var unitName = element.GetStringAttribute("unit");
            // DisplayName falls back to the unit attribute when the element has none, then goes
            // through TrimText.
            var displayName = TrimText(element.GetStringValue("DisplayName", () => unitName));
            var displayPath = TrimText(element.GetStringValue("DisplayPath"));
            var rootPath = Path.GetDirectoryName(path);
            if (displayPath != null)
            {
                // Normalised to exactly one leading slash and no trailing slash, for example
                // "models/rnn/" becomes "/models/rnn".
                displayPath = "/" + displayPath.Trim('/');
            }

            var unit = new QueueUnit(unitName)
            {
                Description = ParseFormattedText(rootPath, (XmlElement) element.SelectSingleNode("Description"), loadBinary, fragments),
                DisplayName = displayName,
                DisplayPath = displayPath,
                SourcePath = path,
                Tags = ParseTags((XmlElement) element.SelectSingleNode("Tags")),
                JsonName = element.GetStringAttribute("jsonClass"),
                Init = new ExternalFunction(unitName + "_init") { Attributes = FunctionAttributes.Init },
                Enqueue = new ExternalFunction(unitName + "_enqueue") { Attributes = FunctionAttributes.CanFail },
                Dequeue = new ExternalFunction(unitName + "_dequeue") { Attributes = FunctionAttributes.CanFail }
            };

            // A duplicate name throws unless replacement is allowed. In that case the earlier unit
            // is dropped from the library.
            if (_units.ContainsKey(unitName))
            {
                if (allowUnitReplace)
                {
                    _units.Remove(unitName);
                }
                else
                {
                    throw new FormatException("A unit named '" + unitName + "' already declared.");
                }
            }

            // Registered before parameters and implementations are parsed, so an exception below
            // leaves a partly built unit in the library.
            _units.Add(unitName, unit);

            // element["Parameters"] is the first child with that name. OfType enumerates its child
            // elements, and any further Parameters elements are ignored.
            ParseParameters(unit, element["Parameters"]?.OfType<XmlElement>());
            foreach (var param in unit.Parameters)
            {
                // Every queue parameter is declared on all three functions with the same
                // attributes, so each implementation can reference any of them.
                foreach (var function in new Function[] { unit.Init, unit.Enqueue, unit.Dequeue })
                {
                    ((ExternalFunction)function).DeclareParameter(param.Name, GetParameterAttributes(param));
                }
            }

            // Unlike function units, every child element of Init, Enqueue or Dequeue is parsed as
            // an implementation whatever its tag name.
            ParseImplementations(unit, rootPath, (ExternalFunction)unit.Init, element["Init"]?.OfType<XmlElement>(), fragments, 
                FunctionAttributes.Init);
            ParseImplementations(unit, rootPath, (ExternalFunction)unit.Enqueue, element["Enqueue"]?.OfType<XmlElement>(), fragments, 
                FunctionAttributes.CanFail);
            ParseImplementations(unit, rootPath, (ExternalFunction)unit.Dequeue, element["Dequeue"]?.OfType<XmlElement>(), fragments, 
                FunctionAttributes.CanFail);

            ParseContracts(unit, element["Contracts"]?.OfType<XmlElement>());
            return unit;
        }


        private FunctionUnit ParseFunctionXml(string path, ICodeFragmentDictionary fragments, XmlElement element, 
            LoadBinary loadBinary, bool allowUnitReplace)
        {
            // The two spellings carry the name in different attributes: a Unit element uses name,
            // a Function element uses unit.
            var unitName = element.Name == "Unit" ? element.GetStringAttribute("name") : element.GetStringAttribute("unit");
            var displayName = TrimText(element.GetStringValue("DisplayName", () => unitName));
            var displayPath = TrimText(element.GetStringValue("DisplayPath"));
            var rootPath = Path.GetDirectoryName(path);
            if (displayPath != null)
            {
                displayPath = "/" + displayPath.Trim('/');
            }

            var unit = new FunctionUnit(unitName)
            {
                Description = ParseFormattedText(rootPath, (XmlElement) element.SelectSingleNode("Description"), loadBinary, fragments),
                DisplayName = displayName,
                DisplayPath = displayPath,
                SourcePath = path,
                Tags = ParseTags((XmlElement) element.SelectSingleNode("Tags")),
                JsonName = element.GetStringAttribute("jsonClass")
            };

            if (_units.ContainsKey(unitName))
            {
                if (allowUnitReplace)
                {
                    _units.Remove(unitName);
                }
                else
                {
                    throw new FormatException("A unit named '" + unitName + "' already declared.");
                }
            }

            _units.Add(unitName, unit);

            ParseParameters(unit, element["Parameters"]?.OfType<XmlElement>());

            // Only Implementation and Factory children of Implementations are selected, so other
            // tags there are silently skipped.
            var list = element.SelectNodes("Implementations/Implementation")?.OfType<XmlElement>().ToList();
            var factory = element.SelectNodes("Implementations/Factory")?.OfType<XmlElement>().ToList();

            // A factory and implementations are mutually exclusive. With neither present,
            // unit.Function is not assigned in this method.
            if (factory != null && factory.Any())
            {
                // Already known to be non-empty, so this rejects two or more Factory elements.
                if (factory.Count() != 1)
                {
                    throw new FormatException("Only one factory can be specified.");
                }

                if (list != null && list.Count > 0)
                {
                    throw new FormatException("Unable to mix factories and implementations.");
                }

                // A factory names an assembly, class and call, each required, in place of code
                // fragments.
                var factoryElement = factory.Single();
                unit.Function = new InlineFunction(unitName,
                    factoryElement.GetStringAttribute("assembly", null, () =>
                        throw new FormatException("Attribute 'assembly' is required for <Factory>-element.")),
                    factoryElement.GetStringAttribute("class", null,
                        () => throw new FormatException("Attribute 'class' is required for <Factory>-element.")),
                    factoryElement.GetStringAttribute("call", null,
                        () => throw new FormatException("Attribute 'call' is required for <Factory>-element.")));
                // Parameters are declared on the function after ParseParameters has filled
                // unit.Parameters, so their order follows the document.
                foreach (var param in unit.Parameters)
                {
                    unit.Function.DeclareParameter(param.Name, GetParameterAttributes(param));
                }
            }
            else if (list != null && list.Any())
            {
                // Parameters must be declared before ParseImplementations runs, because that
                // method looks them up by name.
                unit.Function = new ExternalFunction(unitName);
                foreach (var param in unit.Parameters)
                {
                    unit.Function.DeclareParameter(param.Name, GetParameterAttributes(param));
                }

                ParseImplementations(unit, rootPath, (ExternalFunction)unit.Function, list, fragments, FunctionAttributes.None);
            }

            // Contracts are read for every function unit, whether or not it has a factory or
            // implementations.
            ParseContracts(unit, element["Contracts"]?.OfType<XmlElement>());

            return unit;
        }


        /// <summary>
        /// A composite holds no code of its own. It lists stacked units by id, each with argument
        /// expressions keyed by parameter name, after its own parameters and contracts are parsed.
        /// </summary>
        private CompositeUnit ParseCompositeXml(string path, ICodeFragmentDictionary fragments, XmlElement element, 
            LoadBinary loadBinary, bool allowUnitReplace)
        {
            var unitName = element.GetStringAttribute("unit");
            var displayName = TrimText(element.GetStringValue("DisplayName", () => unitName));
            var displayPath = TrimText(element.GetStringValue("DisplayPath"));
            var rootPath = Path.GetDirectoryName(path);
            if (displayPath != null)
            {
                displayPath = "/" + displayPath.Trim('/');
            }

            var function = new CompositeUnit(unitName)
            {
                Description = ParseFormattedText(rootPath, (XmlElement) element.SelectSingleNode("Description"), loadBinary, fragments),
                DisplayName = displayName,
                DisplayPath = displayPath,
                SourcePath = path,
                Tags = ParseTags((XmlElement) element.SelectSingleNode("Tags")),
                JsonName = element.GetStringAttribute("jsonClass"),
            };

            if (_units.ContainsKey(unitName))
            {
                if (allowUnitReplace)
                {
                    _units.Remove(unitName);
                }
                else
                {
                    throw new FormatException("A unit named '" + unitName + "' already declared.");
                }
            }

            // As with the other kinds, the unit is in the library before its parameters are
            // parsed.
            _units.Add(unitName, function);

            ParseParameters(function, element["Parameters"]?.OfType<XmlElement>());
            ParseContracts(function, element["Contracts"]?.OfType<XmlElement>());

            // Each Stacked/Unit element becomes one StackedUnit, added to the composite before its
            // arguments are read.
            var list = element.SelectNodes("Stacked/Unit")?.OfType<XmlElement>().ToList();
            if (list != null && list.Any())
            {
                foreach (var parametrization in list)
                {
                    var unit = new StackedUnit(
                        parametrization.GetStringAttribute("id", null, () =>
                            throw new FormatException("Attribute 'id' is required for <Unit>-element.")));
                    function.Stacked.Add(unit);
                    // Every child element of a stacked unit is an argument. It needs a param
                    // attribute and a non-empty body holding the expression.
                    foreach (var argument in parametrization.ChildNodes.OfType<XmlElement>())
                    {
                        var paramName = argument.GetStringAttribute("param", null,
                            () => throw new FormatException("Attribute 'param' is required for <Unit>-element."));
                        var paramExpression = argument.GetStringValue(
                            null,
                            () => throw new FormatException("Body with an expression is required for <Argument>-element."));
                        // Expressions are stored as raw text, and this parser does not check them
                        // against the stacked unit's parameters.
                        unit.ArgumentExpressions.Add(paramName, paramExpression);
                    }
                }
            }

            return function;
        }


        /// <summary>
        /// Returns null for null or blank input. Otherwise each line is trimmed and the lines are
        /// joined again: "  Hello\n   world  " becomes "Hello\nworld", and an empty middle line
        /// survives as "\n\n".
        /// </summary>
        private static string TrimText(string text, bool keepNewline = true)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            var sb = new StringBuilder();
            // Splitting on '\n' alone is enough for Windows line endings, because line.Trim()
            // removes the trailing '\r' as whitespace.
            var lines = text.Trim().Split('\n');
            foreach (var line in lines)
            {
                sb.Append(line.Trim() + (keepNewline ? "\n" : " "));
            }

            // The final Trim drops the separator added after the last line.
            return sb.ToString().Trim();
        }

        /// <summary>
        /// Removes the smallest common indentation from all non-blank lines while keeping relative
        /// indentation. For "\n    a\n      b\n" the minimum is 4, giving "a\n  b". Tabs and spaces
        /// each count as one character.
        /// </summary>
        private static string TrimCode(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;

            // Carriage returns are stripped first so they do not count as line content or stay at
            // line ends.
            text = text.Replace("\r", "");
            // Starts at int.MaxValue, but the method has already returned for blank text, so at
            // least one non-blank line lowers it.
            var minimumWhitespace = int.MaxValue;
            var lines = text.Split('\n');
            foreach (var line in lines)
            {
                if (!string.IsNullOrWhiteSpace(line))
                {
                    var idx = 0;
                    // Cannot run off the end, because a non-blank line holds at least one
                    // non-whitespace character.
                    while (char.IsWhiteSpace(line[idx]))
                        idx++;

                    if (idx < minimumWhitespace)
                        minimumWhitespace = idx;
                }
            }

            var sb = new StringBuilder();
            foreach (var line in lines)
            {
                if (string.IsNullOrWhiteSpace(line))
                {
                    sb.Append("\n");
                }
                else
                {
                    // Every non-blank line has at least minimumWhitespace leading characters, so
                    // Substring stays in range.
                    sb.Append(line.Substring(minimumWhitespace) + "\n");
                }
            }

            // Trailing whitespace and leading blank lines are dropped, but the first code line
            // keeps its own relative indent.
            return sb.ToString().TrimEnd().TrimStart('\n');
        }

        /// <summary>
        /// Converts a Description element into a container of text, image and code blocks in
        /// document order. A null element gives null, not an empty container. Images are loaded
        /// right away through loadBinary, and Inline elements pull code from the fragment
        /// dictionary.
        /// </summary>
        private IFormattedText ParseFormattedText(string basePath, XmlElement element, LoadBinary loadBinary, ICodeFragmentDictionary fragments)
        {
            if (element == null)
                return null;

            var container = new FormattedContainer();

            // Enumerating an XmlElement visits its child nodes, so text between elements is
            // handled as well as the elements themselves.
            foreach (var node in element)
            {
                if (node is XmlComment)
                    continue;

                if (node is XmlText xtext)
                {
                    container.Add(new FormattedTextBlock(TrimText(xtext.Value)));
                    continue;
                }

                if (node is XmlElement xelement)
                {
                    if (xelement.Name == "Header")
                    {
                        // Passes the same flags as the Text branch in the same order, so a header
                        // is bold and underlined but not italic.
                        container.Add(new FormattedTextBlock(TrimText(xelement.InnerText), true, false, true));
                        continue;
                    }

                    if (xelement.Name == "LineBreak")
                    {
                        container.Add(new FormattedTextBlock("\n"));
                        continue;
                    }

                    if (xelement.Name == "Text")
                    {
                        container.Add(new FormattedTextBlock(TrimText(xelement.InnerText),
                            xelement.GetBoolAttribute("bold", null, () => false), 
                            xelement.GetBoolAttribute("italic", null, () => false),
                            xelement.GetBoolAttribute("underline", null, () => false)));
                        continue;
                    }

                    if (xelement.Name == "Image")
                    {
                        var path = xelement.GetStringAttribute("file", null,
                            () => throw new FormatException("<Image> element requires a file attribute."));
                        // The file attribute is relative to the unit file's directory and
                        // normalised before loading.
                        path = PathEx.Normalize(basePath + "/" + path);

                        // Sizes are read as doubles and truncated toward zero, so width="120.7"
                        // gives 120. An absent attribute stays null.
                        int? width = xelement.HasAttribute("width") ? (int) xelement.GetDoubleAttribute("width") : (int?) null;
                        int? height = xelement.HasAttribute("height") ? (int) xelement.GetDoubleAttribute("height") : (int?) null;

                        // A failure in loadBinary propagates and aborts parsing of the whole unit.
                        container.Add(new FormattedImage(loadBinary(path), width, height));
                        continue;
                    }

                    if (xelement.Name == "Code")
                    {
                        var language = xelement.GetStringAttribute("language", null,
                            () => throw new FormatException("<Code> element requires a language attribute."));
                        // Indentation inherited from the XML layout is removed so the code block
                        // starts at column zero.
                        var blockText = TrimCode(xelement.InnerText);
                        container.Add(new FormattedCodeBlock(blockText, language));
                        continue;
                    }

                    if (xelement.Name == "Inline")
                    {
                        var language = xelement.GetStringAttribute("language", null,
                            () => throw new FormatException("<Inline> element requires a language attribute."));
                        var nameRef = xelement.GetStringAttribute("fragment", null,
                            () => throw new FormatException("<Inline> element requires a fragment attribute."));
                        // Resolved in the same way as implementation fragments, so one fragment
                        // key can be shared between code and documentation.
                        nameRef = ResolveFragment(basePath, nameRef);
                        if (!fragments.TryGetValue(nameRef, out var blockText))
                        {
                            throw new FormatException("Unable to find fragment '" + nameRef + "' for element <Inline> .");
                        }

                        container.Add(new FormattedCodeBlock(blockText.Code, language));
                        continue;
                    }
                }

                // Reached both for element names that match no branch above and for node kinds
                // other than comments and text. It throws a plain Exception, not FormatException.
                throw new Exception("Unknown element type <" + ((XmlNode) node).Name +  "> in <Description>");
            }

            return container;
        }

        /// <summary>
        /// Only the form "file:name" with a relative file part is rewritten. For example
        /// "common.c:relu" becomes the normalised basePath + "/common.c" followed by ":relu". Null,
        /// strings without a colon, absolute files starting with "/", and strings with more than
        /// one colon come back unchanged.
        /// </summary>
        private static string ResolveFragment(string basePath, string arg)
        {
            if (arg != null && arg.Contains(":"))
            {
                var split = arg.Split(':');
                // Two or more colons give more than two parts, and such a string is returned as
                // written.
                if (split.Length == 2)
                {
                    if (!split[0].StartsWith("/"))
                    {
                        return PathEx.Normalize(basePath + "/" + split[0]) + ":" + split[1];
                    }
                }
            }

            return arg;
        }

        public bool ContainsKey(string key)
        {
            return _units.ContainsKey(key);
        }

        /// <summary>
        /// Unlike the indexer and ResolveUnit, a missing key returns false with value set to null
        /// instead of throwing.
        /// </summary>
        public bool TryGetValue(string key, out Unit value)
        {
            return _units.TryGetValue(key, out value);
        }

        /// <summary>
        /// Enumerates the live dictionary, so adding or removing units during the loop, for example
        /// by pulling more units from ParseUnitFile, throws InvalidOperationException.
        /// </summary>
        public IEnumerator<KeyValuePair<string, Unit>> GetEnumerator()
        {
            return _units.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
