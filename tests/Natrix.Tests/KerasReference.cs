namespace Natrix.Tests;

/// <summary>
/// What Keras computes for the layers of the test models, on flat arrays in Keras order (rows,
/// then columns, then channels); kernels are laid out as Keras saves them.
/// </summary>
public static class KerasReference
{
    /// <summary>kernel is (inputs, units).</summary>
    public static float[] Dense(float[] x, float[] kernel, float[] bias) =>
        bias.Select((b, u) => b + x.Select((v, i) => v * kernel[i * bias.Length + u]).Sum()).ToArray();

    public static float[] Relu(float[] x) => x.Select(v => Math.Max(v, 0)).ToArray();

    public static float[] Softmax(float[] x) => x.Select(v => MathF.Exp(v - x.Max()) / x.Sum(w => MathF.Exp(w - x.Max()))).ToArray();

    public static float[] BatchNormalization(float[] x, float[] gamma, float[] beta, float[] mean, float[] variance) =>
        x.Select((v, i) => (v - mean[i % gamma.Length]) / MathF.Sqrt(variance[i % gamma.Length] + 0.001f) * gamma[i % gamma.Length] + beta[i % gamma.Length]).ToArray();

    public static float Sigmoid(float x) => 1 / (1 + MathF.Exp(-x));

    /// <summary>Valid 2D convolution, dilated by dilation, of an (rows, columns, channels) input; kernel is (kernel rows, kernel columns, channels, filters).</summary>
    public static float[] Conv2D(float[] x, int rows, int columns, float[] kernel, int kernelRows, int kernelColumns, float[] bias, int dilation = 1)
    {
        int channels = x.Length / rows / columns, filters = bias.Length, outRows = rows - (kernelRows - 1) * dilation, outColumns = columns - (kernelColumns - 1) * dilation;
        var output = new float[outRows * outColumns * filters];
        for (int r = 0; r < outRows; r++)
            for (int c = 0; c < outColumns; c++)
                for (int f = 0; f < filters; f++)
                {
                    float sum = bias[f];
                    for (int i = 0; i < kernelRows; i++)
                        for (int j = 0; j < kernelColumns; j++)
                            for (int k = 0; k < channels; k++)
                                sum += x[((r + i * dilation) * columns + c + j * dilation) * channels + k] * kernel[((i * kernelColumns + j) * channels + k) * filters + f];
                    output[(r * outColumns + c) * filters + f] = sum;
                }
        return output;
    }

    /// <summary>Valid pooling of pool x pool windows, stride pool, of an (rows, columns, channels) input; a Conv1D output is (rows, 1, channels).</summary>
    public static float[] Pool(float[] x, int rows, int columns, int pool, int poolColumns, Func<IEnumerable<float>, float> reduce)
    {
        int channels = x.Length / rows / columns, outRows = rows / pool, outColumns = columns / poolColumns;
        return Enumerable.Range(0, outRows * outColumns * channels).Select(o =>
        {
            int r = o / channels / outColumns, c = o / channels % outColumns, k = o % channels;
            return reduce(from i in Enumerable.Range(0, pool) from j in Enumerable.Range(0, poolColumns)
                          select x[((r * pool + i) * columns + c * poolColumns + j) * channels + k]);
        }).ToArray();
    }

    /// <summary>An LSTM (gates i, f, c, o) or, with gru, a GRU (gates z, r, h; reset_after) over (steps, inputs); returns the last h.</summary>
    public static float[] Recurrent(float[] x, int steps, float[] kernel, float[] recurrentKernel, float[] bias, int units, bool gru)
    {
        int inputs = x.Length / steps, gates = gru ? 3 : 4;
        float[] h = new float[units], c = new float[units];
        for (int t = 0; t < steps; t++)
        {
            // Per gate and unit: the input part with its bias, and the recurrent part (with the recurrent bias of a GRU).
            var input = Dense(x[(t * inputs)..((t + 1) * inputs)], kernel, bias[..(gates * units)]);
            var recurrent = Dense(h, recurrentKernel, gru ? bias[(gates * units)..] : new float[gates * units]);
            float Gate(int g, int u) => input[g * units + u] + recurrent[g * units + u];
            h = Enumerable.Range(0, units).Select(u =>
            {
                if (gru)
                {
                    float z = Sigmoid(Gate(0, u)), r = Sigmoid(Gate(1, u));
                    return z * h[u] + (1 - z) * MathF.Tanh(input[2 * units + u] + r * recurrent[2 * units + u]);
                }
                c[u] = Sigmoid(Gate(1, u)) * c[u] + Sigmoid(Gate(0, u)) * MathF.Tanh(Gate(2, u));
                return Sigmoid(Gate(3, u)) * MathF.Tanh(c[u]);
            }).ToArray();
        }
        return h;
    }
}
