/*
 * Describes one input parameter as an id, a display name, an optional description and a value
 * contract that carries its type and, for typed contracts, default, bounds and options. The static
 * factories either derive the contract from a bare value type or build a typed contract from their
 * arguments, then wrap the name in a ParameterId. ValueType is not stored on its own but read from
 * the contract, so the two always agree.
 */
using Brirotra;

namespace Drarelix.Viper.Model
{
    public record InputParameter(
        ParameterId Id,
        string DisplayName,
        string? Description,
        ParameterValueContract ValueContract
    )
    {
        /// <summary>
        /// Used for types whose contract needs no arguments; FromValueType supplies the contract.
        /// </summary>
        public static InputParameter Create(ParameterValueType type, string name, string displayName, string? description = null) => new(new ParameterId(name), displayName, description, ParameterValueContract.FromValueType(type));

        public static InputParameter Create(ParameterValueContract contract, string name, string displayName, string? description = null) => new(new ParameterId(name), displayName, description, contract);

        public static InputParameter Tensor(string name, string displayName, string? description = null) => Create(ParameterValueType.Tensor, name, displayName, description);
        /// <summary>
        /// Bounds default to the full int range, so Integer("n", "N") accepts any int and defaults
        /// to 0.
        /// </summary>
        public static InputParameter Integer(string name, string displayName, string? description = null, int defaultValue = 0, int minValue = int.MinValue, int maxValue = int.MaxValue, ValueOptions<int>? options = null) => Create(
            new ParameterValueContract.Integer(defaultValue, minValue, maxValue, options)
            , name, displayName, description);

        /// <summary>
        /// isPassword is carried in the contract alongside the default and options.
        /// </summary>
        public static InputParameter String(string name, string displayName, string? description = null, string? defaultValue = null, ValueOptions<string>? options = null, bool isPassword = false) => Create(
            new ParameterValueContract.String(defaultValue, options, isPassword)
            , name, displayName, description);

        /// <summary>
        /// double.MinValue is the most negative finite double, not the smallest positive one, so
        /// the default range covers all finite values.
        /// </summary>
        public static InputParameter Real(string name, string displayName, string? description = null, double defaultValue = 0, double minValue = double.MinValue, double maxValue = double.MaxValue, ValueOptions<double>? options = null) =>
            Create(new ParameterValueContract.Real(defaultValue, minValue, maxValue, options)
            , name, displayName, description);

        public static InputParameter Boolean(string name, string displayName, string? description = null, bool defaultValue = false, ValueOptions<bool>? options = null) => 
            Create(new ParameterValueContract.Boolean(defaultValue, options)
            , name, displayName, description);

        public static InputParameter Shape(string name, string displayName, string? description = null, Shape? defaultValue = null, ValueOptions<Shape>? options = null) => 
            Create(new ParameterValueContract.Shape(defaultValue, options) 
            , name, displayName, description);

        public static InputParameter FileReference(string name, string displayName, string? description = null) => Create(ParameterValueType.FileReference, name, displayName, description);

        public static InputParameter DirectoryReference(string name, string displayName, string? description = null) => Create(ParameterValueType.DirectoryReference, name, displayName, description);

        /// <summary>
        /// Builds the record directly; a null default is replaced by new Regularizer(0.01, 0.01),
        /// so the contract always holds a value.
        /// </summary>
        public static InputParameter Regularizer(string name, string displayName, string? description = null, Regularizer? defaultValue = null) => new InputParameter(new ParameterId(name), displayName, description, new ParameterValueContract.Regularizer(defaultValue ?? new Regularizer(0.01, 0.01)));

        public ParameterValueType ValueType { get => ValueContract.ValueType; }

        public override string ToString()
        {
            // Renders the id in brackets, followed by the value type name.
            return $"[{Id}] {ValueType}";
        }
    }
}
