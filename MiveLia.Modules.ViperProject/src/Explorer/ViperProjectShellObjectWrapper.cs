/*
 * Wraps the shell object for a project folder with a project view model, adding a load-state icon
 * overlay, an expand action and project entries in the context menu. The view model is built from
 * the wrapper's FileSystemPath and replaced whenever that path changes, and its HasLoadErrors and
 * IsLoaded changes refresh the overlay. Expand and the context menu both take the first
 * "*.improjv" file listed in the project directory as the command parameter, which is null when no
 * file matches.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using QuaneniaSoftware.Shell;
using QuaneniaSoftware.Windows.Controls;
using QuaneniaSoftware.Windows.Themes;
using Brirotra;
using Drarelix.Viper.Infrastructure.Api.FileSystem;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Viper.ViewModels.Shell;
using MiveLia.Wpf.Utils;
using System.ComponentModel;
using System.Linq;
using System.Reactive;

namespace MiveLia.Modules.ViperProject.Explorer;

public class ViperProjectShellObjectWrapper : ViewModelShellObjectWrapper, IHasContextMenu, IExpandable
{
    private readonly IReadOnlyFileSystem _fileSystem;
    /// <summary>
    /// Receives a FileSystemPath built from the wrapper's current path string; each returned view
    /// model is owned by this wrapper until DisposeViewModel.
    /// </summary>
    private readonly Func<FileSystemPath, ViperProjectShellViewModel> _createViewModel;

    public ViperProjectShellObjectWrapper(IShellService shellService, IShellObject wrappedShellObject,
        IReadOnlyFileSystem fileSystem, Func<FileSystemPath, ViperProjectShellViewModel> createViewModel)
        : base(shellService, wrappedShellObject)
    {
        _fileSystem = fileSystem;
        _createViewModel = createViewModel;
        // ViewModel must be set before UpdateIconOverlay reads its load state.
        ViewModel = CreateViewModel();
        PropertyChanged += OnPropertyChanged;
        UpdateIconOverlay();
    }

    public ViperProjectShellViewModel ViewModel { get; private set; }

    public void Expand()
    {
        // FirstOrDefault yields null when nothing matches; CanExecute then decides whether the
        // command accepts that.
        var projectFile = _fileSystem.EnumerateFilePaths(ViewModel.ProjectDirectory, false, new[] {"*.improjv"}).FirstOrDefault();
        if (ViewModel.ExpandCommand.CanExecute(projectFile)) ViewModel.ExpandCommand.Execute(projectFile);
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only the two load-state properties affect the overlay; other changes are ignored.
        if (e.PropertyName is nameof(ViperProjectShellViewModel.HasLoadErrors) or nameof(ViperProjectShellViewModel.IsLoaded))
        {
            UpdateIconOverlay();
        }
    }

    private void OnPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(FileSystemPath))
        {
            // The old view model is detached and disposed before its replacement is created for
            // the new path.
            DisposeViewModel();
            ViewModel = CreateViewModel();
            UpdateIconOverlay();
        }
    }

    /// <summary>
    /// Without load errors the menu starts with View Project Messages, Reload Project and a
    /// separator, followed by the existing items. With load errors, a separator is inserted at
    /// index 1 and the heading at 0, giving heading, View Project Messages, separator, Reload
    /// Project, separator.
    /// </summary>
    public void OnContextMenu(ContextMenu menu)
    {
        var projectFile = _fileSystem.EnumerateFilePaths(ViewModel.ProjectDirectory, false, new[] {"*.improjv"}).FirstOrDefault();

        menu.Items.Insert(0, new MenuItem
        {
            Header = "View Project Messages",
            Icon = new DynamicImage {Width = 16, Height = 16, Source = Images.FromResource("IconsExtra/Project_64x.png", "MiveLia.Wpf")},
            CommandParameter = projectFile,
            Command = ViewModel.ShowProjectMessagesCommand
        });
        
        menu.Items.Insert(1, new MenuItem
        {
            Header = "Reload Project",
            Icon = new DynamicImage {Width = 16, Height = 16, Source = Images.FromResource("IconsVS/Refresh.png", "MiveLia.Wpf")},
            CommandParameter = projectFile,
            Command = ViewModel.ReloadCommand
        });
        
        menu.Items.Insert(2, new Separator());
        var vm = ViewModel;
        // The property pattern matches only a loaded view model that has load errors; a null view
        // model fails the match.
        if (vm is { IsLoaded: true, HasLoadErrors: true })
        {
            menu.Items.Insert(1, new Separator());
            menu.Items.Insert(0, new MenuItem
            {
                Style = (Style)Application.Current.FindResource(SharedResourceKeys.MenuHeadingStyleKey),
                Header = $"Project contains load errors.\nView Project Messages to inspect.",
                Background = Brushes.DarkRed
            });
        }
    }

    /// <summary>
    /// Load errors take priority over the loaded state: HasLoadErrors true shows the error overlay
    /// even when IsLoaded is false, and the unknown overlay appears only when both are false.
    /// </summary>
    private void UpdateIconOverlay()
    {
        if (ViewModel.HasLoadErrors)
        {
            SmallIconOverlay = Images.FromResource("IconsVS/OverlayError.png", "MiveLia.Wpf");
        }
        else if (ViewModel.IsLoaded)
        {
            SmallIconOverlay = Images.FromResource("IconsVS/OverlayOK.png", "MiveLia.Wpf");
        }
        else
        {
            SmallIconOverlay = Images.FromResource("IconsVS/OverlayUnknown.png", "MiveLia.Wpf");
        }
    }

    private ViperProjectShellViewModel CreateViewModel()
    {
        var viewModel = _createViewModel(new FileSystemPath(FileSystemPath));
        viewModel.PropertyChanged += OnViewModelPropertyChanged;
        viewModel.ShowProjectMessagesCommand.CanExecuteChanged += OnCanExecuteChanged;
        viewModel.ReloadCommand.CanExecuteChanged += OnCanExecuteChanged;
        viewModel.ExpandCommand.CanExecuteChanged += OnCanExecuteChanged;
        return viewModel;
    }

    /// <summary>
    /// Removes the four handlers added in CreateViewModel, then disposes the view model.
    /// </summary>
    public override void DisposeViewModel()
    {
        ViewModel.ExpandCommand.CanExecuteChanged -= OnCanExecuteChanged;
        ViewModel.ReloadCommand.CanExecuteChanged -= OnCanExecuteChanged;
        ViewModel.ShowProjectMessagesCommand.CanExecuteChanged -= OnCanExecuteChanged;
        ViewModel.PropertyChanged -= OnViewModelPropertyChanged;
        ViewModel.Dispose();
    }
}
