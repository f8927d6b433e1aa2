/*
 * Bundles a process factory taking two strings and three event handlers; every default is a no-op
 * or a new unstarted Process.
 */
using System;
using System.Diagnostics;

namespace Drarelix.Viper.Services.MlCoretools;
public record MlCoretoolsProcessOptions
{
    public Func<string, string, Process> StartProcess { get; set; } = (_, _) => new Process();
    public EventHandler OnProcessExited { get; set; } = (_, _) => { };
    public DataReceivedEventHandler OnOutputDataReceived { get; set; } = (_, _) => { };
    public DataReceivedEventHandler OnOutputErrorReceived { get; set; } = (_, _) => { };
}
