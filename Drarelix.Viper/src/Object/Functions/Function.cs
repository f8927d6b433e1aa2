/*
 * Base for callable functions: it keeps a name, a description, attributes and an ordered list of
 * uniquely named parameters. Parameters are created through the Declare methods, which tie the new
 * parameter to this function and reject duplicate names. The input and output variants also assign
 * a tensor and move that tensor to the stack segment. Signature lists the parameter names in
 * declaration order.
 */
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Viper.Object.Functions;

public abstract class Function
{
    private readonly List<FunctionParameter> _parameters;

    public Function(string name)
    {
        Name = name;
        _parameters = new List<FunctionParameter>();
    }

    public string Name { get; set; }
    public virtual IReadOnlyList<FunctionParameter> Parameters => _parameters;
    public string Description { get; set; }
    public FunctionAttributes Attributes { get; set; }

    public FunctionParameter DeclareParameter(string name, ParameterAttributes attributes, string description)
    {
        var item = new FunctionParameter(this, name, attributes, description);
        Add(item);
        return item;
    }

    public FunctionParameter DeclareInputParameter(string name, ITensor buffer, string description)
    {
        var item = DeclareParameter(name, ParameterAttributes.Input, description);
        item.Assignment = buffer;
        // Declaring a parameter changes the Segment of the tensor passed in, so the caller's
        // tensor is moved to Stack.
        buffer.Segment = MemorySegment.Stack;
        return item;
    }
    
    public FunctionParameter DeclareOutputParameter(string name, ITensor buffer, string description)
    {
        var item = DeclareParameter(name, ParameterAttributes.Output, description);
        item.Assignment = buffer;
        buffer.Segment = MemorySegment.Stack;
        return item;
    }

    public bool RemoveParameter(FunctionParameter parameter)
    {
        return _parameters.Remove(parameter);
    }

    public bool HasParameter(string name)
    {
        return _parameters.Any(x => x.Name == name);
    }

    /// <summary>
    /// Add keeps names unique, so SingleOrDefault finds one match or none, and result is null when
    /// the name is unknown.
    /// </summary>
    public bool TryGetParameter(string name, out FunctionParameter? result)
    {
        result = _parameters.SingleOrDefault(x => x.Name == name);
        return result != null;
    }


    private void Add(FunctionParameter param)
    {
        // Names are compared with string ==, which is ordinal and case-sensitive, so "X" and "x"
        // can coexist.
        if (_parameters.Any(x => x.Name == param.Name))
        {
            throw new ArgumentException("Parameter " + param.Name + " already exist.");
        }

        _parameters.Add(param);
    }

    /// <summary>
    /// Uses the virtual Parameters, so an override changes the signature; for example, Conv with
    /// parameters x and w gives "Conv(x, w)".
    /// </summary>
    public string Signature => Name + '(' + string.Join(", ", Parameters.Select(x => x.Name)) + ')';

    public override string ToString()
    {
        return Signature;
    }
}
