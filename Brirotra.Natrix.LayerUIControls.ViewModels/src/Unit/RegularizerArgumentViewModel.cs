/*
 * Edits an L1/L2 regularizer option as two numbers and turns them into a Regularizer, or null, for
 * test parsing.
 */
using System.Windows;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Utils;
using MiveLia.Wpf.Utils;
using Prism.Mvvm;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
public class RegularizerArgumentViewModel : UnitArgumentViewModelBase
{
    private double _l1;
    private double _l2;
    public double L1
    {
        get => _l1;
        set => SetProperty(ref _l1, value);
    }
    public double L2
    {
        get => _l2;
        set => SetProperty(ref _l2, value);
    }

    public RegularizerArgumentViewModel(RegularizerOptionParameter model, IValidationTarget validator, double l1, double l2)
        : base(model, validator)
    {
        // Backing fields are set directly, so construction raises no change notification.
        _l1 = l1;
        _l2 = l2;
        Icon = Images.FromResource("IconsExtra/Function_64x.png");
    }

    /// <summary>
    /// Both factors zero means no regularizer and passes null; L1 0 with L2 0.01 yields
    /// Regularizer(0, 0.01).
    /// </summary>
    public override void TestParse(IExpressionParser parser) => 
        parser.SetValue(Name, _l1 == 0 && _l2 == 0 ? null : new Regularizer(_l1, _l2));
}
