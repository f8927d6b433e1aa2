namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
    public class BlockStatement : Statement
    {
        private System.Collections.Generic.IList<Statement> myChildStatements;

        public override int Id
        {
            get { return PythonAstNodeId.BlockStatement; }
        }

        public System.Collections.Generic.IList<Statement> ChildStatements
        {
            get
            {
                if (this.myChildStatements == null)
                    this.myChildStatements = new System.Collections.Generic.List<Statement>();

                return this.myChildStatements;
            }
        }

        public bool HasChildStatements
        {
            get
            {
                if (this.myChildStatements != null && this.myChildStatements.Count > 0)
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

                if (this.myChildStatements != null)
                    foreach (QuaneniaSoftware.Text.Parsing.IAstNode childItem in this.myChildStatements)
                    {
                        if (childItem != null)
                            yield return childItem;
                    }
            }
        }
    }
}
