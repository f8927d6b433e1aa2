/*
 * Scope exposing a function body as a statement list together with its metadata.
 */
using System.Collections.Generic;
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.Object
{
    public interface IFunctionScope
    {
        IList<IStatement> Body { get; }
        MetaData Meta { get; }
    }
}
