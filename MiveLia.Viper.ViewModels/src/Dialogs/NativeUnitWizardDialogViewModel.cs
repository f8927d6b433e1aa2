/*
 * Links a dialog for creating a native unit to a stream of NativeUnitWizardDialogState values and
 * a message dispatcher. Each editable field is a two-way binding: it reads its value from the
 * state stream, and on edit it dispatches a Message instead of storing the value. Each field also
 * runs the matching static validator on NativeUnitWizardDialogState. Location can only be read
 * here and changes through SetLocationCommand. The new value comes back through dialogState like
 * every other field. Validation errors reach the view through the INotifyDataErrorInfo members at
 * the end, which forward to the base view model.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Reactive.Linq;
using Brirotra;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;

namespace MiveLia.Viper.ViewModels.Dialogs;

public class NativeUnitWizardDialogViewModel : GalnoZo.Embryo.ReactiveUI.ReactiveViewModel, INotifyDataErrorInfo
{
    readonly GalnoZo.Embryo.ReactiveUI.IReactiveTwoWayBinding<string> _mainMethodNameBinding;
    public string MainMethodName { get => _mainMethodNameBinding.Value; set => _mainMethodNameBinding.Value = value; }

    readonly GalnoZo.Embryo.ReactiveUI.IReactiveTwoWayBinding<string> _unitNameBinding;
    public string UnitName { get => _unitNameBinding.Value; set => _unitNameBinding.Value = value; }

    readonly GalnoZo.Embryo.ReactiveUI.IReactiveTwoWayBinding<string> _relativeLocationBinding;
    public string RelativeLocation { get => _relativeLocationBinding.Value; set => _relativeLocationBinding.Value = value; }

    readonly GalnoZo.Embryo.ReactiveUI.IReactiveOneWayBinding<FileSystemPath> _locationBinding;
    public FileSystemPath Location => _locationBinding.Value;

    public GalnoZo.Embryo.ReactiveUI.IReactiveCommand<FileSystemPath> SetLocationCommand { get; }
    public GalnoZo.Embryo.ReactiveUI.IReactiveCommand CreateCommand { get; }
    public GalnoZo.Embryo.ReactiveUI.IReactiveCommand CancelCommand { get; }

    public NativeUnitWizardDialogViewModel(IObservable<NativeUnitWizardDialogState> dialogState, Action<Message> dispatch)
    {
        // This call gets only the projected name, while the two calls below are also handed the
        // whole dialogState stream.
        _mainMethodNameBinding = CreateValidatedTwoWayBinding(
            dialogState.Select(s => s.MainMethodName),
            NativeUnitWizardDialogState.GetMainMethodNameErrors,
            v => dispatch(new Message.SetMainMethodNameInNativeUnitWizardDialog(v)),
            nameof(MainMethodName));

        // The full state stream is passed as well as the projected name, so GetUnitNameErrors is
        // not tied to the name's own stream alone.
        _unitNameBinding = CreateValidatedTwoWayBinding(
            dialogState.Select(s => s.UnitName),
            dialogState,
            NativeUnitWizardDialogState.GetUnitNameErrors,
            v => dispatch(new Message.SetUnitNameInNativeUnitWizardDialog(v)),
            nameof(UnitName));

        _relativeLocationBinding = CreateValidatedTwoWayBinding(
            dialogState.Select(s => s.RelativeLocation),
            dialogState,
            NativeUnitWizardDialogState.GetRelativeLocationErrors,
            v => dispatch(new Message.SetRelativeLocationInNativeUnitWizardDialog(v)),
            nameof(RelativeLocation));

        // Location is one-way; a picked path goes through SetLocationCommand, becomes a message,
        // and comes back here only through the state stream.
        _locationBinding = CreateOneWayBinding(
            dialogState.Select(s => s.Location),
            nameof(Location));

        SetLocationCommand = BindCommand<FileSystemPath>(path => dispatch(new Message.SetLocationInNativeUnitWizardDialog(path)));
        // Create and Cancel take no argument and only dispatch; the outcome of either is left to
        // whatever handles the message.
        CreateCommand = BindCommand(() => dispatch(new Message.CreateInNativeUnitWizardDialog()));
        CancelCommand = BindCommand(() => dispatch(new Message.CancelInNativeUnitWizardDialog()));
    }

    /// <summary>
    /// These explicit implementations map the interface the class declares onto the base class's
    /// HasErrors, ErrorsChanged and GetErrors.
    /// </summary>
    bool INotifyDataErrorInfo.HasErrors => base.HasErrors;
    event EventHandler<DataErrorsChangedEventArgs>? INotifyDataErrorInfo.ErrorsChanged { add => base.ErrorsChanged += value; remove => base.ErrorsChanged -= value; }
    IEnumerable INotifyDataErrorInfo.GetErrors(string? propertyName) => base.GetErrors(propertyName);
}
