// Stand-in for the base classes of QuaneniaSoftware.Shell (the suite's shell object model): a shell
// object with settable icons and children, and a wrapper that shows another shell object.
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media;

namespace QuaneniaSoftware.Shell
{
    public enum ShellObjectChangeKind
    {
        Created,
        Destroyed,
        Updated,
        Reloaded
    }

    public class ShellObjectChangedEventArgs : EventArgs
    {
        public ShellObjectChangedEventArgs(ShellObjectChangeKind kind, IShellObject shellObject)
        {
            Kind = kind;
            ShellObject = shellObject;
        }

        public ShellObjectChangeKind Kind { get; }

        public IShellObject ShellObject { get; }
    }

    /// <summary>
    /// A shell object whose children are kept in a list of its own.
    /// </summary>
    public abstract class ShellObjectBase : IShellObject, IDisposable
    {
        private readonly ObservableCollection<IShellObject> _children = new ObservableCollection<IShellObject>();
        private string _name;

        protected ShellObjectBase(IShellService shellService)
        {
            ShellService = shellService;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public event EventHandler<ShellObjectChangedEventArgs> Changed;

        public IShellService ShellService { get; }

        public virtual string Name
        {
            get => _name;
            set
            {
                _name = value;
                RaisePropertyChangedEvent(new PropertyChangedEventArgs(nameof(Name)));
            }
        }

        public virtual object ToolTip { get; set; }

        public virtual string FileSystemPath => null;

        public virtual ShellObjectKind Kind => ShellObjectKind.Unknown;

        public virtual bool IsFolder => false;

        public virtual bool IsVirtual => false;

        public virtual bool IsLink => false;

        public virtual bool AreChildrenLoaded => true;

        public virtual IList<IShellObject> Children => _children;

        public virtual bool IsWatching { get; private set; }

        public int SortOrder { get; set; }

        public virtual ImageSource ExtraLargeIcon { get; set; }
        public virtual ImageSource ExtraLargeIconOverlay { get; set; }
        public virtual ImageSource ExtraLargeThumbnail { get; set; }
        public virtual ImageSource LargeIcon { get; set; }
        public virtual ImageSource LargeIconOverlay { get; set; }
        public virtual ImageSource LargeThumbnail { get; set; }
        public virtual ImageSource MediumIcon { get; set; }
        public virtual ImageSource MediumIconOverlay { get; set; }
        public virtual ImageSource MediumThumbnail { get; set; }
        public virtual ImageSource SmallIcon { get; set; }
        public virtual ImageSource SmallIconOverlay { get; set; }

        public virtual void RefreshChildren()
        {
        }

        public virtual void StartWatching() => IsWatching = true;

        public virtual void StopWatching() => IsWatching = false;

        protected void RaiseChangedEvent(ShellObjectChangedEventArgs e) => Changed?.Invoke(this, e);

        protected void RaisePropertyChangedEvent(PropertyChangedEventArgs e) => PropertyChanged?.Invoke(this, e);

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
        }
    }

    /// <summary>
    /// Shows another shell object: its name, path, kind and children, with icons of its own that
    /// start as the wrapped object's. Property changes of the wrapped object are passed on.
    /// </summary>
    public abstract class ShellObjectWrapper : ShellObjectBase
    {
        protected ShellObjectWrapper(IShellService shellService, IShellObject wrappedShellObject)
            : base(shellService)
        {
            WrappedShellObject = wrappedShellObject;
            SmallIcon = wrappedShellObject.SmallIcon;
            SmallIconOverlay = wrappedShellObject.SmallIconOverlay;
            wrappedShellObject.PropertyChanged += OnWrappedPropertyChanged;
        }

        public IShellObject WrappedShellObject { get; }

        public override string Name
        {
            get => WrappedShellObject.Name;
            set => WrappedShellObject.Name = value;
        }

        public override string FileSystemPath => WrappedShellObject.FileSystemPath;

        public override ShellObjectKind Kind => WrappedShellObject.Kind;

        public override bool IsFolder => WrappedShellObject.IsFolder;

        public override bool IsVirtual => WrappedShellObject.IsVirtual;

        public override bool IsLink => WrappedShellObject.IsLink;

        public override bool AreChildrenLoaded => WrappedShellObject.AreChildrenLoaded;

        public override IList<IShellObject> Children => WrappedShellObject.Children;

        public override void RefreshChildren() => WrappedShellObject.RefreshChildren();

        private void OnWrappedPropertyChanged(object sender, PropertyChangedEventArgs e) => RaisePropertyChangedEvent(e);

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                WrappedShellObject.PropertyChanged -= OnWrappedPropertyChanged;
            }

            base.Dispose(disposing);
        }
    }
}
