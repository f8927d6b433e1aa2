/*
 * Represents an input socket: the pipe it is connected to, whether it is optional, and a test
 * shape and element type the user can set. Changes to TestShape or TestType re-run validation.
 * Test parsing turns the socket into a stack buffer with that shape and type, but only once a
 * shape exists.
 */
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
using Shape = Drarelix.Natrix.Object.Shape;
using Object = Drarelix.Natrix.Object;
public class InputSocketViewModel : UnitArgumentViewModelBase
{
    private string _pipe;
    private Shape _testShape;
    private Object.ValueType _testType;

    public string Pipe
    {
        get => _pipe;
        set => SetProperty(ref _pipe, value);
    }
    public Shape TestShape
    {
        get => _testShape;
        set => SetProperty(ref _testShape, value, Validate);
    }
    public Object.ValueType TestType 
    {
        get => _testType; 
        set => SetProperty(ref _testType, value, Validate); 
    }

    public bool Optional { get; }
    public override bool Advanced => true;
    /// <summary>
    /// Appends " (Optional)" to the base text; with a null base description the result is just "
    /// (Optional)".
    /// </summary>
    public override string Description
    {
        get
        {
            var text = base.Description;
            if (Optional)
            {
                text += " (Optional)";
            }
            return text;
        }
    }

    public InputSocketViewModel(InputSocketParameter model, IValidationTarget validator, string pipe)
        : base(model, validator)
    {
        Pipe = pipe;
        Optional = model.Optional;
        Icon = Images.FromResource("IconsExtra/Input_64x.png");
        // Float32 is the element type until the user chooses another.
        TestType = Object.ValueType.Float32;

        // Only the "time" pipe gets a default shape built from 1; other sockets have no test shape
        // until one is set, so TestParse skips them.
        if (Pipe == "time")
        {
            TestShape = new Shape(1);
        }
    }

    public override void TestParse(IExpressionParser parser)
    {
        // With no shape the parser receives no value for this name.
        if (TestShape != null)
        {
            var buffer = new ArrayBuffer(null, TestShape, TestType, MemorySegment.Stack);
            parser.SetValue(Name, buffer);
        }
    }
}
