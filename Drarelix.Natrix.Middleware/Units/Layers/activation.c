#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <math.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "activation_f32"
/* kind: 0 linear, 1 relu, 2 sigmoid, 3 tanh, 4 softmax over all count values. */
static void activation_f32(const float *input, float *output, int count, int kind)
{
    float max = input[0], sum = 0;
    for (int i = 0; i < count; i++)
        max = input[i] > max ? input[i] : max;
    for (int i = 0; i < count; i++) {
        float x = input[i];
        switch (kind) {
        case 1: output[i] = x > 0 ? x : 0; break;
        case 2: output[i] = 1.0f / (1.0f + expf(-x)); break;
        case 3: output[i] = tanhf(x); break;
        case 4: output[i] = expf(x - max); sum += output[i]; break;
        default: output[i] = x; break;
        }
    }
    if (kind == 4)
        for (int i = 0; i < count; i++)
            output[i] /= sum;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "activation_dq16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "activation_f32"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/BaseUnits/Quantize/quantize.c:dequantize_q16"
/* Dequantizes, then applies the float activation, e.g. the float softmax after a quantized model. */
static void activation_dq16(const int16_t *input, float *output, int count, int kind, float input_scale, float input_offset)
{
    dequantize_q16(input, output, count, input_scale, input_offset);
    activation_f32(output, output, count, kind);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "activation_q16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "activation_dq16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/Units/Math/math.c:q16_saturate"
/* Dequantizes, applies the float activation and quantizes again, one value at a time except
   for softmax, which needs all values. */
static void activation_q16(const int16_t *input, int16_t *output, int count, int kind,
                           float input_scale, float input_offset, float output_scale, float output_offset)
{
    float values[count];
    activation_dq16(input, values, count, kind, input_scale, input_offset);
    for (int i = 0; i < count; i++)
        output[i] = q16_saturate(values[i] / output_scale + output_offset);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "activation_dq8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "activation_f32"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/BaseUnits/Quantize/quantize.c:dequantize_q8"
static void activation_dq8(const int8_t *input, float *output, int count, int kind, float input_scale, float input_offset)
{
    dequantize_q8(input, output, count, input_scale, input_offset);
    activation_f32(output, output, count, kind);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "activation_q8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "activation_dq8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/Units/Math/math.c:q8_saturate"
static void activation_q8(const int8_t *input, int8_t *output, int count, int kind,
                          float input_scale, float input_offset, float output_scale, float output_offset)
{
    float values[count];
    activation_dq8(input, values, count, kind, input_scale, input_offset);
    for (int i = 0; i < count; i++)
        output[i] = q8_saturate(values[i] / output_scale + output_offset);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "leaky_relu_f32"
static void leaky_relu_f32(const float *input, float *output, int count, float alpha)
{
    for (int i = 0; i < count; i++)
        output[i] = input[i] > 0 ? input[i] : alpha * input[i];
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "rescaling_f32"
static void rescaling_f32(const float *input, float *output, int count, float scale, float offset)
{
    for (int i = 0; i < count; i++)
        output[i] = input[i] * scale + offset;
}
#pragma DRARELIX_FRAGMENT_END
