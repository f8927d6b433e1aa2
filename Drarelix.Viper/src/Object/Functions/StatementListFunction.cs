/*
 * A function defined by an ordered list of statements, plus a metadata object created once. Body
 * returns the underlying list, so callers edit it directly; ToString shows the statement count,
 * for example "f(x){...3...}".
 */
using Drarelix.Viper.Object.Statements;

namespace Drarelix.Viper.Object.Functions;

public class StatementListFunction : Function, IFunctionScope
{
    private List<IStatement> _body;

    public StatementListFunction(string name) : base(name)
    {
        _body = new List<IStatement>();
        Meta = new MetaData();
    }

    public IList<IStatement> Body => _body;
    public MetaData Meta { get; }

    public override string ToString()
    {
        return base.ToString() + "{..." + _body.Count + "...}";
    }
}
