/*
 * Each method leaves state unchanged and appends a RaiseEvent command carrying either an
 * error-dialog request with its message or an output-window message flagged as error or not.
 */
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;

namespace Drarelix.Viper.Core.Actions;

public static class EventActions
{
    internal static ActionContext<State, Command> ShowErrorDialog(
        this ActionContext<State, Command> context,
        string errorMessage)
    {
        return context.WithCommand(new Command.RaiseEvent(
            new Event.ShowErrorDialogRequested(errorMessage)));
    }

    public static ActionContext<State, Command> WriteToOutputWindow(
        this ActionContext<State, Command> context,
        string message, bool isError)
    {
        return context.WithCommand(new Command.RaiseEvent(
            new Event.WriteToOutputWindowRequested(message, isError)));
    }
}
