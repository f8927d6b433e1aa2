/*
 * Declares plain data records: a closed set of unit tags, a reference to a UI update method by
 * assembly, class and method name, user settings with defaults for a remote execution dialog, and
 * labelled value options with a content comparison.
 */
using System;
using System.Collections.Immutable;
using System.Linq;

namespace Drarelix.Viper.Model;

public abstract record UnitTag
{
    /// <summary>
    /// The private constructor means only the records nested here can derive from UnitTag, so this
    /// list is the complete set of tags.
    /// </summary>
    private UnitTag()
    {
    }

    public sealed record ExcludeFromApiCodeGen() : UnitTag;

    public sealed record HideInLibrary() : UnitTag;

    public sealed record ContextPushData() : UnitTag;

    public sealed record Experimental() : UnitTag;

    public sealed record DebugBuild() : UnitTag;

    public sealed record RecordingDevice() : UnitTag;

    public sealed record Track() : UnitTag;

    public sealed record DatasetGen() : UnitTag;
}

/// <summary>
/// Tag contains used assembly name, class name and method for UI handling.
/// </summary>
public record UpdateUiHandler(string AssemblyName ,string ClassName, string MethodName);

public record UserSettings(
    bool ShowDefaultConnectors,
    string ExecuteRemoteDialogHost,
    int ExecuteRemoteDialogPort,
    string ExecuteRemoteDialogUser,
    string ExecuteRemoteDialogLocation,
    string ExecuteRemoteDialogCommand,
    bool ExecuteRemoteDialogDeployServer,
    GraphUxExecutionProfile GraphUxExecutionProfile)
{
    public static readonly UserSettings Default = new(
        ShowDefaultConnectors: true,
        // Points at this machine; the board address is set in the execute remote dialog.
        ExecuteRemoteDialogHost: "127.0.0.1",
        ExecuteRemoteDialogPort: 10234,
        ExecuteRemoteDialogUser: "pi",
        ExecuteRemoteDialogLocation: "~/MiveLiaServer",
        ExecuteRemoteDialogCommand: "scp server.zip {User}@{Host}:{Location}/server.zip &&\r\n" +
            "ssh -t -t {User}@{Host} \\\"cd {Location} && unzip -o server.zip && make run\\\"",
        ExecuteRemoteDialogDeployServer: true,
        GraphUxExecutionProfile: Drarelix.Viper.Model.GraphUxExecutionProfile.Performance
    );
}

public readonly record struct ValueOption<T>(string DisplayName, T Value);

public record ValueOptions<T>(IImmutableList<ValueOption<T>> Options)
{
    /// <summary>
    /// Two nulls are equivalent, and one null is not. Otherwise the options are compared in order,
    /// so the same options in a different order are not equivalent.
    /// </summary>
    public static bool AreEquivalent(ValueOptions<T> a, ValueOptions<T> b)
    {
        if (a == null || b == null)
            return a == b;

        return a.Options.SequenceEqual(b.Options);
    }
}
