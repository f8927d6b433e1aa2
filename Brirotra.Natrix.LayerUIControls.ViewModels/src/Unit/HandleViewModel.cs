/*
 * Presents a handle parameter whose optional byte-size expression is evaluated during test parsing
 * into a stack buffer of Int8 elements, which is published under the argument's name.
 */
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
using Shape = Drarelix.Natrix.Object.Shape;
using ValueType = Drarelix.Natrix.Object.ValueType;
public class HandleViewModel : UnitArgumentViewModelBase
{
    public string SizeExpression { get; }

    public override bool Advanced => true;

    public HandleViewModel(HandleParameter model, IValidationTarget validator)
        : base(model, validator)
    {
        SizeExpression = model.SizeExpression;
        Icon = Images.FromResource("IconsExtra/Object_64x.png");

        if (!string.IsNullOrWhiteSpace(SizeExpression))
        {
            DefineSubValue("Byte size", SizeExpression);
        }
    }

    public override void TestParse(IExpressionParser parser)
    {
        // A blank expression leaves the parser without a value for this name.
        if (!string.IsNullOrWhiteSpace(SizeExpression))
        {
            // The result is unboxed to int, so an expression yielding another type throws here; a
            // size of 16 gives a Shape built from 16 with Int8 elements.
            var size = (int)parser.Evaluate(SizeExpression, false);
            SetSubValue("Byte size", size);

            var shape = new Shape(size);
            var buffer = new ArrayBuffer(null, shape, ValueType.Int8, MemorySegment.Stack);

            parser.SetValue(Name, buffer);
        }
    }
}
