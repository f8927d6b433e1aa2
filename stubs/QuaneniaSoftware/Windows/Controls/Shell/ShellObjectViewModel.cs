// Stand-in for QuaneniaSoftware.Windows.Controls.Shell (the suite's shell tree controls): the view
// model of a shell object and the item adapter of a shell tree.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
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

        public void StartWatching() => Model.StartWatching();

        public void StopWatching() => Model.StopWatching();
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
