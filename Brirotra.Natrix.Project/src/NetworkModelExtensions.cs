/*
 * Shortcut methods that build the network by appending one layer per call to model.Network. Each
 * layer is a Layer with a unit name and named arguments. Call order is layer order: Conv1D(32, 3)
 * then Relu() gives a linear Convolution1D layer followed by an Activation layer with "relu".
 * Convolution and dense layers fix activation to "linear", so a nonlinearity is added by a
 * separate activation call. Two-dimensional sizes are passed as tuples and stored as Shape values,
 * and no method checks its arguments.
 */
using Drarelix.Natrix.Object;

namespace Brirotra.Natrix.Project
{
    using Shape = Drarelix.Natrix.Object.Shape;

    public static class NetworkModelExtensions
    {
        /// <summary>
        /// The five plain activations and Swish all use the shared Activation unit. They differ
        /// only in the string stored under "activation".
        /// </summary>
        public static void Relu(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.Activation") { { "activation", "relu" } });
        }

        public static void Sigmoid(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.Activation") { { "activation", "sigmoid" } });
        }

        public static void HardSigmoid(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.Activation") { { "activation", "hard_sigmoid" } });
        }

        public static void Tanh(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.Activation") { { "activation", "tanh" } });
        }

        public static void Softmax(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.Activation") { { "activation", "softmax" } });
        }

        /// <summary>
        /// Takes plain ints, unlike the 2D pooling forms, whose tuples become Shape values and have
        /// no defaults.
        /// </summary>
        public static void AveragePooling1D(this NetworkModel model,
            int poolSize = 2,
            int strides = 2,
            string padding = "valid")
        {
            model.Network.Add(new Layer("Core.Layers.AveragePool1D")
            {
                { "pool_size", poolSize },//2
                { "strides", strides },//2
                { "padding", padding },//'valid'
            });
        }

        /// <summary>
        /// poolSize and strides have no defaults here, so callers must pass both. A tuple (2, 2)
        /// becomes Shape(2, 2).
        /// </summary>
        public static void AveragePooling2D(this NetworkModel model,
            (int, int) poolSize,
            (int, int) strides,
            string padding = "valid")
        {
            model.Network.Add(new Layer("Core.Layers.AveragePool2D")
            {
                { "pool_size", new Shape(poolSize.Item1, poolSize.Item2) },
                { "strides", new Shape(strides.Item1, strides.Item2) },
                { "padding", padding },//'valid'
            });
        }

        /// <summary>
        /// Stores epsilon and axis as given, so the default axis of -1 stays negative in the
        /// arguments.
        /// </summary>
        public static void BatchNormalization(this NetworkModel model,
            int axis = -1,
            double epsilon = 1e-3)
        {
            model.Network.Add(new Layer("Core.Layers.BatchNormalization")
            {
                { "epsilon", epsilon },
                { "axis", axis },
            });
        }

        /// <summary>
        /// Activation is always "linear" here. For a ReLU convolution block, call Conv1D and then
        /// Relu.
        /// </summary>
        public static void Conv1D(this NetworkModel model,
            int filters,
            int kernel,
            int strides = 1,
            string padding = "valid",
            bool bias = true)
        {
            model.Network.Add(new Layer("Core.Layers.Convolution1D")
            {
                { "filters", filters },
                { "kernel_size", kernel },
                { "strides", strides }, // 1
                { "padding", padding }, // 'valid'
                { "activation", "linear" },
                { "use_bias", bias } // True
            });
        }

        /// <summary>
        /// Takes the same arguments as Conv1D but adds them under the transpose unit name.
        /// </summary>
        public static void Conv1DTranspose(this NetworkModel model,
            int filters,
            int kernel,
            int strides = 1,
            string padding = "valid",
            bool bias = true)
        {
            model.Network.Add(new Layer("Core.Layers.Convolution1DTranspose")
            {
                { "filters", filters },
                { "kernel_size", kernel },
                { "strides", strides }, // 1
                { "padding", padding }, // 'valid'
                { "activation", "linear" },
                { "use_bias", bias } // True
            });
        }

        /// <summary>
        /// Kernel and strides are tuples converted to Shape. For example, kernel (3, 3) with
        /// strides (1, 1) is stored as Shape(3, 3) and Shape(1, 1).
        /// </summary>
        public static void Conv2D(this NetworkModel model,
            int filters,
            (int, int) kernel,
            (int, int) strides,
            string padding = "valid",
            bool bias = true)
        {
            model.Network.Add(new Layer("Core.Layers.Convolution2D")
            {
                { "filters", filters },
                { "kernel_size", new Shape(kernel.Item1, kernel.Item2) },
                { "strides", new Shape(strides.Item1, strides.Item2) },
                { "padding", padding }, // 'valid'
                { "activation", "linear" },
                { "use_bias", bias } // True
            });
        }

        /// <summary>
        /// Like the convolutions, the layer is linear. The bias flag is stored under "use_bias".
        /// </summary>
        public static void Dense(this NetworkModel model,
            int units,
            bool bias = true)
        {
            model.Network.Add(new Layer("Core.Layers.Dense")
            {
                { "units", units },
                { "use_bias", bias },
                { "activation", "linear" },
            });
        }

        /// <summary>
        /// The rate is stored unchecked as a double.
        /// </summary>
        public static void Dropout(this NetworkModel model,
            double rate)
        {
            model.Network.Add(new Layer("Core.Layers.Dropout")
            {
                { "rate", rate },
            });
        }

        /// <summary>
        /// Flatten and the global pooling methods add layers with no arguments.
        /// </summary>
        public static void Flatten(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.Flatten"));
        }

        public static void GlobalAveragePool1D(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.GlobalAveragePool1D"));
        }

        public static void GlobalAveragePool2D(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.GlobalAveragePool2D"));
        }

        public static void GlobalMaxPool1D(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.GlobalMaxPool1D"));
        }

        /// <summary>
        /// All nine options become arguments, including defaults. So a model built with explicit
        /// default values gets the same argument set as one that relies on the defaults.
        /// </summary>
        public static void Gru(this NetworkModel model,
            int units,
            string activation = "tanh",
            string recurrentActivation = "sigmoid",
            bool useBias = true,
            bool returnSequences = false,
            bool returnState = false,
            bool goBackwards = false,
            bool stateful = false,
            bool resetAfter = true)
        {
            model.Network.Add(new Layer("Core.Layers.GRU")
            {
                { "units", units },
                { "activation", activation }, // 'tanh'
                { "recurrent_activation", recurrentActivation }, // 'sigmoid'
                { "use_bias", useBias }, // True
                { "return_sequences", returnSequences }, // False
                { "return_state", returnState }, // False
                { "go_backwards", goBackwards }, // False
                { "stateful", stateful }, // False
                { "reset_after", resetAfter } // True
            });
        }

        /// <summary>
        /// Uses its own LeakyRelu unit instead of the Activation unit, because it carries an alpha
        /// argument.
        /// </summary>
        public static void LeakyRelu(this NetworkModel model,
            double alpha = 0.3)
        {
            model.Network.Add(new Layer("Core.Layers.LeakyRelu")
            {
                { "alpha", alpha }
            });
        }

        public static void Swish(this NetworkModel model)
        {
            model.Network.Add(new Layer("Core.Layers.Activation") { { "activation", "swish" } });
        }

        /// <summary>
        /// Stores the same options as Gru, except reset_after.
        /// </summary>
        public static void Lstm(this NetworkModel model,
            int units,
            string activation = "tanh",
            string recurrentActivation = "sigmoid",
            bool useBias = true,
            bool returnSequences = false,
            bool returnState = false,
            bool goBackwards = false,
            bool stateful = false)
        {
            model.Network.Add(new Layer("Core.Layers.LSTM")
            {
                { "units", units },
                { "activation", activation }, // 'tanh'
                { "recurrent_activation", recurrentActivation }, // 'sigmoid'
                { "use_bias", useBias }, // True
                { "return_sequences", returnSequences }, // False
                { "return_state", returnState }, // False
                { "stateful", stateful }, // False
                { "go_backwards", goBackwards }, // False
            });
        }

        /// <summary>
        /// Has the same defaults and arguments as AveragePooling1D, under the max pooling unit.
        /// </summary>
        public static void MaxPool1D(this NetworkModel model,
            int poolSize = 2,
            int strides = 2,
            string padding = "valid")
        {
            model.Network.Add(new Layer("Core.Layers.MaxPool1D")
            {
                { "pool_size", poolSize },//2
                { "strides", strides },//2
                { "padding", padding },//'valid'
            });
        }

        public static void MaxPool2D(this NetworkModel model,
            (int, int) poolSize,
            (int, int) strides,
            string padding = "valid")
        {
            model.Network.Add(new Layer("Core.Layers.MaxPool2D")
            {
                { "pool_size", new Shape(poolSize.Item1, poolSize.Item2) },
                { "strides", new Shape(strides.Item1, strides.Item2) },
                { "padding", padding },//'valid'
            });
        }

        /// <summary>
        /// Both scale and offset are required and stored as doubles.
        /// </summary>
        public static void Rescaling(this NetworkModel model,
            double scale,
            double offset)
        {
            model.Network.Add(new Layer("Core.Layers.Rescaling")
            {
                { "scale", scale },
                { "offset", offset }
            });
        }

        /// <summary>
        /// The target shape is stored as given.
        /// </summary>
        public static void Reshape(this NetworkModel model,
            Shape shape)
        {
            model.Network.Add(new Layer("Core.Layers.Reshape") { { "shape", shape } });
        }

        /// <summary>
        /// Only the four regularizers have defaults. When left null, they are still added as
        /// arguments, with null values.
        /// </summary>
        public static void SeparableConv2D(this NetworkModel model,
            int filters,
            (int, int) kernelSize,
            (int, int) strides,
            string padding,
            (int, int) dilationRate,
            int depthMultiplier,
            string activation,
            bool useBias,
            Regularizer depthwiseRegularizer = null,
            Regularizer pointwiseRegularizer = null,
            Regularizer biasRegularizer = null,
            Regularizer activityRegularizer = null)
        {
            model.Network.Add(new Layer("Core.Layers.SeparableConv2D")
            {
                { "filters", filters },
                { "kernel_size", new Shape(kernelSize.Item1, kernelSize.Item2) },
                { "strides", new Shape(strides.Item1, strides.Item2) },
                { "padding", padding },
                { "dilation_rate", new Shape(dilationRate.Item1, dilationRate.Item2) },
                { "depth_multiplier", depthMultiplier },
                { "activation", activation },
                { "use_bias", useBias },
                { "depthwise_regularizer", depthwiseRegularizer },
                { "pointwise_regularizer", pointwiseRegularizer },
                { "bias_regularizer", biasRegularizer },
                { "activity_regularizer", activityRegularizer }
            });
        }
    }
}
