/*
 * Signals a missing unit as a DrarelixException that may carry the related FunctionCall; every
 * constructor except the message-and-call one leaves Call null.
 */
using Drarelix.Natrix.Object.Statements;
using System;
using System.Runtime.Serialization;

namespace Drarelix.Natrix {

  [Serializable]
  public class DrarelixMissingUnitException : DrarelixException {

    public FunctionCall Call { get; }

    public DrarelixMissingUnitException() { }

    /// <summary>
    /// Omitting call leaves Call null as well.
    /// </summary>
    public DrarelixMissingUnitException(string message, FunctionCall call = null) : base(message) {
      Call = call;
    }

    public DrarelixMissingUnitException(string message, System.Exception innerException) : base(message, innerException) { }
    protected DrarelixMissingUnitException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context) { }
  }
}
