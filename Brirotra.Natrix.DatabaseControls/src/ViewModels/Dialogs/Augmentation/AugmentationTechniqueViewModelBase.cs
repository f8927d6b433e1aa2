/*
 * Carries one augmentation run from the dialog opening to its close. OnDialogOpened must come
 * first: it reads the output root and builds a fresh row for each input path, and wires every row
 * so that ticking it recomputes TotalSize. Accept validates through the per-property error
 * dictionary. It then asks the subclass for a folder and a config, writes the config there and
 * starts the script, and streams the script's output lines to the output window on the UI thread.
 * On exit, back on the dispatcher, the run either reports failure and stays open, or finishes,
 * cleans up and closes with OK.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Windows;
using System.Windows.Input;
using MiveLia.Modules.ExternalTools.Api;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Controls;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;

namespace Brirotra.Natrix.DatabaseControls.ViewModels.Dialogs.Augmentation
{
    /// <summary>
    /// One input file of an augmentation run and whether it is used.
    /// </summary>
    public class AugmentationFileRow : BindableBase
    {
        /// <summary>
        /// Rows start in use, so every opened file counts toward TotalSize and the run until it is
        /// unticked.
        /// </summary>
        private bool _use = true;

        public string FilePath { get; }

        public bool Use
        {
            get => _use;
            set => SetProperty(ref _use, value);
        }

        public AugmentationFileRow(string filePath)
        {
            FilePath = filePath;
        }
    }

    /// <summary>
    /// Shared part of the augmentation dialogs: the input "Files", validation, and the run, which
    /// writes the technique's configuration as JSON into a new output folder under
    /// "OutputRootDirectory" and runs the augmentation script on it; OK returns "OutputDirectory".
    /// </summary>
    public abstract class AugmentationTechniqueViewModelBase : BindableBase, IDialogAware, INotifyDataErrorInfo
    {
        private readonly ISystemDialogService _dialogService;
        private readonly IExternalToolsService _externalToolsService;
        private readonly IOutputWindowService _outputWindowService;
        /// <summary>
        /// Messages keyed by property name; a warning is still returned by GetErrors but never
        /// makes HasErrors true.
        /// </summary>
        private readonly Dictionary<string, List<(string Error, bool IsWarning)>> _errors = new();
        /// <summary>
        /// Set in OnDialogOpened; GetDirectoryName builds the run folder from it.
        /// </summary>
        private string _outputRootDirectory;
        private bool _isLoading;
        private string _loadingMessage;
        private long _totalSize;

        public string Title { get; }

        /// <summary>
        /// The list is replaced rather than changed in OnDialogOpened, which is why that method
        /// raises PropertyChanged for it.
        /// </summary>
        public List<AugmentationFileRow> Rows { get; private set; } = new List<AugmentationFileRow>();

        public bool IsLoading
        {
            get => _isLoading;
            set => SetProperty(ref _isLoading, value);
        }

        public string LoadingMessage
        {
            get => _loadingMessage;
            set => SetProperty(ref _loadingMessage, value);
        }

        /// <summary>
        /// The bytes of the files in use.
        /// </summary>
        public long TotalSize
        {
            get => _totalSize;
            private set => SetProperty(ref _totalSize, value);
        }

        public ICommand AcceptDialogCommand { get; }
        public ICommand CancelDialogCommand { get; }

        public DialogCloseListener RequestClose { get; }

        /// <summary>
        /// Checks every property, subclass ones included; a single warning and nothing else gives
        /// false.
        /// </summary>
        public bool HasErrors => _errors.Values.Any(x => x.Any(e => !e.IsWarning));

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;

        protected AugmentationTechniqueViewModelBase(string title, ISystemDialogService dialogService, IExternalToolsService externalToolsService, IOutputWindowService outputWindowService)
        {
            Title = title;
            _dialogService = dialogService;
            _externalToolsService = externalToolsService;
            _outputWindowService = outputWindowService;
            AcceptDialogCommand = new DelegateCommand(OnAcceptDialog);
            CancelDialogCommand = new DelegateCommand(OnCancelDialog);
        }

        protected abstract AugmentationConfig GetAugmentationParams(string outputDirectory);

        /// <summary>
        /// Must return a full path; the result is created as it stands and holds both the config
        /// and the output.
        /// </summary>
        protected abstract string GetDirectoryName(string outputRootDirectory, DateTime now);

        /// <summary>
        /// Runs on the UI thread only after exit code 0, before CleanUp, so it can still use what
        /// CleanUp removes.
        /// </summary>
        protected virtual void OnAugmentationFinished(string outputDirectory)
        {
        }

        /// <summary>
        /// Runs the augmentation script; its output goes to the output window, and the dialog
        /// closes with OK when it exits with 0.
        /// </summary>
        protected virtual void OnAcceptDialog()
        {
            // Nothing is written to disk until validation passes; on failure the dialog stays open
            // showing the errors.
            if (!ValidateAll())
            {
                return;
            }

            var outputDirectory = GetDirectoryName(_outputRootDirectory, DateTime.Now);
            Directory.CreateDirectory(outputDirectory);
            var configPath = Path.Combine(outputDirectory, "augmentation_config.json");
            // The config has to exist before the process starts, because the script gets only its
            // path as an argument.
            File.WriteAllText(configPath, JsonSerializer.Serialize(GetAugmentationParams(outputDirectory)));

            LoadingMessage = "Augmenting Data";
            // While this is true, CanCloseDialog returns false, so the dialog cannot close during
            // the run.
            IsLoading = true;
            // Both paths are quoted so that spaces in them do not split the arguments.
            var process = _externalToolsService.RunPythonWithIORedirection(outputDirectory, "\"" + DatabaseControlsTool.AugmentationScript + "\" \"" + configPath + "\"", ExecuteCommandShell.CmdClose, false);
            // Handlers are attached before the asynchronous reads begin so that the first lines
            // reach them.
            process.OutputDataReceived += (s, e) => WriteOutput(e.Data, OutputTextDecorationType.Info);
            process.ErrorDataReceived += (s, e) => WriteOutput(e.Data, OutputTextDecorationType.Error);
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Without this the Exited handler below is not raised.
            process.EnableRaisingEvents = true;
            // Exited comes on a worker thread; the handler changes bound properties and closes the
            // dialog, so it is marshalled to the dispatcher.
            process.Exited += (s, e) => Application.Current.Dispatcher.Invoke(() =>
            {
                IsLoading = false;
                // On failure the output folder is not removed here, and the dialog stays open so
                // the settings can be changed and run again.
                if (process.ExitCode != 0)
                {
                    CleanUp();
                    _dialogService.ShowErrorDialog("Augmentation failed with exit code " + process.ExitCode + ".");
                    return;
                }

                OnAugmentationFinished(outputDirectory);
                CleanUp();
                // The caller receives the new folder under "OutputDirectory".
                RequestClose.Invoke(new DialogResult(ButtonResult.OK) { Parameters = new DialogParameters { { "OutputDirectory", outputDirectory } } });
            });
        }

        private void WriteOutput(string line, OutputTextDecorationType type)
        {
            // A null line marks the end of a redirected stream and is skipped.
            if (line != null)
            {
                // Invoke blocks the reading thread until the line is written, so each stream keeps
                // its order in the window.
                Application.Current.Dispatcher.Invoke(() => _outputWindowService.WriteLine(line, type));
            }
        }

        protected virtual void OnCancelDialog()
        {
            CleanUp();
            RequestClose.Invoke(new DialogResult(ButtonResult.Cancel));
        }

        /// <summary>
        /// Removes what the run left behind that is not part of its output.
        /// </summary>
        protected virtual void CleanUp()
        {
        }

        protected void UpdateTotalSize()
        {
            // Only ticked rows whose file still exists are summed; for example, files of 100 and
            // 250 bytes with the second unticked give 100.
            TotalSize = Rows.Where(x => x.Use && File.Exists(x.FilePath)).Sum(x => new FileInfo(x.FilePath).Length);
        }

        /// <summary>
        /// At least one file must be in use; true when no errors (warnings aside) remain.
        /// </summary>
        protected virtual bool ValidateAll()
        {
            // Clearing first keeps repeated validation from piling up the same message.
            RemoveAllErrors(nameof(Rows));
            if (!Rows.Any(x => x.Use))
            {
                AddError(nameof(Rows), "Select at least one file to augment", false);
            }

            // HasErrors spans every property, so errors a subclass adds before calling this also
            // make it false.
            return !HasErrors;
        }

        protected void AddError(string propertyName, string error, bool isWarning)
        {
            if (!_errors.TryGetValue(propertyName, out var errors))
            {
                // A property's list is created on its first message.
                errors = _errors[propertyName] = new List<(string Error, bool IsWarning)>();
            }

            errors.Add((error, isWarning));
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
            RaisePropertyChanged(nameof(HasErrors));
        }

        protected void RemoveAllErrors(string propertyName)
        {
            // Notifies only when the property had messages.
            if (_errors.Remove(propertyName))
            {
                ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
                RaisePropertyChanged(nameof(HasErrors));
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            // A null property name, or one with no messages, yields an empty list; warnings come
            // back as plain text, unmarked.
            return propertyName != null && _errors.TryGetValue(propertyName, out var errors) ? errors.Select(x => x.Error).ToList() : new List<string>();
        }

        public bool CanCloseDialog() => !IsLoading;

        public void OnDialogClosed()
        {
        }

        public virtual void OnDialogOpened(IDialogParameters parameters)
        {
            _outputRootDirectory = parameters.GetValue<string>("OutputRootDirectory");
            Rows = parameters.GetValue<IEnumerable<string>>("Files").Select(x => new AugmentationFileRow(x)).ToList();
            foreach (var row in Rows)
            {
                // Any property change on a row recomputes the whole total.
                row.PropertyChanged += (s, e) => UpdateTotalSize();
            }

            RaisePropertyChanged(nameof(Rows));
            // Sets the total for the opening state, since no row has changed yet.
            UpdateTotalSize();
        }
    }
}
