/*
 * One parsed HDF5 layer, a function unit and its arguments; AppendHdf5File passes them to
 * CallFunction and records them as layer meta.
 */
using Drarelix.Natrix.Model;
using System.Collections.Generic;

namespace Drarelix.Natrix.Hdf5
{
    public class TensorFlowLayer
    {
        public FunctionUnit Unit { get; }

        public Dictionary<string, object> Arguments { get; }

        public TensorFlowLayer(FunctionUnit unit, Dictionary<string, object> arguments)
        {
            Unit = unit;
            Arguments = arguments;
        }
    }
}
