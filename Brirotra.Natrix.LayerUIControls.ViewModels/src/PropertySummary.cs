/*
 * Builds read-only display summaries of a library unit's parameters, showing the value from an
 * argument dictionary or else the parameter's default. CompositeSubUnitViewModel pairs a unit with
 * its arguments and those summaries, or carries only a name when no unit is available.
 */
using System;
using System.Collections.Generic;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.Object;
using Prism.Mvvm;

namespace Brirotra.Natrix.LayerUIControls.ViewModels
{
    public class PropertySummary : BindableBase
    {
        public string Name { get; }
        public string Description { get; }
        public string ValueSummary { get; }

        public PropertySummary(string name, string valueSummary, string description)
        {
            Name = name;
            ValueSummary = valueSummary;
            Description = description;
        }

        /// <summary>
        /// Returns one entry per displayable parameter, in the unit's parameter order. A key
        /// present in args wins even if its value is null, which gives a null summary text.
        /// </summary>
        public static PropertySummary[] Create(LibraryUnit unit, IDictionary<string, object> args)
        {
            List<PropertySummary> arguments = new List<PropertySummary>();

            foreach (var parameter in unit.Parameters)
            {
                switch (parameter)
                {
                    case Int32OptionParameter intParam:
                        if (args.ContainsKey(parameter.Name))
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName, args[parameter.Name]?.ToString(), parameter.Description));
                        }
                        else
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName, intParam.DefaultValue.ToString(), parameter.Description));
                        }

                        break;

                    case StringOptionParameter stringParam:
                        if (args.ContainsKey(parameter.Name))
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName, args[parameter.Name]?.ToString(), parameter.Description));
                        }
                        else
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName, stringParam.DefaultValue, parameter.Description));
                        }

                        break;

                    case ShapeOptionParameter shapeParam:
                        if (args.ContainsKey(parameter.Name))
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName, args[parameter.Name]?.ToString(),
                                parameter.Description));
                        }
                        else
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName, shapeParam.DefaultValue?.ToString(),
                                parameter.Description));
                        }
                        break;

                    // A regularizer has no default entry: it is shown only when an argument is
                    // present and differs from the defaults.
                    case RegularizerOptionParameter regParam:

                        if (args.ContainsKey(parameter.Name))
                        {
                            // The cast throws if the stored value is not a Regularizer.
                            var reg = (Regularizer)args[parameter.Name];

                            // The && binds tighter than ||, so the entry is skipped when the value
                            // is null or when both L1 and L2 equal their defaults. For example,
                            // with defaults 0 and 0, an L1 of 0.01 is shown.
                            if (reg == null || reg.L1 == regParam.DefaultL1 &&
                                reg.L2 == regParam.DefaultL2)
                                break;

                            arguments.Add(new PropertySummary(parameter.DisplayName, reg?.ToString(),
                                parameter.Description));
                        }
                        break;


                    case BoolOptionParameter boolParam:
                        if (args.ContainsKey(parameter.Name))
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName, args[parameter.Name]?.ToString(),
                                parameter.Description));
                        }
                        else
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName, boolParam.DefaultValue.ToString(),
                                parameter.Description));
                        }
                        break;


                    case DoubleOptionParameter doubleParam:

                        if (args.ContainsKey(parameter.Name))
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName,
                                args[parameter.Name]?.ToString(),
                                parameter.Description));
                        }
                        else
                        {
                            arguments.Add(new PropertySummary(parameter.DisplayName, doubleParam.DefaultValue.ToString(),
                                parameter.Description));
                        }
                        break;

                    case LayerParameter _:

                        // This case reads the argument without a presence check and has no
                        // default. A value that is not a TensorFlowLayer gives a null summary.
                        arguments.Add(new PropertySummary(parameter.DisplayName,
                            (args[parameter.Name] as TensorFlowLayer)?.Unit.DisplayName, parameter.Description));
                        break;

                    //Ignored
                    case DataSetParameter _:
                    case HandleParameter _:
                    case HiddenParameter _:
                    case InputSocketParameter _:
                    case OutputSocketParameter _:
                    case ReturnSocketParameter _:
                    case ExternalParameter _:
                    case LazyParameter _:
                        break;

                    default:
                        // Any parameter type not listed above throws, so each new parameter kind
                        // must be handled or explicitly ignored here.
                        throw new ArgumentOutOfRangeException(nameof(parameter));
                }
            }

            return arguments.ToArray();
        }
    }

    public class CompositeSubUnitViewModel : BindableBase
    {
        public string DisplayName { get; }
        public PropertySummary[] ArgumentSummary { get; }

        public LibraryUnit Unit { get; }

        public IDictionary<string, object> Arguments { get; }

        /// <summary>
        /// Used when the unit cannot be found: Unit, Arguments and ArgumentSummary all stay null,
        /// so bindings must tolerate nulls.
        /// </summary>
        public CompositeSubUnitViewModel(string missingName)
        {
            DisplayName = missingName;
            ArgumentSummary = null;
            Unit = null;
        }

        public CompositeSubUnitViewModel(LibraryUnit unit, IDictionary<string, object> args)
        {
            DisplayName = unit.DisplayName;
            Arguments = args;
            Unit = unit;
            // The summary is computed once here and does not follow later changes to the
            // arguments.
            ArgumentSummary = PropertySummary.Create(unit, args);
        }
    }
}
