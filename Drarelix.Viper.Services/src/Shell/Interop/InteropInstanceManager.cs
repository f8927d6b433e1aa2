/*
 * Loads and runs the interop class named by each unit. For each unit that has an interop entry,
 * the assembly is loaded by name, the class is created through its parameterless constructor, and
 * it is initialized with a Context. That Context holds the unit's parameter values plus one IPC
 * stream per endpoint, stored under the endpoint's parameter name. The _instances list keeps each
 * instance with its streams, in unit order, and every later call walks it. Callers go through
 * InitializeAsync, then StartAsync, then StopAsync, and finally DisposeAsync.
 */
using Brirotra;
using Drarelix.Viper.Api;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using Drarelix.Viper.Infrastructure.FileSystem;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Interop;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

namespace Drarelix.Viper.Services.Shell.Interop;

/// <summary>
/// Creates the interop instance of each unit that names one, hands it the unit's arguments and
/// its IPC streams, and starts, stops and disposes the instances together.
/// </summary>
public sealed class InteropInstanceManager : IAsyncDisposable
{
    private readonly IReadOnlyList<UnitInterop> _unitInterops;
    private readonly string _tempFolderPath;
    private readonly object? _timeline;
    /// <summary>
    /// Filled only by InitializeAsync, so StartAsync, StopAsync and DisposeAsync do nothing on
    /// instances that were never initialized.
    /// </summary>
    private readonly List<(IInterop Instance, IReadOnlyList<IpcStream> Streams)> _instances = new();

    /// <param name="timeline">The timeline view model the interops may show data on, or null.</param>
    public InteropInstanceManager(IEnumerable<UnitInterop> unitInterops, string tempFolderPath, object? timeline)
    {
        _unitInterops = unitInterops.ToList();
        _tempFolderPath = tempFolderPath;
        _timeline = timeline;
    }

    public async Task InitializeAsync()
    {
        foreach (var unitInterop in _unitInterops)
        {
            // Units without an interop entry are skipped, so this list may hold fewer entries than
            // _unitInterops.
            if (unitInterop.Unit.Interop is not { } interop)
                continue;
            // Both the load and GetType with throwOnError true throw when the assembly or class is
            // absent. That ends the loop, and instances already added stay in the list.
            var type = Assembly.Load(new AssemblyName(interop.DotNetAssembly)).GetType(interop.DotNetClass, true)!;
            // The class needs a public parameterless constructor and must implement IInterop, or
            // the cast throws.
            var instance = (IInterop)Activator.CreateInstance(type)!;
            // A copy, so the streams added below leave the unit's own parameter dictionary
            // untouched.
            var args = new Dictionary<string, object>(unitInterop.UnitParameterValues);
            var streams = new List<IpcStream>();
            foreach (var endpoint in unitInterop.IpcEndpointConfigs)
            {
                // A network config gives each endpoint its own port: firstPort 5000 and
                // EndpointIndex 2 give port 5002. Otherwise a named pipe is used, named by the
                // endpoint key, with its direction taken from IsWritable.
                IpcStream stream = endpoint.IpcConfig is IpcConfig.Network(var host, var firstPort)
                    ? new TcpStream(host, firstPort + endpoint.EndpointIndex)
                    : new NamedPipeStream(endpoint.Key.ToString(), endpoint.IsWritable);
                streams.Add(stream);
                // An endpoint's parameter name replaces any unit parameter value of the same name.
                args[endpoint.ParameterName] = stream;
            }
            await instance.InitializeAsync(new Context(args, unitInterop, _timeline, _tempFolderPath));
            _instances.Add((instance, streams));
        }
    }

    /// <summary>Connects the streams to the running server, then starts each instance.</summary>
    public async Task StartAsync(CancellationToken cancellationToken)
    {
        foreach (var (instance, streams) in _instances)
        {
            foreach (var stream in streams)
            {
                // Connect is synchronous, so it runs on the thread pool. Every stream of an
                // instance is connected before that instance starts, and instances start one after
                // the other.
                await Task.Run(() => stream.Connect(cancellationToken), cancellationToken);
            }
            await instance.StartAsync(cancellationToken);
        }
    }

    public async Task StopAsync()
    {
        foreach (var (instance, _) in _instances)
        {
            // Only writing is stopped here; streams stay open until DisposeAsync.
            await instance.StopWriteAsync();
        }
    }

    public async ValueTask DisposeAsync()
    {
        foreach (var (instance, streams) in _instances)
        {
            // The instance is disposed before the streams it used. Clearing the list makes a
            // second call do nothing.
            await instance.DisposeAsync();
            foreach (var stream in streams)
            {
                await stream.DisposeAsync();
            }
        }
        _instances.Clear();
    }

    private sealed class Context : IInteropContext
    {
        private readonly UnitInterop _unitInterop;

        public Context(IReadOnlyDictionary<string, object> rawArgs, UnitInterop unitInterop, object? timeline, string tempFolderPath)
        {
            RawArgs = rawArgs;
            _unitInterop = unitInterop;
            Timeline = timeline;
            // Every context of this manager points at the same sample.bin in the temp folder.
            TempSampleFile = new DiskFileSystem().AccessFile(new FileSystemPath(Path.Combine(tempFolderPath, "sample.bin")));
        }

        public IReadOnlyDictionary<string, object> RawArgs { get; }
        public Node Node => _unitInterop.Node;
        public Unit Unit => _unitInterop.Unit;
        public dynamic Timeline { get; }
        public IReadOnlyFileAccessor TempSampleFile { get; }

        /// <summary>
        /// Throws both when the name is absent and when the stored value is not a T.
        /// </summary>
        public T GetParameterValue<T>(ParameterId parameterId) =>
            TryGetParameterValue<T>(parameterId, out var value) ? value : throw new KeyNotFoundException($"Parameter {parameterId.Name} has no value.");

        public bool TryGetParameterValue<T>(ParameterId parameterId, [MaybeNullWhen(false)] out T value)
        {
            // Matching is by parameter name and by an is-T test, with no conversion: a stored int
            // is not read back as a double.
            if (RawArgs.TryGetValue(parameterId.Name, out var raw) && raw is T typed)
            {
                value = typed;
                return true;
            }
            value = default;
            return false;
        }
    }
}
