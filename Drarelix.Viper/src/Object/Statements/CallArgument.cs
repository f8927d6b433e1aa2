using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;

namespace Drarelix.Viper.Object.Statements;

/// <summary>
/// One named argument bound to a function call.
/// </summary>
public class CallArgument
{
	/// <summary>
	/// Parameter name
	/// </summary>
    public string Name { get; }

	/// <summary>
	/// Passed in value
	/// </summary>
    public IExpression Value { get; set; }

	public CallArgument(string name, IExpression value)
	{
		Name = name;
		Value = value;
	}

	public override string ToString()
	{
		return $"{Name} = {Value}";
	}
}
