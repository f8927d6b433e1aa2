/*
 * Presents one unit file in the shell. Each observable passed in becomes a one-way bound property,
 * and the three commands dispatch messages that carry the file's path. Apart from the path, the
 * view model holds no state of its own. Every value it shows is read from the streams the caller
 * supplies.
 */
using System;
using System.Reactive;
using System.Windows.Input;
using GalnoZo.Embryo.ReactiveUI;
using Drarelix.Viper.Core;
using Drarelix.Viper.Model;
using MiveLia.Viper.ViewModels.Tools;
using FileSystemPath = global::Brirotra.FileSystemPath;

namespace MiveLia.Viper.ViewModels.Shell;

public class UnitFileShellViewModel : ReactiveViewModel
{
    public UnitFileShellViewModel(
        FileSystemPath path,
        IObservable<Drarelix.Viper.Model.Unit> unit,
        IObservable<string?> loadError,
        IObservable<bool> isEntryPoint,
        IObservable<bool> isUnused,
        IObservable<bool> hasValidationErrors,
        IObservable<bool> canStart,
        IObservable<bool> isModified,
        IObservable<bool> isDuplicate,
        Action<Message> dispatch)
    {
        Path = path;

        // The name given to each binding is the property that reads its Value, and nameof keeps
        // the two the same if a property is renamed.
        _unit = CreateOneWayBinding(unit, nameof(Unit));
        _loadError = CreateOneWayBinding(loadError, nameof(LoadError));
        _isEntryPoint = CreateOneWayBinding(isEntryPoint, nameof(IsEntryPoint));
        _isUnused = CreateOneWayBinding(isUnused, nameof(IsUnused));
        _hasValidationErrors = CreateOneWayBinding(hasValidationErrors, nameof(HasValidationErrors));
        _isModified = CreateOneWayBinding(isModified, nameof(IsModified));
        _isDuplicate = CreateOneWayBinding(isDuplicate, nameof(IsDuplicate));

        // The lambdas capture the path, so every message refers to the file this view model was
        // created for.
        OpenCommand = BindCommand(() => dispatch(new Message.OpenUnitFile(path)));
        // canStart goes only to this command and is not exposed as a property.
        StartSessionCommand = BindCommand(() => dispatch(new Message.StartUnitSession(path)), canStart);
        // A new Guid is created each time the command runs, not once at construction, so repeated
        // use dispatches different ids. The same isDuplicate stream that backs IsDuplicate is
        // handed to BindCommand here.
        AssignNewIdCommand = BindCommand(() => dispatch(new Message.AssignNewUnitId(path, Guid.NewGuid())), isDuplicate);
    }

    public FileSystemPath Path { get; }

    public Drarelix.Viper.Model.Unit Unit => _unit.Value;

    public string? LoadError => _loadError.Value;

    public bool IsEntryPoint => _isEntryPoint.Value;

    public bool IsUnused => _isUnused.Value;

    public bool HasValidationErrors => _hasValidationErrors.Value;

    public bool IsModified => _isModified.Value;

    public bool IsDuplicate => _isDuplicate.Value;

    public ICommand OpenCommand { get; }

    public ICommand StartSessionCommand { get; }

    public ICommand AssignNewIdCommand { get; }

    private readonly IReactiveOneWayBinding<Drarelix.Viper.Model.Unit> _unit;
    private readonly IReactiveOneWayBinding<string?> _loadError;
    private readonly IReactiveOneWayBinding<bool> _isEntryPoint;
    private readonly IReactiveOneWayBinding<bool> _isUnused;
    private readonly IReactiveOneWayBinding<bool> _hasValidationErrors;
    private readonly IReactiveOneWayBinding<bool> _isModified;
    private readonly IReactiveOneWayBinding<bool> _isDuplicate;
}
