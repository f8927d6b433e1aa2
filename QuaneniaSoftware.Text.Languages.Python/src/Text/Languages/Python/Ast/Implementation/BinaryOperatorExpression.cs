namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
    public class BinaryOperatorExpression : Expression
    {
        private Expression myLeftExpression;
        private OperatorKind myOperator;
        private Expression myRightExpression;

        public override int Id
        {
            get { return PythonAstNodeId.BinaryOperatorExpression; }
        }

        public Expression LeftExpression
        {
            get { return this.myLeftExpression; }
            set { this.myLeftExpression = value; }
        }

        public OperatorKind Operator
        {
            get { return this.myOperator; }
            set { this.myOperator = value; }
        }

        public Expression RightExpression
        {
            get { return this.myRightExpression; }
            set { this.myRightExpression = value; }
        }

        protected override System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> GetChildrenEnumerator()
        {
            {
                System.Collections.Generic.IEnumerator<QuaneniaSoftware.Text.Parsing.IAstNode> e = base.GetChildrenEnumerator();
                if (e != null)
                {
                    while (e.MoveNext())
                        yield return e.Current;
                    e.Dispose();
                }

                if (this.myLeftExpression != null)
                    yield return this.myLeftExpression;

                if (this.myRightExpression != null)
                    yield return this.myRightExpression;
            }
        }
    }
}
