/*
 * Logging delegate taking a message and a severity that defaults to Info.
 */
using Brirotra.Logger;

namespace Drarelix.Viper.CompilerService
{
    public delegate void WriteLog(string message, Severity severity = Severity.Info);
}
