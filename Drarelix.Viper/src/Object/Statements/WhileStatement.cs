/*
 * Represents a condition-driven loop: function calls used as conditions, an operator for combining
 * them that defaults to Any, a body and metadata.
 */
namespace Drarelix.Viper.Object.Statements;

public class WhileStatement : IStatement, IFunctionScope
{
    private readonly List<IStatement> _body;

    public List<FunctionCall> Conditionals { get; }
    public WhileOperator ConditionalsOperator { get; set; }
    public IList<IStatement> Body => _body;
    public MetaData Meta { get; }


    public WhileStatement()
    {
        Conditionals = new List<FunctionCall>();
        _body = new List<IStatement>();
        Meta = new MetaData();
        ConditionalsOperator = WhileOperator.Any;
    }

    /// <summary>
    /// The text form shows neither the conditions nor the operator.
    /// </summary>
    public override string ToString() => "loop() {" + string.Join(";\n", Body.Select(x => x.ToString())) + "}";
}
