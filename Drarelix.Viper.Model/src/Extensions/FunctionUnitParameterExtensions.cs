/*
 * Adds two helpers to function unit parameters. One reads the default value a parameter carries.
 * The other runs an external parameter by finding a static method through reflection and calling
 * it with the given arguments. Neither keeps state between calls.
 */
using Drarelix.Viper.Model.Deprecated;

namespace Drarelix.Viper.Model.Extensions;

public static class FunctionUnitParameterExtensions
{
    /// <summary>
    /// Only the option variants with a contract (Int32, Boolean, Double, Shape, Regularizer and
    /// String) yield their contract's default. The other listed cases yield null. An unlisted
    /// parameter subtype throws ArgumentException, so a new variant must be added to this switch.
    /// </summary>
    public static object? GetDefaultValue(this FunctionUnitParameter parameter)
    {
        return parameter switch
        {
            FunctionUnitParameter.ReturnSocket => null,
            FunctionUnitParameter.OutputSocket => null,
            FunctionUnitParameter.InputSocket => null,
            FunctionUnitParameter.Int32Option option => option.Contract.DefaultValue,
            FunctionUnitParameter.BooleanOption option => option.Contract.DefaultValue,
            FunctionUnitParameter.DoubleOption option => option.Contract.DefaultValue,
            FunctionUnitParameter.ShapeOption option => option.Contract.DefaultValue,
            FunctionUnitParameter.RegularizerOption option => option.Contract.DefaultValue,
            FunctionUnitParameter.Expression => null,
            FunctionUnitParameter.External => null,
            FunctionUnitParameter.Handle => null,
            FunctionUnitParameter.Stream => null,
            FunctionUnitParameter.StringOption option => option.Contract.DefaultValue,
            FunctionUnitParameter.FileOption => null,
            FunctionUnitParameter.DirectoryOption => null,
            FunctionUnitParameter.Kernel => null,
            FunctionUnitParameter.Layer => null,
            _ => throw new ArgumentException()
        };
    }

    public static object? Execute(this FunctionUnitParameter.External parameter, params object[] args)
    {
        // The assembly is loaded by name on every call, and the method is then looked up by name
        // alone on the named class.
        var assembly = System.Reflection.Assembly.Load(
            new System.Reflection.AssemblyName(parameter.AssemblyName)
        );

        var method = assembly
            .GetType(parameter.ClassName)!
            .GetMethod(parameter.Method);

        if (method == null)
        {
            throw new FormatException(
                $"Unable to resolve static method {parameter.Method} in class {parameter.ClassName}"
            );
        }

        try
        {
            // Invoking with a null target only works for static methods. Exceptions raised inside
            // the method arrive wrapped in TargetInvocationException, and the catch rethrows the
            // inner one so callers see the method's own exception.
            return method.Invoke(null, args);
        }
        catch (System.Reflection.TargetInvocationException e)
        {
            if (e.InnerException != null)
            {
                throw e.InnerException;
            }

            throw;
        }
    }
}
