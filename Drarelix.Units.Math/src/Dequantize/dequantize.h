#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "dequantize_q15"
static inline void dequantize_q15(const int16_t* restrict input, float* restrict output, int count)
{
	for (int i = 0; i < count; ++i)
		output[i] = input[i] / 32768.0f;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dequantize_q31"
static inline void dequantize_q31(const int32_t* restrict input, float* restrict output, int count)
{
	for (int i = 0; i < count; ++i)
		output[i] = (float)(input[i] / 2147483648.0);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dequantize_f32"
static inline void dequantize_f32(const float* restrict input, float* restrict output, int count)
{
	for (int i = 0; i < count; ++i)
		output[i] = input[i];
}
#pragma DRARELIX_FRAGMENT_END
