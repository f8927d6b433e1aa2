/*
 * Provides the preferences panel for external tools, together with small helper types for its
 * option lists and for environment variable rows. The panel exposes the service's MenuItems
 * collection as Tools, so adding or editing rows changes the service's collection directly, with
 * no separate apply step in this class. Shells and TargetMenus are fixed option lists that pair a
 * display label with the value stored on a tool, and the environment variables command hands off
 * to the service.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;

using MiveLia.Shell.Api.Services;
using System.Windows.Media;
using MiveLia.Wpf.Utils;
using System.Windows.Input;
using MiveLia.Modules.ExternalTools.Api;

namespace MiveLia.Modules.ExternalTools.ViewModels.Preferences
{
    /// <summary>
    /// Pairs a label for a context menu choice with the menu key stored on a tool; a null key
    /// stands for no menu.
    /// </summary>
    public class ContextMenuContextViewModel : BindableBase
    {
        public string DisplayName { get; }
        public string ContextKey { get; }

        public ContextMenuContextViewModel(string name, string context)
        {
            DisplayName = name;
            ContextKey = context;
        }
    }

    /// <summary>
    /// Editable row for one environment variable, used by the environment variables dialog; each
    /// setter raises change notification so edits reach bound controls.
    /// </summary>
    class EnvironmentVariableViewModel : BindableBase
    {
        string _name;
        string _value;
        VariableAssignment _assignment;

        public string Name { get => _name; set => SetProperty(ref _name, value); }
        public string Value { get => _value; set => SetProperty(ref _value, value); }
        public VariableAssignment Assignment { get => _assignment; set => SetProperty(ref _assignment, value); }

        public EnvironmentVariableViewModel()
        {
        }

        public EnvironmentVariableViewModel(string name, string value, VariableAssignment assignment)
        {
            Name = name;
            Value = value;
            Assignment = assignment;
        }

        /// <summary>
        /// Copies the three fields, so later edits to the row do not change the source variable.
        /// </summary>
        public EnvironmentVariableViewModel(EnvironmentVariable variable)
        {
            Name = variable.Name;
            Value = variable.Value;
            Assignment = variable.Assignment;
        }
    }

    /// <summary>
    /// Pairs a shell value with its label, so a list can show text while binding to the enum value.
    /// </summary>
    public class NamedExecuteCommandShell
    {
        public string DisplayText { get; }
        public ExecuteCommandShell Value { get; }

        public NamedExecuteCommandShell(ExecuteCommandShell value, string displayText)
        {
            Value = value;
            DisplayText = displayText;
        }
    }

    /// <summary>
    /// The view model for the preferences panel to configure external tools.
    /// </summary>
    public class ExternalToolsPreferencesViewModel : BindableBase, IPreferencesPanel
    {
        IExternalToolsService _externalTools;

        /// <summary>
        /// Create a new ExternalToolsPreferencesViewModel.
        /// </summary>
        /// <param name="externalTools">The external tools service holding the configured tools</param>
        public ExternalToolsPreferencesViewModel(IExternalToolsService externalTools)
        {
            _externalTools = externalTools;

            Icon = Images.FromResource("IconsExtra/Tools_64x.png", "MiveLia.Wpf");

            // Fixed list of five choices in this order; the labels are the only text shown for
            // each shell value.
            Shells = new ObservableCollection<NamedExecuteCommandShell>
            {
                new NamedExecuteCommandShell(ExecuteCommandShell.None, "None"),
                new NamedExecuteCommandShell(ExecuteCommandShell.BuiltInClose, "Cygwin (close)"),
                new NamedExecuteCommandShell(ExecuteCommandShell.BuiltInKeep, "Cygwin (keep)"),
                new NamedExecuteCommandShell(ExecuteCommandShell.CmdClose, "Cmd (close)"),
                new NamedExecuteCommandShell(ExecuteCommandShell.CmdKeep, "Cmd (keep)")
            };

            ShowEnvironmentVariablesDialogCommand = new DelegateCommand(externalTools.ShowEnvironmentVariablesDialog);
            NewRowCommand = new DelegateCommand(NewRow);

            // Three choices; the key that NewRow gives to new tools is the same as the "On Files"
            // entry.
            TargetMenus = new []
            {
                new ContextMenuContextViewModel("Disabled", null),
                new ContextMenuContextViewModel("On Files", "/Explorer/FileMenu"),
                new ContextMenuContextViewModel("On Directories", "/Explorer/DirectoryMenu"),
            };
        }

        public void NewRow()
        {
            // Adds straight into the service's MenuItems through Tools, starting with the keep
            // variant of the built-in shell and the file context menu.
            Tools.Add(new ExternalToolMenuItem("", "", "", ExecuteCommandShell.BuiltInKeep, false, "/Explorer/FileMenu"));
        }

        public IEnumerable<ContextMenuContextViewModel> TargetMenus { get; }
        public ICommand ShowEnvironmentVariablesDialogCommand { get; }
        public ICommand NewRowCommand { get; }

        /// <summary>
        /// No copy is made: the panel and the service share one collection.
        /// </summary>
        public ObservableCollection<ExternalToolMenuItem> Tools { get => _externalTools.MenuItems; }
        
        public ObservableCollection<NamedExecuteCommandShell> Shells { get; }

        /// <summary>
        /// Gets the title of the preferences panel.
        /// </summary>
        public string Title { get => "External Tools"; }
        /// <summary>
        /// Gets the icon of the preferences panel.
        /// </summary>
        public ImageSource Icon { get; }
        /// <summary>
        /// Gets the unique identifier of the preferences panel.
        /// </summary>
        public string Key { get => "SolutionExplorer:ExternalTools"; }
    }
}
