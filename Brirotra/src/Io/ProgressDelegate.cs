namespace Brirotra.Io
{
    /// <summary>
    /// Method invoked when progress occurs on long running I/O tasks
    /// </summary>
    /// <param name="message"></param>
    /// <param name="progress"></param>
    public delegate void ProgressDelegate(string message, double progress);
}
