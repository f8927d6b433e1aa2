using Drarelix.Viper.Model.Deprecated;
using Drarelix.Viper.Object.Expressions;
using Drarelix.Viper.Parser;
namespace Drarelix.Viper.Api
{
    public static class ParserParameterUtil
    {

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
