#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "scale_f32"
static inline void scale_f32(const float* restrict input, float* restrict output, int count, float a)
{
	for (int i = 0; i < count; ++i)
		output[i] = a * input[i];
}
#pragma DRARELIX_FRAGMENT_END
