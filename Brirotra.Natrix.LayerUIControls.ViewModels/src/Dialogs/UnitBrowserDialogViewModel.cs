/*
 * Shows a unit library as a folder tree in a Prism dialog and returns the chosen unit together
 * with its argument values. OnDialogOpened reads the title, the flags, the library, the filter and
 * the reload action from the dialog parameters. It then calls ScanUnits, which needs `_library` to
 * be set already. ScanUnits builds folder nodes from each unit's slash-separated display path and
 * records every unit node by key in `_units`. Selecting a tree item drives CanAccept, which the
 * accept command observes. ReloadUnits clears everything, runs the caller's reload action, rescans
 * and reselects the previous unit by key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.ResourceManager;
using MiveLia.Shell.Api.Services;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Dialogs
{
    public class UnitBrowserDialogViewModel : BindableBase, IDialogAware
    {
        private readonly ISystemDialogService _dialogService;
        private ILayerTreeNode? _newLayerType;
        private bool _canAccept;
        private bool _showAdvanced;
        private string? _title;
        private bool _showAddButton;
        private bool _showReloadButton;
        /// <summary>
        /// Maps each unit key to the node built by the latest scan. If two units share a key, the
        /// later one wins here, although both appear in the tree. ReloadUnits uses this map to find
        /// the replacement for the old selected node.
        /// </summary>
        private Dictionary<string, UnitNodeViewModel> _units;
        private IUnitLibrary? _library;
        private UnitFilter _filter;
        private Action? _reloadUnits;

        public FolderNodeViewModel TreeRoot { get; }
        /// <summary>
        /// Only unit nodes can be accepted, so selecting a folder disables the accept command.
        /// </summary>
        public ILayerTreeNode? SelectedTreeItem
        {
            get => _newLayerType;
            set
            {
                SetProperty(ref _newLayerType, value);
                CanAccept = value is UnitNodeViewModel;
            }
        }

        public bool ShowAdvanced
        {
            get => _showAdvanced;
            set => SetProperty(ref _showAdvanced, value);
        }
        public bool ShowAddButton
        {
            get => _showAddButton;
            set => SetProperty(ref _showAddButton, value);
        }

        public bool ShowReloadButton
        {
            get => _showReloadButton;
            set => SetProperty(ref _showReloadButton, value);
        }

        public bool CanAccept
        {
            get => _canAccept;
            set => SetProperty(ref _canAccept, value);
        }

        public UnitBrowserDialogViewModel(ISystemDialogService dialogService)
        {
            _dialogService = dialogService;
            TreeRoot = new FolderNodeViewModel("root");
            _units = new Dictionary<string, UnitNodeViewModel>();
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
            // ObservesProperty makes the command re-query its CanExecute whenever CanAccept
            // changes, so the OK button follows the selection.
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog, () => CanAccept).ObservesProperty(() => CanAccept);
            ReloadUnitsCommand = new DelegateCommand(ReloadUnits);
        }

        private void ReloadUnits()
        {
            // The tree is cleared before the reload action runs, so if that action throws, the
            // error is shown and the dialog keeps an empty tree.
            TreeRoot.Clear();
            _units.Clear();

            try
            {
                // ShowReloadButton is true only when a ReloadAction parameter was supplied.
                _reloadUnits!.Invoke();
            }
            catch (Exception x)
            {
                _dialogService.ShowErrorDialog(x.Message);
                return;
            }

            ScanUnits();

            // SelectedTreeItem still refers to the node from before the clear; its key is used to
            // find the equivalent node in the rebuilt tree.
            if (SelectedTreeItem is UnitNodeViewModel vm)
            {
                var key = vm.Unit.Key;

                if (_units.TryGetValue(key, out var newVm))
                {
                    newVm.IsSelected = true;
                }

                // If the key is gone after the reload, newVm is null, so the selection is cleared
                // and CanAccept becomes false.
                SelectedTreeItem = newVm;
            }
        }

        private void ScanUnits()
        {
            foreach (var unit in _library!.Values.OfType<LibraryUnit>())
            {
                var path = unit.DisplayPath;

                // Units without a display path never appear in the tree.
                if (string.IsNullOrWhiteSpace(path))
                {
                    continue;
                }

                // Unless advanced mode is on, units are hidden when any input or output socket has
                // no pipe.
                if (!ShowAdvanced)
                {
                    if (unit.Parameters.OfType<InputSocketParameter>().Any(x => string.IsNullOrWhiteSpace(x.Pipe)))
                    {
                        continue;
                    }
                    
                    if (unit.Parameters.OfType<OutputSocketParameter>().Any(x => string.IsNullOrWhiteSpace(x.Pipe)))
                    {
                        continue;
                    }
                }

                // An empty JsonName marks a preprocessor unit and a non-empty one a network unit;
                // AllUnits keeps both, and any other filter value throws.
                switch (_filter)
                {
                    case UnitFilter.OnlyPreprocessorUnits:
                        if (!string.IsNullOrWhiteSpace(unit.JsonName))
                        {
                            continue;
                        }
                        break;

                    case UnitFilter.OnlyNetworkUnits:
                        if (string.IsNullOrWhiteSpace(unit.JsonName))
                        {
                            continue;
                        }
                        break;
                    
                    case UnitFilter.AllUnits:
                        break;

                    default:
                        throw new ArgumentOutOfRangeException();
                }
                
                var parent = TreeRoot;

                // Empty tokens are skipped, so "Core//Layers/" yields only the folders Core and
                // Layers. Leading, trailing or doubled slashes never create blank folders.
                foreach (var token in path.Split('/'))
                {
                    if (string.IsNullOrWhiteSpace(token))
                    {
                        continue;
                    }

                    // An existing sibling folder with the same display name is reused, so units
                    // sharing a path prefix share folders. SingleOrDefault throws if two such
                    // siblings already exist.
                    var node = parent.Children.OfType<FolderNodeViewModel>().SingleOrDefault(x => x.DisplayName == token) ?? new FolderNodeViewModel(token);

                    // The node is added only when it was newly created, not when an existing one
                    // was reused.
                    if (!parent.Children.Contains(node))
                    {
                        parent.Add(node);
                    }

                    parent = node;
                }

                // The argument dictionary is empty, so every argument starts at its parameter
                // default. Nodes validate as values change only in advanced mode.
                var newUnit = new UnitNodeViewModel(unit, new Dictionary<string, object?>(), _library)
                {
                    InstantValidation = ShowAdvanced
                };

                _units[unit.Key] = newUnit;
                parent.Add(newUnit);
            }
        }

        private void OnAcceptDialog()
        {
            // Only unit nodes enable the command, but a null cast would still close with OK and
            // null values for both entries.
            var vm = SelectedTreeItem as UnitNodeViewModel;
            RaiseRequestClose(new DialogResult(ButtonResult.OK)
            {
                Parameters = new DialogParameters
                {
                    { "Unit", vm?.Unit },
                    { "Arguments", vm?.GetArguments() }
                }
            });
        }

        private void OnCancelDialog() =>
            RaiseRequestClose(new DialogResult(ButtonResult.Cancel));

        public string? Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public DialogCloseListener RequestClose { get; }

        public bool CanCloseDialog() => true;

        public virtual void RaiseRequestClose(IDialogResult dialogResult) =>
            RequestClose.Invoke(dialogResult);

        public ICommand CancelDialogCommand { get; }
        public ICommand ReloadUnitsCommand { get; }
        public ICommand AcceptDialogCommand { get; }

        public void OnDialogClosed()
        {
        }

        public void OnDialogOpened(IDialogParameters parameters)
        {
            // Missing parameters fall back to "Untitled", false for the flags, the default filter
            // value and no reload action.
            parameters.TryGetValue<string>("WindowTitle", out var title);
            Title = title ?? "Untitled";
            parameters.TryGetValue<bool>("ShowAddButton", out var addButton);
            ShowAddButton = addButton;
            parameters.TryGetValue<bool>("ShowAdvanced", out var advanced);
            ShowAdvanced = advanced;
            parameters.TryGetValue<IUnitLibrary>("Units", out var library);
            _library = library;
            parameters.TryGetValue<UnitFilter>("Filter", out var filter);
            _filter = filter;
            parameters.TryGetValue<Action>("ReloadAction", out var reloadAction);
            _reloadUnits = reloadAction;
            ShowReloadButton = _reloadUnits != null;
            ScanUnits();

            // The preselection looks only at units that sit directly inside a top-level folder. A
            // unit with path "Layers/Dense" qualifies; one with path "Core/Layers/Dense" does not.
            if(SelectedTreeItem == null)
            {
                 var newLayerType = TreeRoot?.Children?
                    .OfType<FolderNodeViewModel>()
                    .SelectMany(x => x.Children)
                    .OfType<UnitNodeViewModel>()
                    .FirstOrDefault();

                 SelectedTreeItem = newLayerType;
            }
        }
    }
}
