using System.Diagnostics.CodeAnalysis;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Api
{
    /// <summary>
    /// What an interop is given when it starts: the raw arguments of its call, the node and the
    /// unit it runs for, the timeline it may show its data on and the temporary sample file.
    /// </summary>
    public interface IInteropContext
    {
        IReadOnlyDictionary<string, object> RawArgs { get; }

        Node Node { get; }

        Unit Unit { get; }

        /// <summary>
        /// The timeline view model of the studio (ITimelineViewModel of the timeline module), or
        /// null without an active timeline. It is dynamic because that module is a WPF part that
        /// this library cannot reference.
        /// </summary>
        dynamic Timeline { get; }

        IReadOnlyFileAccessor TempSampleFile { get; }

        /// <summary>
        /// Throws when the parameter has no value.
        /// </summary>
        T GetParameterValue<T>(ParameterId parameterId);

        bool TryGetParameterValue<T>(ParameterId parameterId, [MaybeNullWhen(false)] out T value);
    }
}
