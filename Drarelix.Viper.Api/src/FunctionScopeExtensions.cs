/*
 * Runs a function unit against a scope: one overload looks the unit up by name and turns the named
 * arguments into a dictionary. The other loads them into a fresh expression parser, resolves
 * parameter defaults and checks contracts, then hands the unit's body to CallFunction.
 * CallFunction either invokes a .NET method through reflection at once or appends a bound
 * FunctionCall to the scope's body. Afterwards frequency and quantization attributes are
 * propagated, and the resulting output tensor is read back from the parser.
 */
using System.Reflection;
using Drarelix.Viper.Model;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Object.Functions;
using Drarelix.Viper.Object.Statements;
using Drarelix.Viper.Parser;
using static Drarelix.Viper.Model.Unit;
namespace Drarelix.Viper.Api
{
    public static class FunctionScopeExtensions
    {
        /// <summary>
        /// Get a unit from the library, then call it with args.
        /// </summary>
        public static ITensor CallFunctionUnit(
            this IFunctionScope scope, 
            IUnitResolver lib,
            string unitName,
            params (string name, object value)[] args)
        {
            var unit = lib.GetUnit<Unit.Function>(new UnitId(unitName)); 
            // ToDictionary throws if two arguments share a name.
            var argsDict = args.ToDictionary(x => x.name, x => x.value);
            return scope.CallFunctionUnit(lib, unit, argsDict);
        }


        /// <summary>
        /// Call a unit and return the result. Useful for converting a unit
        /// into an API for external use.
        /// </summary>
        public static ITensor CallFunctionUnit(
            this IFunctionScope scope,
            IUnitResolver lib,
            Unit.Function unit,
            IReadOnlyDictionary<string, object> args,
            Action<IExpressionParser>? postParse = null)
        {
            var parser = new ImunitExpressionParser();
            // Caller values go in first so Resolve keeps them and only fills in defaults,
            // evaluated expressions and buffers for whatever is still missing; contracts are then
            // checked against the resolved values.
            parser.SetValues(args);
            ParserParameterUtil.Resolve(parser, unit.Parameters, lib.ProjectDirectory);
            parser.CheckContracts(unit.Info.Contracts);

            scope.CallFunction(lib, unit.Body, parser, unit.Parameters);

            // We give unit-api access to this behavior, although this will be part of normal
            // upps conversion normally and is not special to this scenario.
            ParserParameterUtil.PropagateTensorFrequencyAndQParam(parser, unit.Parameters);

            // Allow the caller to optionally apply changes to parameter-contracts now
            postParse?.Invoke(parser);

            // GetDefaultOutput keeps overwriting its result, so with several non-timestamp output
            // or return sockets holding tensors, the last one in parameter order wins.
            return parser.GetDefaultOutput(unit.Parameters, timestamps: false)!;
        }


        public static void CallFunction(
            this IFunctionScope scope, 
            IUnitResolver lib,
            Object.Functions.Function function,
            IExpressionParser parser, 
            IEnumerable<FunctionUnitParameter>? parameters = null, 
            Action<FunctionCall>? newCall = null)
        {
            switch (function)
            {
                case DotNetFunction inline:
                    // With no parameters, the lookup map is empty and any method parameter that is
                    // not an injected context type throws KeyNotFoundException.
                    scope.Inline(lib, inline, parameters ?? Enumerable.Empty<FunctionUnitParameter>(), parser);
                    return;
                case NativeFunction:
                case StatementListFunction:
                    // The call is bound to the parser's values as they stand now and added to the
                    // scope body; newCall lets the caller adjust it afterwards.
                    var call = new FunctionCall(function, parser);
                    call.BindArguments(parser.Values);
                    scope.Body.Add(call);

                    newCall?.Invoke(call);
                    return;
                default: throw new ArgumentException();
            }
        }

        private static void Inline(
            this IFunctionScope scope, 
            IUnitResolver lib,
            DotNetFunction inline, 
            IEnumerable<FunctionUnitParameter> unitParameters,
            IExpressionParser parser)
        {
            // Invoke is later called with a null target, so this method is static.
            var m = inline.GetMethod();

            var argumentsMap = unitParameters.ToDictionary(x => x.Info.Name, x => x);
            var args = new List<object?>();
            var argumentsIndex = 0;

            var outputsIndex = new Dictionary<string, int>();

            // Parameters typed IFunctionScope, IExpressionParser or IUnitResolver are injected and
            // consume no name; every other parameter takes the next entry of inline.Arguments. For
            // (IExpressionParser p, Tensor x, out Tensor y) with Arguments ["x","y"], p gets the
            // parser, x gets the value of "x", and y binds to socket "y".
            foreach (var p in m.GetParameters())
            {
                if (p.ParameterType == typeof(IFunctionScope))
                {
                    args.Add(scope);
                    continue;
                }
                if (p.ParameterType == typeof(IExpressionParser))
                {
                    args.Add(parser);
                    continue;
                }
                if (p.ParameterType == typeof(IUnitResolver))
                {
                    args.Add(lib);
                    continue;
                }

                var name = inline.Arguments[argumentsIndex++];
                var param = argumentsMap[name];

                if (p.IsOut)
                {
                    if (param is FunctionUnitParameter.ReturnSocket)
                    {
                        // The null placeholder's position is remembered so the out value can be
                        // read back from the same slot after the call.
                        outputsIndex.Add(param.Info.Name, args.Count);
                        args.Add(null);
                    }
                    else
                    {
                        throw new ArgumentException($"Unable to bind parameter {name}. C# out parameters must be assigned with a <ReturnSocket>");
                    }
                }
                else
                {
                    if (!parser.TryGetValue(name, out var value))
                        throw new ArgumentException($"Unable to bind parameter {name}");

                    args.Add(value);
                }
            }

            try
            {
                // The array is kept because reflection writes out-parameter results into it.
                var callArgs = args.ToArray();
                m.Invoke(null, callArgs);

                foreach (var (name, index) in outputsIndex)
                {
                    parser.SetValue(name, callArgs[index]);
                }
            }
            catch (TargetInvocationException e)
            {
                // Unwrapping rethrows the method's own exception rather than the reflection
                // wrapper.
                if (e.InnerException != null)
                {
                    throw e.InnerException;
                }
                else
                {
                    throw;
                }
            }
        }
    }

}
