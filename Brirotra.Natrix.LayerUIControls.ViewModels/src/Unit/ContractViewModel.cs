/*
 * Wraps an expression contract for display and testing. Until a test runs, the message is shown
 * with its placeholders masked. TestParse fills the message in from the parser's values and
 * records whether the contract expression held.
 */
using Drarelix.Natrix.Model.Contracts;
using Drarelix.Natrix.Utils;
using Prism.Mvvm;
using System.Text.RegularExpressions;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit
{
    public class ContractViewModel : BindableBase
    {
        private string _testText;
        private string _unresolvedMessage;
        private bool? _expressionTestResult;

        public string Expression { get; }

        public string ExpressionMessage { get; }

        public string UnresolvedMessage
        {
            get => _unresolvedMessage;
            set => SetProperty(ref _unresolvedMessage, value);
        }

        public string TestMessage
        {
            get => _testText;
            set => SetProperty(ref _testText, value);
        }

        public bool? ExpressionTestResult
        {
            get => _expressionTestResult;
            set => SetProperty(ref _expressionTestResult, value);
        }

        public ContractViewModel(ExpressionContract model)
        {
            Expression = model.Expression;
            ExpressionMessage = model.Message;
            // Each brace-enclosed placeholder becomes ###, so "Max {n} items" is shown as "Max ###
            // items".
            UnresolvedMessage = Regex.Replace(model.Message, "{[^}]+}", "###");
            TestMessage = UnresolvedMessage;
        }

        public void TestParse(IExpressionParser parser)
        {
            TestMessage = ExpressionMessage;
            ExpressionTestResult = null;
            TestMessage = parser.InterpolateString(ExpressionMessage, "<###>");
            // Only a boxed true counts as a pass; false, null or any non-bool result gives false,
            // e.g. an integer 1 also fails.
            ExpressionTestResult = Equals(parser.Evaluate(Expression, false), true);
        }
    }
}
