namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
    public class AwaitExpression : Expression
    {
        private Expression myChildExpression;

        public override int Id
        {
            get { return PythonAstNodeId.AwaitExpression; }
        }

        public Expression ChildExpression
        {
            get { return this.myChildExpression; }
            set { this.myChildExpression = value; }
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

                if (this.myChildExpression != null)
                    yield return this.myChildExpression;
            }
        }
    }
}
