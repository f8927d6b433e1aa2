using System;
using System.Runtime.Serialization;

namespace Drarelix.Natrix
{
    /// <summary>
    /// General exceptions that should be handled at the top level.
    /// </summary>
    public class DrarelixException : Exception
    {
        public DrarelixException()
        { }

        public DrarelixException(string message) : base(message)
        { }

        public DrarelixException(string message, Exception innerException) : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor that DrarelixMissingUnitException chains to.
        /// </summary>
        protected DrarelixException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }
    }
}
