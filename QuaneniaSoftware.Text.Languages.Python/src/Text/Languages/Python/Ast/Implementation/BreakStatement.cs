namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
    public class BreakStatement : Statement
    {
        public override int Id
        {
            get { return PythonAstNodeId.BreakStatement; }
        }
    }
}
