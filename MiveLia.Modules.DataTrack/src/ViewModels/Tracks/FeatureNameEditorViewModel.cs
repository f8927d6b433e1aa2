/*
 * Binds one slot of a shared name array: Name reads and writes names[Index] in place, so every
 * holder of that array sees edits.
 */
using Prism.Mvvm;

namespace MiveLia.Modules.DataTrack.ViewModels.Tracks;

internal class FeatureNameEditorViewModel : BindableBase
{
    protected readonly string[] Names;

    public string Name
    {
        get => Names[Index];
        set => SetProperty(ref Names[Index], value);
    }

    public int Index { get; }

    public FeatureNameEditorViewModel(int index, string[] names)
    {
        Names = names;
        Index = index;
    }
}
