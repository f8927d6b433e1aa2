/*
 * Presents a data set parameter as an advanced argument that shows its resource key as a
 * sub-value; changing the key re-runs validation.
 */
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Utils;
using Prism.Mvvm;
using System.Windows;
using Drarelix.Natrix.Object.Expressions;
using MiveLia.Wpf.Utils;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit;
public class DataSetArgumentViewModel : UnitArgumentViewModelBase
{
    private string _resourceKey;
    public string ResourceKey
    {
        get => _resourceKey;
        set => SetProperty(ref _resourceKey, value, Validate);
    }
    public override bool Advanced => true;

    public DataSetArgumentViewModel(DataSetParameter model, IValidationTarget validator)
        : base(model, validator)
    {
        ResourceKey = model.ResourceKey;
        Icon = Images.FromResource("IconsExtra/Dataset_64x.png");

        // The sub-value keeps the key text from construction, because Expression is read-only and
        // later ResourceKey changes don't update it.
        DefineSubValue("Key", ResourceKey);
    }

    /// <summary>
    /// Sets no parser value for this name and fills no test result for the Key sub-value.
    /// </summary>
    public override void TestParse(IExpressionParser parser)
    {
    }
}
