/*
 * Groups lists of handlers for a process's exit, standard output and standard error events, typed
 * to match the matching System.Diagnostics.Process events.
 */
using System.Collections.Immutable;
using System.Diagnostics;

namespace Drarelix.Viper.Services.Api;

public record MetaWareProcessEventHandlers(IImmutableList<EventHandler> Exited, IImmutableList<DataReceivedEventHandler> OutputDataReceived, IImmutableList<DataReceivedEventHandler> ErrorDataReceived);
