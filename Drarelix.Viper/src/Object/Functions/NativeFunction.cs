/*
 * A function holding an ordered list of implementations, appended through Add without any
 * duplicate check; its text form puts "[External]" before the signature.
 */
using Drarelix.Viper.Fragments;

namespace Drarelix.Viper.Object.Functions;

public class NativeFunction : Function
{
    private readonly List<FunctionImplementation> _implementations;

    public NativeFunction(string name) : base(name)
    {
        _implementations = new List<FunctionImplementation>();
    }

    public IReadOnlyList<FunctionImplementation> Implementations => _implementations;

    public void Add(FunctionImplementation implementation)
    {
        _implementations.Add(implementation);
    }

    public override string ToString()
    {
        return "[External] " + base.ToString();
    }
}
