/*
 * Describes one function parameter: its owning function, name, attribute flags, description and
 * assigned expression; the attributes, assignment and description can change later.
 */
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.Object.Functions;

public class FunctionParameter
{
    public string Name { get; }
    public ParameterAttributes Attributes { get; set; }
    public Function OwnerFunction { get; }
    public IExpression? Assignment { get; set; }
    public string Description { get; set; }

    /// <summary>
    /// The optional bound tensor only seeds Assignment and is not stored anywhere else.
    /// </summary>
    public FunctionParameter(Function ownerFunction, string name, ParameterAttributes attributes, string description, ITensor? bound = null)
    {
        OwnerFunction = ownerFunction;
        Name = name;
        Attributes = attributes;
        Assignment = bound;
        Description = description;
    }

    /// <summary>
    /// Prints the attributes in brackets before the name, for example "[Input] x".
    /// </summary>
    public override string ToString()
    {
        return "[" + Attributes + "] " + Name;
    }
}
