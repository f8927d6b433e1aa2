#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "scale"

static inline void scale(const float* restrict input, float* restrict output, int count)
{
	for (int i = 0; i < count; ++i)
		*(output++) = 2 * *(input++);
}

#pragma DRARELIX_FRAGMENT_END
