/*
 * Drives the remote-execution dialog, whose state lives in State.ExecuteRemoteDialogState and is
 * null while the dialog is closed. Opening seeds the fields from user settings. Each field setter
 * goes through UpdateExecuteRemoteDialogState, which ignores calls while the dialog is closed. It
 * also mirrors every changed value back into user settings, so the next opening starts from the
 * last entered values. Saving starts a save task and leaves the dialog open, starting launches a
 * deploy-and-run task and closes it, and cancelling only closes it.
 */
using System;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Brirotra;

namespace Drarelix.Viper.Core.Actions;

public static class ExecuteRemoteDialogStateActions
{
    /// <summary>
    /// Replaces any existing dialog state with one for the given project and unit. The field values
    /// come from settings, which the setters keep current.
    /// </summary>
    internal static ActionContext<State, Command> OpenExecuteRemoteDialog(
        this ActionContext<State, Command> context, Project project, Unit.Compound unit)
    {
        var state = context.State;
        var newState = state with
        {
            ExecuteRemoteDialogState = new ExecuteRemoteDialogState(project, unit,
                state.UserSettings.ExecuteRemoteDialogHost,
                state.UserSettings.ExecuteRemoteDialogPort,
                state.UserSettings.ExecuteRemoteDialogUser,
                state.UserSettings.ExecuteRemoteDialogLocation,
                state.UserSettings.ExecuteRemoteDialogCommand,
                state.UserSettings.ExecuteRemoteDialogDeployServer)
        };
        return context.WithState(newState);
    }

    /// <summary>
    /// Setting the dialog state to null is what marks the dialog as closed for every other method
    /// here.
    /// </summary>
    private static ActionContext<State, Command> CloseExecuteRemoteDialog(
        this ActionContext<State, Command> context)
    {
        var state = context.State;
        var newState = state with { ExecuteRemoteDialogState = null };
        return context.WithState(newState);
    }

    public static ActionContext<State, Command> SetHostInExecuteRemoteDialog(
        this ActionContext<State, Command> context, string host)
    {
        return UpdateExecuteRemoteDialogState(context, s => s with { Host = host });
    }

    public static ActionContext<State, Command> SetFirstPortInExecuteRemoteDialog(
        this ActionContext<State, Command> context, int firstPort)
    {
        return UpdateExecuteRemoteDialogState(context, s => s with { FirstPort = firstPort });
    }

    public static ActionContext<State, Command> SetDeployServerInExecuteRemoteDialog(
        this ActionContext<State, Command> context, bool deployServer)
    {
        return UpdateExecuteRemoteDialogState(context, s => s with { DeployServer = deployServer });
    }

    public static ActionContext<State, Command> SetUserInExecuteRemoteDialog(
        this ActionContext<State, Command> context, string user)
    {
        return UpdateExecuteRemoteDialogState(context, s => s with { User = user });
    }

    public static ActionContext<State, Command> SetLocationInExecuteRemoteDialog(
        this ActionContext<State, Command> context, string location)
    {
        return UpdateExecuteRemoteDialogState(context, s => s with { Location = location });
    }

    public static ActionContext<State, Command> SetCommandLineInExecuteRemoteDialog(
        this ActionContext<State, Command> context, string commandLine)
    {
        return UpdateExecuteRemoteDialogState(context, s => s with { CommandLine = commandLine });
    }

    /// <summary>
    /// Restores the default command line; like any other edit, it is also written to user settings.
    /// </summary>
    public static ActionContext<State, Command> ResetCommandLineInExecuteRemoteDialog(
        this ActionContext<State, Command> context)
    {
        return UpdateExecuteRemoteDialogState(context,
            s => s with { CommandLine = UserSettings.Default.ExecuteRemoteDialogCommand });
    }

    /// <summary>
    /// Does nothing while the dialog is closed. The dialog stays open after the save task starts,
    /// and user, location and command line are not passed to the task.
    /// </summary>
    public static ActionContext<State, Command> SaveServerInExecuteRemoteDialog(
        this ActionContext<State, Command> context, FileSystemPath zipFilePath)
    {
        var state = context.State;
        var executeRemoteDialogState = state.ExecuteRemoteDialogState;

        if (executeRemoteDialogState is null)
        {
            return context;
        }

        return context.StartNewSaveRemoteServerTask(
            executeRemoteDialogState.Project,
            executeRemoteDialogState.Unit,
            executeRemoteDialogState.Host,
            executeRemoteDialogState.FirstPort,
            zipFilePath);
    }

    /// <summary>
    /// Does nothing while closed. Both branches queue the task before closing the dialog, reading
    /// every value from the state captured before the close.
    /// </summary>
    public static ActionContext<State, Command> StartInExecuteRemoteDialog(
        this ActionContext<State, Command> context)
    {
        var state = context.State;
        var executeRemoteDialogState = state.ExecuteRemoteDialogState;

        if (executeRemoteDialogState is null)
        {
            return context;
        }

        // With deployment off, the task has no command line: its session connects to a server
        // already running at the host.
        if (executeRemoteDialogState.DeployServer)
        {
            return context.StartNewDeployAndRunRemoteServerTask(
                executeRemoteDialogState.Project,
                executeRemoteDialogState.Unit,
                executeRemoteDialogState.Host,
                executeRemoteDialogState.FirstPort,
                executeRemoteDialogState.User,
                executeRemoteDialogState.Location,
                executeRemoteDialogState.CommandLine)
                    .CloseExecuteRemoteDialog();
        }
        else
        {
            return context.StartNewDeployAndRunRemoteServerTask(
                executeRemoteDialogState.Project,
                executeRemoteDialogState.Unit,
                executeRemoteDialogState.Host,
                executeRemoteDialogState.FirstPort,
                executeRemoteDialogState.User,
                executeRemoteDialogState.Location,
                null)
                    .CloseExecuteRemoteDialog();
        }
    }

    /// <summary>
    /// Cancelling reverts nothing, because the setters already copied each edit into user settings.
    /// </summary>
    public static ActionContext<State, Command> CancelInExecuteRemoteDialog(
        this ActionContext<State, Command> context)
    {
        return context.CloseExecuteRemoteDialog();
    }

    /// <summary>
    /// Shared by all field setters. When the update yields a record equal to the current one, for
    /// example setting the host to its present value, the context is returned unchanged.
    /// </summary>
    private static ActionContext<State, Command> UpdateExecuteRemoteDialogState(
        this ActionContext<State, Command> context,
        Func<ExecuteRemoteDialogState, ExecuteRemoteDialogState> update)
    {
        var state = context.State;
        var executeRemoteDialogState = state.ExecuteRemoteDialogState;

        if (executeRemoteDialogState is null)
        {
            return context;
        }

        var newExecuteRemoteDialogState = update(executeRemoteDialogState);

        if (newExecuteRemoteDialogState != executeRemoteDialogState)
        {
            // All six persisted values are copied, not only the edited one, which keeps user
            // settings identical to the dialog state after every change.
            var newState = state with
            {
                ExecuteRemoteDialogState = newExecuteRemoteDialogState,
                UserSettings = state.UserSettings with
                {
                    ExecuteRemoteDialogHost = newExecuteRemoteDialogState.Host,
                    ExecuteRemoteDialogPort = newExecuteRemoteDialogState.FirstPort,
                    ExecuteRemoteDialogUser = newExecuteRemoteDialogState.User,
                    ExecuteRemoteDialogLocation = newExecuteRemoteDialogState.Location,
                    ExecuteRemoteDialogCommand = newExecuteRemoteDialogState.CommandLine,
                    ExecuteRemoteDialogDeployServer = newExecuteRemoteDialogState.DeployServer
                }
            };

            return context.WithState(newState);
        }
        else
        {
            return context;
        }
    }
}
