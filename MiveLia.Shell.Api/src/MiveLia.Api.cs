/*
 * Declares the contracts a docking shell exposes to plug-ins, plus a static gateway for reaching
 * its services. Services looks up each service in Prism's ContainerLocator every time one of its
 * properties is read, so a container must be set before any of them is used. IDockingItem holds
 * the tab and window state shared by documents and tools. ISaveableDocument, ITaggedDocument and
 * ITool build on it, and the enums give the values for tab flashing, tab layout, dock side and
 * tool state.
 */
#pragma warning disable 1591

using Prism.Ioc;

namespace MiveLia.Shell.Api.Services
{
    public static class Services
    {
        /// <summary>
        /// Nothing is cached here: each read calls Resolve again, so whether the same object comes
        /// back depends on how the interface was registered in the container.
        /// </summary>
        public static IDocumentService DocumentService => Prism.Ioc.ContainerLocator.Container.Resolve<IDocumentService>();
        public static ILoggerService LoggerService => Prism.Ioc.ContainerLocator.Container.Resolve<ILoggerService>();
        public static IPreferencesService PreferencesService => Prism.Ioc.ContainerLocator.Container.Resolve<IPreferencesService>();
        public static IResourceService ResourceService => Prism.Ioc.ContainerLocator.Container.Resolve<IResourceService>();
        public static ISystemDialogService SystemDialogService => Prism.Ioc.ContainerLocator.Container.Resolve<ISystemDialogService>();
        public static IOutputWindowService OutputWindowService => Prism.Ioc.ContainerLocator.Container.Resolve<IOutputWindowService>();
    }
}


namespace MiveLia.Shell.Api.Document
{
    public interface IDockingItem : System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        string Description { get; }

        System.Windows.Media.ImageSource Icon { get; }

        bool IsActive { get; set; }

        bool IsOpen { get; set; }

        bool IsFloating { get; set; }

        bool IsSelected { get; set; }

        bool IsTool { get; }

        string SerializationId { get; }

        string Title { get; set; }

        string WindowGroupName { get; }

        TabFlashMode TabFlashMode { get; }

        System.Windows.Media.Color TabTintColor { get; }

        TabLayoutMode TabLayoutMode { get; set; }
    }

    public interface ISaveAction
    {
        // Short name for the resource such as the name of a file.
        string Description { get; }

        // Long description for the action or resource. E.g. a full path for a file.
        string ToolTip { get; }

        /// <summary>
        /// Determines whether the action or resource represented by this object
        /// will be selected for saving by the document when calling SaveAsync.
        /// </summary>
        bool SelectedForSave { get; set; }

        System.Threading.Tasks.Task SaveAsync();
    }

    public interface ISaveableDocument : IDocument, IDockingItem, System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        string SaveDescription { get; }

        bool IsModified { get; set; }

        bool IsReadOnly { get; }

        /// <summary>
        /// Each returned action has its own SelectedForSave flag, so a caller can show the actions
        /// by Description and ToolTip and clear the flag on those it wants left unsaved.
        /// </summary>
        System.Collections.Generic.IEnumerable<ISaveAction> GetSaveActions();
    }

    public interface ITaggedDocument : IDocument, IDockingItem, System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        object Tag { get; set; }
    }

    public enum TabFlashMode
    {
        None,
        Blink,
        Smooth,
    }

    public interface ITool : IDockingItem, System.ComponentModel.INotifyPropertyChanged, System.IDisposable
    {
        /// <summary>
        /// Both properties are settable, so a tool's dock side and its docked, document or
        /// auto-hide state can change after the tool is created.
        /// </summary>
        ToolDockSide DefaultDockSide { get; set; }

        ToolState State { get; set; }
    }

    public enum TabLayoutMode
    {
        Normal,
        Pinned,
        Preview
    }

    public enum ToolDockSide
    {
        Left,
        Top,
        Right,
        Bottom
    }

    public enum ToolState
    {
        Docked,
        Document,
        AutoHide
    }
}

namespace MiveLia.Shell.Api.Services
{
    public interface ILoggerService
    {
        System.Collections.Generic.IEnumerable<LogMessageEventArgs> Messages { get; }

        /// <summary>
        /// Subscribers to this event get LogMessageEventArgs, the same type that the Messages
        /// collection enumerates.
        /// </summary>
        event System.EventHandler<LogMessageEventArgs> Message;
    }
}
