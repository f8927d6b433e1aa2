#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "quantize_q15"
static inline void quantize_q15(const float* restrict input, int16_t* restrict output, int count)
{
	for (int i = 0; i < count; ++i)
	{
		float v = input[i] * 32768.0f;
		output[i] = (int16_t)(v >= 32767.0f ? 32767 : v <= -32768.0f ? -32768 : v);
	}
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "quantize_q31"
static inline void quantize_q31(const float* restrict input, int32_t* restrict output, int count)
{
	for (int i = 0; i < count; ++i)
	{
		double v = input[i] * 2147483648.0;
		output[i] = (int32_t)(v >= 2147483647.0 ? 2147483647 : v <= -2147483648.0 ? -2147483647 - 1 : v);
	}
}
#pragma DRARELIX_FRAGMENT_END
