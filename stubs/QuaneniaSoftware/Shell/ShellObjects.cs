// Stand-in for QuaneniaSoftware.Shell (the suite's shell object model): file-system objects only.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Windows.Media;

namespace QuaneniaSoftware.Shell
{
    public enum ShellObjectKind
    {
        Unknown,
        File,
        Directory,
        Folder,
        ToolExtra
    }

    /// <summary>
    /// A file, folder or virtual item shown in a shell tree.
    /// </summary>
    public interface IShellObject : INotifyPropertyChanged
    {
        string Name { get; set; }
        string FileSystemPath { get; }
        ShellObjectKind Kind { get; }
        bool IsFolder { get; }
        bool IsVirtual { get; }
        bool IsLink { get; }
        bool AreChildrenLoaded { get; }
        IList<IShellObject> Children { get; }
        bool IsWatching { get; }
        ImageSource SmallIcon { get; set; }
        ImageSource SmallIconOverlay { get; set; }
        void RefreshChildren();
        void StartWatching();
        void StopWatching();
    }

    public interface IShellService
    {
        IShellObject CreateObjectForParsingName(string parsingName);
    }

    /// <summary>
    /// Creates shell objects for file-system paths.
    /// </summary>
    public class WindowsShellService : IShellService
    {
        public virtual IShellObject CreateObjectForParsingName(string parsingName) => new FileSystemShellObject(this, parsingName);
    }

    /// <summary>
    /// A file or directory; a directory lists its entries when its children are first read.
    /// </summary>
    public class FileSystemShellObject : IShellObject
    {
        private readonly IShellService _shellService;
        private ObservableCollection<IShellObject> _children;
        private string _name;

        public FileSystemShellObject(IShellService shellService, string path)
        {
            _shellService = shellService;
            FileSystemPath = path;
            _name = Path.GetFileName(path.TrimEnd(Path.DirectorySeparatorChar));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public string FileSystemPath { get; }

        public ShellObjectKind Kind => IsFolder ? ShellObjectKind.Directory : ShellObjectKind.File;

        public bool IsFolder => Directory.Exists(FileSystemPath);

        public bool IsVirtual => false;

        public bool IsLink => false;

        public bool AreChildrenLoaded => _children != null;

        public IList<IShellObject> Children => _children ??= new ObservableCollection<IShellObject>(
            IsFolder ? Directory.EnumerateFileSystemEntries(FileSystemPath).Select(p => _shellService.CreateObjectForParsingName(p)) : Enumerable.Empty<IShellObject>());

        /// <summary>
        /// Reads the directory entries again on the next access to <see cref="Children"/>.
        /// </summary>
        public void RefreshChildren()
        {
            _children = null;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
        }

        public bool IsWatching { get; private set; }

        public ImageSource SmallIcon { get; set; }

        public ImageSource SmallIconOverlay { get; set; }

        public void StartWatching() => IsWatching = true;

        public void StopWatching() => IsWatching = false;
    }
}
