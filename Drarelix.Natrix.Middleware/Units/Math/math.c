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

#pragma DRARELIX_FRAGMENT_BEGIN "q8_saturate"
static int8_t q8_saturate(float value)
{
    long q = lroundf(value);
    return (int8_t)(q > 127 ? 127 : (q < -128 ? -128 : q));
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

#pragma DRARELIX_FRAGMENT_BEGIN "dot_t_q8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "q8_saturate"
static void dot_t_q8(const int8_t *a, const int8_t *b, int8_t *output, int m, int k, int n,
                     float mult, float a_offset, float b_offset, float output_offset)
{
    for (int i = 0; i < n; i++) {
        for (int j = 0; j < m; j++) {
            float sum = 0;
            for (int t = 0; t < k; t++)
                sum += (a[j * k + t] - a_offset) * (b[i * k + t] - b_offset);
            output[i * m + j] = q8_saturate(sum * mult + output_offset);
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

#pragma DRARELIX_FRAGMENT_BEGIN "add_q8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "q8_saturate"
static void add_q8(const int8_t *a, const int8_t *b, int8_t *output, int count, int b_count,
                   float a_scale, float a_offset, float b_scale, float b_offset, float output_scale, float output_offset)
{
    for (int i = 0; i < count; i++) {
        float value = (a[i] - a_offset) * a_scale + (b[i % b_count] - b_offset) * b_scale;
        output[i] = q8_saturate(value / output_scale + output_offset);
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

#pragma DRARELIX_FRAGMENT_BEGIN "mul_q16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "q16_saturate"
/* mult is a.scale * b.scale / output.scale. */
static void mul_q16(const int16_t *a, const int16_t *b, int16_t *output, int count, int b_count,
                    float mult, float a_offset, float b_offset, float output_offset)
{
    for (int i = 0; i < count; i++)
        output[i] = q16_saturate((a[i] - a_offset) * (b[i % b_count] - b_offset) * mult + output_offset);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "mul_q8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "q8_saturate"
static void mul_q8(const int8_t *a, const int8_t *b, int8_t *output, int count, int b_count,
                   float mult, float a_offset, float b_offset, float output_offset)
{
    for (int i = 0; i < count; i++)
        output[i] = q8_saturate((a[i] - a_offset) * (b[i % b_count] - b_offset) * mult + output_offset);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "sub_f32"
/* b repeats over a when it holds fewer values. */
static void sub_f32(const float *a, const float *b, float *output, int count, int b_count)
{
    for (int i = 0; i < count; i++)
        output[i] = a[i] - b[i % b_count];
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "div_f32"
/* b repeats over a when it holds fewer values. */
static void div_f32(const float *a, const float *b, float *output, int count, int b_count)
{
    for (int i = 0; i < count; i++)
        output[i] = a[i] / b[i % b_count];
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "add_constant_f32"
static void add_constant_f32(const float *input, float *output, int count, float a)
{
    for (int i = 0; i < count; i++)
        output[i] = a + input[i];
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "scale_f32"
static void scale_f32(const float *input, float *output, int count, float a)
{
    for (int i = 0; i < count; i++)
        output[i] = a * input[i];
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "sub_from_constant_f32"
static void sub_from_constant_f32(const float *input, float *output, int count, float a)
{
    for (int i = 0; i < count; i++)
        output[i] = a - input[i];
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "clip_f32"
static void clip_f32(const float *input, float *output, int count, float min, float max)
{
    for (int i = 0; i < count; i++)
        output[i] = input[i] < min ? min : (input[i] > max ? max : input[i]);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "log_f32"
static void log_f32(const float *input, float *output, int count, float base)
{
    float divisor = logf(base);
    for (int i = 0; i < count; i++)
        output[i] = logf(input[i]) / divisor;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "pow_f32"
static void pow_f32(const float *input, float *output, int count, float exponent)
{
    for (int i = 0; i < count; i++)
        output[i] = powf(input[i], exponent);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "reduce_f32"
/* Reduces the n values along one axis: input is outer x n x inner, output is outer x inner.
   kind 0 sum, 1 average, 2 maximum, 3 product, 4 euclidean norm. */
static void reduce_f32(const float *input, float *output, int outer, int n, int inner, int kind)
{
    for (int o = 0; o < outer; o++) {
        for (int i = 0; i < inner; i++) {
            const float *x = input + o * n * inner + i;
            float value = kind == 2 ? x[0] : (kind == 3 ? 1 : 0);
            for (int k = 0; k < n; k++) {
                float v = x[k * inner];
                if (kind == 2)
                    value = v > value ? v : value;
                else if (kind == 3)
                    value *= v;
                else if (kind == 4)
                    value += v * v;
                else
                    value += v;
            }
            output[o * inner + i] = kind == 1 ? value / n : (kind == 4 ? sqrtf(value) : value);
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "argmax_f32"
/* Index of the largest of the n values along one axis (the first one on ties). */
static void argmax_f32(const float *input, int32_t *output, int outer, int n, int inner)
{
    for (int o = 0; o < outer; o++) {
        for (int i = 0; i < inner; i++) {
            const float *x = input + o * n * inner + i;
            int best = 0;
            for (int k = 1; k < n; k++)
                if (x[k * inner] > x[best * inner])
                    best = k;
            output[o * inner + i] = best;
        }
    }
}
#pragma DRARELIX_FRAGMENT_END
