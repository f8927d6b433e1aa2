/*
 * Records one concrete implementation of a function: its code fragment, entry name, language and
 * parameters, plus an optional assembly and class. Its constraint list starts empty and is filled
 * after construction.
 */
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object.Functions.ImplementationConstraints;

namespace Drarelix.Viper.Object.Functions;

public class FunctionImplementation
{
    public IFragment Code { get; }
    public string FunctionName { get; }
    public string? ClassName { get; }
    public string? Assembly { get; }
    public IReadOnlyList<ImplementationParameter> Parameters { get; }
    public Language Language { get; }
    public IList<ImplementationConstraint> Constraints { get; }

    public FunctionImplementation(IFragment code, string functionName, Language language, IEnumerable<ImplementationParameter> parameters, string? assembly = null, string? className = null)
    {
        Code = code;
        ClassName = className;
        FunctionName = functionName;
        Assembly = assembly;
        // The parameter sequence is copied into a new list, so a lazy enumerable is read once,
        // here.
        Parameters = parameters.ToList();
        Language = language;
        Constraints = new List<ImplementationConstraint>();
    }

    /// <summary>
    /// Wraps each function parameter with no alias, keeping their order, and leaves assembly and
    /// class null.
    /// </summary>
    public FunctionImplementation(IFragment code, string functionName, Language language, params FunctionParameter[] parameters) 
        : this(code, functionName, language, parameters.Select(x => new ImplementationParameter(x)))
    {

    }

    public override string ToString()
    {
        return FunctionName;
    }
}
