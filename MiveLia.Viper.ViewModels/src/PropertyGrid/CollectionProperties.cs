/*
 * Declares, as members of partial classes, the collections that the property grid shows for node
 * pages, the node explorer board and the value contract editors. Category attributes group the
 * connector and test lists into sections of the grid, and DisplayName attributes replace the
 * property names shown as labels. Some pages hold EditableReactiveCollection lists while others
 * hold plain ReactiveCollection lists, and the element types differ from page to page.
 */
using System.ComponentModel;
using Brirotra;
using MiveLia.Viper.ViewModels.PropertyGrid.Boards;

namespace MiveLia.Viper.ViewModels.PropertyGrid
{
    // The connector, test and device lists of the property grid pages; each is assigned once in
    // the page's constructor.

    public partial class AssertNodePropertyGridViewModel
    {
        /// <summary>
        /// Assert nodes list their inputs as editable connector view models, unlike device, .NET
        /// and unit nodes, which use input connector view models.
        /// </summary>
        [Category("Connectors")]
        public EditableReactiveCollection<EditableConnectorPropertyEditorViewModel> Inputs { get; }

        [Category("Tests")]
        public EditableReactiveCollection<AssertTestPropertyEditorViewModel> Tests { get; }
    }

    public partial class DeviceNodePropertyGridViewModel
    {
        /// <summary>
        /// Inputs, StreamInputs and StreamOutputs share the Connectors category, so the grid groups
        /// all three together.
        /// </summary>
        [Category("Connectors")]
        public ReactiveCollection<InputConnectorPropertyEditorViewModel> Inputs { get; }

        [Category("Connectors")]
        [DisplayName("Stream Inputs")]
        public ReactiveCollection<InputConnectorPropertyEditorViewModel> StreamInputs { get; }

        [Category("Connectors")]
        [DisplayName("Stream Outputs")]
        public ReactiveCollection<OutputConnectorPropertyEditorViewModel> StreamOutputs { get; }
    }

    public partial class DotNetNodePropertyGridViewModel
    {
        [Category("Connectors")]
        public ReactiveCollection<InputConnectorPropertyEditorViewModel> Inputs { get; }

        [Category("Connectors")]
        public ReactiveCollection<OutputConnectorPropertyEditorViewModel> Outputs { get; }
    }

    public partial class UnitNodePropertyGridViewModel
    {
        [Category("Connectors")]
        public ReactiveCollection<InputConnectorPropertyEditorViewModel> Inputs { get; }

        [Category("Connectors")]
        public ReactiveCollection<OutputConnectorPropertyEditorViewModel> Outputs { get; }
    }

    public partial class ExpressionNodePropertyGridViewModel
    {
        /// <summary>
        /// Expression nodes list inputs but no outputs in the grid.
        /// </summary>
        [Category("Connectors")]
        public EditableReactiveCollection<EditableConnectorPropertyEditorViewModel> Inputs { get; }
    }
}

namespace MiveLia.Viper.ViewModels.PropertyGrid.Boards
{
    public partial class NodeExplorerBoardPropertyGridViewModel
    {
        /// <summary>
        /// Devices has no Category or DisplayName attribute, so the grid shows it under its
        /// property name without an explicit category.
        /// </summary>
        public ReactiveCollection<BoardDevicePropertyGridViewModel> Devices { get; }
    }
}

namespace MiveLia.Viper.ViewModels.PropertyGrid.ParameterValueContracts
{
    // The named choices ("one of") of each value contract editor.

    public partial class BooleanValueContractPropertyEditorViewModel
    {
        /// <summary>
        /// Each contract editor exposes its options as OneOf, typed by the contract's value type:
        /// bool, int, double, Shape or string.
        /// </summary>
        [DisplayName("One Of")]
        public EditableReactiveCollection<ValueOptionPropertyEditorViewModel<bool>> OneOf { get; }
    }

    public partial class IntegerValueContractPropertyEditorViewModel
    {
        [DisplayName("One Of")]
        public EditableReactiveCollection<ValueOptionPropertyEditorViewModel<int>> OneOf { get; }
    }

    public partial class RealValueContractPropertyEditorViewModel
    {
        [DisplayName("One Of")]
        public EditableReactiveCollection<ValueOptionPropertyEditorViewModel<double>> OneOf { get; }
    }

    public partial class ShapeValueContractPropertyEditorViewModel
    {
        [DisplayName("One Of")]
        public EditableReactiveCollection<ValueOptionPropertyEditorViewModel<Brirotra.Shape>> OneOf { get; }
    }

    public partial class StringValueContractPropertyEditorViewModel
    {
        [DisplayName("One Of")]
        public EditableReactiveCollection<ValueOptionPropertyEditorViewModel<string>> OneOf { get; }
    }
}
