using Prism.Mvvm;

namespace MiveLia.Modules.DataImport.Helpers;

/// <summary>
/// One track of the project as found by a scan: a track name and file extension shared by the
/// session files, how many sessions have it and whether it is imported.
/// </summary>
public class ProjectTrackImport : BindableBase
{
    private bool _isIncluded;
    private bool _isOutputTrack;

    public ProjectTrackImport(string trackName, string extension, bool isIncluded, bool isIgnored)
    {
        TrackName = trackName;
        Extension = extension;
        _isIncluded = isIncluded;
        IsIgnored = isIgnored;
        _isOutputTrack = extension is ".label" or ".labelxml";
    }

    public string TrackName { get; }

    public string Extension { get; }

    /// <summary>
    /// Number of session files of this track.
    /// </summary>
    public int Count { get; set; }

    public bool IsIncluded
    {
        get => _isIncluded;
        set => SetProperty(ref _isIncluded, value);
    }

    /// <summary>
    /// Set when the project type cannot use the track; such a track cannot be included.
    /// </summary>
    public bool IsIgnored { get; }

    public bool IsDisabled => IsIgnored;

    /// <summary>
    /// Label files are output tracks; a data or audio track marked as output becomes a label data
    /// track.
    /// </summary>
    public bool IsOutputTrack
    {
        get => _isOutputTrack;
        set => SetProperty(ref _isOutputTrack, value);
    }

    public bool IsDataTrack => Extension is not (".label" or ".labelxml");

    /// <summary>
    /// An existing session without this track gets an empty one.
    /// </summary>
    public bool GenerateEmptyIfMissing { get; set; }
}
