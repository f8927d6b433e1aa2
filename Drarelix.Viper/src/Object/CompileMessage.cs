/*
 * Mutable struct pairing a compiler message's text with its logger Severity.
 */
using Brirotra.Logger;

namespace Drarelix.Viper.Object
{
    public struct CompileMessage
    {
        public string Text;
        public Severity Severity;
    }
}
