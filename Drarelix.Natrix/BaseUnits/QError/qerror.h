#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <stdio.h>
#include <math.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "qerror_header"
// Quantization error per tensor against the float shadow computation
#include <stdio.h>
#define ___PROJECT_PREFIX_UPPER___API_QERROR
// Writes a header line, then "_K<key>,max_abs_error,mean_abs_error" per tensor compared.
void ___PROJECT_PREFIX___qerror_write(FILE *file);
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "qerror_table"
#define QERROR_CAPACITY 256

static int qerror_count;
static int qerror_keys[QERROR_CAPACITY];
static double qerror_max[QERROR_CAPACITY];
static double qerror_sum[QERROR_CAPACITY];
static long qerror_values[QERROR_CAPACITY];

static void qerror_add(int key, double error)
{
    int slot = 0;
    while (slot < qerror_count && qerror_keys[slot] != key)
        slot++;
    if (slot == QERROR_CAPACITY)
        return;
    if (slot == qerror_count)
        qerror_keys[qerror_count++] = key;
    qerror_max[slot] = error > qerror_max[slot] ? error : qerror_max[slot];
    qerror_sum[slot] += error;
    qerror_values[slot]++;
}

void ___PROJECT_PREFIX___qerror_write(FILE *file)
{
    fprintf(file, "# name,max_abs_error,mean_abs_error\n");
    for (int slot = 0; slot < qerror_count; slot++)
        fprintf(file, "_K%d,%.9g,%.9g\n", qerror_keys[slot], qerror_max[slot], qerror_sum[slot] / qerror_values[slot]);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "qerror_update_f32"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "qerror_table"
static void qerror_update_f32(const float *input, const float *expected, int count, int key)
{
    for (int i = 0; i < count; i++)
        qerror_add(key, fabs(input[i] - expected[i]));
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "qerror_update_q16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "qerror_table"
/* The quantized value is dequantized with its scale and offset before the comparison. */
static void qerror_update_q16(const int16_t *input, const float *expected, int count, int key, float input_scale, float input_offset)
{
    for (int i = 0; i < count; i++)
        qerror_add(key, fabs((input[i] - input_offset) * input_scale - expected[i]));
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "qerror_update_q8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "qerror_table"
static void qerror_update_q8(const int8_t *input, const float *expected, int count, int key, float input_scale, float input_offset)
{
    for (int i = 0; i < count; i++)
        qerror_add(key, fabs((input[i] - input_offset) * input_scale - expected[i]));
}
#pragma DRARELIX_FRAGMENT_END
