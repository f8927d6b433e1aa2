/*
 * Keeps the list of unit directories, relative to the project file's folder, loads them into a
 * ResourceManager, and opens a unit browser over the loaded library. Validate resets the library
 * and loads each directory in list order, stopping at the first failure and returning its message,
 * or null when all load. Changes to UnitPaths mark the project modified and schedule validation.
 * LoadModel and UpdateModel copy the paths from and to a UnitLibraryConfig.
 */
using Brirotra.Io;
using Brirotra.Logger;
using Drarelix.Natrix.Middleware;
using Brirotra.Natrix.LayerUIControls.ViewModels.Dialogs;
using Brirotra.Natrix.Project;
using Brirotra.Natrix.Storage;
using Brirotra.Natrix.Storage.Drive;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Events;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace Brirotra.Natrix.LayerUIControls.ViewModels
{
    public class UnitLibraryViewModel : BindableBase
    {
        private readonly IProject _project;
        private UnitSearchPath _selectedPath;
        private readonly ISystemDialogService _dialogService;

        public ObservableCollection<UnitSearchPath> UnitPaths { get; }

        public UnitSearchPath SelectedPath
        {
            get => _selectedPath;
            set => SetProperty(ref _selectedPath, value);
        }

        public ICommand AddNewPathCommand { get; }

        public ICommand DeleteSelectedPathCommand { get; }

        public ICommand ReloadUnitsCommand { get; }

        public ResourceManager ResourceManager { get; }

        public UnitLibraryViewModel(ISystemDialogService dialogService, IProject project)
        {
            _project = project;
            _dialogService = dialogService;

            ResourceManager= new ResourceManager(true);


            UnitPaths = new ObservableCollection<UnitSearchPath>();
            AddNewPathCommand = new DelegateCommand(AddNewPath);
            // ObservesProperty re-evaluates the can-execute check whenever SelectedPath changes,
            // so deleting needs a selection.
            DeleteSelectedPathCommand = new DelegateCommand(DeleteSelectedPath, () => SelectedPath != null)
                .ObservesProperty(() => SelectedPath);
            ReloadUnitsCommand = new DelegateCommand(ShowUnitBrowser);
            // Both callbacks call OnChanged, so adding, removing or clearing paths marks the
            // project modified and schedules revalidation.
            UnitPaths.Subscribe(_ => OnChanged(), _ => OnChanged());
        }

        private void OnChanged()
        {
            _project.SetModified();
            _project.ValidateProject();
        }

        public string Validate()
        {
            ResourceManager.Reset(true);
            
            foreach (var unitPath in UnitPaths)
            {
                try
                {
                    // The base directory is the project file's folder as seen through storage; it
                    // must be a FileStorageItem with a file system path, otherwise loading fails
                    // for this entry.
                    string unitBasePath = ((_project.Storage.GetInfo(System.IO.Path.GetDirectoryName(_project.FilePath)) as
                        FileStorageItem)?.FileSystemPath) ?? throw new
                        DirectoryNotFoundException($"Unable to resolve directory {unitPath.Path}");
                    // Stored paths are relative, so each is joined to the base directory and
                    // normalized before loading.
                    var path = PathEx.Normalize(unitBasePath + "/" + unitPath.Path);
                    
                    ResourceManager.LoadDirectory(path);
                }
                catch (Exception ex)
                {
                    return $"Failed to parse units in directory '{unitPath.Path}'. Validate specified paths in the Settings tab.\n" +
                        $"Detailed error message: {ex.Message}";
                }
            }
            return null;
        }

        public void ShowUnitBrowser()
        {
            // Loading happens before the browser opens, so it shows the library as currently
            // configured.
            var errorMessage = Validate();
            if (!string.IsNullOrWhiteSpace(errorMessage))
            {
                AppLog.WriteError("UnitsLibrary", errorMessage);
                _dialogService.ShowErrorDialog(errorMessage, MessageBoxButton.OK);
                return;
            }
            
            var parameters = new DialogParameters
            {
                { "AddButton", false },
                { "ShowAdvanced", true },
                { "WindowTitle", "Unit Browser" },
                { "Units", ResourceManager.UnitLibrary },
                { "Filter", UnitFilter.AllUnits },
                {
                    "ReloadAction", new Action(() =>
                    {
                        var errorMessage = Validate();
                        if (errorMessage != null)
                        {
                            throw new Exception(errorMessage);
                        }
                    })
                }
            };
            
            
            _dialogService.ShowDialog("/Modules/ModelModule/Dialogs/UnitBrowserDialog", parameters, result =>
            {
            });
        }

        private void DeleteSelectedPath()
        {
            UnitPaths.Remove(SelectedPath);
            SelectedPath = null;
        }

        private void AddNewPath()
        {
            // The selection is cleared first, so after a cancelled browse nothing is selected.
            SelectedPath = null;
            var path = BrowseDirectory();
            if(path == null)
                return;
            UnitPaths.Add(new UnitSearchPath(path));
        }

        private string BrowseDirectory()
        {
            string initialDirectory = ((_project.Storage.GetInfo(System.IO.Path.GetDirectoryName(_project.FilePath)) as
                FileStorageItem)?.FileSystemPath);

            var str = _dialogService.ShowOpenDirectoryBrowserDialog(initialDirectory, null);
            if (str == null)
            {
                return null;
            }

            // Returns the chosen folder relative to the project's folder, matching how Validate
            // joins paths; null means the user cancelled.
            return PathEx.GetRelativePath(initialDirectory, str);
        }

        public void LoadModel(UnitLibraryConfig model)
        {
            // Clearing and refilling UnitPaths fires change callbacks for each step; the old
            // selection is restored by path string, or becomes null if that path is gone.
            var selected = SelectedPath?.Path;
            UnitPaths.Clear();
            foreach (var path in model.Paths)
            {
                UnitPaths.Add(new UnitSearchPath(path));
            }

            SelectedPath = UnitPaths.FirstOrDefault(x => x.Path == selected);
        }

        public void UpdateModel(UnitLibraryConfig model)
        {
            model.Paths.Clear();
            foreach (var path in UnitPaths)
            {
                model.Paths.Add(path.Path);
            }
        }
    }
}
