#pragma DRARELIX_INCLUDES_BEGIN
#include <stdio.h>
#include <math.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "assert_array_f32"
/* Returns the number of values that failed. */
static int assert_array_f32(const float *input, const float *expected, int count, const char *test_name,
                            const char *test_description, float max_relative_error, float max_absolute_error)
{
    int failed = 0;
    for (int i = 0; i < count; i++) {
        float error = fabsf(input[i] - expected[i]);
        if (error > max_absolute_error && error > max_relative_error * fabsf(expected[i])) {
            fprintf(stderr, "%s (%s): value %d is %g, expected %g\n", test_name, test_description, i, input[i], expected[i]);
            failed++;
        }
    }
    return failed;
}
#pragma DRARELIX_FRAGMENT_END
