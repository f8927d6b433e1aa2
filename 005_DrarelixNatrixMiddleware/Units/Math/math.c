#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <math.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "q16_saturate"
static int16_t q16_saturate(float value)
{
    long q = lroundf(value);
    return (int16_t)(q > 32767 ? 32767 : (q < -32768 ? -32768 : q));
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dot_t_f32"
/* output[i][j] = sum over t of a[j][t] * b[i][t]; a is m x k, b is n x k. */
static void dot_t_f32(const float *a, const float *b, float *output, int m, int k, int n)
{
    for (int i = 0; i < n; i++) {
        for (int j = 0; j < m; j++) {
            float sum = 0;
            for (int t = 0; t < k; t++)
                sum += a[j * k + t] * b[i * k + t];
            output[i * m + j] = sum;
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dot_t_q16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "q16_saturate"
/* Quantized dot: values are (q - offset) * scale; mult is a.scale * b.scale / output.scale. */
static void dot_t_q16(const int16_t *a, const int16_t *b, int16_t *output, int m, int k, int n,
                      float mult, float a_offset, float b_offset, float output_offset)
{
    for (int i = 0; i < n; i++) {
        for (int j = 0; j < m; j++) {
            float sum = 0;
            for (int t = 0; t < k; t++)
                sum += (a[j * k + t] - a_offset) * (b[i * k + t] - b_offset);
            output[i * m + j] = q16_saturate(sum * mult + output_offset);
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "add_f32"
/* b repeats over a when it holds fewer values, e.g. a bias added to every row. */
static void add_f32(const float *a, const float *b, float *output, int count, int b_count)
{
    for (int i = 0; i < count; i++)
        output[i] = a[i] + b[i % b_count];
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "add_q16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "q16_saturate"
static void add_q16(const int16_t *a, const int16_t *b, int16_t *output, int count, int b_count,
                    float a_scale, float a_offset, float b_scale, float b_offset, float output_scale, float output_offset)
{
    for (int i = 0; i < count; i++) {
        float value = (a[i] - a_offset) * a_scale + (b[i % b_count] - b_offset) * b_scale;
        output[i] = q16_saturate(value / output_scale + output_offset);
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "mul_f32"
/* b repeats over a when it holds fewer values, e.g. a per-channel scale applied to every row. */
static void mul_f32(const float *a, const float *b, float *output, int count, int b_count)
{
    for (int i = 0; i < count; i++)
        output[i] = a[i] * b[i % b_count];
}
#pragma DRARELIX_FRAGMENT_END
