/*
 * Turns one library unit into an editable node. The constructor creates a typed argument view
 * model per parameter, seeds each from the supplied args by parameter name or else from the
 * parameter's default, and orders the arguments for display. GetArguments reverses this,
 * collecting current values by parameter name; layer arguments recurse into their nested unit.
 * Validate test-parses every argument and expression contract with one parser and reports the
 * first exception message. It does so only when InstantValidation is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using MiveLia.Wpf.Utils;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Contracts;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.ResourceManager;
using Prism.Mvvm;

namespace Brirotra.Natrix.LayerUIControls.ViewModels.Unit
{
    using Shape = Drarelix.Natrix.Object.Shape;

    public class UnitNodeViewModel : BindableBase, ILayerTreeNode, IValidationTarget
    {
        private string? _errorMessage;
        private bool _isSelected;

        public string DisplayName => Unit.DisplayName;
        public IFormattedText Description => Unit.Description;
        public string DisplayPath => Unit.DisplayPath;
        public string UnitName => Unit.Key;
        /// <summary>
        /// Every unit gets the same embedded icon.
        /// </summary>
        public ImageSource? Icon { get; private set; }
        public LibraryUnit Unit { get; }
        public List<UnitArgumentViewModelBase> Arguments { get; }
        /// <summary>
        /// Arguments keeps parameter order and is what GetArguments and Validate walk; this list is
        /// only the order in which the arguments are presented.
        /// </summary>
        public List<UnitArgumentViewModelBase> ArgumentsDisplayOrder { get; }
        public List<ContractViewModel> Contracts { get; }
        public bool IsSelected
        {
            get => _isSelected;
            set => SetProperty(ref _isSelected, value);
        }

        public string? ErrorMessage
        {
            get => _errorMessage;
            set => SetProperty(ref _errorMessage, value);
        }

        /// <summary>
        /// When false, Validate only clears ErrorMessage, so no error is ever shown.
        /// </summary>
        public bool InstantValidation { get; set; }

        public UnitNodeViewModel(LibraryUnit unit, IDictionary<string, object> args, IUnitLibrary library)
        {
            Unit = unit;
            Icon = Images.FromResource("IconsExtra/Function_64x.png", "MiveLia.Wpf");
            Arguments = new List<UnitArgumentViewModelBase>();
            Contracts = new List<ContractViewModel>();

            foreach (var p in unit.Parameters)
            {
                switch (p)
                {
                    case DoubleOptionParameter parameter:
                        if (!args.TryGetValue(p.Name, out var defaultDoubleValue))
                        {
                            defaultDoubleValue = parameter.DefaultValue;
                        }

                        Arguments.Add(new DoubleArgumentViewModel(parameter, this, Convert.ToDouble(defaultDoubleValue)));
                    break;

                    case HandleParameter parameter:
                        Arguments.Add(new HandleViewModel(parameter, this));
                        break;

                    case HiddenParameter parameter:
                        Arguments.Add(new HiddenViewModel(parameter, this));
                        break;

                    case InputSocketParameter parameter:
                        // Pipe values are stored as strings; a null pipe stays null.
                        if (!args.TryGetValue(p.Name, out var pipe))
                        {
                            pipe = parameter.Pipe;
                        }

                        Arguments.Add(new InputSocketViewModel(parameter, this, pipe?.ToString()));
                        break;

                    case Int32OptionParameter parameter:
                        if (!args.TryGetValue(p.Name, out var defaultInt32Value))
                        {
                            defaultInt32Value = parameter.DefaultValue;
                        }

                        Arguments.Add(new Int32ArgumentViewModel(parameter, this, Convert.ToInt32(defaultInt32Value)));
                        break;

                    case OutputSocketParameter parameter:
                        if (!args.TryGetValue(p.Name, out var outPipe))
                        {
                            outPipe = parameter.Pipe;
                        }

                        Arguments.Add(new OutputSocketViewModel(parameter, this, outPipe?.ToString()));
                        break;

                    case ShapeOptionParameter parameter:
                        if (!args.TryGetValue(p.Name, out var defaultShapeValue))
                        {
                            defaultShapeValue = parameter.DefaultValue;
                        }

                        // This is a direct cast, so a value in args that is not a Shape throws
                        // InvalidCastException.
                        Arguments.Add(new ShapeArgumentViewModel(parameter, this, (Shape)defaultShapeValue));
                        break;

                    case RegularizerOptionParameter parameter:
                        // No fallback is assigned here. When the entry is missing, regularizer is
                        // null and L1 and L2 each fall back to their parameter defaults
                        // independently.
                        args.TryGetValue(p.Name, out var regularizer);
                        var regularizerObj = (Regularizer?)regularizer;
                        Arguments.Add(new RegularizerArgumentViewModel(parameter, this, regularizerObj?.L1 ?? parameter.DefaultL1, regularizerObj?.L2 ?? parameter.DefaultL2));
                        break;

                    case StringOptionParameter parameter:
                        if (!args.TryGetValue(p.Name, out var defaultStringValue))
                        {
                            defaultStringValue = parameter.DefaultValue;
                        }

                        Arguments.Add(new StringArgumentViewModel(parameter, this, Convert.ToString(defaultStringValue)));
                        break;

                    case BoolOptionParameter parameter:
                        if (!args.TryGetValue(p.Name, out var defaultBoolValue))
                        {
                            defaultBoolValue = parameter.DefaultValue;
                        }

                        Arguments.Add(new BoolArgumentViewModel(parameter, this, Convert.ToBoolean(defaultBoolValue)));
                        break;

                    case DataSetParameter parameter:
                        Arguments.Add(new DataSetArgumentViewModel(parameter, this));
                        break;

                    case LayerParameter parameter:
                    {
                        if (!args.TryGetValue(p.Name, out var defaultLayerValue))
                        {
                            // Without a supplied layer, the nested layer defaults to the library's
                            // Dense unit. It is seeded only with defaults for parameters that have
                            // a JsonBinding.
                            var defaultLayer = library.ResolveUnit<FunctionUnit>("Core.Layers.Dense");
                            var defaults = defaultLayer.Parameters.Where(x => !string.IsNullOrWhiteSpace(x.JsonBinding)).ToDictionary(x => x.Name, x => x.GetDefaultValue());
                            defaultLayerValue = new TensorFlowLayer(defaultLayer, defaults);
                        }

                        Arguments.Add(new LayerArgumentViewModel(parameter, this, (TensorFlowLayer)defaultLayerValue, library));
                        break;
                    }

                    // These parameter kinds get no view model, so they never reach the UI,
                    // GetArguments or Validate.
                    case LazyParameter:
                    case ExternalParameter:
                    case ReturnSocketParameter:
                        break;

                    default:
                        // Any parameter type not listed above stops construction with an
                        // exception.
                        throw new ArgumentOutOfRangeException("parameter");
                }

                // This runs inside the parameter loop, so the ordering is rebuilt after each added
                // argument; the one left after the last parameter covers all of them. Explicit
                // SortOrder values take priority, and OrderBy is stable, so ties keep parameter
                // order.
                if(Arguments.Any(p => p.SortOrder > 0))
                {
                    ArgumentsDisplayOrder = Arguments.OrderBy(p => p.SortOrder).ToList();
                }
                else
                {
                    // Ordering by a descending bool puts matches first. The result groups inputs,
                    // strings, ints, doubles, bools, shapes, outputs, handles, data sets and
                    // hidden arguments, in that order. Regularizer and layer arguments match none
                    // of these keys and end up last.
                    ArgumentsDisplayOrder = Arguments.OrderByDescending(x => x is InputSocketViewModel).ThenByDescending(x => x is StringArgumentViewModel).ThenByDescending(x => x is Int32ArgumentViewModel).ThenByDescending(x => x is DoubleArgumentViewModel).ThenByDescending(x => x is BoolArgumentViewModel)
                                                .ThenByDescending(x => x is ShapeArgumentViewModel).ThenByDescending(x => x is OutputSocketViewModel).ThenByDescending(x => x is HandleViewModel).ThenByDescending(x => x is DataSetArgumentViewModel).ThenByDescending(x => x is HiddenViewModel).ToList();
                }
            }

            // Only expression contracts are kept, because they are the ones Validate test-parses.
            foreach (var x in unit.Contracts.OfType<ExpressionContract>())
            {
                Contracts.Add(new ContractViewModel(x));
            }
        }

        public Dictionary<string, object?> GetArguments()
        {
            // Keys are parameter names; a duplicate name would make Add throw.
            var result = new Dictionary<string, object?>();

            foreach (var p in Arguments)
            {
                switch (p)
                {
                    case DoubleArgumentViewModel arg:
                        result.Add(p.Name, arg.Value);
                        break;

                    // Handle, hidden and data set arguments contribute no entry.
                    case HandleViewModel:
                    case HiddenViewModel:
                        break;

                    case InputSocketViewModel arg:
                        result.Add(p.Name, arg.Pipe);
                        break;

                    case Int32ArgumentViewModel arg:
                        result.Add(p.Name, arg.Value);
                        break;

                    case OutputSocketViewModel arg:
                        result.Add(p.Name, arg.Pipe);
                        break;

                    case ShapeArgumentViewModel arg:
                        result.Add(p.Name, arg.Value);
                        break;

                    case StringArgumentViewModel arg:
                        result.Add(p.Name, arg.Value);
                        break;

                    case BoolArgumentViewModel arg:
                        result.Add(p.Name, arg.Value);
                        break;

                    case RegularizerArgumentViewModel arg:
                        // A fresh Regularizer is built from the edited L1 and L2 rather than
                        // reusing any value passed in.
                        result.Add(p.Name, new Regularizer(arg.L1, arg.L2));
                        break;

                    case LayerArgumentViewModel arg:
                        // The nested node's arguments are collected recursively, so layers inside
                        // layers are rebuilt to any depth.
                        result.Add(p.Name, new TensorFlowLayer((FunctionUnit)arg.Nested!.Unit, arg.Nested.GetArguments()));
                        break;

                    case DataSetArgumentViewModel:
                        break;

                    default:
                        // The switch must cover every view model type the constructor creates; any
                        // other type throws here.
                        throw new ArgumentOutOfRangeException("Unknown type " + p.GetType().Name);
                }
            }

            return result;
        }

        public void Validate()
        {
            // The message is cleared first so a previous error does not linger after a successful
            // parse or when validation is off.
            ErrorMessage = null;

            if (!InstantValidation)
            {
                return;
            }

            // One parser instance is shared across all arguments and contracts.
            var x = new ImunitExpressionParser(null);

            try
            {
                foreach (var p in Arguments)
                {
                    p.TestParse(x);
                }

                foreach (var p in Contracts)
                {
                    p.TestParse(x);
                }
            }
            catch (Exception e)
            {
                // The first argument or contract that fails stops the loop, so only its message is
                // shown.
                ErrorMessage = e.Message;
            }
        }
    }
}
