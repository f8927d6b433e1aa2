/*
 * Maps each function call to the implementation linked for it, with a separate map of calls that
 * failed.
 */
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using System.Collections.Generic;

namespace Drarelix.Viper.Object;

public interface ILinkedExternalCalls : IDictionary<FunctionCall, FunctionImplementation>
{
	IDictionary<FunctionCall, DrarelixException> Errors { get; }
}
