namespace Brirotra
{
    /// <summary>
    /// Base of a result that belongs to one session file.
    /// </summary>
    public abstract class SessionFileBase
    {
        /// <summary>
        /// Id of the session, as printed in the result file
        /// </summary>
        public string SessionId { get; protected set; }

        /// <summary>
        /// Name of the session, as printed in the result file
        /// </summary>
        public string SessionName { get; protected set; }

        /// <summary>
        /// Path of the session file, once it has been found
        /// </summary>
        public string SessionFilePath { get; set; }
    }
}
