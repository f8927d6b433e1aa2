namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
    public class CaseBlock : QuaneniaSoftware.Text.Parsing.Implementation.AstNodeBase
    {
        private Statement myChildStatement;
        private Expression myGuardExpression;
        private System.Collections.Generic.IList<Pattern> myPatterns;

        public override int Id
        {
            get { return PythonAstNodeId.CaseBlock; }
        }

        public Statement ChildStatement
        {
            get { return this.myChildStatement; }
            set { this.myChildStatement = value; }
        }

        public Expression GuardExpression
        {
            get { return this.myGuardExpression; }
            set { this.myGuardExpression = value; }
        }

        public System.Collections.Generic.IList<Pattern> Patterns
        {
            get
            {
                if (this.myPatterns == null)
                    this.myPatterns = new System.Collections.Generic.List<Pattern>();

                return this.myPatterns;
            }
        }

        public bool HasPatterns
        {
            get
            {
                if (this.myPatterns != null && this.myPatterns.Count > 0)
                    return true;

                return false;
            }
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

                if (this.myPatterns != null)
                    foreach (QuaneniaSoftware.Text.Parsing.IAstNode childItem in this.myPatterns)
                    {
                        if (childItem != null)
                            yield return childItem;
                    }

                if (this.myGuardExpression != null)
                    yield return this.myGuardExpression;

                if (this.myChildStatement != null)
                    yield return this.myChildStatement;
            }
        }
    }
}
