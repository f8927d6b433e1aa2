/*
 * Holds one track's save choices for the save dialog: whether to save it, its display and file
 * names, and a type label. That label drives both the file extension and the payload format
 * string. Any label besides the four listed makes either switch throw SwitchExpressionException. A
 * wave encoding may be set only for audio tracks.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using NAudio.Wave;
using Prism.Mvvm;
using MiveLia.Modules.Timeline.Api;

namespace MiveLia.Modules.Timeline.ViewModels.Dialogs;

internal class TrackOption : BindableBase
{
    private bool _save;
    private string _trackName;
    private string _fileName;
    private string _trackType;
    private WaveFormatEncoding _waveFormatEncoding;

    public bool Save { get => _save; set => SetProperty(ref _save, value); }
    public string TrackName { get => _trackName; set => SetProperty(ref _trackName, value); }
    public string FileName { get => _fileName; set => SetProperty(ref _fileName, value); }
    /// <summary>
    /// Any typed extension is replaced by the type's: "run.csv" on a "Data Track" gives "run.data".
    /// </summary>
    public string FileNameWithExtension => Path.GetFileNameWithoutExtension(FileName) + TrackTypeToExtension(TrackType);
    /// <summary>
    /// FileNameWithExtension depends on the type, so an actual type change also raises it.
    /// </summary>
    public string TrackType { get => _trackType; set { if (SetProperty(ref _trackType, value)) { RaisePropertyChanged(nameof(FileNameWithExtension)); } } }
    /// <summary>
    /// Keeps the constructor's name after TrackName is edited.
    /// </summary>
    public string OriginalTrackName { get; }
    public ITrackViewModel Track { get; }
    public string PayloadStreamFormat => PayloadStreamFormatFromTrackType();

    public WaveFormatEncoding WaveFormatEncoding { 
        get => _waveFormatEncoding; 
        set 
        { 
            // Setting an encoding on a non-audio option throws InvalidOperationException.
            if (PayloadStreamFormat != "audiowav")
            {
                throw new InvalidOperationException("Invalid operation for track of type " + PayloadStreamFormat + ".");
            }
            SetProperty(ref _waveFormatEncoding, value);
        }
    }

    public TrackOption(bool save, string trackName, string fileName, string trackType, ITrackViewModel track)
    {
        Save = save;
        TrackName = trackName;
        OriginalTrackName = trackName;
        FileName = fileName;
        TrackType = trackType;
        Track = track;

        // TrackType must already be set here because PayloadStreamFormat reads it; audio options
        // start as PCM.
        if (PayloadStreamFormat == "audiowav")
        {
            WaveFormatEncoding = WaveFormatEncoding.Pcm;
        }

        RaisePropertyChanged(nameof(FileNameWithExtension));
    }
    private static string TrackTypeToExtension(string trackType) =>
        trackType switch
        {
            "Audio Track" => ".wav",
            "Label Track" => ".label",
            "Data Track" => ".data",
            "Video Track" => ".mp4",
            _ => throw new SwitchExpressionException(trackType)
        };

    private string PayloadStreamFormatFromTrackType() =>
        TrackType switch
        {
            "Audio Track" => "audiowav",
            "Label Track" => "labelcsv",
            "Data Track" => "datacsv",
            "Video Track" => "videomp4",
            _ => throw new SwitchExpressionException(TrackType)
        };
}
