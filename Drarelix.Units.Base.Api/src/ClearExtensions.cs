/*
 * Clears tensors by invoking the Drarelix.Units.Base.Clear function unit once per tensor, passing
 * each one as its output argument.
 */
using System.Collections.Generic;
using Drarelix.Viper.Api;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;

namespace Drarelix.Units.Base.Api;

public static class ClearExtensions
{
   static void Clear(this IFunctionScope scope, IUnitResolver lib, ITensor buffer) =>
      scope.CallFunctionUnit(lib,
         "Drarelix.Units.Base.Clear",
         ("output", buffer));

   public static void Clear(this IFunctionScope scope, IUnitResolver lib, IEnumerable<ITensor> buffers)
   {
      // An empty sequence makes no unit calls, and tensors are cleared in enumeration order.
      foreach (var b in buffers)
      {
         scope.Clear(lib, b);
      }
   }
}
