/*
 * Collects the functions and linking state produced when a compound unit is linked, and passes the
 * function list to the compiler. DoLink creates the graph and builds the root LinkedUnit
 * recursively. It then post-processes what the graph holds: it may switch the main loop to Any,
 * attaches track-name conflict errors to the owning units, optionally generates main, and appends
 * the scope's input and output functions. The constructor puts init, the optional soft_reset and
 * finalize first in the function list, so they come first in what is compiled. ThrowIfError reads
 * Root, which is set only by DoLink.
 */
using System.Text;
using Drarelix.Viper.Api;
using Drarelix.Viper.CompilerService;
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Parser;
using Drarelix.Viper.Services.Api.StreamingProtocol;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.Services.Build;

public class LinkedGraph {
    /// <summary>
    /// Created only when LinkerOptions.Seed has a value, so that NewIpcGuid returns the same GUID
    /// sequence on every run with that seed.
    /// </summary>
    private readonly Random? _socketRandomGuid;
    public const string InitFunctionName = "init";
    public const string SoftResetFunctionName = "soft_reset";
    public const string CloseFunctionName = "finalize";

    /// <summary>
    /// Order matters because Compile passes this list as is: init, soft_reset if enabled, finalize,
    /// then main if generated, then input and output.
    /// </summary>
    private readonly List<StatementListFunction> _functions;

    internal StatementListFunction Init { get; }
    /// <summary>
    /// Assigned only when GenerateSoftResetFunction is set; otherwise it is never assigned.
    /// </summary>
    internal StatementListFunction SoftReset { get; }
    internal StatementListFunction Destructor { get; }

    public IUnitResolver UnitResolver { get; }
    public IBoardService BoardService { get; }
    public LinkedUnit Root { get; private set; } = null!;

    public Dictionary<Unit.Compound, List<LinkedUnit>> Linked { get; }
    public Dictionary<string, IExpressionParser> Parsers { get; }
    public List<UnitInterop> Interops { get; }
    public List<CIncludeFragment> AdditionalIncludes { get; }
    public HashSet<string> Labels { get; set; }
    public LinkedScope Scope { get; }
    public LinkerOptions Options { get; }

    public int EndpointCount { get; set; }

    public bool HasConnectedTrackNodes { get; set; }

    public bool HasRecordingNodes { get; set; }

    public bool HasDeprecatedProtocolCaptureNode { get; set; }

    public bool HasMixingOfTimeDomains { get; set; }

    public Dictionary<Node, string> UserNameDictionary { get; } = new();

    public HashSet<Node> TrackNameConflicts { get; } = new();

    public Dictionary<FunctionCall, NodeReference> CallToNodeMap { get; }

    public IEnumerable<StatementListFunction> Functions => _functions;

    public WhileStatement? MainConsumeLoop { get; private set; }

    /// <summary>
    /// The main loop's conditional of each source with a status, by the loop of its steps.
    /// </summary>
    internal Dictionary<LoopStatement, FunctionCall> StepConditionals { get; } = new();

    public LinkedGraph(IUnitResolver unitResolver, IBoardService boardService, LinkerOptions options) {
        UnitResolver = unitResolver;
        Options = options;
        BoardService = boardService;
        CallToNodeMap = new();
        Parsers = new();
        _functions = new List<StatementListFunction>();
        EndpointCount = 0;
        HasConnectedTrackNodes = false;

        Init = new StatementListFunction(InitFunctionName) {
            Description = "Initializes buffers to initial state."
        };
        Init.Attributes |= FunctionAttributes.Public | FunctionAttributes.Init;

        _functions.Add(Init);

        if (options.GenerateSoftResetFunction) {
            SoftReset = new StatementListFunction(SoftResetFunctionName) {
                Description = "Resets windows to initial state."
            };

            _functions.Add(SoftReset);
        }

        Destructor = new StatementListFunction(CloseFunctionName) {
            Description = "Closes and flushes streams, free any heap allocated memory."
        };
        Destructor.Attributes |= FunctionAttributes.Public | FunctionAttributes.None;
        _functions.Add(Destructor);

        Interops = new List<UnitInterop>();
        Scope = new LinkedScope();
        Linked = new Dictionary<Unit.Compound, List<LinkedUnit>>();
        Labels = new HashSet<string>();
        AdditionalIncludes = new List<CIncludeFragment>();
        if (options.Seed is int seed) {
            _socketRandomGuid = new Random(seed);
        }
    }

    /// <summary>
    /// With a seed, 16 bytes from the seeded Random become the GUID, so two links with the same
    /// seed and call order get identical GUIDs; without one, Guid.NewGuid is used.
    /// </summary>
    public Guid NewIpcGuid() {
        if (_socketRandomGuid is not null) {
            byte[] bytes = new byte[16];
            _socketRandomGuid.NextBytes(bytes);
            return new(bytes);
        }

        return Guid.NewGuid();
    }


    /// <summary>
    /// On the first call, everything already in the scope function moves into a new while loop,
    /// which becomes the scope function's only statement. Scope.Function is then redirected to the
    /// loop, so statements added later land inside it. Later calls only append the condition.
    /// </summary>
    public void AddConditional(FunctionCall condition) {
        if (MainConsumeLoop == null) {
            MainConsumeLoop = new WhileStatement();
            foreach (var statement in Scope.Function.Body) {
                MainConsumeLoop.Body.Add(statement);
            }

            Scope.Function.Body.Clear();  
            Scope.Function.Body.Add(MainConsumeLoop);
            Scope.Function = MainConsumeLoop;
        }
        MainConsumeLoop.Conditionals.Add(condition);
    }

    /// <summary>
    /// A check put at the start of a source's steps counts in the source's conditional too: the
    /// conditional becomes a call of a function that returns the error of each such check, else
    /// the status. So a source whose queue is full while its partners have ended ends the run.
    /// </summary>
    public void AddStepCheck(LoopStatement step, FunctionCall check) {
        // Steps without a registered conditional get no check.
        if (!StepConditionals.TryGetValue(step, out var condition)) {
            return;
        }
        // On the first check for a step, the conditional is wrapped in a try_step_scope function
        // that returns the conditional's result. The wrapping call replaces it both in
        // StepConditionals and at the same index in the main loop, which must already hold it.
        // Later checks reuse that wrapper.
        if (condition.Function is not StatementListFunction function) {
            function = new StatementListFunction("try_step_scope");
            condition.ReturnBehaviour = CallReturnBehaviour.AlwaysReturn;
            function.Body.Add(condition);
            StepConditionals[step] = new FunctionCall(function, condition.ParserContext);
            MainConsumeLoop!.Conditionals[MainConsumeLoop.Conditionals.IndexOf(condition)] = StepConditionals[step];
        }

        // A copy of the check that returns its error, where the step's own check breaks.
        var copy = new FunctionCall(check.Function, check.ParserContext) { ReturnBehaviour = CallReturnBehaviour.ReturnError };
        // Arguments are rebound by name and value, so the copy calls the same function with the
        // same inputs.
        foreach (var argument in check.Arguments) {
            copy.BindArgument(argument.Name, argument.Value);
        }
        // Inserting at the front runs the newest check first; checks A then B give a body of B, A,
        // original conditional.
        function.Body.Insert(0, copy);
    }

    /// <summary>
    /// Units are grouped by their compound, so one compound linked several times has a list with
    /// one entry per link.
    /// </summary>
    public void AddLinked(LinkedUnit linked) {
        if (!Linked.TryGetValue(linked.Unit, out List<LinkedUnit>? list)) {
            list = new List<LinkedUnit>();
            Linked.Add(linked.Unit, list);
        }
        list.Add(linked);
    }

    private void GenerateMainFunction() {
        // EnableEnqueueDequeueApi defaults to true, so callers must clear it to get a main
        // function.
        if (Options.EnableEnqueueDequeueApi) {
            throw new NotImplementedException("Both EnableEnqueueDequeueApi and GenerateMainFunction can't be true. This case is not implemented yet.");
        }

        var main = new StatementListFunction("main");
        main.Attributes |= FunctionAttributes.Public;
        _functions.Add(main);

        var parser = new ImunitExpressionParser();

        // Main calls init, input and finalize explicitly, so they are no longer exported and only
        // main is.
        Init.Attributes &= ~FunctionAttributes.Public;
        Scope.Input.Attributes &= ~FunctionAttributes.Public;
        Destructor.Attributes &= ~FunctionAttributes.Public;

        main.CallFunction(UnitResolver, Init, parser);
        // The input call is marked ReturnError just below; init runs before it and finalize after.
        main.CallFunction(UnitResolver, Scope.Input, parser);
        ((FunctionCall)main.Body.Last()).ReturnBehaviour = CallReturnBehaviour.ReturnError;
        main.CallFunction(UnitResolver, Destructor, parser);
    }


    /// <summary>
    /// Steps run in a fixed order: build, index, loop operator, conflict errors, main, Root, then
    /// input and output. Main is added before input and output, so it precedes them in the function
    /// list.
    /// </summary>
    public static LinkedGraph DoLink(IUnitResolver unitResolver, IBoardService boardService, Unit.Compound mainUnit, LinkerOptions options) {
        var linkedGraph = new LinkedGraph(unitResolver, boardService, options);
        var root = LinkedUnit.CreateRootNode(linkedGraph, mainUnit);
        root.BuildRecursive();

        var allLinkedNodes = linkedGraph.Linked.Values.SelectMany(l => l).Append(root);
        // Groups by unit id, so every linked instance of the same unit, the root included, ends up
        // in one list.
        var allLinkedNodesByNodeId = allLinkedNodes.GroupBy(l => l.Unit.Id)
            .ToDictionary(g => g.Key, g => g.ToList());

        // Only when time domains are mixed, there are no recording nodes, and a main loop exists
        // does the loop's operator become Any.
        if (linkedGraph is { HasMixingOfTimeDomains: true, HasRecordingNodes: false, MainConsumeLoop: not null }) {
            linkedGraph.MainConsumeLoop.ConditionalsOperator = WhileOperator.Any;
        }

        foreach (var node in linkedGraph.TrackNameConflicts) {
            // A conflicting node whose owner id matches no linked unit gets no error. TryAdd keeps
            // a unit's existing error for that node.
            foreach (LinkedUnit n in allLinkedNodesByNodeId.GetValueOrDefault(node.Info.OwnerUnitId, new())) {
                n.Errors.TryAdd(node, new DrarelixException("Track nodes cannot have the same user names"));
            }
        }

        if (options.GenerateMainFunction) {
            linkedGraph.GenerateMainFunction();
        }

        linkedGraph.Root = root;
        // AddFunction skips functions already in the list, so input and output are not added
        // twice.
        linkedGraph.AddFunction(linkedGraph.Scope.Input);
        linkedGraph.AddFunction(linkedGraph.Scope.Output);

        return linkedGraph;
    }

    private void AddFunction(StatementListFunction function) {
        if (!_functions.Contains(function)) {
            _functions.Add(function);
        }
    }

    public ObjectFile Compile(Language language, Optimizations optimizations = Optimizations.Default) {
        var compiler = new Compiler();
        // A new GUID is made for each compile, independent of the seed.
        return compiler.Compile(Guid.NewGuid(), language, _functions, AdditionalIncludes, optimizations);
    }

    public void ThrowIfError() {
        StringBuilder errorBuilder = new StringBuilder();

        foreach (var (node, err) in Root.Errors) {
            errorBuilder.AppendLine($"Linker error in node {node.Type} {node.Info.UserName} {node.Id.Id}:");
            errorBuilder.Append($"{err.Message}");
        }

        // Throws only when the root carries at least one error; all messages go into one
        // exception.
        if (errorBuilder.Length > 0) {
            throw new DrarelixException(errorBuilder.ToString());
        }
    }

}
