/*
 * Dictionary from FunctionCall to FunctionImplementation, with a second dictionary under Errors
 * mapping FunctionCall to DrarelixException.
 */
using System.Collections.Generic;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.Object
{
    public interface ILinkedExternalCalls : IDictionary<FunctionCall, FunctionImplementation>
    {
        IDictionary<FunctionCall, DrarelixException> Errors { get; }
    }
}
