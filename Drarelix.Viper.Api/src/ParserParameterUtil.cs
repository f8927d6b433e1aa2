using Brirotra;
using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Object;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Parser;
namespace Drarelix.Viper.Api
{
    public static class ParserParameterUtil
    {
        /// <summary>
        /// Gives every parameter of a function unit its value in the parser, in parameter order, so
        /// that an expression sees the parameters declared before it. Options without a value take
        /// their contract's default, file and directory paths become absolute against
        /// projectDirectory, expressions are evaluated, a handle gets a static byte buffer of its
        /// size, a stream the 8 bytes of its IPC handle, and an output socket without a tensor gets a new buffer of its shape and type. An
        /// input socket without a value fails unless it is optional.
        /// </summary>
        public static void Resolve(
            this IExpressionParser parser,
            IEnumerable<FunctionUnitParameter> parameters,
            string? projectDirectory)
        {
            foreach (var p in parameters)
            {
                var name = p.Info.Name;
                parser.TryGetValue(name, out var value);
                switch (p)
                {
                    case FunctionUnitParameter.InputSocket input:
                        if (value is Array array)
                            value = array.ToReadonlyBuffer();
                        else if (value is null && !input.IsOptional)
                            throw new DrarelixException($"Input {name} has no value.");
                        break;
                    case FunctionUnitParameter.OutputSocket output:
                        if (!IsTrue(parser, output.ConditionalExpression))
                        {
                            value = null;
                            break;
                        }
                        if (value is not ITensor tensor)
                        {
                            if (string.IsNullOrWhiteSpace(output.ShapeExpression))
                                throw new DrarelixException($"Output {name} has neither a shape nor a tensor.");
                            tensor = new Tensor((Shape)parser.Evaluate(output.ShapeExpression),
                                (ImValueType)parser.Evaluate(output.TypeExpression), MemorySegment.Buffer, label: name);
                            value = tensor;
                        }
                        if (!string.IsNullOrWhiteSpace(output.RateExpression))
                            tensor.Frequency = Convert.ToDouble(parser.Evaluate(output.RateExpression));
                        if (!string.IsNullOrWhiteSpace(output.ShiftExpression))
                            tensor.Shifted = Convert.ToInt32(parser.Evaluate(output.ShiftExpression));
                        if (!string.IsNullOrWhiteSpace(output.ScaleExpression))
                            tensor.Scale = Convert.ToDouble(parser.Evaluate(output.ScaleExpression));
                        if (!string.IsNullOrWhiteSpace(output.OffsetExpression))
                            tensor.Offset = Convert.ToInt64(parser.Evaluate(output.OffsetExpression));
                        break;
                    case FunctionUnitParameter.Int32Option option:
                        value ??= option.Contract.DefaultValue;
                        break;
                    case FunctionUnitParameter.BooleanOption option:
                        value ??= option.Contract.DefaultValue;
                        break;
                    case FunctionUnitParameter.DoubleOption option:
                        value ??= option.Contract.DefaultValue;
                        break;
                    case FunctionUnitParameter.StringOption option:
                        value ??= option.Contract.DefaultValue;
                        break;
                    case FunctionUnitParameter.ShapeOption option:
                        value ??= option.Contract.DefaultValue;
                        break;
                    case FunctionUnitParameter.RegularizerOption option:
                        value ??= option.Contract.DefaultValue;
                        break;
                    case FunctionUnitParameter.FileOption or FunctionUnitParameter.DirectoryOption:
                        if (value is string { Length: > 0 } path && projectDirectory != null)
                            value = Path.GetFullPath(path, projectDirectory);
                        break;
                    case FunctionUnitParameter.Expression expression:
                        value = IsTrue(parser, expression.ConditionalExpression) ? parser.Evaluate(expression.ValueExpression) : null;
                        break;
                    case FunctionUnitParameter.Handle handle:
                        value = parser.Evaluate(handle.SizeExpression) is int size
                            ? new Tensor(new Shape(size), ImValueType.Int8, MemorySegment.Static, label: name)
                            : throw new DrarelixException($"The size of handle {name} must be an int.");
                        break;
                    case FunctionUnitParameter.Stream:
                        value = new Tensor(new Shape(8), ImValueType.Int8, MemorySegment.Static, label: name);
                        break;
                }
                parser.SetValue(name, value);
            }
        }

        /// <summary>
        /// A blank condition counts as true.
        /// </summary>
        private static bool IsTrue(IExpressionParser parser, string condition) =>
            string.IsNullOrWhiteSpace(condition) || Equals(parser.Evaluate(condition), true);


        /// <summary>
        /// Returns the last matching tensor in parameter order, so with several matching outputs
        /// the later one wins.
        /// </summary>
        public static ITensor? GetDefaultOutput(
            this IExpressionParser parser,
            IEnumerable<FunctionUnitParameter> parameters,
            bool timestamps)
        {
            ITensor? t = null;
            foreach (var p in parameters)
            {
                if (parser.Values.TryGetValue(p.Info.Name, out var value))
                {
                    if (value is ITensor tensor)
                    {
                        switch(p)
                        {
                            // Only output and return sockets count; a tensor held by an input
                            // socket is never returned.
                            case FunctionUnitParameter.OutputSocket os:
                                if(os.IsTimestamps != timestamps)
                                    continue;
                                t = tensor;
                                break;
                            case FunctionUnitParameter.ReturnSocket rs:
                                if (rs.IsTimestamps == timestamps)
                                    t = tensor;
                                break;
                        }
                    }    
                }
            }
            return t;

        }
        /// <summary>
        /// Lazily yields input-socket tensors in parameter order; parameters without a value or
        /// with a non-tensor value are skipped.
        /// </summary>
        public static IEnumerable<ITensor> GetDefaultInput(
            this IExpressionParser parser,
            IEnumerable<FunctionUnitParameter> parameters)
        {
            foreach (var p in parameters)
            {
                if (parser.Values.TryGetValue(p.Info.Name, out var value))
                {
                    if (value is ITensor tensor)
                    {
                        if (p is FunctionUnitParameter.InputSocket)
                            yield return tensor;
                    }
                }
            }

        }

        /// <summary>
        /// This function will emulate what the Marten compiler does to propagate frequency,
        /// quantization parameters and shifted flag to the output tensor of a function unit.
        /// This makes it easier to work with the output tensor, since it will have the same
        /// attributes as the input tensor. You also don't need to worry about the attributes
        /// being propagated through the entire function compound.
        /// </summary>
        /// <param name="parser"></param>
        /// <param name="parameters"></param>
        public static void PropagateTensorFrequencyAndQParam(
            this IExpressionParser parser,
            IEnumerable<FunctionUnitParameter> parameters)
        {
            // Only the first input tensor is used as the source of the attributes.
            var first = GetDefaultInput(parser, parameters).FirstOrDefault();
            var output = GetDefaultOutput(parser, parameters, timestamps: false);
            
            // If there is no input or no output tensor, nothing is changed.
            if (first is not null && output is not null)
            {
                // Only an unset (NaN) frequency is filled in; a frequency the function already set
                // is kept.
                if (double.IsNaN(output.Frequency))
                    output.Frequency = first.Frequency;

                // The flag is only ever added, never cleared, even when the input lacks it.
                if(first.Attributes.HasFlag(TensorAttributes.QuantizationParameters))
                    output.Attributes |= TensorAttributes.QuantizationParameters;

                // Shifted is copied only when the output leaves it unset.
                if(!output.Shifted.HasValue)
                    output.Shifted = first.Shifted;
            }
        }
    }

}
