/*
 * Turns command-line options into a model-to-C code generation run. Main calls ParseArgs first,
 * then loads the unit libraries and bounds files, writes the runner, and, only when an .h5 model
 * was given, builds and saves the model outputs. ParseArgs fills the instance fields, the load
 * steps fill lib, qparams and factory, and the save steps read them back, so the call order in
 * Main is required. The WriteConsole flags decide which diagnostics each stage prints. Errors are
 * reported on the console and turned into an exit code.
 */
using System.Collections;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using Brirotra;
using Drarelix.Natrix.Backends.C;
using Drarelix.Natrix.CompilerService;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Middleware;
using Drarelix.Natrix.Middleware.Layers.Activation;
using Drarelix.Natrix.Middleware.Templates;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object.Functions;
using Drarelix.Natrix.Object.Functions.ImplementationConstraints;
using Drarelix.Natrix.Object.Statements;
using Drarelix.Natrix.ResourceManager;
using Drarelix.Natrix.ResourceManager.CodeResources;
using Drarelix.Natrix.Utils;
using Brirotra.Natrix.Project;

namespace Drarelix.Natrix.CommandLine;

public class Program
{
	private string prefix;

	/// <summary>
	/// Key/value pairs from --set, trimmed on both sides. They are collected here but not read
	/// anywhere else in this class.
	/// </summary>
	private Dictionary<string, object> config;

	/// <summary>
	/// Bit set of the diagnostic listings chosen by the -l* and -v switches, tested through
	/// HasOption.
	/// </summary>
	private WriteConsole writeConsole;

	private ICodeResourceManager lib;

	private bool includeEmbeddedPreprocessor;

	private bool includeNeuralLayers;

	private bool collectStats;

	private bool qerrorCheck;

	private bool skipSoftMax;

	private bool hybrid;

	private bool noBuildInUnits;

	private bool timestampAPI;

	private IList<string> includeDirs;

	private IList<string> quantize;

	/// <summary>
	/// Quantization parameters filled by LoadBoundsFiles and passed to factory.Compile. LoadModel
	/// may re-key one entry in hybrid mode, so bounds must be loaded before the model.
	/// </summary>
	private IQParamDict qparams;

	private CommandArguments args;

	private Optimizations optimizations;

	/// <summary>
	/// Number of leading layers to build. The default int.MaxValue builds all of them, and
	/// LoadModel skips the limit when the value is negative.
	/// </summary>
	private int buildOnlyTopNLayers;

	private string? cOutputFile;

	private string? hOutputFile;

	private string? pyBindingsOutputFile;

	/// <summary>
	/// Path of the single positional input file. It stays null when only --list-lib or --out-runner
	/// was given, and then Main skips LoadModel and SaveModelFiles.
	/// </summary>
	private string? h5File;

	private string? runnerOutputFile;

	/// <summary>
	/// Created in LoadModel and used afterwards by SaveModelFiles and PrintInfo, so neither may run
	/// before LoadModel.
	/// </summary>
	private ObjectFileFactory factory;

	private bool writeCDebugComments;

	private string? outputXml;

	private bool HasOption(WriteConsole flag)
	{
		return (writeConsole & flag) == flag;
	}

	private Program()
	{
		// Declares each option as short name, long name, value kind, help text and optional
		// default. The defaults "IMAI_" for --prefix and int.MaxValue for --build-top-layers are
		// why ParseArgs can cast those values without null checks.
		args = new CommandArguments
		{
			"Generates C source from TensorFlow HDF5 models (.h5).",
			{ "-h", "--help", ArgumentType.None, "Display this information." },
			{ "-p", "--prefix", ArgumentType.String, "Use given prefix. Default if IMAI_", "IMAI_" },
			{ "-i", "--include-lib", ArgumentType.List, "Search given directory for unit files.\nArgument may be repeated for multiple directories." },
			{ "-np", "--no-pre", ArgumentType.None, "Don't include Brirotra embedded preprocessor." },
			{ "-nn", "--no-net", ArgumentType.None, "Don't include neural layers." },
			{ "-ns", "--no-softmax", ArgumentType.None, "Replace softmax activations with linear. Use this for classifier models (argmax)." },
			{ null, "--no-mul-opt", ArgumentType.None, "Disable mul/kernel optimizations. Common optimization for BatchNormalization." },
			{ null, "--build-top-layers", ArgumentType.Int32, "Build only the given number of top layers of the network. Preprocessor is always built if not omitted by the --no-pre flag.", int.MaxValue },
			{ "-nb", "--no-built-in", ArgumentType.None, "Omit built in layer types." },
			{ "-s", "--set", ArgumentType.List, "Set key value(s). Usage: -s key1=value1 key2=value2 ..." },
			{ null, "--timestamp-api", ArgumentType.None, "Add timestamp tracking to API if possible." },
			{ "-oc", "--out-c-file", ArgumentType.File, "Write C source file." },
			{ "-oh", "--out-h-file", ArgumentType.File, "Write H header file." },
			{ "-ox", "--out-xml-file", ArgumentType.File, "Write Brirotra attached XML file." },
			{ "-opy", "--out-py-bindings", ArgumentType.File, "Write Python bindings file." },
			{ null, "--out-runner", ArgumentType.File, "Write C runner file. Can be used with --collect-stats and/or --collect-qerror" },
			{ "-q", "--quantize", ArgumentType.List, "Generate quantized model using given list of bounds files (.b)" },
			{ "-cs", "--collect-stats", ArgumentType.None, "Inject statistics collection functions (API_QBOUNDS)\nThis enables runner option --output-bounds. Requires --quantize or --out-runner." },
			{ null, "--collect-qerror", ArgumentType.None, "Inject quantization error trace code. Requires --quantize or --out-runner." },
			{ null, "--hybrid", ArgumentType.None, "Quantize network but not preprocessor layers. Requires --quantize." },
			{ "-v", "--verbose", ArgumentType.None, "Same as -lm -la -le -ly -ls -li" },
			{ "-lm", "--list-memory", ArgumentType.None, "Print memory summary." },
			{ "-la", "--list-api", ArgumentType.None, "Print C-API used and input output shape." },
			{ "-le", "--list-meta", ArgumentType.None, "List Embedded meta information." },
			{ "-ly", "--list-layers", ArgumentType.None, "List layers." },
			{ "-ls", "--list-summary", ArgumentType.None, "List implementations used and constraints summary." },
			{ "-li", "--list-io", ArgumentType.None, "Print file load and save operations." },
			{ "-lf", "--list-functions", ArgumentType.None, "List all function definitions." },
			{ "-lc", "--list-constraints", ArgumentType.None, "List all function definitions with all implementations and constraints." },
			{ "-lq", "--list-qparams", ArgumentType.None, "List all quantization parameters." },
			{ "-ll", "--list-lib", ArgumentType.None, "List loaded layer types." },
			{ "-ld", "--list-debug", ArgumentType.None, "List everything." }
		};
		qparams = new QParamDict();
		config = new Dictionary<string, object>();
	}

	private static int Main()
	{
		Program program = new Program();
		// A non-null result is an exit code chosen during parsing (help shown or invalid input),
		// so the run stops before anything is loaded.
		int? exitCode = program.ParseArgs();
		if (exitCode.HasValue)
		{
			return exitCode.GetValueOrDefault();
		}
		try
		{
			// Libraries come first because SaveRunner and LoadModel both read lib. Bounds come
			// before LoadModel because the hybrid path moves an entry inside qparams.
			program.LoadResourceLibraries();
			program.LoadBoundsFiles();
			// The runner needs no model, which is why a run with only --out-runner and no .h5 file
			// is allowed.
			program.SaveRunner();
			if (program.h5File != null)
			{
				program.LoadModel();
				program.SaveModelFiles();
			}
		}
		catch (DrarelixMissingUnitException ex) when (ex.Call.Function is ExternalFunction)
		{
			Console.WriteLine("[FAILED] No matching implementation found for unit " + ex.Call.Function.Name);
			if (program.writeConsole.HasFlag(WriteConsole.Verbose))
			{
				Console.WriteLine("Implementation candidates:");
				// Lists the constraint results of every C implementation candidate, so the user
				// can see why none matched.
				Console.WriteLine(string.Join('\n', ex.Call.GetConstraintsSummary((FunctionImplementation x) => x.Language == Language.C, (ConstraintResult x) => true)).Trim());
			}
		}
		catch (FileParseException ex)
		{
			Console.WriteLine($"### Error:  in file {ex.File} at line {ex.Line}:");
			Console.WriteLine(ex.LineContent ?? "");
			if (ex.Column >= 1)
			{
				// Places a caret under the failing column. Column is 1-based, so column 5 is
				// prefixed with 4 spaces.
				Console.WriteLine(new string(' ', ex.Column - 1) + "^--- " + ex.Message);
			}
			else
			{
				Console.WriteLine(ex.Message);
			}
			return 1;
		}
		catch (DrarelixException ex)
		{
			Console.WriteLine("### Error:\n" + ex.Message);
			return 1;
		}
		catch (Exception ex)
		{
			Console.WriteLine("### Error:  " + ex.Message);
			return 1;
		}
		return 0;
	}

	private int? ParseArgs()
	{
		// When Parse(true) fails, the run ends with exit code 0 without any further message from
		// this method.
		if (!args.Parse(true))
		{
			return 0;
		}
		// Help is shown when asked for, when more than one input file is given, or when no file is
		// given and neither --list-lib nor --out-runner makes a model-free run meaningful.
		if (args.ContainsKey("--help") || (args.FileList.Count == 0 && !args.ContainsKey("--list-lib") && !args.ContainsKey("--out-runner")) || args.FileList.Count > 1)
		{
			PrintHeader();
			args.PrintHelp();
			return 0;
		}
		includeDirs = (IList<string>)args["--include-lib"] ?? new List<string>();
		noBuildInUnits = args.ContainsKey("--no-built-in");
		if (args.ContainsKey("--verbose"))
		{
			writeConsole |= WriteConsole.Verbose;
		}
		if (args.ContainsKey("--list-memory"))
		{
			writeConsole |= WriteConsole.Memory;
		}
		if (args.ContainsKey("--list-api"))
		{
			writeConsole |= WriteConsole.Api;
		}
		if (args.ContainsKey("--list-meta"))
		{
			writeConsole |= WriteConsole.Meta;
		}
		if (args.ContainsKey("--list-layers"))
		{
			writeConsole |= WriteConsole.Layers;
		}
		if (args.ContainsKey("--list-summary"))
		{
			writeConsole |= WriteConsole.Summary;
		}
		if (args.ContainsKey("--list-io"))
		{
			writeConsole |= WriteConsole.IO;
		}
		if (args.ContainsKey("--list-functions"))
		{
			writeConsole |= WriteConsole.Functions;
		}
		if (args.ContainsKey("--list-constraints"))
		{
			writeConsole |= WriteConsole.Constraints;
		}
		if (args.ContainsKey("--list-qparams"))
		{
			writeConsole |= WriteConsole.QParams;
		}
		if (args.ContainsKey("--list-lib"))
		{
			writeConsole |= WriteConsole.Library;
		}
		if (args.ContainsKey("--list-debug"))
		{
			writeConsole |= WriteConsole.Debug;
		}
		includeEmbeddedPreprocessor = !args.ContainsKey("--no-pre");
		includeNeuralLayers = !args.ContainsKey("--no-net");
		quantize = (IList<string>)args["--quantize"] ?? new List<string>();
		collectStats = args.ContainsKey("--collect-stats");
		qerrorCheck = args.ContainsKey("--collect-qerror");
		hybrid = args.ContainsKey("--hybrid");
		runnerOutputFile = (string)args["--out-runner"];
		outputXml = (string)args["--out-xml-file"];
		if (args["--set"] is IList<string> list)
		{
			foreach (string item in list)
			{
				// Each item must split into exactly two parts with a non-blank key. "a=b=c" gives
				// three parts and "=x" has a blank key, so both are rejected with exit code 1. A
				// repeated key makes Dictionary.Add throw an ArgumentException.
				string[] parts = item.Split('=');
				if (parts.Length != 2 || string.IsNullOrWhiteSpace(parts[0]))
				{
					Console.WriteLine("Invalid syntax. Use --set key1=value1 key2=value2 ...");
					return 1;
				}
				config.Add(parts[0].Trim(), parts[1].Trim());
			}
		}
		// Statistics collection and quantization with bounds files are mutually exclusive, and
		// hybrid mode only makes sense with bounds files. These checks run after all flags are
		// read.
		if (collectStats && quantize.Any())
		{
			Console.WriteLine("--quantize can not be used with --collect-stats");
			return 1;
		}
		if (hybrid && !quantize.Any())
		{
			Console.WriteLine("--hybrid requires --quantize flag");
			return 1;
		}
		// Starts from the suggested optimization set and clears only the OldSqueeze bit when
		// --no-mul-opt is given.
		optimizations = Optimizations.SuggestedOptimizations;
		if (args.ContainsKey("--no-mul-opt"))
		{
			optimizations &= ~Optimizations.OldSqueeze;
		}
		prefix = (string)args["--prefix"];
		// The prefix ends up in generated C identifiers. The default "IMAI_" passes, while
		// "my-prefix" fails because of the hyphen.
		if (!Regex.IsMatch(prefix, "^[a-zA-Z0-9_]+$"))
		{
			Console.WriteLine("Prefix can only contain characters a-z A-Z 0-9 _");
			return 1;
		}
		cOutputFile = (string)args["--out-c-file"];
		hOutputFile = (string)args["--out-h-file"];
		pyBindingsOutputFile = (string)args["--out-py-bindings"];
		// The cast relies on the Int32 option type and its int.MaxValue default.
		buildOnlyTopNLayers = (int)args["--build-top-layers"];
		skipSoftMax = args.ContainsKey("--no-softmax");
		timestampAPI = args.ContainsKey("--timestamp-api");
		if (args.FileList.Count != 0)
		{
			h5File = args.FileList[0];
		}
		return null;
	}

	private void PrintInfo(ObjectFile cObj)
	{
		QPrint qPrint = new QPrint(factory);
		if (HasOption(WriteConsole.Constraints))
		{
			qPrint.PrintConsole(writeConstraints: true, cObj.Calls);
		}
		if (HasOption(WriteConsole.Functions))
		{
			qPrint.PrintConsole(writeConstraints: false, cObj.Calls);
		}
		if (HasOption(WriteConsole.Api))
		{
			IArrayBuffer inputPipe = factory.GetPipe("data", input: true);
			IArrayBuffer outputPipe = factory.GetPipe("data", input: false);
			string apiName;
			// The API kind follows from whether one function both takes input and returns output
			// (function API) or the two are separate (queue API). Timestamp support is detected by
			// a "time_in" parameter on the input function.
			if (cObj.InputFunction == cObj.OutputFunction)
			{
				apiName = "C Function API";
			}
			else
			{
				apiName = "C Queue API";
			}
			apiName = ((!cObj.InputFunction.HasParameter("time_in")) ? (apiName + " without timestamps tracking") : (apiName + " with timestamps tracking"));
			Console.WriteLine(apiName);
			Console.WriteLine($" Input shape          {inputPipe.Shape} {inputPipe.Type.GetShortName()}");
			Console.WriteLine($" Output shape         {outputPipe.Shape} {outputPipe.Type.GetShortName()}");
			Console.WriteLine();
		}
		if (HasOption(WriteConsole.Meta))
		{
			// Only string-valued metadata entries are printed, with the key padded to 20 columns.
			// Nothing at all is printed when there are no entries.
			IReadOnlyDictionary<string, object> objects = cObj.GetMergedMetaData().Objects;
			if (objects.Any())
			{
				foreach (KeyValuePair<string, object> item in objects)
				{
					if (item.Value is string text)
					{
						Console.WriteLine(" " + item.Key.PadRight(20) + " " + text);
					}
				}
				Console.WriteLine();
			}
		}
		if (HasOption(WriteConsole.Layers))
		{
			// Flattens every function's layer descriptions into pairs of description and owning
			// function, so each row can show which function a layer landed in.
			var layers = cObj.Functions.SelectMany((DynamicFunction x) => x.Meta.Layers.Select((MetaLayerDescription y) => new { y, x })).ToArray();
			Console.WriteLine($"{"Layer",-35} {"Shape",-15} {"Type",-10} Function");
			foreach (var layer in layers)
			{
				Console.WriteLine($" {layer.y.Unit.DisplayName,-35} {layer.y.Output.Shape,-15} {layer.y.Output.Type.GetCType(),-10} {layer.x.Name}");
			}
			Console.WriteLine();
		}
		if (HasOption(WriteConsole.Memory))
		{
			Console.WriteLine($"Memory    {"Size",-25} Efficiency");
			// The Stack segment is excluded before the switch, so the switch's default throws only
			// for any other unexpected segment.
			KeyValuePair<MemorySegment, MemorySegmentInfo>[] segments = cObj.MemorySegments.Where((KeyValuePair<MemorySegment, MemorySegmentInfo> x) => x.Key != MemorySegment.Stack).ToArray();
			for (int i = 0; i < segments.Length; i++)
			{
				KeyValuePair<MemorySegment, MemorySegmentInfo> segment = segments[i];
				switch (segment.Key)
				{
				default:
					throw new ArgumentOutOfRangeException();
				case MemorySegment.Buffer:
				{
					// Efficiency uses the P0 format, which prints the ratio as a whole percentage.
					Console.WriteLine($" Buffers   {$"{segment.Value.Size} bytes (RAM)",-25} {segment.Value.Efficiency:P0}");
					break;
				}
				case MemorySegment.Static:
					Console.WriteLine($" State     {$"{segment.Value.Size} bytes (RAM)",-25} {segment.Value.Efficiency:P0}");
					break;
				case MemorySegment.ReadOnly:
					Console.WriteLine($" Readonly  {$"{segment.Value.Size} bytes (Flash)",-25} {segment.Value.Efficiency:P0}");
					break;
				}
			}
			Console.WriteLine();
		}
		// Listing quantization parameters means printing the compile log messages with their
		// severity.
		if (!HasOption(WriteConsole.QParams))
		{
			return;
		}
		foreach (CompileMessage compileMessage in cObj.Log)
		{
			Console.WriteLine($"[{compileMessage.Severity}] {compileMessage.Text}");
		}
	}

	private void SaveRunner()
	{
		if (!string.IsNullOrWhiteSpace(runnerOutputFile))
		{
			// The runner is produced only from the "/Common/Runner/runner.c:code" fragment, with
			// prefix macros applied. It does not depend on the model or on factory.
			COptions cOptions = new COptions
			{
				ExternalPrefix = prefix,
				WriteDebugComments = writeCDebugComments
			};
			MacroDictionary macro = new MacroDictionary();
			macro.SetCMacros(cOptions);
			List<string> list = new List<string>
			{
				"/Common/Runner/runner.c:code"
			};
			macro.GetCodeResource(lib.Fragments, "runner.c", list.ToArray()).Save(runnerOutputFile);
		}
	}

	private void SaveModelFiles()
	{
		COptions cOptions = new COptions
		{
			ExternalPrefix = prefix,
			WriteDebugComments = writeCDebugComments
		};
		// QError injection works on the factory before compilation, whereas QBounds injection
		// below works on the compiled object file. Each also adds its header fragment to cOptions
		// before any header is written.
		if (qerrorCheck)
		{
			cOptions.ExtraHeaderFileFragments.Add(lib.Fragments["/BaseUnits/QError/qerror.h:qerror_header"]);
			QErrorCheckInjector.Inject(factory, lib.UnitLibrary);
		}
		// Compilation applies the chosen optimizations and any loaded quantization parameters.
		// Every later step uses the resulting cObj.
		ObjectFile cObj = factory.Compile(Language.C, optimizations, qparams);
		if (collectStats)
		{
			cOptions.ExtraHeaderFileFragments.Add(lib.Fragments["/BaseUnits/QBounds/qbounds.h:qbounds_header"]);
			QBoundsInjector.Inject(cObj, lib.UnitLibrary);
		}
		PrintInfo(cObj);
		MacroDictionary macroDictionary = new MacroDictionary();
		macroDictionary.SetCMacros(cOptions);
		// Shared macros are set once. Each output below then overrides the project-name macros
		// with its own file name without extension, for example "out/model.c" gives "model".
		macroDictionary.SetDefaultMacros(cObj);
		if (!string.IsNullOrWhiteSpace(cOutputFile))
		{
			if (HasOption(WriteConsole.IO))
			{
				Console.WriteLine("Saving C source " + Path.GetFileName(cOutputFile));
			}
			string cName = Path.GetFileNameWithoutExtension(cOutputFile);
			macroDictionary.SetProjectNameMacros(cName);
			macroDictionary.CreateResource(cName, delegate(TextWriter x)
			{
				cObj.WriteCFile(x, cName, cOptions);
			}).Save(cOutputFile);
		}
		if (!string.IsNullOrWhiteSpace(hOutputFile))
		{
			if (HasOption(WriteConsole.IO))
			{
				Console.WriteLine("Saving C header " + Path.GetFileName(hOutputFile));
			}
			string hName = Path.GetFileNameWithoutExtension(hOutputFile);
			macroDictionary.SetProjectNameMacros(hName);
			macroDictionary.CreateResource(hName, delegate(TextWriter x)
			{
				cObj.WriteHFile(x, hName, cOptions);
			}).Save(hOutputFile);
		}
		if (!string.IsNullOrWhiteSpace(pyBindingsOutputFile))
		{
			if (HasOption(WriteConsole.IO))
			{
				Console.WriteLine("Saving Python bindings " + Path.GetFileName(pyBindingsOutputFile));
			}
			string pyName = Path.GetFileNameWithoutExtension(pyBindingsOutputFile);
			macroDictionary.SetProjectNameMacros(pyName);
			// Picks the Python template with the same rule PrintInfo uses for the API kind:
			// function template when input and output functions are the same, otherwise the queue
			// template with or without timestamps depending on a "time_in" parameter.
			string fragmentKey = ((cObj.InputFunction == cObj.OutputFunction) ? "/Common/PyBindings/python_function.py:function" : (cObj.InputFunction.HasParameter("time_in") ? "/Common/PyBindings/python_queue.py:queue" : "/Common/PyBindings/python_queue_notime.py:queue_notime"));
			macroDictionary.GetCodeResource(lib.Fragments, pyName + ".py", fragmentKey).Save(pyBindingsOutputFile);
		}
	}

	private void LoadModel()
	{
		factory = new ObjectFileFactory(lib, timestampAPI);
		if (HasOption(WriteConsole.IO))
		{
			Console.WriteLine("Loading model " + h5File + "\n");
		}
		using TensorFlowFile tensorFlowFile = TensorFlowFile.OpenH5File(h5File);
		// The XML is written only when the model carries an ImModelConfig document and -ox was
		// given. The file is UTF-8 without a byte-order mark and indented.
		if (tensorFlowFile.ImModelConfig != null && !string.IsNullOrWhiteSpace(outputXml))
		{
			Console.WriteLine("Saving " + outputXml);
			using XmlTextWriter xmlTextWriter = new XmlTextWriter(outputXml, new UTF8Encoding(encoderShouldEmitUTF8Identifier: false));
			xmlTextWriter.Formatting = Formatting.Indented;
			tensorFlowFile.ImModelConfig.WriteContentTo(xmlTextWriter);
		}
		bool preprocessorBuilt = false;
		// The embedded preprocessor is built from the MiveLia/Model element of the model's XML. It
		// also copies the file's metadata into the output scope's meta objects, and CallTagTool
		// marks the preprocessor with NoQuantization so quantization leaves it out.
		if (includeEmbeddedPreprocessor && tensorFlowFile.ImModelConfig != null)
		{
			NetworkModel networkModel = new NetworkModel(null);
			networkModel.ParseProjectXml((XmlElement)tensorFlowFile.ImModelConfig.SelectSingleNode("MiveLia/Model"));
			factory.ModelId = networkModel.Id;
			networkModel.CustomPreprocessor.Build(factory);
			preprocessorBuilt = true;
			foreach (KeyValuePair<string, object> metaDatum in tensorFlowFile.MetaData)
			{
				factory.OutputScope.Meta.Objects.Add(metaDatum.Key, metaDatum.Value);
			}
			CallTagTool.SetTag(factory, FunctionCallAttributes.NoQuantization);
		}
		// Without a preprocessor, a pipe named "data" is created from the model's input shape and
		// type, so the first layer and the hybrid step below have a "data" variable to read.
		if (!preprocessorBuilt)
		{
			factory.CreatePipe(tensorFlowFile.InputShape, tensorFlowFile.InputType, "data");
		}
		if (!includeNeuralLayers)
		{
			return;
		}
		if (hybrid)
		{
			// Hybrid mode re-keys the bounds of the current "data" buffer to the id that the next
			// call will receive. The Quantize call inserted next then carries those bounds, and
			// the layers that follow work on quantized data.
			IArrayBuffer dataBuffer = (IArrayBuffer)factory.OutputScope.Variables["data"];
			int quantizeId = factory.IdFactory.PeekId();
			qparams.Move(dataBuffer.Id, quantizeId);
			factory.OutputScope.CallFunctionUnit(addMeta: false, "Core.Base.Quantize");
		}
		else
		{
			// Draws one id from the counter, in place of the id that the hybrid branch peeks and
			// hands to its Quantize call.
			factory.IdFactory.NextId();
		}
		TensorFlowLayer[] tensorFlowLayers = tensorFlowFile.ParseLayers(factory.Resources.UnitLibrary);
		for (int i = 0; i < tensorFlowLayers.Length; i++)
		{
			// With the default int.MaxValue every layer is built. A value of 3 stops the loop
			// after layers 0, 1 and 2.
			if (buildOnlyTopNLayers >= 0 && i >= buildOnlyTopNLayers)
			{
				break;
			}
			TensorFlowLayer tensorFlowLayer = tensorFlowLayers[i];
			DynamicFunction outputScope = factory.OutputScope;
			IArrayBuffer arrayBuffer = outputScope.CallFunction(tensorFlowLayer.Unit.Function, tensorFlowLayer.Unit.Parameters, tensorFlowLayer.Unit.Contracts, tensorFlowLayer.Arguments);
			outputScope.Meta.AddLayer(tensorFlowLayer.Unit, arrayBuffer, tensorFlowLayer.Arguments);
			// The check runs after the layer has already been added. Any layer unit without a
			// "SupportsQuantization" tag aborts the build when bounds files were given.
			if (!tensorFlowLayer.Unit.Tags.ContainsKey("SupportsQuantization") && quantize.Any())
			{
				throw new DrarelixException("Quantization for layer " + tensorFlowLayer.Unit.DisplayName + " is not implemented. You can add unit implementations with --include-lib option.");
			}
		}
		bool softmaxReplaced = false;
		// Only the very last statement is examined. If it is a call whose "activation" argument is
		// the string constant "softmax", that argument is changed to "linear".
		if (factory.OutputScope.Body.Last() is FunctionCall functionCall)
		{
			CallArgument argument = functionCall.GetArgument("activation");
			if (argument != null && argument.Value is StringConstant { StringValue: "softmax" })
			{
				argument.Value = new StringConstant("linear");
				softmaxReplaced = true;
			}
		}
		// Dequantize is appended after the last layer, so in hybrid mode the output leaves the
		// quantized domain before any softmax is added.
		if (hybrid)
		{
			factory.OutputScope.CallFunctionUnit(addMeta: false, "Core.Base.Dequantize");
		}
		// Unless --no-softmax is set, the stripped softmax is re-added as its own activation call
		// marked NoQuantization. It therefore runs in full precision, after Dequantize in hybrid
		// mode.
		if (!skipSoftMax && softmaxReplaced)
		{
			CSharpBinding.Activation(factory.OutputScope, "softmax", null, false);
			if (factory.OutputScope.Body.Last() is FunctionCall softmaxCall)
			{
				softmaxCall.CallAttributes |= FunctionCallAttributes.NoQuantization;
			}
		}
	}

	private void LoadBoundsFiles()
	{
		foreach (string item in quantize)
		{
			if (HasOption(WriteConsole.IO))
			{
				Console.WriteLine("Loading quantization bounds from " + item);
			}
			// Each bounds file is merged into the same qparams in the order given on the command
			// line.
			qparams.LoadQFile(item, 16);
		}
	}

	private void LoadResourceLibraries()
	{
		// Built-in units are loaded unless -nb was given. Because allowUnitReplace is true, a unit
		// in a later include directory can replace a built-in or an earlier loaded unit with the
		// same identity.
		lib = new Middleware.ResourceManager(!noBuildInUnits);
		foreach (string includeDir in includeDirs)
		{
			if (HasOption(WriteConsole.IO))
			{
				Console.WriteLine("Scanning directory for imunit files " + includeDir);
			}
			LibraryUnit[] loadedUnits = lib.LoadDirectory(includeDir, allowUnitReplace: true);
			// Per-unit load messages appear only with --list-io or --list-lib, but the directory
			// is loaded either way.
			if (!HasOption(WriteConsole.IO) && !HasOption(WriteConsole.Library))
			{
				continue;
			}
			foreach (LibraryUnit libraryUnit in loadedUnits)
			{
				Console.WriteLine("Loaded additional unit '" + libraryUnit.DisplayName + "' from " + libraryUnit.SourcePath);
			}
		}
		if (!HasOption(WriteConsole.Library))
		{
			return;
		}
		Console.WriteLine("Available Layers");
		// Lists only units that have a DisplayPath, sorted by path, then TensorFlow JSON name,
		// then display name. The path is printed without leading or trailing slashes.
		LibraryUnit[] listedUnits = (from x in lib.UnitLibrary.Values.OfType<LibraryUnit>()
			where x.DisplayPath != null
			orderby x.DisplayPath, x.JsonName, x.DisplayName
			select x).ToArray();
		foreach (LibraryUnit listedUnit in listedUnits)
		{
			string displayPath = listedUnit.DisplayPath.Trim('/');
			string tensorFlowName = (string.IsNullOrWhiteSpace(listedUnit.JsonName) ? string.Empty : ("(TensorFlow: " + listedUnit.JsonName + ")"));
			Console.WriteLine($"  ({displayPath}) {listedUnit.DisplayName} {tensorFlowName}");
		}
		Console.WriteLine();
	}

	private static void PrintHeader()
	{
		Assembly executingAssembly = Assembly.GetExecutingAssembly();
		FileVersionInfo versionInfo = FileVersionInfo.GetVersionInfo(executingAssembly.Location);
		Console.WriteLine($"{versionInfo.ProductName} {executingAssembly.GetName().Version} {versionInfo.SpecialBuild}\n{versionInfo.LegalCopyright}");
		Console.WriteLine("");
	}
}
