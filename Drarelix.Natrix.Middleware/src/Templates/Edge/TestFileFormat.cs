namespace Drarelix.Natrix.Middleware.Templates.Edge
{
    /// <summary>
    /// Test data file format that is expected.
    /// </summary>
    public enum TestFileFormat
    {
        /// <summary>
        /// Auto detect by file extension.
        /// </summary>
        Auto = 0,
        /// <summary>
        /// BrirotraDataFile format.
        /// </summary>
        BrirotraDataFile = 1,
        /// <summary>
        /// Wave file format.
        /// </summary>
        WaveFile = 2,
        /// <summary>
        /// Comma separated value file.
        /// </summary>
        CsvFile = 3
    }
}
