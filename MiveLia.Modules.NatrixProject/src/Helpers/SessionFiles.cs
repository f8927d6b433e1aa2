namespace MiveLia.Modules.NatrixProject.Helpers
{
    /// <summary>
    /// The session file and data file of one source session, relative to the project directory.
    /// </summary>
    public class SessionFiles
    {
        public string DataFilePath { get; set; }
        public string SessionFilePath { get; set; }
    }
}
