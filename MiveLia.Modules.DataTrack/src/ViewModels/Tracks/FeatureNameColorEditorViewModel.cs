/*
 * Edits one feature's color beside its name: setting Color stores the value and writes it into the
 * shared color collection at the same Index.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows.Media;

namespace MiveLia.Modules.DataTrack.ViewModels.Tracks;

internal class FeatureNameColorEditorViewModel : FeatureNameEditorViewModel
{
    private readonly ObservableCollection<Color> _colors;
    protected readonly string[] _names;
    private Color _color;

    public Color Color
    {
        get => _color;
        set => SetProperty(ref _color, value, () => {
            _colors[Index] = _color;
        });
    }

    public FeatureNameColorEditorViewModel(int index, string[] names, ObservableCollection<Color> colors) : base(index, names)
    {
        _colors = colors;
        // _colors must be assigned first, because the Color setter writes into it.
        Color = _colors[Index];
    }
}
