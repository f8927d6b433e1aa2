/*
 * Groups one session's id, session file, image file and its label tracks keyed by track file path,
 * and derives the session's IsModified flag from those tracks. Only the tracks present in the
 * dictionary at construction are subscribed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Brirotra;
using Prism.Mvvm;

namespace MiveLia.Modules.ImageSession.ViewModels;

public class ImageSessionViewModel : BindableBase
{
    private bool _isModified;

    public ImageSessionViewModel(
        Guid id,
        FileSystemPath sessionFilePath,
        FileSystemPath imageFilePath,
        IDictionary<FileSystemPath, ImageSessionLabelTrackViewModel> labelFilePaths)
    {
        Id = id;
        SessionFilePath = sessionFilePath;
        ImageFilePath = imageFilePath;
        LabelTrackByLabelTrackFilePath = labelFilePaths;
        foreach (var labelTrackViewModel in LabelTrackByLabelTrackFilePath.Values)
        {
            labelTrackViewModel.PropertyChanged += LabelTrackOnPropertyChanged;
        }
    }

    public Guid Id { get; }
    public FileSystemPath SessionFilePath { get; }
    public FileSystemPath ImageFilePath { get; }
    public IDictionary<FileSystemPath, ImageSessionLabelTrackViewModel> LabelTrackByLabelTrackFilePath { get; }

    public bool IsModified
    {
        get => _isModified;
        set => SetProperty(ref _isModified, value);
    }

    /// <summary>
    /// Recomputed on every track IsModified change, so clearing one track clears the session only
    /// when no other track is still modified. With tracks A and B both modified, resetting A leaves
    /// the session modified.
    /// </summary>
    private void LabelTrackOnPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IsModified) && sender is ImageSessionLabelTrackViewModel labelTrackViewModel)
        {
            // The session stays modified while any of its tracks is still modified.
            IsModified = labelTrackViewModel.IsModified || LabelTrackByLabelTrackFilePath.Values.Any(t => t.IsModified);
        }
    }
}
