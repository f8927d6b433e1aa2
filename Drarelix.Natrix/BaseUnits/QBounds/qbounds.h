#pragma DRARELIX_INCLUDES_BEGIN
#include <stdio.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "qbounds_header"
// Value bounds per tensor, collected while the model runs
#include <stdio.h>
#define ___PROJECT_PREFIX_UPPER___API_QBOUNDS
// Writes a header line, then "_K<key>,min,max" per tensor seen: the bounds file that --quantize reads.
void ___PROJECT_PREFIX___qbounds_write(FILE *file);
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "qbounds_update"
#define QBOUNDS_CAPACITY 256

static int qbounds_count;
static int qbounds_keys[QBOUNDS_CAPACITY];
static float qbounds_min[QBOUNDS_CAPACITY];
static float qbounds_max[QBOUNDS_CAPACITY];

static void qbounds_update(const float *input, int count, int key)
{
    int slot = 0;
    while (slot < qbounds_count && qbounds_keys[slot] != key)
        slot++;
    if (slot == QBOUNDS_CAPACITY)
        return;
    if (slot == qbounds_count) {
        qbounds_count++;
        qbounds_keys[slot] = key;
        qbounds_min[slot] = input[0];
        qbounds_max[slot] = input[0];
    }
    for (int i = 0; i < count; i++) {
        qbounds_min[slot] = input[i] < qbounds_min[slot] ? input[i] : qbounds_min[slot];
        qbounds_max[slot] = input[i] > qbounds_max[slot] ? input[i] : qbounds_max[slot];
    }
}

void ___PROJECT_PREFIX___qbounds_write(FILE *file)
{
    fprintf(file, "# name,range_min,range_max\n");
    for (int slot = 0; slot < qbounds_count; slot++)
        fprintf(file, "_K%d,%.9g,%.9g\n", qbounds_keys[slot], qbounds_min[slot], qbounds_max[slot]);
}
#pragma DRARELIX_FRAGMENT_END
