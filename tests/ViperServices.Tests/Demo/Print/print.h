#pragma DRARELIX_INCLUDES_BEGIN
#include <stdio.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "print_f32"
static inline void print_f32(const float* input, int count)
{
	for (int i = 0; i < count; ++i)
		printf(i ? " %g" : "%g", input[i]);
	printf("\n");
}
#pragma DRARELIX_FRAGMENT_END
