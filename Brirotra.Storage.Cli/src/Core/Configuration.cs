/*
 * Holds user settings saved as indented JSON in a file in the user's profile directory. Load
 * returns the shared Default instance when the file is missing, unreadable or not valid JSON. Save
 * writes the current object back and creates the directory first if needed.
 */
namespace Brirotra.Storage.Cli.Core;

using System.Text.Json;

public class Configuration
{
    /// <summary>
    /// Load returns this same instance, not a copy, on every fallback path, so changes made to such
    /// a result also change Default.
    /// </summary>
    public static Configuration Default { get; } = new Configuration();

    public DefaultSettings Defaults { get; set; } = new DefaultSettings();
    public ColorSettings Colors { get; set; } = new ColorSettings();
    public InteractiveSettings Interactive { get; set; } = new InteractiveSettings();

    /// <summary>
    /// Load configuration from file.
    /// </summary>
    public static Configuration Load()
    {
        string configPath = GetConfigPath();
        if (!File.Exists(configPath))
        {
            return Default;
        }

        try
        {
            string json = File.ReadAllText(configPath);
            var config = JsonSerializer.Deserialize<Configuration>(json);
            // A file holding the JSON literal null deserializes to null and falls back to Default.
            // Properties missing from the file keep their initializer values.
            return config ?? Default;
        }
        catch
        {
            // Every read or parse error is swallowed, so a corrupt file gives the defaults with no
            // message.
            return Default;
        }
    }

    public void Save()
    {
        string configPath = GetConfigPath();
        string? directory = Path.GetDirectoryName(configPath);
        // GetDirectoryName returns null only for a root path, in which case no directory is
        // created.
        if (directory != null && !Directory.Exists(directory))
        {
            Directory.CreateDirectory(directory);
        }

        var options = new JsonSerializerOptions { WriteIndented = true };
        string json = JsonSerializer.Serialize(this, options);
        File.WriteAllText(configPath, json);
    }

    private static string GetConfigPath()
    {
        string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
        // The file name is fixed, so all processes run by the same user share one configuration
        // file.
        return Path.Combine(home, ".ralneno-storage.json");
    }
}

public class DefaultSettings
{
    public string Compression { get; set; } = "gzip";
    public int CompressionLevel { get; set; } = 6;
    public int ChunkSize { get; set; } = 10;
    public string OutputFormat { get; set; } = "table";
}

public class ColorSettings
{
    public bool Enabled { get; set; } = true;
}

public class InteractiveSettings
{
    public int HistorySize { get; set; } = 100;
    public bool AutoComplete { get; set; } = true;
}
