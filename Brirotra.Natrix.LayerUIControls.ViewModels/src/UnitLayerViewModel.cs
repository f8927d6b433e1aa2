/*
 * Represents a layer that calls a library unit by key with a dictionary of named arguments,
 * looking the unit up in the owner's ResourceManager.UnitLibrary. When no unit is found, Unit is
 * null, Build and ShowProperties report an error instead, and parameter counting is skipped. Build
 * hands the arguments to the factory and receives OnParsed back with the parser, which refreshes
 * the sub-unit list and the parameter count from evaluated values. ShowProperties edits the
 * arguments in a dialog, and UnpackStackedUnit replaces a composite layer in the owner's Layers
 * with one layer per sub-unit; both then ask the project to revalidate.
 */
using Brirotra.Natrix.Project;
using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Utils;
using MiveLia.Shell.Api.Services;
using MiveLia.Wpf.Utils;
using Prism.Commands;
using Prism.Dialogs;
using Prism.Mvvm;
using PropertySummary = Brirotra.Natrix.LayerUIControls.ViewModels.PropertySummary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace Brirotra.Natrix.LayerUIControls.ViewModels
{
    using Shape = Drarelix.Natrix.Object.Shape;

    public class UnitLayerViewModel : LayerBaseViewModel, IBuildable
    {
        private bool _isReadonly;
        private PropertySummary[] _summary;
        private CompositeSubUnitViewModel[] _subUnits;
        /// <summary>
        /// List that holds this layer; it supplies the Layers collection used by unpacking and the
        /// unit library used for lookups.
        /// </summary>
        private LayerListViewModel _owner;
        private int _numberOfParameters;

        public LibraryUnit Unit { get; private set; }

        public string UnitName { get; private set; }

        /// <summary>
        /// Units namned parameters. If parameters is not defined in the list, it means unit is using default value. 
        /// Quote character (‘"’) in the string must be escaped with a backslash (‘\’). 
        /// If the string also contains expressions, these must be caught within a pair of enclosing quotation marks.
        /// </summary>
        public IDictionary<string, object> Arguments { get; }

        /// <summary>
        /// Boolean indicating that unit arguments are read-only
        /// </summary>
        public bool IsReadonly
        {
            get => _isReadonly;
            set => SetProperty(ref _isReadonly, value);
        }

        public PropertySummary[] ArgumentSummary
        {
            get => _summary;
            set => SetProperty(ref _summary, value);
        }

        public CompositeSubUnitViewModel[] SubUnits
        {
            get => _subUnits;
            set => SetProperty(ref _subUnits, value);
        }

        public DelegateCommand UnpackStackedUnitCommand { get; }

        /// <summary>
        /// Number of parameters the unit produces, set by UpdateParameterCount either from an
        /// override expression or from summed DataSet shapes.
        /// </summary>
        public int NumberOfParameters
        {
            get => _numberOfParameters;
            set => SetProperty(ref _numberOfParameters, value);
        }

        public UnitLayerViewModel(LibraryUnit unit, IDictionary<string, object> arguments, bool isReadonly, LayerListViewModel owner)
            : base(owner.Project, owner.DialogService)
        {
            _owner = owner ?? throw new ArgumentNullException();
            Unit = unit;
            IsReadonly = isReadonly;
            Arguments = arguments;
            DisplayName = unit.DisplayName;
            Description = unit.Description;
            UnitName = unit.Key;

            PropertiesCommand = new DelegateCommand(ShowProperties);
            UnpackStackedUnitCommand = new DelegateCommand(UnpackStackedUnit);
            // No parser exists yet, so composite sub-units get empty argument dictionaries until a
            // build calls OnParsed.
            UpdateArgumentSummary();
            UpdateSubUnits(null);
        }

        /// <summary>
        /// Create readonly unit layer using an unresolved unit.
        /// </summary>
        /// <param name="owner">Owner of this layer.</param>
        /// <param name="dialogService"></param>
        /// <param name="unitName">Unit that this layer refers to.</param>
        /// <param name="arguments">Replacement value of layer arguments.</param>
        public UnitLayerViewModel(LayerListViewModel owner, ISystemDialogService dialogService, string unitName,
            IDictionary<string, object> arguments) :
            base(owner.Project, dialogService)
        {
            // Unit is never set here and stays null until ReassignUnits finds the name in the
            // library.
            _owner = owner;
            DisplayName = unitName;
            IsReadonly = true;
            Arguments = arguments;
            UnitName = unitName;
        }

        /// <summary>
        /// Runs only on an editable layer whose sub-units are all resolved; after the user
        /// confirms, the layer is removed at its index and its sub-units are inserted there.
        /// Inserting them in reverse at the same index keeps their order: for sub-units A, B and C,
        /// inserting C, then B, then A leaves A, B, C starting at the old index.
        /// </summary>
        private void UnpackStackedUnit()
        {
            if (IsReadonly || SubUnits == null || SubUnits.Any(x => x.Unit == null))
            {
                return;
            }

            var result = DialogService.ShowWarningDialog(
                "Do you want to unpack this Unit Package?\nNote! This action can't be undone.",
                MessageBoxButton.OKCancel);
            if (result.Result != ButtonResult.OK)
            {
                return;
            }

            var removeIndex = _owner.Layers.IndexOf(this);
            if (removeIndex < 0)
            {
                return;
            }
            _owner.Layers.RemoveAt(removeIndex);
            foreach (var c in SubUnits.Reverse())
            {
                // Array buffer values are dropped, so each new layer gets only its plain argument
                // values.
                var args = c.Arguments.Where(x => !(x.Value is IArrayBuffer)).ToDictionary(x => x.Key, x => x.Value);
                var viewModel = new UnitLayerViewModel(c.Unit, args, false, _owner);
                _owner.Layers.Insert(removeIndex, viewModel);
            }
            Project.ValidateProject();
        }

        /// <summary>
        /// Looks the unit up again by UnitName, e.g. after the library is reloaded. A missing name
        /// turns the layer into an unknown unit and clears its sub-units, while a found unit
        /// replaces name, display name and description.
        /// </summary>
        public void ReassignUnits()
        {
            if (_owner.ResourceManager.UnitLibrary.TryGetValue(UnitName, out var resource) &&
                resource is LibraryUnit unit)
            {
                AssignUnit(unit);
            }
            else
            {
                AssignUnknownUnit(UnitName);
                SubUnits = null;
            }
        }

        private void AssignUnit(LibraryUnit unit)
        {
            Unit = unit ?? throw new ArgumentNullException();
            UnitName = unit.Key;
            DisplayName = unit.DisplayName;
            Description = unit.Description;
        }
        private void AssignUnknownUnit(string name)
        {
            Unit = null;
            Description = null;
            DisplayName = name;
            UnitName = name;
        }

        /// <summary>
        /// Update parameter count of this unit.
        /// </summary>
        /// <param name="context">Namespace.</param>
        public void UpdateParameterCount(Variables context)
        {
            if (Unit == null)
            {
                return;
            }
            var parser = new ImunitExpressionParser(null);
            parser.SetValues(Arguments);
            // Resolve returns the layer's output buffer from the unit parameters, the argument
            // values and the shared context.
            OutputBuffer = parser.Resolve(Unit.Parameters, context, true);
            // SingleOrDefault returns null when there is no return socket and throws if the unit
            // declares more than one.
            var shapeParameters = Unit.Parameters.OfType<ReturnSocketParameter>().SingleOrDefault();
            if (shapeParameters != null)
            {
                // Horribly hacky but working way of evaluating a shape expression.
                var shape = parser.Evaluate(shapeParameters.ShapeExpression) as Shape;
                if (shape != null)
                {
                    // A null or non-shape result leaves the previous Shape in place, but the
                    // context entry below still gets the evaluated result.
                    Shape = shape;
                }
                // The context entry under the socket's Pipe name gets a Float32 stack buffer of
                // the evaluated shape.
                context[shapeParameters.Pipe] = new Drarelix.Natrix.Object.Expressions.ArrayBuffer(null, shape, Drarelix.Natrix.Object.ValueType.Float32, MemorySegment.Stack);
            }

            UpdateParameterCount(parser);
        }

        /// <summary>
        /// Uses the first return socket that has a non-blank override expression, and that
        /// expression must evaluate to an int. Without one, it sums the flat sizes of the DataSet
        /// shapes whose condition is blank or true. For example, with DataSets of Flat 6 and 4
        /// where the second condition is false, the count is 6. Unit must be non-null here.
        /// </summary>
        public void UpdateParameterCount(IExpressionParser parser)
        {
            var returnSocketParameter = Unit.Parameters.OfType<ReturnSocketParameter>()
                .FirstOrDefault(x => !string.IsNullOrWhiteSpace(x.ParameterOverrideExpression));

            if (returnSocketParameter != null)
            {
                var evalResult = parser.Evaluate(returnSocketParameter.ParameterOverrideExpression);
                if (evalResult is int integerResult)
                {
                    NumberOfParameters = integerResult;
                }
                else
                {
                    throw new InvalidCastException("Unable to parse parameterOverride expression " +
                                                   returnSocketParameter.ParameterOverrideExpression + " as integer.");
                }
            }
            else
            {
                int parameterCount = 0;
                foreach (var dataSetParameter in Unit.Parameters.OfType<DataSetParameter>())
                {
                    if (!string.IsNullOrWhiteSpace(dataSetParameter.ConditionalExpression))
                    {
                        var conditionResult = parser.Evaluate(dataSetParameter.ConditionalExpression);
                        if (conditionResult is bool boolResult)
                        {
                            if (!boolResult)
                            {
                                continue; // Condition is false, skip this parameter
                            }
                        }
                        else
                        {
                            throw new InvalidCastException(
                                "<DataSet> conditional attribute must evaluate to a boolean.");
                        }
                    }

                    var shapeResult = parser.Evaluate(dataSetParameter.ShapeExpression);
                    if (shapeResult is Shape shapeAttribute)
                    {
                        parameterCount += shapeAttribute.Flat;
                    }
                    else
                    {
                        throw new InvalidCastException("<DataSet> shape attribute must evaluate to a shape.");
                    }
                }
                
                NumberOfParameters = parameterCount;
            }
        }

        private void UpdateArgumentSummary()
        {
            // The summary is rebuilt from the current unit and arguments; callers run this after
            // the arguments change.
            ArgumentSummary = PropertySummary.Create(Unit, Arguments);
        }

        /// <summary>
        /// Returns null with an error for an unknown unit, leaving OutputBuffer untouched. Any
        /// exception from the factory clears OutputBuffer and puts the display name and message
        /// into Error, while success clears Error.
        /// </summary>
        public IArrayBuffer Build(IFactoryScope factory)
        {
            if (Unit == null)
            {
                Error = "Unknown unit " + DisplayName;
                return null;
            }

            try
            {
                OutputBuffer = factory.CallUnit(Unit.Key, true, Arguments, OnParsed);
                Error = null;
            }
            catch (Exception ex)
            {
                OutputBuffer = null;
                Error = DisplayName + " failed. " + ex.Message;
            }

            return OutputBuffer;
        }

        /// <summary>
        /// Callback given to CallUnit, so sub-unit arguments and the parameter count come from the
        /// same parser state the build used.
        /// </summary>
        private void OnParsed(IExpressionParser parser)
        {
            UpdateSubUnits(parser);
            UpdateParameterCount(parser);
        }

        /// <summary>
        /// For a composite unit, builds one entry per stacked unit in order and marks unknown ones
        /// by name; arguments are evaluated only when a parser is given. For any other unit, it
        /// takes the TensorFlowLayer values found among the arguments, and replaces SubUnits only
        /// when at least one is found.
        /// </summary>
        private void UpdateSubUnits(IExpressionParser parser)
        {
            if (Unit is CompositeUnit unit)
            {
                var result = new List<CompositeSubUnitViewModel>();
                foreach (var s in unit.Stacked)
                {
                    if (_owner.ResourceManager.UnitLibrary.TryGetValue(s.UnitName, out var resource) &&
                        resource is LibraryUnit u)
                    {
                        var arguments = new Dictionary<string, object>();
                        if (parser != null)
                        {
                            foreach (var argument in s.ArgumentExpressions)
                            {
                                try
                                {
                                    arguments.Add(argument.Key, parser.Evaluate(argument.Value));
                                }
                                catch (Exception )
                                {
                                    // Precaution to not fail the entire parse if an exception evaluating expressions.
                                    arguments.Add(argument.Key, "<ERROR>");
                                }
                            }
                        }

                        result.Add(new CompositeSubUnitViewModel(u, arguments));
                    }
                    else
                    {
                        result.Add(new CompositeSubUnitViewModel(s.UnitName + " (Unknown)"));
                    }
                }

                SubUnits = result.ToArray();
            }
            else
            {
                CompositeSubUnitViewModel[] converted = Arguments?.Values.OfType<TensorFlowLayer>().
                    Select(x => new CompositeSubUnitViewModel((LibraryUnit)x.Unit, (Dictionary<string, object>)x.Arguments)).ToArray();
                if (converted != null && converted.Length > 0)
                {
                    SubUnits = converted;
                }
            }

        }

        /// <summary>
        /// Passes unit, arguments, read-only flag and library to the dialog. On OK with changed
        /// content, the same Arguments dictionary instance is cleared and refilled, so whoever
        /// passed it in sees the edit, and the project is marked modified. Equal content leaves the
        /// dictionary and the modified flag untouched.
        /// </summary>
        public void ShowProperties()
        {
            if (Unit == null)
            {
                DialogService.ShowErrorDialog("Unknown unit. Resolve unit " + DisplayName + ".",
                    MessageBoxButton.OK);
                return;
            }
            var p = new DialogParameters();
            p.Add("Unit", Unit);
            p.Add("Arguments", Arguments);
            p.Add("IsReadonly", IsReadonly);
            p.Add("Library", _owner.ResourceManager.UnitLibrary);
            
            DialogService.ShowDialog("/Modules/ModelModule/Dialogs/UnitLayerPropertiesDialog", p, result =>
            {
                if (result.Result == ButtonResult.OK)
                {
                    var modifiedArgs = result.Parameters.GetValue<IDictionary<string, object>>("Arguments");

                    if (ContentEquals(Arguments, modifiedArgs))
                    {
                        return;
                    }
                    
                    Arguments.Clear();
                    foreach (var kvp in modifiedArgs)
                    {
                        Arguments.Add(kvp.Key, kvp.Value);
                    }

                    Project.SetModified();
                }
            });

            // Update layers since unit size might have changed.
            UpdateArgumentSummary();
            UpdateSubUnits(null);
            Project.ValidateProject();
        }

        /// <summary>
        /// Treats null as empty, sorts both sides by key with the default comparer, and compares
        /// the pairs with KeyValuePair equality. So {a:1, b:2} equals {b:2, a:1}, but a differing
        /// value or an extra key makes them unequal.
        /// </summary>
        public static bool ContentEquals<TKey, TValue>(
            IDictionary<TKey, TValue> dictionary, IDictionary<TKey, TValue> otherDictionary)
        {
            return (otherDictionary ?? new Dictionary<TKey, TValue>())
                .OrderBy(kvp => kvp.Key)
                .SequenceEqual((dictionary ?? new Dictionary<TKey, TValue>()).OrderBy(kvp => kvp.Key));
        }
    }
}
