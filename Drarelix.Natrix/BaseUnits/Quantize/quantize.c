#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <math.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "quantize_q16"
/* q = round(x / scale) + offset, saturated to the int16 range. */
static void quantize_q16(const float *input, int16_t *output, int count, float output_scale, float output_offset)
{
    for (int i = 0; i < count; i++) {
        long q = lroundf(input[i] / output_scale + output_offset);
        output[i] = (int16_t)(q > 32767 ? 32767 : (q < -32768 ? -32768 : q));
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dequantize_q16"
/* x = (q - offset) * scale */
static void dequantize_q16(const int16_t *input, float *output, int count, float input_scale, float input_offset)
{
    for (int i = 0; i < count; i++)
        output[i] = (input[i] - input_offset) * input_scale;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "quantize_q8"
/* q = round(x / scale) + offset, saturated to the int8 range. */
static void quantize_q8(const float *input, int8_t *output, int count, float output_scale, float output_offset)
{
    for (int i = 0; i < count; i++) {
        long q = lroundf(input[i] / output_scale + output_offset);
        output[i] = (int8_t)(q > 127 ? 127 : (q < -128 ? -128 : q));
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dequantize_q8"
/* x = (q - offset) * scale */
static void dequantize_q8(const int8_t *input, float *output, int count, float input_scale, float input_offset)
{
    for (int i = 0; i < count; i++)
        output[i] = (input[i] - input_offset) * input_scale;
}
#pragma DRARELIX_FRAGMENT_END
