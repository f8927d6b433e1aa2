/*
 * Holds one labelled sub-value of an argument: a fixed header and expression text, plus a test
 * result that raises change notification whenever it is set.
 */
using Prism.Mvvm;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
public class ArgumentTestValue : BindableBase
{
    private object _testValue;
    public string Header { get; }
    public string Expression { get; }
    public object TestValue
    {
        get => _testValue;
        set => SetProperty(ref _testValue, value);
    }

    public ArgumentTestValue(string header, string expression)
    {
        Header = header;
        Expression = expression;
    }
}
