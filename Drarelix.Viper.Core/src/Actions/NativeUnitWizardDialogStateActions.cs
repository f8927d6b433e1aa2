using System;
using GalnoZo.Embryo.Core;
using Drarelix.Viper.Model;
using Drarelix.Viper.Services.Api;
using Brirotra;

namespace Drarelix.Viper.Core.Actions;

/// <summary>
///     Actions for the native unit wizard dialog state.
/// </summary>
public static class NativeUnitWizardDialogStateActions
{
    /// <summary>
    ///     Opens the native unit wizard dialog.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="project">The project.</param>
    /// <param name="location">The location of the native unit.</param>
    /// <param name="unitName">The name of the native unit.</param>
    /// <returns>The action context.</returns>
    internal static ActionContext<State, Command> OpenNativeUnitWizardDialog(this ActionContext<State, Command> context, Project? project, FileSystemPath location, string unitName)
    {
        // Paths are relative to the project folder, or to the workspace directory when no project
        // is given. The workspace directory must then be set, or the null-forgiving Value access
        // throws.
        var state = context.State;
        var relativeLocation = location.RelativeTo(project?.FilePath.ParentPath ?? context.State.WorkspaceDirectory!.Value).Path;
        // Replaces any wizard state that is already open.
        var dialogState = state with { NativeUnitWizardDialogState = new NativeUnitWizardDialogState(project, MainMethodName: "new_unit_f32",
            unitName, relativeLocation, location)};
        return context.WithState(dialogState);
    }

    /// <summary>
    ///     Closes the native unit wizard dialog.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <returns>The action context.</returns>
    private static ActionContext<State, Command> CloseNativeUnitWizardDialog(this ActionContext<State, Command> context)
    {
        var dialogState = context.State with { NativeUnitWizardDialogState = null };
        return context.WithState(dialogState);
    }

    /// <summary>
    ///     Sets the main method name in the native unit wizard dialog.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="mainMethodName">The main method name.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetMainMethodNameInNativeUnitWizardDialog(this ActionContext<State, Command> context, string mainMethodName)
    {
        return context.UpdateNativeUnitWizardDialogState(s => s with { MainMethodName = mainMethodName });
    }

    /// <summary>
    ///     Sets the unit name in the native unit wizard dialog.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="unitName">The unit name.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetUnitNameInNativeUnitWizardDialog(this ActionContext<State, Command> context, string unitName)
    {
        return context.UpdateNativeUnitWizardDialogState(s => s with { UnitName = unitName });
    }

    /// <summary>
    ///     Sets the relative location in the native unit wizard dialog.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="relativeLocation">The relative location.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetRelativeLocationInNativeUnitWizardDialog(this ActionContext<State, Command> context, string relativeLocation)
    {
        // Editing the relative location also recomputes the absolute one from the same base. For
        // example, a base of /w with ../u gives /u after Normalize.
        return context.UpdateNativeUnitWizardDialogState(s =>
            s with { RelativeLocation = relativeLocation, Location = (s.Project?.FilePath.ParentPath ?? context.State.WorkspaceDirectory!.Value).CombineWith(relativeLocation).Normalize() });
    }

    /// <summary>
    ///     Sets the location in the native unit wizard dialog.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="location">The location.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> SetLocationInNativeUnitWizardDialog(this ActionContext<State, Command> context, FileSystemPath location)
    {
        // Keeps the two location fields in step, in the opposite direction from
        // SetRelativeLocationInNativeUnitWizardDialog.
        return context.UpdateNativeUnitWizardDialogState(s => s with { Location = location, RelativeLocation = location.RelativeTo(s.Project?.FilePath.ParentPath ?? context.State.WorkspaceDirectory!.Value).Path });
    }

    /// <summary>
    ///     Creates a native unit in the native unit wizard dialog.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> CreateInNativeUnitWizardDialog(this ActionContext<State, Command> context)
    {
        var dialogState = context.State.NativeUnitWizardDialogState;
        if (dialogState is null)
            return context;

        // The dialog is closed after the create call, whatever CreateNativeUnit did to the state.
        return context
            .CreateNativeUnit(dialogState.Project?.Id, dialogState.Location, dialogState.UnitName, dialogState.MainMethodName, open: true)
            .CloseNativeUnitWizardDialog();
    }

    /// <summary>
    ///     Cancels the native unit wizard dialog.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <returns>The action context.</returns>
    public static ActionContext<State, Command> CancelInNativeUnitWizardDialog(this ActionContext<State, Command> context)
    {
        return context.CloseNativeUnitWizardDialog();
    }

    /// <summary>
    ///     Updates the native unit wizard dialog state.
    /// </summary>
    /// <param name="context">The action context.</param>
    /// <param name="update">The update function.</param>
    /// <returns>The action context.</returns>
    private static ActionContext<State, Command> UpdateNativeUnitWizardDialogState(this ActionContext<State, Command> context, Func<NativeUnitWizardDialogState, NativeUnitWizardDialogState> update)
    {
        var state = context.State;
        var dialogState = state.NativeUnitWizardDialogState;
        // All setters do nothing while the dialog is closed.
        if (dialogState is null)
            return context;

        var updatedDialogState = update(dialogState);
        // The state is swapped only when the record value differs, so an update with no change
        // keeps the state instance.
        if (updatedDialogState != dialogState)
        {
            var updatedState = state with
            {
                NativeUnitWizardDialogState = updatedDialogState
            };
            return context.WithState(updatedState);
        }

        return context;
    }
}
