/*
 * A view model that lets a user browse image sessions, capture new ones from a camera and draw
 * labelled bounding boxes on them. Session file paths added to SessionFilePaths are loaded by a
 * collection handler into Sessions, and that handler also builds per-track label usage lists and
 * label colours. Sessions are then exposed through a filtered, sorted view that drives selection
 * and next/previous navigation. Selecting a session rebuilds the track list, the undoable
 * annotation collection, the label list and the image size. Drawing runs as start, draw and stop
 * mouse commands. Deletion and undo/redo keep tracks, the annotation collection and usage counts
 * in step through a shared map from each annotation to its owning track.
 */
using Brirotra;
using MiveLia.Modules.ImageSession.Api;
using MiveLia.Modules.ImageSession.Services;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Commands;
using Microsoft.Win32;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using MiveLia.Wpf.UndoRedo;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Threading.Tasks;


namespace MiveLia.Modules.ImageSession.ViewModels;

public class ImageSessionDocumentViewModel : BindableBase, IImageSessionViewModel, IDisposable
{
  #region Auxillary variables

  /// <summary>
  /// Only the zoom commands' CanExecute checks these bounds; the ZoomFactor setter does not clamp,
  /// and each command moves the factor by ZoomChangeStep.
  /// </summary>
  private const double MaxZoomFactor = 4.0;
  private const double MinZoomFactor = 1.0;
  private const double ZoomChangeStep = 0.1;

  private readonly ISystemDialogService _dialogService;
  /// <summary>
  /// Maps track name, then label name, to a list of sessions. A session is appended once per
  /// annotation carrying that label, so the list length is an annotation count: two "cat" boxes in
  /// one session and one in another give a list of three and a UsageCount of 3.
  /// </summary>
  private readonly IDictionary<string, IDictionary<string, List<ImageSessionViewModel>>> _labelUsagesByTrackName;
  /// <summary>
  /// Resolves a session file path to its loaded view model for SelectedSessionFilePath; filled when
  /// paths are added and emptied on a Reset.
  /// </summary>
  private readonly IDictionary<Brirotra.FileSystemPath, ImageSessionViewModel> _imageSessionByFilePath;
  /// <summary>
  /// Records which track each annotation belongs to. Selecting a session fills it, and so does
  /// drawing. DeleteAnnotation, StopDraw and the AllAnnotations change handler read it, so undo and
  /// redo of the flat collection reach the right track.
  /// </summary>
  private readonly IDictionary<ImageSessionLabelTrackAnnotationViewModel, ImageSessionLabelTrackViewModel> _labelTrackOwnerByAnnotation;

  #endregion
  #region Backing fields

  private bool _isModified;
  public bool IsModified
  {
    get => _isModified;
    set => SetProperty(ref _isModified, value);
  }

  private FileSystemPath? _selectedSessionFilePath;
  private FileSystemPath _imagePath;
  private IList<ImageSessionLabelTrackViewModel> _labelTracks;
  private ImageSessionLabelTrackViewModel _selectedLabelTrack;
  private IList<LabelViewModel> _labels;

  #endregion

  private readonly FileService _sessionFileService;

  /// <summary>
  /// Keyed by label name alone and shared by all tracks; UpdateImageInfo and SelectedLabelTrack
  /// index it directly, so every label name they meet must already have an entry.
  /// </summary>
  private IDictionary<string, SolidColorBrush> _labelColors;

  private string _searchString;

  private ImageSessionDocumentMode _mode;

  private FileSystemPath _imageFolderPath;

  private string _fileNameTemplate;

  private AnnotationMode _annotationMode;

  private UndoableCollection<ImageSessionLabelTrackAnnotationViewModel> _allAnnotations;

  private LabelViewModel _activeLabel;

  private ImageSessionLabelTrackAnnotationViewModel _annotationInProgress;

  private ImageSessionViewModel _selectedSession;

  private ImageSessionLabelTrackAnnotationViewModel _selectedAnnotation;

  private double _zoomFactor;

  private Size _imageSize;

  private double _panOffsetX;

  private double _panOffsetY;

  private MouseTool _mouseTool;

  private IEnumerable<string> _predefinedLabels;

  /// <summary>
  /// Pixel position inside the image where the current drag began; Draw does nothing while it is
  /// null and StopDraw clears it.
  /// </summary>
  private Point? _startDrawingPosition;

  public ObservableCollection<FileSystemPath> SessionFilePaths { get; }

  public ObservableCollection<ImageSessionViewModel> Sessions { get; set; }

  /// <summary>
  /// Sorting and filtering happen in this view, not in Sessions, and its current item is what
  /// next/previous navigation moves.
  /// </summary>
  public ICollectionView FilteredSessions { get; }

  public FileSystemPath? SelectedSessionFilePath
  {
    get => _selectedSessionFilePath;
    // A path with no loaded session still updates this property but leaves SelectedSession
    // unchanged.
    set
    {
      if (!SetProperty(ref _selectedSessionFilePath, value))
      {
        return;
      }

      if (value is not null &&
          _imageSessionByFilePath.TryGetValue(value.Value, out ImageSessionViewModel selectedSessionViewModel))
      {
        SelectedSession = selectedSessionViewModel;
      }
    }
  }

  public ImageSessionViewModel SelectedSession
  {
    get => _selectedSession;
    // Setting null stores null but keeps the previous image, tracks and annotations on screen. A
    // non-null value moves the view's current item first so navigation continues from it, then
    // reloads all image data.
    set
    {
      if (!SetProperty(ref _selectedSession, value))
      {
        return;
      }

      if (value == null)
      {
        return;
      }

      if (FilteredSessions.CurrentItem != value)
      {
        FilteredSessions.MoveCurrentTo(value);
      }

      UpdateImageInfo(value);
    }
  }

  public FileSystemPath ImagePath
  {
    get => _imagePath;
    set => SetProperty(ref _imagePath, value);
  }

  public IList<ImageSessionLabelTrackViewModel> LabelTracks
  {
    get => _labelTracks;
    set => SetProperty(ref _labelTracks, value);
  }

  public ImageSessionLabelTrackViewModel SelectedLabelTrack
  {
    get => _selectedLabelTrack;
    // Rebuilds Labels from the usage dictionary of the new track. Each entry gets the label name
    // and whether this track has an annotation with that name. It also gets the usage list length
    // and the shared colour. A track name or label missing from either dictionary throws
    // KeyNotFoundException.
    set
    {
      if (!SetProperty(ref _selectedLabelTrack, value))
      {
        return;
      }
      if (value == null)
      {
        return;
      }
      var currentLabelsByTrack = _labelUsagesByTrackName[value.Name];
      Labels = currentLabelsByTrack
         .Select(l => new LabelViewModel(l.Key, SelectedLabelTrack.Annotations.Any(a => a.Name == l.Key), l.Value.Count, _labelColors[l.Key]))
         .OrderBy(x => x.Name)
         .ToList();
    }
  }

  public ImageSessionLabelTrackAnnotationViewModel SelectedAnnotation
  {
    get => _selectedAnnotation;
    // The IsSelected flag follows this property: the annotation being replaced is cleared and the
    // new one is set.
    set
    {
      if (_selectedAnnotation != null && value != _selectedAnnotation)
      {
        _selectedAnnotation.IsSelected = false;
      }
      if (SetProperty(ref _selectedAnnotation, value) && _selectedAnnotation != null)
      {
        _selectedAnnotation.IsSelected = true;
      }
    }
  }

  public UndoableCollection<ImageSessionLabelTrackAnnotationViewModel> AllAnnotations
  {
    get => _allAnnotations;
    set => SetProperty(ref _allAnnotations, value);
  }

  public ImageSessionLabelTrackAnnotationViewModel AnnotationInProgress
  {
    get => _annotationInProgress;
    set => SetProperty(ref _annotationInProgress, value);
  }

  public IList<LabelViewModel> Labels
  {
    get => _labels;
    set => SetProperty(ref _labels, value);
  }

  public IEnumerable<string> PredefinedLabels
  {
    get => _predefinedLabels;
    set => SetProperty(ref _predefinedLabels, value);
  }

  public LabelViewModel ActiveLabel
  {
    get => _activeLabel;
    set => SetProperty(ref _activeLabel, value);
  }

  public string SearchString
  {
    get => _searchString;
    set
    {
      if (SetProperty(ref _searchString, value))
      {
        FilteredSessions.Refresh();
      }
    }
  }

  public string FileNameTemplate
  {
    get => _fileNameTemplate;
    set => SetProperty(ref _fileNameTemplate, value);
  }

  public ICameraCaptureViewModel CameraCaptureViewModel { get; }

  public FileSystemPath ImageFolderPath
  {
    get => _imageFolderPath;
    set => SetProperty(ref _imageFolderPath, value);
  }

  public ImageSessionDocumentMode ImageSessionDocumentMode
  {
    get => _mode;
    set => SetProperty(ref _mode, value);
  }

  public AnnotationMode AnnotationMode
  {
    get => _annotationMode;
    set => SetProperty(ref _annotationMode, value);
  }

  public Size ImageSize
  {
    get => _imageSize;
    set => SetProperty(ref _imageSize, value);
  }

  public double ZoomFactor
  {
    get => _zoomFactor;
    set => SetProperty(ref _zoomFactor, value);
  }

  public double PanOffsetX
  {
    get => _panOffsetX;
    set => SetProperty(ref _panOffsetX, value);
  }

  public double PanOffsetY
  {
    get => _panOffsetY;
    set => SetProperty(ref _panOffsetY, value);
  }

  public MouseTool MouseTool
  {
    get => _mouseTool;
    set => SetProperty(ref _mouseTool, value);
  }

  public IUndoRedoContext UndoRedoContext { get; }

  public ICommand DeleteImageCommand { get; }

  public ICommand NextSessionCommand { get; }

  public ICommand PreviousSessionCommand { get; }

  public ICommand StartDrawingCommand { get; }

  public ICommand DrawCommand { get; }

  public ICommand StopDrawingCommand { get; }

  public ICommand DeleteAnnotationCommand { get; }

  public ICommand ZoomInCommand { get; }

  public ICommand ZoomOutCommand { get; }

  public ICommand SetPanMouseToolCommand { get; }

  public ICommand SetAnnotateMouseToolCommand { get; }

  public ICommand UndoCommand { get; }

  public ICommand RedoCommand { get; }

  public ICommand KeyDownCommand { get; }

  public ICommand KeyUpCommand { get; set; }

  /// <summary>
  /// Wires collections and commands. The filter and sort are set on the default view before the
  /// SessionFilePaths handler is attached, so every loaded session appears filtered and sorted from
  /// the start.
  /// </summary>
  public ImageSessionDocumentViewModel(ISystemDialogService dialogService)
  {
    _dialogService = dialogService;
    _labels = new List<LabelViewModel>();
    _labelColors = new Dictionary<string, SolidColorBrush>();
    _sessionFileService = new FileService();
    _labelUsagesByTrackName = new Dictionary<string, IDictionary<string, List<ImageSessionViewModel>>>();
    _imageSessionByFilePath = new Dictionary<Brirotra.FileSystemPath, ImageSessionViewModel>();
    _labelTrackOwnerByAnnotation = new Dictionary<ImageSessionLabelTrackAnnotationViewModel, ImageSessionLabelTrackViewModel>();
    PredefinedLabels = new List<string>();

    CameraCaptureViewModel = new CameraCaptureViewModel(dialogService);
    CameraCaptureViewModel.PhotoCaptured += CameraSourceOnPhotoCaptured;

    SessionFilePaths = new ObservableCollection<FileSystemPath>();
    Sessions = new ObservableCollection<ImageSessionViewModel>();

    // The cast below works because WPF gives an ObservableCollection a ListCollectionView as its
    // default view.
    FilteredSessions = CollectionViewSource.GetDefaultView(Sessions);
    FilteredSessions.Filter = FilterItems;
    ((ListCollectionView)FilteredSessions).CustomSort = new ImageSessionViewModelComparer();

    SessionFilePaths.CollectionChanged += SessionsOnCollectionChanged;

    ImageSessionDocumentMode = ImageSessionDocumentMode.Browse;
    ZoomFactor = 1.0;
    MouseTool = MouseTool.Annotate; // Default mode
    UndoRedoContext = new UndoRedoContext();
    AnnotationMode = AnnotationMode.Classification;

    this.DeleteImageCommand = new DelegateCommand<object>(DeleteImage, file => true);

    this.NextSessionCommand = new DelegateCommand(NextSession);

    this.DeleteAnnotationCommand = new DelegateCommand(
      DeleteAnnotation,
      () => SelectedAnnotation != null
    ).ObservesProperty(() => SelectedAnnotation);

    this.PreviousSessionCommand = new DelegateCommand(PreviousSession);

    this.StartDrawingCommand = new DelegateCommand<IInputElement>(StartDrawing);

    this.DrawCommand = new DelegateCommand<IInputElement>(Draw);

    this.StopDrawingCommand = new DelegateCommand<IInputElement>(StopDraw);

    this.ZoomInCommand = new DelegateCommand(
      ZoomIn,
      () => ZoomFactor < MaxZoomFactor
    ).ObservesProperty(() => ZoomFactor);

    this.ZoomOutCommand = new DelegateCommand(
      ZoomOut,
      () => ZoomFactor > MinZoomFactor
    ).ObservesProperty(() => ZoomFactor);

    this.SetAnnotateMouseToolCommand = new DelegateCommand(
      () => this.MouseTool = MouseTool.Annotate,
      () => this.MouseTool != MouseTool.Annotate)
      .ObservesProperty(() => this.MouseTool);

    this.SetPanMouseToolCommand = new DelegateCommand(
      () => this.MouseTool = MouseTool.Pan,
      () => this.MouseTool != MouseTool.Pan)
      .ObservesProperty(() => this.MouseTool);

    UndoCommand = new DelegateCommand(
      () => UndoRedoContext.Undo());

    RedoCommand = new DelegateCommand(
      () => UndoRedoContext.Redo());

    this.KeyDownCommand = new DelegateCommand<object>(KeyDown);

    this.KeyUpCommand = new DelegateCommand<object>(KeyUp);
  }
  /// <summary>
  /// After confirmation, it removes every annotation of every track from the owner map and from the
  /// usage lists, lowering the visible counts. It deletes each track file, the image file and the
  /// session file, then drops the session from the lookup and both collections. If the deleted
  /// session was the selected one, it selects a neighbour; any exception restores the previous
  /// position and shows the message.
  /// </summary>
  private void DeleteImage(object parameter)
  {
    var sessionToDelete = parameter as ImageSessionViewModel;
    if (sessionToDelete == null)
    {
      return;
    }

    var selectedSession = SelectedSession;
    var dialogResult = _dialogService.ShowWarningDialog($"Are you sure you want to delete session {sessionToDelete.SessionFilePath.NameWithoutExtension} and all of its tracks?", MessageBoxButton.YesNo);
    if (dialogResult.Result != ButtonResult.Yes)
    {
      return;
    }

    // Taken before removal so both the fallback below and the error path can return to the old
    // row.
    int currentRowIndex = FilteredSessions.CurrentPosition;

    try
    {
      foreach (var (labelTrackFilePath, labelTrack) in sessionToDelete.LabelTrackByLabelTrackFilePath)
      {
        foreach (var annotation in labelTrack.Annotations)
        {
          labelTrack.DeleteAnnotation(annotation);
          _labelTrackOwnerByAnnotation.Remove(annotation);
          if (_labelUsagesByTrackName[labelTrack.Name][annotation.Name].Remove(sessionToDelete))
          {
            var labelToDecrementUsageCount = Labels.FirstOrDefault(x => x.Name == annotation.Name);
            if (labelToDecrementUsageCount != null)
            {
              labelToDecrementUsageCount.UsageCount -= 1;
            }
          }
        }

        File.Delete(labelTrackFilePath.Path);
      }

      File.Delete(sessionToDelete.ImageFilePath.Path);
      File.Delete(sessionToDelete.SessionFilePath.Path);

      _imageSessionByFilePath.Remove(sessionToDelete.SessionFilePath);
      SessionFilePaths.Remove(sessionToDelete.SessionFilePath);
      Sessions.Remove(sessionToDelete);
      if (selectedSession == sessionToDelete)
      {
        // Prefers the following row. If there is none, the old index now lies one past the end,
        // and stepping back lands on the new last row: deleting row 4 of 5 ends on row 3.
        if (!FilteredSessions.MoveCurrentToNext())
        {
          FilteredSessions.MoveCurrentToPosition(currentRowIndex);
          FilteredSessions.MoveCurrentToPrevious();
        }
        SelectedSession = (ImageSessionViewModel)FilteredSessions.CurrentItem;
      }
    }
    catch (Exception e)
    {
      FilteredSessions.MoveCurrentToPosition(currentRowIndex);
      SelectedSession = (ImageSessionViewModel)FilteredSessions.CurrentItem;
      _dialogService.ShowErrorDialog($"{e.Message}");
    }
  }
  /// <summary>
  /// Collects the session's tracks and their annotations and gives each annotation its label
  /// colour. Each annotation is also recorded against its track. The method then swaps in a fresh
  /// undoable collection, picks the first track and restores the active label. Last, it reads the
  /// image size and resets zoom. The HashSet keeps an annotation that appears twice from entering
  /// AllAnnotations twice.
  /// </summary>
  private void UpdateImageInfo(ImageSessionViewModel session)
  {
    var allAnnotations = new HashSet<ImageSessionLabelTrackAnnotationViewModel>();
    var labelTracks = new List<ImageSessionLabelTrackViewModel>();
    foreach (var labelTrackViewModel in session.LabelTrackByLabelTrackFilePath.Values)
    {
      //NOTE: subscribe for track related changes
      labelTrackViewModel.PropertyChanged += ImageSessionLabelTrackViewModel_PropertyChanged;

      labelTracks.Add(labelTrackViewModel);
      foreach (var annotation in labelTrackViewModel.Annotations)
      {
        annotation.Color = _labelColors[annotation.Name];
        allAnnotations.Add(annotation);
        _labelTrackOwnerByAnnotation[annotation] = labelTrackViewModel;
      }
    }

    ImagePath = session.ImageFilePath;

    var currentActiveLabel = ActiveLabel;

    LabelTracks = labelTracks;
    // The old collection's undo history is cleared and its handler detached, so undo cannot replay
    // the previous session's edits into that session's tracks.
    if (AllAnnotations != null)
    {
      AllAnnotations.Context.ClearHistory();
      AllAnnotations.CollectionChanged -= AllAnnotationsOnCollectionChanged;
    }
    // Adds and removes through this collection are recorded in UndoRedoContext with a description
    // naming the session.
    AllAnnotations = new UndoableCollection<ImageSessionLabelTrackAnnotationViewModel>(UndoRedoContext, allAnnotations.ToList(),
      (() => $"[{session.SessionFilePath.NameWithoutExtension}] Annotation added", ActionType.Redoable),
      (() => $"[{session.SessionFilePath.NameWithoutExtension}] Annotation removed", ActionType.Redoable));
    AllAnnotations.CollectionChanged += AllAnnotationsOnCollectionChanged;
    // Must precede the ActiveLabel lookup because this setter rebuilds Labels; with no tracks it
    // stays null and Labels keeps the previous session's list.
    SelectedLabelTrack = LabelTracks.FirstOrDefault();

    // The active label is carried across sessions by name; if the new track has no label of that
    // name, ActiveLabel becomes null.
    ActiveLabel = currentActiveLabel != null ? Labels.FirstOrDefault(x => x.Name == currentActiveLabel.Name) : Labels.FirstOrDefault();
    SelectedAnnotation = null;

    // When the image file is absent, ImageSize keeps the previous session's value.
    if (System.IO.Path.Exists(ImagePath.Path))
    {
      //NOTE: bitmap locks the file, need stream. See https://stackoverflow.com/questions/3717185/annoying-locking-issue-with-system-drawing-image
      using (var fileStream = File.OpenRead(ImagePath.Path))
      using (var image = new System.Drawing.Bitmap(fileStream))
      {
        ImageSize = new Size(image.Width, image.Height);
      }
    }

    // This set the ZoomFactor to: fit to window. This make the user experience better
    ZoomFactor = 1.0;
  }
  private void ImageSessionLabelTrackViewModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
  {
    // Only ever raises the document flag; clearing it is left to SaveSession.
    if (e.PropertyName == nameof(ImageSessionLabelTrackViewModel.IsModified))
    {
      IsModified = true;
    }
  }
  /// <summary>
  /// Starts a drag only in annotate mode with an active label, an Image element, a selected track
  /// and a selected session. The box is stored in coordinates relative to the displayed image and
  /// starts with zero size. Clicking at (200,150) on a 400×300 image gives 0.5 on both horizontal
  /// edges and 0.5 on both vertical edges. The new annotation is not yet added to any track.
  /// </summary>
  private void StartDrawing(IInputElement inputElement)
  {
    if (this.MouseTool != MouseTool.Annotate || this.ActiveLabel is null)
    {
      return;
    }

    if (inputElement is not Image image || this.SelectedLabelTrack is null || SelectedSession is null)
    {
      return;
    }

    var position = Mouse.GetPosition(image);
    var boundingBox = new AnnotationBoundingBoxViewModel(position.X / image.ActualWidth, position.X / image.ActualWidth, position.Y / image.ActualHeight, position.Y / image.ActualHeight);

    _startDrawingPosition = position;
    this.AnnotationInProgress = new(this.ActiveLabel.Name, boundingBox, UndoRedoContext, true) { Color = this.ActiveLabel.Color };
  }

  /// <summary>
  /// Runs on mouse moves while the left button is held. It orders the start and current points into
  /// a rectangle, skips it while either side is under 2 pixels, then normalises by the displayed
  /// size. Start (100,50) and current (60,90) on a 400×200 image give left 0.15, right 0.25, top
  /// 0.25 and bottom 0.45.
  /// </summary>
  private void Draw(IInputElement inputElement)
  {
    if (Mouse.LeftButton == MouseButtonState.Released || this.SelectedLabelTrack is null || this.SelectedSession is null || this.AllAnnotations is null || !_startDrawingPosition.HasValue)
    {
      return;
    }

    if (this.ActiveLabel is null || Mouse.LeftButton == MouseButtonState.Released || inputElement is not Image image || this.AnnotationInProgress is null)
    {
      return;
    }

    var position = Mouse.GetPosition(image);
    var height = image.ActualHeight;
    var width = image.ActualWidth;

    var minX = Math.Min(_startDrawingPosition.Value.X, position.X);
    var minY = Math.Min(_startDrawingPosition.Value.Y, position.Y);
    var maxX = Math.Max(_startDrawingPosition.Value.X, position.X);
    var maxY = Math.Max(_startDrawingPosition.Value.Y, position.Y);

    var differenceY = maxY - minY;
    var differenceX = maxX - minX;

    if (differenceY < 2 || differenceX < 2)
    {
      return;
    }

    var right = maxX / width;
    var left = minX / width;
    var top = minY / height;
    var bottom = maxY / height;
    AnnotationInProgress.BoundingBox = new AnnotationBoundingBoxViewModel(left, right, top, bottom);
    // Registered before adding to AllAnnotations, because that collection's change handler looks
    // up the owning track here.
    _labelTrackOwnerByAnnotation[AnnotationInProgress] = SelectedLabelTrack;
    SelectedLabelTrack.AddAnnotation(AnnotationInProgress);
    // The Contains check means one drag adds the box to AllAnnotations at most once, however many
    // moves follow.
    if (!AllAnnotations.Contains(AnnotationInProgress))
    {
      AllAnnotations.Add(AnnotationInProgress);
    }
  }

  /// <summary>
  /// Ends the drag, clearing the in-progress box and start point before the size check, so a box
  /// under 2 pixels per side is simply dropped. Such a box never passed Draw's threshold either, so
  /// it was never added to a track. A kept box becomes the selected annotation and is counted once
  /// in the usage list of its track.
  /// </summary>
  private void StopDraw(IInputElement inputElement)
  {
    if (AnnotationInProgress is null || ActiveLabel is null || this.SelectedLabelTrack is null || this.SelectedSession is null || AllAnnotations is null)
      return;

    if (inputElement is not Image image || this.AnnotationInProgress is null)
    {
      return;
    }

    var annotationInProgress = this.AnnotationInProgress;
    this.AnnotationInProgress = null;
    this._startDrawingPosition = null;

    var differenceX = (annotationInProgress.BoundingBox.Right - annotationInProgress.BoundingBox.Left) * image.ActualWidth;
    var differenceY = (annotationInProgress.BoundingBox.Bottom - annotationInProgress.BoundingBox.Top) * image.ActualHeight;
    if (differenceY < 2 || differenceX < 2)
    {
      return;
    }

    this.SelectedAnnotation = annotationInProgress;
    var labelTrack = _labelTrackOwnerByAnnotation[annotationInProgress];
    // Requires the label to exist already in this track's usage dictionary; a label name unknown
    // to the track throws KeyNotFoundException.
    _labelUsagesByTrackName[labelTrack.Name][SelectedAnnotation.Name].Add(SelectedSession);
    var label = this.Labels.FirstOrDefault(x => x.Name == this.SelectedAnnotation.Name);
    if (label != null)
    {
      label.UsageCount += 1;
    }
  }
  /// <summary>
  /// At the last row MoveCurrentToNext moves past the end and returns false; stepping back restores
  /// the last row and SelectedSession stays as it was.
  /// </summary>
  private void NextSession()
  {
    if (FilteredSessions.MoveCurrentToNext())
    {
      this.SelectedSession = (ImageSessionViewModel)this.FilteredSessions.CurrentItem;
    }
    else
    {
      this.FilteredSessions.MoveCurrentToPrevious();
    }
  }

  /// <summary>
  /// Mirror of NextSession: at the first row the failed move goes before the start and is undone by
  /// stepping forward.
  /// </summary>
  private void PreviousSession()
  {
    if (this.FilteredSessions.MoveCurrentToPrevious())
    {
      this.SelectedSession = (ImageSessionViewModel)this.FilteredSessions.CurrentItem;
    }
    else
    {
      FilteredSessions.MoveCurrentToNext();
    }
  }

  /// <summary>
  /// Creates a session file from the folder, name template, image bytes and file type, then selects
  /// the resulting session. Any failure in creating or loading it is shown in an error dialog.
  /// </summary>
  private void CameraSourceOnPhotoCaptured(object sender, PhotoCapturedEventArgs e)
  {
    try
    {
      var session = _sessionFileService.CreateImageSession(ImageFolderPath, FileNameTemplate, e.ImageData, e.ImageFileType);
      SessionFilePaths.Add(session);
      // This relies on the newly captured session being the last entry appended to Sessions.
      // Adding the path loads it synchronously through the collection handler.
      SelectedSession = Sessions.Last();
    }
    catch (Exception exception)
    {
      _dialogService.ShowErrorDialog(exception.Message);
    }
  }

  /// <summary>
  /// A blank search shows every session; otherwise the file name without extension must contain the
  /// text, ignoring case, so "img" matches "IMG_0012". Objects that are not sessions are hidden.
  /// </summary>
  private bool FilterItems(object obj)
  {
    if (obj is ImageSessionViewModel viewModel)
    {
      if (string.IsNullOrWhiteSpace(SearchString))
      {
        return true;
      }

      return viewModel.SessionFilePath.NameWithoutExtension.Contains(SearchString, StringComparison.OrdinalIgnoreCase);
    }

    return false;
  }

  /// <summary>
  /// SelectedAnnotation is read several times here, so clearing it must stay last. Removing it from
  /// AllAnnotations raises the Remove change, which also calls DeleteAnnotation on the owning
  /// track. The annotation must be in the owner map or the lookup throws.
  /// </summary>
  private void DeleteAnnotation()
  {
    if (this.SelectedAnnotation == null || this.SelectedSession == null || this.AllAnnotations is null)
    {
      return;
    }

    var labelTrack = _labelTrackOwnerByAnnotation[SelectedAnnotation];
    labelTrack.DeleteAnnotation(SelectedAnnotation);
    this.AllAnnotations.Remove(SelectedAnnotation);
    _labelUsagesByTrackName[labelTrack.Name][SelectedAnnotation.Name].Remove(SelectedSession);

    var label = this.Labels.FirstOrDefault(x => x.Name == SelectedAnnotation.Name);
    if (label != null)
    {
      label.UsageCount -= 1;
    }

    this.SelectedAnnotation = null;
  }
  private void ZoomIn()
  {
    ZoomFactor += ZoomChangeStep;
  }

  private void ZoomOut()
  {
    ZoomFactor -= ZoomChangeStep;
    // Zooming out also returns the pan offsets to zero.
    PanOffsetX = 0.0;
    PanOffsetY = 0.0;
  }


  /// <summary>
  /// Mirrors adds and removes on AllAnnotations into the owning track, which is how undo and redo
  /// of the collection reach the tracks. Items without a known owner are ignored, as are Replace,
  /// Move and Reset. Any other action value throws.
  /// </summary>
  private void AllAnnotationsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
  {
    switch (e.Action)
    {
      case NotifyCollectionChangedAction.Add:
      {
        if (e.NewItems != null)
        {
          foreach (var item in e.NewItems.OfType<ImageSessionLabelTrackAnnotationViewModel>())
          {
            if (_labelTrackOwnerByAnnotation.TryGetValue(item, out var track))
            {
              track.AddAnnotation(item);
            }
          }
        }

        break;
      }
      case NotifyCollectionChangedAction.Remove:
      {
        if (e.OldItems != null)
        {
          foreach (var item in e.OldItems.OfType<ImageSessionLabelTrackAnnotationViewModel>())
          {
            if (_labelTrackOwnerByAnnotation.TryGetValue(item, out var track))
            {
              track.DeleteAnnotation(item);
            }
          }
        }

        break;
      }
      case NotifyCollectionChangedAction.Replace:
      case NotifyCollectionChangedAction.Move:
      case NotifyCollectionChangedAction.Reset:
        break;
      default:
        throw new ArgumentOutOfRangeException();
    }
  }

  /// <summary>
  /// Detaches the two handlers attached in the constructor.
  /// </summary>
  private void Unsubscribe()
  {
    CameraCaptureViewModel.PhotoCaptured -= CameraSourceOnPhotoCaptured;
    SessionFilePaths.CollectionChanged -= SessionsOnCollectionChanged;
  }

  /// <summary>
  /// For each added path it loads the session and skips null results. It then registers the session
  /// and appends it to the usage list of each annotation's label, per track. The Labels list shown
  /// is built later, when a track is selected.
  /// </summary>
  private void SessionsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
  {
    if (e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
    {
      foreach (var newItem in e.NewItems)
      {
        if (newItem is FileSystemPath sessionFilePath)
        {
          var session = _sessionFileService.GetImageSessionViewModel(sessionFilePath, UndoRedoContext,
            new ReadOnlyDictionary<string, Brush>(new Dictionary<string, Brush>()));
          if (session is not null)
          {
            Sessions.Add(session);
            _imageSessionByFilePath[session.SessionFilePath] = session;

            foreach (var labelTrack in session.LabelTrackByLabelTrackFilePath.Values)
            {
              var annotations = labelTrack.Annotations;
              if (!_labelUsagesByTrackName.TryGetValue(labelTrack.Name, out var labelNames))
              {
                labelNames = new Dictionary<string, List<ImageSessionViewModel>>();
                _labelUsagesByTrackName[labelTrack.Name] = labelNames;
              }

              foreach (var annotation in annotations)
              {
                var labelName = annotation.Name;
                if (!labelNames.TryGetValue(labelName, out var usages))
                {
                  usages = new List<ImageSessionViewModel>();
                  labelNames[labelName] = usages;
                }

                // The colour index is the label's position among the track's label names sorted by
                // default string order, wrapped to the palette size. A track holding "car" and
                // "dog" that gains "cat" gives car, cat, dog, so "cat" takes palette entry 1.
                // Because colours are keyed by name alone, a label in several tracks keeps the
                // colour computed last.
                var colorIndex = labelNames.Keys.OrderBy(x => x).ToList().IndexOf(labelName);
                _labelColors[labelName] = new SolidColorBrush(BoundingBoxColors.Colors[colorIndex % BoundingBoxColors.Colors.Count]);
                usages.Add(session);
              }
            }

            // Adds each predefined label, with an empty usage list, to every track already known.
            // This happens only when no existing name there matches after lowering case and
            // trimming. A match that differs only in case or spacing leaves the key absent,
            // IndexOf returns -1 and no colour is assigned here.
            foreach (var labelName in PredefinedLabels)
            {
              foreach (var labelNameForEachTrack in _labelUsagesByTrackName.Values)
              {
                var labelNameLower = labelName.ToLower().Trim(); 
                if (!labelNameForEachTrack.Keys.Select(x => x.ToLower().Trim()).ToHashSet().Contains(labelNameLower))
                {
                  labelNameForEachTrack[labelName] = new List<ImageSessionViewModel>();
                }

                var colorIndex = labelNameForEachTrack.Keys.OrderBy(x => x).ToList().IndexOf(labelName);
                if (colorIndex >= 0)
                {
                  _labelColors[labelName] = new SolidColorBrush(BoundingBoxColors.Colors[colorIndex % BoundingBoxColors.Colors.Count]); ;
                }
              }
            }
          }
        }
      }
    }

    // A Reset empties the loaded sessions, the path lookup and the usage lists.
    if (e.Action == NotifyCollectionChangedAction.Reset)
    {
      // Clear all items
      Sessions.Clear();
      _imageSessionByFilePath.Clear();
      _labelUsagesByTrackName.Clear();
    }
  }

  private void KeyDown(object args)
  {
    if (args is not KeyEventArgs keyEventArgs)
    {
      return;
    }

    // Holding left Ctrl switches to panning; KeyUp switches back only if the tool is still Pan.
    if (keyEventArgs.Key == Key.LeftCtrl && MouseTool != MouseTool.Pan)
    {
      this.MouseTool = MouseTool.Pan;
    }
  }

  private void KeyUp(object args)
  {
    if (args is not KeyEventArgs keyEventArgs)
    {
      return;
    }

    switch (keyEventArgs.Key)
    {
      // Delete acts on key-up and only while an annotation is selected.
      case Key.Delete when SelectedAnnotation is not null:
        DeleteAnnotation();
        break;
      case Key.LeftCtrl when this.MouseTool == MouseTool.Pan:
        this.MouseTool = MouseTool.Annotate;
        break;
    }
  }
  /// <summary>
  /// Saves only modified sessions. The modified flags of the annotations, tracks, session and
  /// document are cleared afterwards, unless the save failed and the error was shown.
  /// </summary>
  public async Task SaveSession(ImageSessionViewModel session)
  {
    if (!session.IsModified)
    {
      return;
    }

    try
    {
      // On failure the method returns early, so every modified flag stays set and a later save
      // tries again.
      await _sessionFileService.SaveSessionAsync(session);
    }
    catch (Exception e)
    {
      this._dialogService.ShowErrorDialog($"Failed to save session. Reason: {e.Message}", MessageBoxButton.OK);
      return;
    }

    // Flags are cleared from the annotations up to the document. The document flag is cleared even
    // if other sessions still hold unsaved changes.
    foreach (var labelTrackViewModel in session.LabelTrackByLabelTrackFilePath.Values)
    {
      foreach (var annotation in labelTrackViewModel.Annotations)
      {
        annotation.IsModified = false;
      }

      labelTrackViewModel.IsModified = false;
    }

    session.IsModified = false;
    this.IsModified = false;
  }

  #region IDisposable

  public void Dispose()
  {
    // Detaches the constructor's subscriptions before disposing the camera view model; the cast
    // throws if that object does not implement IDisposable.
    this.Unsubscribe();
    ((IDisposable)this.CameraCaptureViewModel).Dispose();
  }

  #endregion
}
