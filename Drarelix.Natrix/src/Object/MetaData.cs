using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Object.Expressions;

namespace Drarelix.Natrix.Object
{
    /// <summary>
    /// Description of a called layer
    /// </summary>
    public class MetaLayerDescription
    {
        /// <summary>
        /// Unit being called
        /// </summary>
        public LibraryUnit Unit { get; }

        /// <summary>
        /// Output of the called layer
        /// </summary>
        public IArrayBuffer Output { get; }

        /// <summary>
        /// Arguments supplied to this layer
        /// </summary>
        public IDictionary<string, object> Arguments { get; }

        /// <summary>
        /// Construct a new MetaLayerDescription
        /// </summary>
        /// <param name="unit">Unit being called</param>
        /// <param name="output">Output of the called layer</param>
        /// <param name="args">Arguments supplied to call unit</param>
        public MetaLayerDescription(LibraryUnit unit, IArrayBuffer output, IDictionary<string, object> args)
        {
            Unit = unit;
            Output = output;
            // The argument map is kept by reference, not copied.
            Arguments = args;
        }
    }

    /// <summary>
    /// ObjectFile meta information
    /// </summary>
    public class MetaData
    {
        /// <summary>
        /// Model layerss
        /// </summary>
        private readonly List<MetaLayerDescription> _layers;

        /// <summary>
        /// Optional metadata
        /// </summary>
        public Dictionary<string, object> Objects { get; }

        /// <summary>
        /// Model layers
        /// </summary>
        public IReadOnlyList<MetaLayerDescription> Layers => _layers;

        /// <summary>
        /// Create a new (empty) MetaData
        /// </summary>
        public MetaData()
        {
            Objects = new Dictionary<string, object>();
            _layers = new List<MetaLayerDescription>();
        }

        /// <summary>
        /// Add a meta layer
        /// </summary>
        /// <param name="unit">Unit being called</param>
        /// <param name="output">Output of the called layer</param>
        /// <param name="args">Arguments supplied to this layer</param>
        public MetaLayerDescription AddLayer(LibraryUnit unit, IArrayBuffer output, IDictionary<string, object> args)
        {
            var meta = new MetaLayerDescription(unit, output, args);
            _layers.Add(meta);
            return meta;
        }

        public void UnionWith(MetaData other)
        {
            // Layers are appended in order; for objects, the other metadata's value wins on
            // duplicate keys.
            _layers.AddRange(other._layers);
            foreach (var obj in other.Objects)
            {
                Objects[obj.Key] = obj.Value;
            }
        }

        public void ClearLayers()
        {
            _layers.Clear();
        }
    }
}
