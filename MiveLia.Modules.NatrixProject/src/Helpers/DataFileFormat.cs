namespace MiveLia.Modules.NatrixProject.Helpers
{
    /// <summary>
    /// File format of generated preprocessor tracks: Npy writes .npy files, Zip the .data files.
    /// </summary>
    public enum DataFileFormat
    {
        Zip,
        Npy
    }
}
