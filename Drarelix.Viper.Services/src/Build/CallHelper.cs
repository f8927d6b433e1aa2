/*
 * Builds a FunctionCall to a native C function from a name, a unit id and a fragment key. It
 * declares one parameter per argument tuple and registers a C implementation backed by an
 * unresolved fragment. It then binds each tuple's expression to its parameter by name.
 */
using Drarelix.Viper.Fragments;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Parser;
using System.Linq;

namespace Drarelix.Viper.Services.Build;

public static class CallHelper
{
	public static FunctionCall CreateCall(IExpressionParser parser, string function, string unitId, string fragmentKey, params (string, ParameterAttributes, IExpression)[] args)
	{
		var fn = new NativeFunction(function);

		var ufrag = new UnresolvedFragment(unitId, fragmentKey);

		var parameters = args.Select(x => (x, fn.DeclareParameter(x.Item1, x.Item2, ""))).ToArray();

		fn.Add(new FunctionImplementation(ufrag, function, Language.C, parameters.Select(v => v.Item2).ToArray()));

		var call = new FunctionCall(fn, parser);

		foreach (var arg in parameters)
		{
			call.BindArgument(arg.x.Item1, arg.x.Item3);
		}
		return call;
	}
}
