#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "conv1d_flat_f32"
/* Row r reads full_kernel_size values from padded position r * full_stride; padded positions
   in [top, bottom) map to input[p - top], the rest are zero. weight holds the filters one
   after another. */
static void conv1d_flat_f32(const float *input, const float *weight, float *output, int filters,
                            int full_kernel_size, int full_stride, int top, int bottom, int n_output_rows)
{
    for (int r = 0; r < n_output_rows; r++) {
        for (int f = 0; f < filters; f++) {
            float sum = 0;
            for (int t = 0; t < full_kernel_size; t++) {
                int p = r * full_stride + t;
                if (p >= top && p < bottom)
                    sum += weight[f * full_kernel_size + t] * input[p - top];
            }
            output[r * filters + f] = sum;
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "conv1d_flat_q16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/Units/Math/math.c:q16_saturate"
static void conv1d_flat_q16(const int16_t *input, const int16_t *weight, int16_t *output, int filters,
                            int full_kernel_size, int full_stride, int top, int bottom, int n_output_rows,
                            float mult, float input_offset, float weight_offset, float output_offset)
{
    for (int r = 0; r < n_output_rows; r++) {
        for (int f = 0; f < filters; f++) {
            float sum = 0;
            for (int t = 0; t < full_kernel_size; t++) {
                int p = r * full_stride + t;
                if (p >= top && p < bottom)
                    sum += (weight[f * full_kernel_size + t] - weight_offset) * (input[p - top] - input_offset);
            }
            output[r * filters + f] = q16_saturate(sum * mult + output_offset);
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "conv1d_flat_q8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/Units/Math/math.c:q8_saturate"
static void conv1d_flat_q8(const int8_t *input, const int8_t *weight, int8_t *output, int filters,
                           int full_kernel_size, int full_stride, int top, int bottom, int n_output_rows,
                           float mult, float input_offset, float weight_offset, float output_offset)
{
    for (int r = 0; r < n_output_rows; r++) {
        for (int f = 0; f < filters; f++) {
            float sum = 0;
            for (int t = 0; t < full_kernel_size; t++) {
                int p = r * full_stride + t;
                if (p >= top && p < bottom)
                    sum += (weight[f * full_kernel_size + t] - weight_offset) * (input[p - top] - input_offset);
            }
            output[r * filters + f] = q8_saturate(sum * mult + output_offset);
        }
    }
}
#pragma DRARELIX_FRAGMENT_END
