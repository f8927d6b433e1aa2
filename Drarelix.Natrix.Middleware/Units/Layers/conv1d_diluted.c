#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "conv1d_diluted_f32"
/* output[r][f] = sum over i, t with i * dilation + t == r + start, and over c, of
   weight[f][t][c] * input[i][c]. */
static void conv1d_diluted_f32(const float *input, const float *weight, float *output, int input_size,
                               int input_channels, int kernel_size, int dilation, int output_size,
                               int output_channels, int start)
{
    for (int r = 0; r < output_size; r++) {
        for (int f = 0; f < output_channels; f++) {
            float sum = 0;
            for (int t = 0; t < kernel_size; t++) {
                int p = r + start - t;
                if (p < 0 || p % dilation != 0 || p / dilation >= input_size)
                    continue;
                for (int c = 0; c < input_channels; c++)
                    sum += weight[(f * kernel_size + t) * input_channels + c] * input[p / dilation * input_channels + c];
            }
            output[r * output_channels + f] = sum;
        }
    }
}
#pragma DRARELIX_FRAGMENT_END
