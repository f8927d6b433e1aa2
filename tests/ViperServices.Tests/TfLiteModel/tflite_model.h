#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "tflite_model"
static inline void tflite_model(const void* restrict input, float* restrict output, int count)
{
	for (int i = 0; i < count; ++i)
		output[i] = 0;
}
#pragma DRARELIX_FRAGMENT_END
