/*
 * Expression that also exposes its value as a string through StringValue.
 */
using System;

namespace Drarelix.Viper.Object.Expressions
{
    public interface ICompileConstant : IExpression
    {
        string StringValue { get; }
    }
}
