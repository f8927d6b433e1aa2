/*
 * Copies a tensor by invoking the Drarelix.Units.Base.Copy function unit with the input and output
 * arguments, and returns that call's result.
 */
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Base.Api;

public static class CopyExtensions
{
   public static ITensor Copy(
      this IFunctionScope scope,
      IUnitResolver lib,
      ITensor input = null,
      ITensor output = null) =>
      scope.CallFunctionUnit(lib,
         "Drarelix.Units.Base.Copy",
         ("input", input),
         ("output", output));
}
