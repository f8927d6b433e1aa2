using System.Windows.Media;

namespace MiveLia.Shell.Api.Services;

/// <summary>
/// Abstracts a preferences panel.
/// </summary>
public interface IPreferencesPanel
{
    /// <summary>
    /// Gets this panel's title.
    /// </summary>
    string Title { get; }

    /// <summary>
    /// Gets this panel's icon shown next to its titled group box.
    /// </summary>
    ImageSource Icon { get; }

    /// <summary>
    /// Gets a string that uniquely identifies this panel.
    /// </summary>
    string Key { get; }
}
