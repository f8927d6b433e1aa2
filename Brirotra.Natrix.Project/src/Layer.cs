using Drarelix.Natrix.Factory;
using Drarelix.Natrix.Hdf5;
using System;
using System.Collections;
using System.Collections.Generic;
using Drarelix.Natrix.ResourceManager;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Utils;
using Drarelix.Natrix.Object.Expressions;
using Drarelix.Natrix.Object;

namespace Brirotra.Natrix.Project
{
    /// <summary>
    /// A nn-layer.
    /// </summary>
    public class Layer : IEnumerable<KeyValuePair<string, object>>, IBuildable
    {
        /// <summary>
        /// Gets the natrix name of the unit representing this layer.
        /// </summary>
        public string UnitName { get; }
        /// <summary>
        /// Gets the argument dictionary for this layer.
        /// </summary>
        public Dictionary<string, object> Arguments { get; }

        /// <summary>
        /// Creates a new instance of the <see cref="Layer"/> class.
        /// </summary>
        /// <param name="unitName">Natrix unit name for the unit to call when this layer executes.</param>
        public Layer(string unitName)
        {
            this.UnitName = unitName;
            this.Arguments = new Dictionary<string, object>();
        }

        /// <summary>
        /// Adds an argument to the layer.
        /// </summary>
        /// <param name="parameterName">Name of the parameter.</param>
        /// <param name="argumentValue">Value of the argument.</param>
        public void Add(string parameterName, object argumentValue)
        {
            this.Arguments.Add(parameterName, argumentValue);
        }

        /// <summary>
        /// Resolves arguments to native units. TensorFlow layer units are wrapped with a natrix smart pointer (i.e. <see cref="TensorFlowLayer"/>).
        /// </summary>
        /// <param name="library">Unit library.</param>
        /// <returns>Resolved arguments.</returns>
        public Dictionary<string, object> ResolveArguments(IUnitLibrary library)
        {
            return ResolveArguments(library, Arguments);
        }

        /// <summary>
        /// Recurses through nested layers, so a Layer held as an argument value becomes a
        /// TensorFlowLayer whose own arguments are resolved the same way. A layer that contains
        /// itself would recurse without end.
        /// </summary>
        static Dictionary<string, object> ResolveArguments(IUnitLibrary library, Dictionary<string, object> args)
        {
            Dictionary<string, object> output = new Dictionary<string, object>();
            foreach (var argument in args)
            {
                if (argument.Value is Layer subLayer)
                {
                    // The sub-layer's unit name must resolve to a FunctionUnit in the library; any
                    // other value is passed through unchanged.
                    TensorFlowLayer result = new TensorFlowLayer(library.ResolveUnit<FunctionUnit>(subLayer.UnitName), ResolveArguments(library, subLayer.Arguments));
                    output.Add(argument.Key, result);
                }
                else
                {
                    output.Add(argument.Key, argument.Value);
                }
            }
            return output;
        }

        /// <summary>
        /// Resolves arguments against the scope's own unit library on every call, so nested layers
        /// are rebuilt each time Build runs.
        /// </summary>
        public IArrayBuffer Build(IFactoryScope factory)
        {
            return factory.CallUnit(UnitName, true, ResolveArguments(factory.Resources.UnitLibrary), null);
        }

        /// <summary>
        /// Creates a copy of this layer. All argument values that are clonables are cloned.
        /// </summary>
        /// <returns></returns>
        public Layer Clone()
        {
            // Keys are copied as is; only values implementing ICloneable get their own copy,
            // everything else, including nested Layer values, is shared with the original.
            Layer result = new Layer(this.UnitName);
            foreach (var item in this.Arguments)
            {
                if (item.Value is ICloneable cloneable)
                {
                    result.Arguments.Add(item.Key, cloneable.Clone());
                }
                else
                {
                    result.Arguments.Add(item.Key, item.Value);
                }
            }
            return result;
        }

        /// <summary>
        /// Enumerating yields the argument pairs, which together with Add lets a layer be written
        /// with collection initializer syntax.
        /// </summary>
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            return Arguments.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this.GetEnumerator();
        }
    }
}
