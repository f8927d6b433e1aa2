/*
 * A label with text, start, end, duration, confidence and comment that raises a property-changed
 * notification for each of them. Duration is kept in step only by the End setter.
 */
using System.Diagnostics.CodeAnalysis;

using MiveLia.Track.Repositories;
using MiveLia.Wpf.UndoRedo;

using Prism.Mvvm;

namespace MiveLia.Modules.LabelTrack.Unit;

internal class VirtualLabel : BindableBase, IRaisePropertyChanged, IVirtualLabel
{
  private string _comment;
  private double _confidence;
  private double _end;
  private double _start;
  private double _duration;
  private string _text;

  /// <summary>
  /// Exposes the protected base RaisePropertyChanged through the interface.
  /// </summary>
  void IRaisePropertyChanged.RaisePropertyChanged(string propertyName) => base.RaisePropertyChanged(propertyName);

  public VirtualLabel(string text, double start, double end, double confidence, string comment)
  {
    _text = text;
    _start = start;
    _end = end;
    _duration = end - start;
    _confidence = confidence;
    _comment = comment;
  }

  public override string ToString() => Text;

  public string Text { get => _text; set => SetProperty(ref _text, value); }
  /// <summary>
  /// Changing Start leaves Duration as it is, so callers that move a label's start adjust Duration
  /// themselves.
  /// </summary>
  public double Start { get => _start; set => SetProperty(ref _start, value); }
  /// <summary>
  /// Prism runs the callback only when the value actually changes. For example, with a start of 2,
  /// setting End to 5 makes Duration 3.
  /// </summary>
  public double End { get => _end; set => SetProperty(ref _end, value, () => Duration = value - _start); }
  public double Duration { get => _duration; set => SetProperty(ref _duration, value); }
  public double Confidence { get => _confidence; set => SetProperty(ref _confidence, value); }
  public string Comment { get => _comment; set => SetProperty(ref _comment, value); }
}
