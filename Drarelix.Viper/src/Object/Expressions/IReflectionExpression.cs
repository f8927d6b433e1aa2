/*
 * Expression that can be invoked by function name with any number of object arguments, returning
 * an object.
 */
using Brirotra;
using Drarelix.Viper.Object.Expressions;
using System;
using System.Collections.Immutable;

namespace Drarelix.Viper.Object.Expressions
{
    public interface IReflectionExpression : IExpression
    {
        object Invoke(string function, params object[] args);
    }
}
