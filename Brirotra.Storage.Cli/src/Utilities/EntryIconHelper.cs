using Brirotra.Storage.Hdf5;

namespace Brirotra.Storage.Cli.Utilities;

/// <summary>
/// Provides visual indicators for storage entry types.
/// </summary>
public static class EntryIconHelper
{
    /// <summary>
    /// Icon style for entry type indicators.
    /// </summary>
    public enum IconStyle
    {
        /// <summary>
        /// Unicode emoji icons.
        /// </summary>
        Emoji,
        
        /// <summary>
        /// Text labels for dumb terminals and PowerShell.
        /// </summary>
        Label
    }

    /// <summary>
    /// Gets the icon/label for an entry type and content type.
    /// </summary>
    /// <param name="entryType">The entry type.</param>
    /// <param name="contentType">The content type.</param>
    /// <param name="style">Icon style - Emoji or Label.</param>
    /// <returns>An icon or label representing the entry.</returns>
    public static string GetIcon(EntryType entryType, ContentType contentType, IconStyle style = IconStyle.Emoji)
    {
        // Groups are checked first, so both styles show them as directories whatever their content
        // type is.
        return entryType switch
        {
            EntryType.Group => style == IconStyle.Label ? "[DIR]  " : "📁 ", // Folder/Group
            _ when style == IconStyle.Label => entryType switch
            {
                EntryType.Tensor => "[TEN]  ",
                _ => "[BLOB] "
            },
            _ => contentType switch
            {
                ContentType.Audio => "🎵 ",      // Audio
                ContentType.Video => "🎥 ",      // Video
                ContentType.Image => "🖼️ ",      // Image
                ContentType.Sensor => "📡 ",     // Sensor
                ContentType.Text => "📝 ",       // Text
                ContentType.Tabular => "🔢 ",    // Tabular
                ContentType.Label => "🏷️ ",      // Label
                ContentType.Model => "🧠 ",      // Model
                ContentType.Unknown => entryType == EntryType.Tensor ? "📊 " : "📄 ", // Tensor or Blob
                _ => "📄 "                       // Fallback blob
            }
        };
    }
    
    /// <summary>
    /// Gets the suffix to append after entry name for visual distinction.
    /// </summary>
    public static string GetSuffix(EntryType type)
    {
        // Only groups get a suffix, so the trailing "/" marks an entry as something a user can cd
        // into.
        return type switch
        {
            EntryType.Group => "/",  // Trailing slash for directories
            _ => ""
        };
    }
}
