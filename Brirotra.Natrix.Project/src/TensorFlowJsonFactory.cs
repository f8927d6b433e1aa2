/*
 * Turns a LayerList into TensorFlow-style Sequential model JSON. Each layer's unit is resolved
 * from the library and given a generated name, a float32 dtype and every parameter that has a
 * JsonBinding, written at that dotted path through SetToken. The input shape is reversed, gets a
 * null batch slot, and goes on the first layer. WriteTensorFlowModelJson emits the result as
 * indented UTF-8 without a byte-order mark, and disposing its writer closes the caller's stream.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Drarelix.Natrix.Hdf5;
using Drarelix.Natrix.Model;
using Drarelix.Natrix.Model.Parameters;
using Drarelix.Natrix.ResourceManager;
using Drarelix.Natrix.Object;

namespace Brirotra.Natrix.Project
{
    using Shape = Drarelix.Natrix.Object.Shape;

    public static class TensorFlowJsonFactory
    {
        public static JObject GetTensorFlowModelJson(string name, LayerList network, IUnitLibrary library)
        {
            JObject root = new JObject();
            root[$"class_name"] = $"Sequential";

            JObject config = new JObject();
            root[$"config"] = config;
            config[$"name"] = name ?? $"sequential_1";

            JArray layers = new JArray();
            config[$"layers"] = layers;

            int layerIndex = 0;

            foreach (Layer layer in network)
            {
                FunctionUnit unit = library.ResolveUnit<FunctionUnit>(layer.UnitName);

                JObject obj = new JObject();
                obj[$"class_name"] = unit.JsonName;
                // objConfig is the layer object itself and not its config child, which is why the
                // paths below start with "config.".
                JObject objConfig = obj;

                SetToken(objConfig, "config.name", $"layer_{layerIndex++}");
                SetToken(obj, "config.dtype", "float32");

                foreach (UnitParameter parameter in unit.Parameters.Where(x => x.JsonBinding != null))
                {
                    // A parameter missing from the layer's arguments is written with its default
                    // value, so every bound parameter appears in the JSON.
                    object argument = !layer.Arguments.ContainsKey(parameter.Name)
                            ? parameter.GetDefaultValue()
                            : layer.Arguments[parameter.Name];

                    // A Layer argument is resolved in the library by its unit name, while a
                    // TensorFlowLayer already carries its unit. Both become a nested object with
                    // class_name and config.
                    if (argument is Layer childLayer)
                    {
                        FunctionUnit childUnit = library.ResolveUnit<FunctionUnit>(childLayer.UnitName);
                        SetToken(obj, parameter.JsonBinding, CreateChildLayer(childUnit, childLayer.Arguments));
                    }
                    else if (argument is TensorFlowLayer tflayer)
                    {
                        SetToken(obj, parameter.JsonBinding, CreateChildLayer(tflayer.Unit, tflayer.Arguments));
                    }
                    else
                    {
                        SetToken(obj, parameter.JsonBinding, argument);
                    }
                }

                layers.Add(obj);
            }

            // Example: an input shape enumerated as 40, 3 becomes [null, 3, 40]. The leading null
            // fills the batch slot.
            List<object> shape = network.InputShape.Select(x => (object)x).Reverse().ToList();
            shape.Insert(0, null);

            // Only the first layer gets the input shape, and it overwrites any batch_input_shape
            // that a binding wrote there. A network with no layers throws here because layers[0]
            // does not exist.
            SetToken((JObject)layers[0], $"config.batch_input_shape", new JArray(shape));

            return root;
        }

        /// <summary>
        /// Unlike the top-level loop, this reads every bound parameter straight from arg with no
        /// default fallback, so arg must hold each of them. The name is the lowercased JsonName.
        /// </summary>
        static JObject CreateChildLayer(FunctionUnit unit, IDictionary<string, object> arg)
        {
            JObject obj = new JObject();
            obj[$"class_name"] = unit.JsonName;

            SetToken(obj, $"config.name", unit.JsonName.ToLower());
            SetToken(obj, "config.dtype", "float32");

            foreach (UnitParameter parameter in unit.Parameters.Where(x => x.JsonBinding != null))
            {
                SetToken(obj, parameter.JsonBinding, arg[parameter.Name]);
            }

            return obj;
        }

        public static void WriteTensorFlowModelJson(string name, LayerList network, Stream stream, IUnitLibrary library)
        {
            JObject model = GetTensorFlowModelJson(name, network, library);

            using (StreamWriter writer = new StreamWriter(stream, new UTF8Encoding(false)))
            using (JsonWriter json = new JsonTextWriter(writer))
            {
                json.Formatting = Formatting.Indented;
                model.WriteTo(json);
            }
        }

        /// <summary>
        /// Walks a dotted path such as "config.name", creating each missing intermediate object,
        /// then stores value under the last segment in a form chosen by its type. An existing
        /// intermediate that is not a JObject makes the cast throw.
        /// </summary>
        static void SetToken(JObject token, string path, object value)
        {
            string[] array = path.Split('.');

            for (int i = 0; i < array.Length - 1; i++)
            {
                JObject child = (JObject)token[array[i]];

                if (child == null)
                {
                    child = new JObject();
                    token[array[i]] = child;
                }

                token = child;
            }

            switch (value)
            {
                case JArray obj:
                    token[array.Last()] = obj;
                    break;

                case Shape shape:
                    token[array.Last()] = new JArray(shape.Select(x => (int?)x).Reverse().ToArray());
                    break;

                case JObject other:
                    token[array.Last()] = other;
                    break;

                // Two nonzero factors give an L1L2 object, and a single nonzero factor gives L1 or
                // L2 alone; for example, L1 0.01 with L2 0 yields class_name L1 with config l1
                // 0.01. When both are zero, the key is left absent.
                case Regularizer regularizer:
                    double l1 = regularizer.L1;
                    double l2 = regularizer.L2;

                    if (l1 != 0 && l2 != 0)
                    {
                        token[array.Last()] = new JObject
                        {
                            { $"class_name", $"L1L2" },
                            { $"config", new JObject { { $"l1", l1 }, { $"l2", l2 } } },
                        };
                        break;
                    }

                    if (l1 != 0)
                    {
                        token[array.Last()] = new JObject
                        {
                            { $"class_name", $"L1" },
                            { $"config", new JObject { { $"l1", l1 } } },
                        };
                        break;
                    }

                    if (l2 != 0)
                    {
                        token[array.Last()] = new JObject
                        {
                            { $"class_name", $"L2" },
                            { $"config", new JObject { { $"l2", l2 } } },
                        };
                        break;
                    }
                    break;

                // Any other value, such as a string, a number or null, is wrapped in a JValue.
                default:
                    token[array.Last()] = new JValue(value);
                    break;
            }
        }
    }
}
