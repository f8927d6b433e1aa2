/*
 * Acts as the view model of one open text file in a syntax editor. LoadFile reads the file through
 * a StreamReader that detects a byte order mark, and keeps the detected encoding and the first
 * line terminator so SaveFile writes them back. Argument lists passed to LoadFile, SaveFile or
 * Configure can override these, as well as the language, text, icon and designer template. When
 * monitoring is enabled, a FileSystemWatcher restarts a one-second timer on each change, and the
 * tick reloads the text, asking first if there are unsaved edits. Selections made before a view is
 * attached wait for the EditorView setter.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using QuaneniaSoftware.Text;
using QuaneniaSoftware.Text.Implementation;
using QuaneniaSoftware.Text.Languages.Python;
using QuaneniaSoftware.Text.Languages.Xml.Implementation;
using QuaneniaSoftware.Text.Parsing;
using QuaneniaSoftware.Text.Searching;
using QuaneniaSoftware.Text.Utility;
using QuaneniaSoftware.Windows.Controls.SyntaxEditor;
using QuaneniaSoftware.Windows.Extensions;
using MiveLia.Modules.SolutionExplorer.Api;
using MiveLia.Modules.SyntaxEditor.Api;
using MiveLia.Modules.SyntaxEditor.Properties;
using MiveLia.Shell.Api.Document;
using MiveLia.Shell.Api.Menu;
using MiveLia.Shell.Api.Services;
using static MiveLia.Shell.Api.Services.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using QuaneniaSoftware.Text.Languages.DotNet;
using Prism.Dialogs;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

// ReSharper disable CheckNamespace
namespace MiveLia.Modules.SyntaxEditor.ViewModels
{
    internal class SyntaxDocumentViewModel : EditorDocument, IFileDocument, ISaveableDocument, ISyntaxDocument
    {
        #region // Fields ...............................................................................
        /// <summary>
        /// Shared across documents; it receives this document's search results and parse errors,
        /// replacing whatever another document put there.
        /// </summary>
        private readonly ISyntaxEditorService _syntaxEditorService;

        private readonly ISystemDialogService _dialogService;
        /// <summary>
        /// Used both as the fallback decoding when loading and as the encoding for saving.
        /// </summary>
        private Encoding _encoding;
        private LineTerminator _lineTerminator;
        private string _description;
        private ImageSource _icon;
        private bool _isActive;
        private bool _isOpen;
        private bool _isFloating;
        private bool _isSelected;
        private string _title;

        private IEditorView _editorView;
        private bool _isOverwriteModeActive;
        private double _zoomLevel;

        private ControlTemplate _designerTemplate;
        private TabLayoutMode _tabLayoutMode;
        #endregion  // Fields


        #region // Constructor .........................................................................
        /// <summary>
        /// Constructs a new instance of the <see cref="SyntaxDocumentViewModel"/> class.
        /// </summary>
        public SyntaxDocumentViewModel(ISyntaxEditorService syntaxEditorService, ISystemDialogService dialogService)
        {
            _syntaxEditorService = syntaxEditorService;
            _dialogService = dialogService;

            // These defaults apply until LoadFile or Configure overrides them: UTF-8 without a
            // byte order mark, LF line endings and 100% zoom.
            Encoding = new UTF8Encoding(false);
            LineTerminator = LineTerminator.Newline;
            ZoomLevel = 1;

            Icon = Images.FromResource("IconsVS/CSFile.png", "MiveLia.Wpf");
            SetLanguageCommand = new DelegateCommand<Language>(SetLanguage);
            // CanExecute is checked before the step, so the limits are soft: from 2.95 one more
            // increase gives 3.05, and decreasing likewise stops only after passing 0.5.
            // ObservesProperty re-queries CanExecute whenever ZoomLevel changes.
            IncreaseZoomLevelCommand =
                new DelegateCommand(() => { ZoomLevel += 0.1; }, () => ZoomLevel < 3.0D)
                    .ObservesProperty(() => ZoomLevel);

            DecreaseZoomLevelCommand =
                new DelegateCommand(() => { ZoomLevel -= 0.1; }, () => ZoomLevel > 0.5D)
                    .ObservesProperty(() => ZoomLevel);
            UpdateUserInterfaceCommand = new DelegateCommand(OnUpdateUserInterface);
            SyntaxEditorViewSearchCommand = new DelegateCommand<EditorViewSearchEventArgs>(OnSyntaxEditorViewSearch);

            // One-shot debounce timer: each watcher Changed event restarts it and each tick stops
            // it, so a burst of writes leads to a single reload one second after the last event.
            _reloadTimer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(1) };
            _reloadTimer.Tick += ReloadTimerTick;
        }

        /// <summary>
        /// Publishes the view's latest result set to the shared service so other parts of the shell
        /// see it, then reports it on the status bar.
        /// </summary>
        private void OnSyntaxEditorViewSearch(EditorViewSearchEventArgs args)
        {
            _syntaxEditorService.SearchResult = args.ResultSet;
            UpdateStatusBarMessage(args.ResultSet);
        }

        ~SyntaxDocumentViewModel()
        {
        }
        #endregion  // Constructors


        #region // Methods ............................................................................

        /// <summary>
        /// Refreshes the shared error list from the current parse data; when the parse data offers
        /// no error provider the list is left as it was, so errors from an earlier parse stay
        /// visible.
        /// </summary>
        private void OnUpdateUserInterface()
        {
            if (ParseData is IParseErrorProvider parseErrorProvider)
            {
                _syntaxEditorService.Errors.Clear();
                _syntaxEditorService.Errors.AddRange(parseErrorProvider.Errors.Select(error=> new ErrorRow(this, error)));
            }

            switch (ParseData)
            {
                case IDotNetParseData _:
                case IPythonParseData _:
                case IXmlParseData _:
                    break;
            }
        }

        private void UpdateStatusBarMessage(ISearchResultSet set)
        {
            // For FindText "foo" with zero results the message ends in "foo (not found)"; an empty
            // FindText never gets the suffix, even when there are no results.
            var message = $"Search {set.OperationType}: " + set.Options.FindText;
            if (!string.IsNullOrEmpty(set.Options.FindText) && set.Results.Count == 0)
            {
                message += " (not found)";
            }

            DocumentService.ShellStatusMessage = message;
        }

        /// <summary>
        /// Called when the text in the document has changed.
        /// </summary>
        protected override void OnTextChanged(TextSnapshotChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Raising Text lets bindings to Text, including the ISyntaxDocument.Text forwarder,
            // pick up edits made in the editor.
            NotifyPropertyChanged(nameof(Text));
        }

        /// <summary>
        /// Sets the language of the document.
        /// </summary>
        /// <param name="language">The new language to use.</param>
        public void SetLanguage(Language language)
        {
            // Passing through PlainText first means the final assignment is a change whenever the
            // target is not plain text, even if it equals the language set before the call. Unlike
            // Configure, this always replaces the description and the icon.
            Language = SyntaxLanguage.PlainText;
            Language = language.Syntax;
            Description = language.Name;
            Icon = language.Icon;
        }

        /// <summary>
        /// Called when the file name of the document has changed.
        /// </summary>
        protected override void OnFileNameChanged(StringPropertyChangedEventArgs e)
        {
            var fileName = e.NewValue;

            Title = Path.GetFileName(fileName);

            // The shell icon for the extension is copied into a WPF bitmap and frozen, which makes
            // it read-only and usable from other threads; the using block then disposes the icon
            // wrapper after the copy.
            using (var icon = ShellIcon.GetSmallIconFromExtension(fileName))
            {
                Icon = Imaging.CreateBitmapSourceFromHIcon(
                    icon.Handle,
                    Int32Rect.Empty,
                    BitmapSizeOptions.FromEmptyOptions());
                Icon.Freeze();
            }
            
            base.OnFileNameChanged(e);
        }

        /// <summary>
        /// Decides the terminator from the first line break only: "a\r\nb" gives
        /// CarriageReturnNewline, "a\nb" gives Newline, "a\rb" or text ending in a lone \r gives
        /// CarriageReturn, and text with no break at all defaults to CarriageReturnNewline.
        /// Different endings later in the text are not considered.
        /// </summary>
        internal static LineTerminator GetLineTerminator(string text)
        {
            var index = text.IndexOfAny(new [] { '\r', '\n' });
            if (index == -1)
            {
                return LineTerminator.CarriageReturnNewline;
            }

            if (text[index] != '\r')
            {
                return LineTerminator.Newline;
            }

            if (index + 1 < text.Length && text[index + 1] == '\n')
            {
                return LineTerminator.CarriageReturnNewline;
            }

            return LineTerminator.CarriageReturn;
        }

        /// <summary>
        /// Loads a file given its path.
        /// </summary>
        /// <param name="path">The full path to the file to load.</param>
        /// <param name="args"></param>
        [SuppressMessage("ReSharper", "RedundantStringFormatCall")]
        public void LoadFile(string path, params object[] args)
        {
            // FileName is set before reading, so OnFileNameChanged updates Title and Icon even if
            // the read then throws.
            path = Path.GetFullPath(path);
            FileName = path;

            // Configure runs before the reader is created, so an Encoding argument becomes the
            // fallback used when the file has no byte order mark.
            Configure(args);
            using (var reader = new StreamReader(path, Encoding, true))
            {
                var text = reader.ReadToEnd();
                // CurrentEncoding is read after ReadToEnd because the reader detects a byte order
                // mark only once it has read. With a UTF-8 BOM the result has a non-empty
                // preamble, which EncodingDescription shows as BOM.
                Encoding = reader.CurrentEncoding;
                SetText(text);
                LineTerminator = GetLineTerminator(text);

                // The setting is checked again on each tick, so switching it off stops reloads
                // from an existing watcher.
                if (Settings.Default.MonitorExternalFileChanges)
                {
                    StartFileWatcher(path);
                }
            }
        }


        // these fields are kept in vm, since they need updating in the context of the background thread per document.
        private FileSystemWatcher _fileSystemWatcher;
        private DispatcherTimer _reloadTimer;
        /// <summary>
        /// Holds the selection requested by Select while no view is attached; the EditorView setter
        /// applies and clears it, and a later Select replaces it.
        /// </summary>
        private TextRange? _pendingSelection;


        private void StartFileWatcher(string path)
        {
            var directory = Path.GetDirectoryName(path);
            var fileName = Path.GetFileName(path);

            if(path==_fileSystemWatcher?.Path)
            {
                return;            
            }

            if (_fileSystemWatcher != null)
            {
                // Handlers are detached before disposal so the old watcher can no longer reach
                // this document.
                _fileSystemWatcher.Renamed -= FileSystemWatcherRenamed;
                _fileSystemWatcher.Deleted -= FileSystemWatcherDeleted;
                _fileSystemWatcher.Changed -= FileSystemWatcherChanged;
                _fileSystemWatcher.Dispose();
                _fileSystemWatcher = null;
            }

            // Watches only this file's name inside its folder, not subfolders: FileName covers
            // deletes and renames, and LastWrite covers content edits.
            _fileSystemWatcher = new FileSystemWatcher
                {
                    Path = directory,
                    Filter = fileName,
                    EnableRaisingEvents = true,
                    NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
                    IncludeSubdirectories = false
                };

            _fileSystemWatcher.Renamed += FileSystemWatcherRenamed;
            _fileSystemWatcher.Deleted += FileSystemWatcherDeleted;
            _fileSystemWatcher.Changed += FileSystemWatcherChanged;
        }

        public IEditorView EditorView
        {
            get => _editorView;
            set
            {
                // Only a real change of view applies the pending selection; setting the same view
                // again does nothing.
                if (SetProperty(ref _editorView, value))
                {
                    if (_pendingSelection.HasValue && value != null)
                    {
                        value.Selection.SelectRange(_pendingSelection.Value);
                        _pendingSelection = null;
                    }
                }
            }
        }

        public void Select(TextRange range)
        {
            if (EditorView != null)
            {
                EditorView.Selection.SelectRange(range);
                _pendingSelection = null;
            }
            else
            {
                _pendingSelection = range;
            }
        }

        /// <summary>
        /// When true, the next timer tick is consumed without reloading; SilentUpdate clears it.
        /// </summary>
        private bool _ignoreNextAutoLoad;

        private void ReloadTimerTick(object sender, EventArgs e)
        {
            // Stopping here makes the timer fire once per burst; only a new Changed event starts
            // it again.
            var timer = (DispatcherTimer)sender;
            timer.Stop();

            // While this flag is set, the next tick is skipped.
            if (_ignoreNextAutoLoad)
            {
                _ignoreNextAutoLoad = false;
                return;
            }

            if (!Settings.Default.MonitorExternalFileChanges)
            {
                return;
            }

            try
            {
                // A reload would lose unsaved edits, so the user must confirm it; any choice other
                // than OK keeps the editor text and the modified flag as they are.
                if (IsModified)
                {
                    var result = _dialogService.ShowQuestionDialog(
                        "The file has unsaved changes inside this editor and has been changed externally.\n" +
                        "Do you want to reload it and lose the changes made in the source editor?\n\n" + FileName,
                        MessageBoxButton.OKCancel, "_Yes", "_No", "_Reload file", "_Cancel", "Do this for all items", false, null, "Reload");

                    if (result?.Result == ButtonResult.OK)
                    {
                        var newText = File.ReadAllText(FileName, Encoding);
                        SilentUpdate(newText);
                        IsModified = false;
                    }

                    return;
                } 
                    
                {
                    // With no unsaved edits the external content is taken over without asking,
                    // decoded with the encoding found at load.
                    var newText = File.ReadAllText(FileName, Encoding);
                    SilentUpdate(newText);
                }
            }
            catch (Exception ex)
            {
                // Read failures are reported in a dialog instead of being thrown out of the timer
                // callback.
                _dialogService.ShowErrorDialog(ex.Message, MessageBoxButton.OK, "_Yes", "_No", "_OK", "_Cancel", "Do this for all items", false);
            }
        }

        /// <summary>
        /// Replaces the whole text as one AutoReplace change that keeps the current selection, then
        /// clears the modified flag because the buffer again matches the file on disk.
        /// </summary>
        private void SilentUpdate(string newText)
        {
            var options = new TextChangeOptions { RetainSelection = true };
            var change = CurrentSnapshot.CreateTextChange(TextChangeTypes.AutoReplace, options);

            _ignoreNextAutoLoad = false;
            change.SetText(newText, false);
            change.Apply();

            IsModified = false;
        }

        private void FileSystemWatcherChanged(object sender, FileSystemEventArgs e)
        {
            // Stop followed by Start restarts the one-second interval, so the reload waits for
            // writes to settle.
            _reloadTimer?.Stop();
            _reloadTimer?.Start();
        }

        private void FileSystemWatcherDeleted(object sender, FileSystemEventArgs e)
        {
            // Watcher events arrive on a worker thread, so the flag is set through the dispatcher;
            // marking the document modified keeps its content counted as unsaved once the file is
            // gone.
            DispatcherHelper.Invoke(() =>
            {
                IsModified = true;
            });
        }

        private void FileSystemWatcherRenamed(object sender, RenamedEventArgs e)
        {
            // Follows the file to its new name: FileName changes, which updates Title and Icon,
            // and the same watcher is pointed at the new folder and name.
            DispatcherHelper.Invoke(() =>
            {
                FileName = e.FullPath;
                var watcher = (FileSystemWatcher)sender;
                watcher.Path = Path.GetDirectoryName(FileName);
                watcher.Filter = Path.GetFileName(FileName);
            });
        }

        /// <summary>
        /// Arguments are applied first, so a passed Encoding or LineTerminator is used for this
        /// write and kept for later saves; the path is made absolute and becomes the document's
        /// FileName.
        /// </summary>
        public void SaveFile(string path, params object[] args)
        {
            Configure(args);
            path = Path.GetFullPath(path);
            FileName = path;

            base.SaveFile(path, Encoding, LineTerminator);
        }

        /// <summary>
        /// Configure this instance with the specified arguments.
        /// </summary>
        /// <param name="args">The item argument.</param>
        public void Configure(params object[] args)
        {
            // Null means there is nothing to apply; null elements in the array, and values of
            // types not listed below, match no case and are skipped.
            if (args == null)
            {
                return;
            }

            foreach (var t in args)
            {
                switch (t)
                {
                    case Encoding encoding:
                        Encoding = encoding;
                        continue;
                    case LineTerminator lineTerminator:
                        LineTerminator = lineTerminator;
                        continue;
                    case string text:
                        Text = text;
                        continue;
                    case IFileExtensionAssociation fileExtensionAssociation:
                        Icon = fileExtensionAssociation.Icon;
                        Description = fileExtensionAssociation.Name;
                        continue;
                    // Nested configurations are flattened recursively, so their arguments are
                    // applied in order at this point in the list.
                    case IEditorConfiguration editorConfiguration:
                        Configure(editorConfiguration.Arguments.ToArray());
                        continue;
                    // Icon and Description come from the language only while still null, so an
                    // earlier file extension association in the same list wins over it; a null
                    // Syntax falls back to plain text.
                    case Language language:
                        Language = SyntaxLanguage.PlainText;
                        Language = language.Syntax ?? SyntaxLanguage.PlainText;
                        Icon ??= language.Icon;
                        Description ??= language.Name;
                        continue;
                    case ControlTemplate template:
                        DesignerTemplate = template;
                        break;
                }
            }
        }
        #endregion  // Methods


        #region // Properties .........................................................................

        public Encoding Encoding
        {
            get => _encoding;
            set
            {
                // EncodingDescription depends on Encoding, so it is re-announced only when
                // Encoding really changes.
                if (SetProperty(ref _encoding, value))
                {
                    NotifyPropertyChanged(nameof(EncodingDescription));
                }
            }
        }

        /// <summary>
        /// Appends BOM when the encoding's preamble is non-empty: new UTF8Encoding(false) gives
        /// just the name, while UTF8Encoding(true) adds BOM.
        /// </summary>
        public string EncodingDescription => $"{Encoding?.EncodingName} {(Encoding?.Preamble.IsEmpty??false ? "" : "BOM")}";

        public LineTerminator LineTerminator
        {
            get => _lineTerminator;
            set => SetProperty(ref _lineTerminator, value);
        }

        public string Description
        {
            get => _description;
            set => SetProperty(ref _description, value);
        }

        public ImageSource Icon
        {
            get => _icon;
            set => SetProperty(ref _icon, value);
        }

        public bool IsActive
        {
            get => _isActive;
            set => SetProperty(ref _isActive, value);
        }

        public bool IsOpen
        {
            get => _isOpen;
            set => SetProperty(ref _isOpen, value);
        }

        public bool IsFloating
        {
            get => _isFloating;
            set => SetProperty(ref _isFloating, value);
        }

        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public bool IsTool => false;
        public string SerializationId => GetType().FullName;

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public string WindowGroupName => null;

        public TabFlashMode TabFlashMode => TabFlashMode.None;

        public System.Windows.Media.Color TabTintColor => Colors.Transparent;

        public MenuManager MenuManager { get; } = new MenuManager();

        public MenuManager ToolBarManager { get; } = new MenuManager();

        public MenuManager StatusBarManager { get; } = new MenuManager();

        public ICommand SetLanguageCommand { get; }

        public TabLayoutMode TabLayoutMode
        {
            get => _tabLayoutMode;
            set => SetProperty(ref _tabLayoutMode, value);
        }

        /// <summary>
        /// Gets or sets a value indicating whether overwrite mode is active.
        /// </summary>
        public bool IsOverwriteModeActive
        {
            get => _isOverwriteModeActive;
            set => SetProperty(ref _isOverwriteModeActive, value);
        }

        /// <summary>
        /// Gets or sets the zoom level.
        /// </summary>
        public double ZoomLevel
        {
            get => _zoomLevel;
            set => SetProperty(ref _zoomLevel, value);
        }

        /// <summary>
        /// Gets the command that increases the zoom level.
        /// </summary>
        /// <value>The command that increases the zoom level.</value>
        public ICommand IncreaseZoomLevelCommand { get; }

        /// <summary>
        /// Gets the command that decreases the zoom level.
        /// </summary>
        /// <value>The command that decreases the zoom level.</value>
        public ICommand DecreaseZoomLevelCommand { get; }

        [SuppressMessage("ReSharper", "IdentifierTypo")]
        public ICommand UpdateUserInterfaceCommand { get; }
        public ICommand SyntaxEditorViewSearchCommand { get; }

        public ControlTemplate DesignerTemplate
        {
            get => _designerTemplate;
            set => SetProperty(ref _designerTemplate, value);
        }

        /// <summary>
        /// Stores and announces a value only on a real change, judged by
        /// EqualityComparer&lt;T&gt;.Default; the return value lets setters such as Encoding and
        /// EditorView run follow-up work only then.
        /// </summary>
        protected virtual bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(storage, value))
            {
                return false;
            }

            storage = value;
            NotifyPropertyChanged(propertyName);
            return true;
        }


        public string SaveDescription => "Text content has changed";

        public Task SaveAsync()
        {
            SaveFile(FileName);
            return Task.CompletedTask;
        }

        public IEnumerable<ISaveAction> GetSaveActions()
        {
            yield return new SaveAction(FileName, null, SaveAsync);
        }
        #endregion

        public override string ToString()
        {
            return Title;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                // Resets the language to plain text, disposes the watcher, stops the timer and
                // drops the view and template references so this document no longer holds them.
                Language=SyntaxLanguage.PlainText;
                _fileSystemWatcher?.Dispose(); _fileSystemWatcher = null;
                _reloadTimer?.Stop(); _reloadTimer = null;
                _designerTemplate = null;
                _editorView = null;
                
            }
        }

       

        public void UpdateArgs(params object[] args)
        {
        }

        /// <summary>
        /// Explicit interface member that forwards to Text, so reads and writes go through the
        /// document's own Text property.
        /// </summary>
        string ISyntaxDocument.Text
        {
            get => Text;
            set => Text = value;
        }
    }
}
