using System;
using System.Runtime.Serialization;

namespace Drarelix.Viper
{
    /// <summary>
    /// General exceptions that should be handled at the top level.
    /// </summary>
    [Serializable]
    public class DrarelixException : Exception
    {
        public DrarelixException()
        { }

        public DrarelixException(string message) : base(message)
        { }

        public DrarelixException(string message, Exception innerException) : base(message, innerException)
        { }

        /// <summary>
        /// Serialization constructor, needed for this Serializable type and for subclasses that
        /// chain to it, such as DrarelixMissingUnitException.
        /// </summary>
        protected DrarelixException(SerializationInfo info, StreamingContext context) : base(info, context)
        { }

        /// <summary>
        /// Only delegates to the base, because this class adds no fields of its own.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
        }
    }
}
