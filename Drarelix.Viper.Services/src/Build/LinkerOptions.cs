using System.Collections.Immutable;
using System.Collections.ObjectModel;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Services.Build;

/// <summary>
/// Options for one link run. EnableEnqueueDequeueApi defaults to true, so GenerateMainFunction can
/// only be set once that flag is also turned off; otherwise linking throws when the main function
/// is generated.
/// </summary>
public record LinkerOptions {
    /// <summary>
    /// Called on each node before linking.
    /// </summary>
    public Predicate<Node> NodeFilter { get; init; } = (node => node.Info.IsEnabled);

    /// <summary>
    /// Whether to generate an additional API for dynamic registration and de-registration of nodes.
    /// </summary>
    public bool EnableEnqueueDequeueApi { get; init; } = true;

    /// <summary>
    /// Whether to generate a default main function, with init, input, output and close function and loop.
    /// It is not possible to have EnableEnqueueDequeueApi and GenerateMainFunction set to true at the same time.
    /// An exception is thrown if both fields are true.
    /// </summary>
    public bool GenerateMainFunction { get; init; } = false;

    /// <summary>
    /// Whether to generate soft reset function.
    /// </summary>
    public bool GenerateSoftResetFunction { get; init; } = false;

    /// <summary>
    /// Whether to store and send board and track timestamps.
    /// </summary>
    public bool EnableTimestampTracking { get; init; } = false;

    /// <summary>
    /// Whether to prune the graph.
    /// </summary>
    public bool PruneGraph { get; init; } = false;

    /// <summary>
    /// Whether to treat the root unit as a pre-link state.
    /// </summary>
    public bool PreLink { get; init; } = false;

    /// <summary>
    /// The options indicating intent and settings for inter-process communication (IPC). 
    /// </summary>
    public IpcConfig? IpcConfig { get; init; }

    /// <summary>
    /// Specifies the target platform the code is generated for.
    /// </summary>
    public CodeGenerationTargetPlatform? TargetPlatform { get; init; }

    /// <summary>
    /// Arguments affecting the expression parse and thus code generation when compiling.
    /// </summary>
    public IReadOnlyDictionary<string, object> Globals { get; init; } = null!;

    /// <summary>
    /// A list of legacy arguments to be ignored during linking.
    /// </summary>
    public IImmutableSet<string> IgnoreLegacyArguments { get; } = ImmutableHashSet.ToImmutableHashSet(
        Unit.IgnoreLegacyArguments.Select(p => p.Name)
    );

    /// <summary>
    /// A dictionary of replacement functions that are used to replace nodes by type.
    /// </summary>
    public IReadOnlyDictionary<string, Func<Node, Node>> NodeReplacementMap { get; init; } =
        new ReadOnlyDictionary<string, Func<Node, Node>>(new Dictionary<string, Func<Node, Node>>());

    /// <summary>
    /// The seed to set for random numbers.
    /// Ensures predictable and testable pseudorandom sequences where used.
    /// </summary>
    public int? Seed { get; set; }
}
