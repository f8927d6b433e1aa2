namespace MiveLia.Modules.NatrixCloud.Constants
{
    /// <summary>
    /// Contains different versions of application to train.
    /// Actual version is depend on the server we are logged in.
    /// </summary>
    internal static class ImagifierVersions
    {
        /// <summary>
        /// Trainer version used with the test server.
        /// </summary>
        public const string Dev = "1.0.0";
        /// <summary>
        /// Trainer version used with the live server.
        /// </summary>
        public const string Prod = "1.0.16";
    }
}
