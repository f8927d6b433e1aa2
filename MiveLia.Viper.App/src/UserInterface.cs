/*
 * Registers three dialog windows with the reactive base class and hands out hosted shell view
 * models. Each dialog's visibility follows whether its part of the state is non-null. Its view
 * model comes from the shared ViewModelFactory, and a secondary cancel dispatches that dialog's
 * own cancel message into the program. The shell getters pass factory calls to the view model host
 * as deferred delegates, so the host decides when creation happens.
 */
using System;
using System.Reactive.Linq;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels;
using MiveLia.Viper.ViewModels.Dialogs;
using MiveLia.Viper.ViewModels.Shell;
using Brirotra;

namespace MiveLia.Viper.App;

public class UserInterface : ReactiveUserInterface
{
    private readonly ViewModelFactory _viewModelFactory;
    private readonly IReactiveViewModelHost _viewModelHost;

    public UserInterface(
        IObservable<State> state,
        Action<Message> dispatch,
        ViewModelFactory viewModelFactory,
        IReactiveViewModelHost viewModelHost,
        IReactiveWindowFactory windowFactory)
        : base(viewModelHost, windowFactory)
    {
        _viewModelFactory = viewModelFactory;
        _viewModelHost = viewModelHost;

        // Visibility comes from state: a non-null ExecuteRemoteDialogState maps to true and null
        // maps to false. The two dialogs below follow the same pattern with their own state parts.
        ExecuteRemoteDialog = AddWindow(
            show: state.Select(s => s.ExecuteRemoteDialogState != null),
            name: nameof(ExecuteRemoteDialog),
            getViewModel: viewModelFactory.CreateExecuteRemoteDialogViewModel,
            raiseSecondaryCancel: () => dispatch(new Message.CancelInExecuteRemoteDialog()));

        CodeGenerationDialog = AddWindow(
            show: state.Select(s => s.CodeGenerationDialogState != null),
            name: nameof(CodeGenerationDialog),
            getViewModel: viewModelFactory.CreateCodeGenerationDialogViewModel,
            raiseSecondaryCancel: () => dispatch(new Message.CancelInCodeGenerationDialog()));

        NativeUnitWizardDialog = AddWindow(
            show: state.Select(s => s.NativeUnitWizardDialogState != null),
            name: nameof(NativeUnitWizardDialog),
            getViewModel: viewModelFactory.CreateNativeUnitWizardDialogViewModel,
            raiseSecondaryCancel: () => dispatch(new Message.CancelInNativeUnitWizardDialog()));
    }

    public IReactiveWindowController<ExecuteRemoteDialogViewModel> ExecuteRemoteDialog { get; }

    public IReactiveWindowController<CodeGenerationDialogViewModel> CodeGenerationDialog { get; }

    public IReactiveWindowController<NativeUnitWizardDialogViewModel> NativeUnitWizardDialog { get; }

    /// <summary>
    /// Passes the factory method directly, because shell creation takes no argument.
    /// </summary>
    public ShellViewModel GetShellViewModel() => _viewModelHost.HostViewModel(
        hostViewModel: _viewModelFactory.CreateShellViewModel);

    /// <summary>
    /// The lambda captures projectDirectory, so the factory receives it when the host invokes
    /// creation.
    /// </summary>
    public ViperProjectShellViewModel GetProjectShellViewModel(FileSystemPath projectDirectory) => _viewModelHost.HostViewModel<ViperProjectShellViewModel>(
        hostViewModel: () => _viewModelFactory.CreateViperProjectShellViewModel(projectDirectory));

    public ViperLibraryShellViewModel GetLibraryShellViewModel(FileSystemPath projectFilePath) => _viewModelHost.HostViewModel<ViperLibraryShellViewModel>(
        hostViewModel: () => _viewModelFactory.CreateViperLibraryShellViewModel(projectFilePath));

    public UnitFileShellViewModel GetUnitFileShellViewModel(FileSystemPath unitFilePath) => _viewModelHost.HostViewModel<UnitFileShellViewModel>(
        hostViewModel: () => _viewModelFactory.CreateUnitFileShellViewModel(unitFilePath));
}
