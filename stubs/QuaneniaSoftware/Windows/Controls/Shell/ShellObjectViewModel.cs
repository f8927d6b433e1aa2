// Stand-in for QuaneniaSoftware.Windows.Controls.Shell (the suite's shell tree controls): the view
// model of a shell object and the item adapter of a shell tree.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using QuaneniaSoftware.Shell;
using QuaneniaSoftware.Windows.Controls.Grids;

namespace QuaneniaSoftware.Windows.Controls.Shell
{
    /// <summary>
    /// A node of a shell tree that shows one <see cref="IShellObject"/>.
    /// </summary>
    public class ShellObjectViewModel : INotifyPropertyChanged
    {
        private bool _isExpanded;

        public ShellObjectViewModel(IShellObject model)
        {
            Model = model;
            CreateChildFolderCommand = new ShellCommand(CreateChildFolder);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public IShellObject Model { get; }

        public string Name => Model.Name;

        public string EditingName => Model.FileSystemPath ?? Model.Name;

        public string FileSystemPath => Model.FileSystemPath;

        public ShellObjectKind Kind => Model.Kind;

        public bool IsFolder => Model.IsFolder;

        public bool IsVirtual => Model.IsVirtual;

        public ObservableCollection<ShellObjectViewModel> Children { get; } = new ObservableCollection<ShellObjectViewModel>();

        public bool IsExpanded
        {
            get => _isExpanded;
            set
            {
                _isExpanded = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsExpanded)));
            }
        }

        /// <summary>
        /// Creates a folder named "New folder" (with a number when taken) in this folder.
        /// </summary>
        public ICommand CreateChildFolderCommand { get; }

        private void CreateChildFolder()
        {
            var path = System.IO.Path.Combine(FileSystemPath, "New folder");
            for (var i = 2; System.IO.Directory.Exists(path); i++)
                path = System.IO.Path.Combine(FileSystemPath, $"New folder ({i})");
            System.IO.Directory.CreateDirectory(path);
            Model.RefreshChildren();
        }

        public void StartWatching() => Model.StartWatching();

        public void StopWatching() => Model.StopWatching();
    }

    /// <summary>
    /// A command of the system shell's context menu, named by its verb ("cut", "copy", ...).
    /// </summary>
    public class WindowsShellMenuItemCommand : ICommand
    {
        public WindowsShellMenuItemCommand(string verb)
        {
            Verb = verb;
        }

        public string Verb { get; }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => false;

        public void Execute(object parameter)
        {
        }
    }

    internal sealed class ShellCommand : ICommand
    {
        private readonly Action _execute;

        public ShellCommand(Action execute)
        {
            _execute = execute;
        }

        public event EventHandler CanExecuteChanged { add { } remove { } }

        public bool CanExecute(object parameter) => true;

        public void Execute(object parameter) => _execute();
    }

    /// <summary>
    /// Makes the view models, menus and drag data of a shell tree.
    /// </summary>
    public class ShellObjectItemAdapter : TreeListBoxItemAdapter
    {
        public virtual ContextMenu GetItemContextMenu(TreeListBox ownerControl, IList<ShellObjectViewModel> viewModels) => new ContextMenu();

        protected virtual ShellObjectViewModel CreateShellObjectViewModel(TreeListBox ownerControl, IShellObject shellObject)
            => new ShellObjectViewModel(shellObject);
    }
}
