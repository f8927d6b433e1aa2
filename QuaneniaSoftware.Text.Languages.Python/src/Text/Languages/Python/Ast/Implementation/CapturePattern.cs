namespace QuaneniaSoftware.Text.Languages.Python.Ast.Implementation
{
    [System.CodeDom.Compiler.GeneratedCode("LanguageDesigner", "25.1.1.0")]
    public class CapturePattern : Pattern
    {
        private PatternCaptureTarget myTarget;

        public override int Id
        {
            get { return PythonAstNodeId.CapturePattern; }
        }

        public PatternCaptureTarget Target
        {
            get { return this.myTarget; }
            set { this.myTarget = value; }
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

                if (this.myTarget != null)
                    yield return this.myTarget;
            }
        }
    }
}
