/*
 * Exception derived from DrarelixException that can also carry a FunctionCall. Only the
 * message-and-call constructor sets Call. The parameterless, inner-exception and serialization
 * constructors leave it null, so a handler must expect Call to be missing even when the message is
 * present.
 */
using System;
using Drarelix.Viper.Object.Statements;
using System.Runtime.Serialization;

namespace Drarelix.Viper
{
    /// <summary>
    /// General exceptions that should be handled at the top level.
    /// </summary>
    [Serializable]
    public class DrarelixMissingUnitException : DrarelixException
    {
        public FunctionCall? Call { get; }

        public DrarelixMissingUnitException()
        { }

        public DrarelixMissingUnitException(string message, FunctionCall? call = null)
            : base(message)
        {
            this.Call = call;
        }

        public DrarelixMissingUnitException(string message, Exception innerException)
            : base(message, innerException)
        { }

        protected DrarelixMissingUnitException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        { }
    }
}
