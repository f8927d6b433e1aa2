#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <string.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "sliding_window_state"
/* count: values in the buffer; skip: values still to drop when the stride is longer than the
   window. */
typedef struct {
    int32_t count;
    int32_t skip;
} sliding_window_state;
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "sliding_window_init"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "sliding_window_state"
static void sliding_window_init(int8_t *state)
{
    memset(state, 0, sizeof(sliding_window_state));
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "sliding_window_enqueue"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "sliding_window_state"
/* Returns 0, or -2 when the buffer is full. */
static int sliding_window_enqueue(const float *input, int8_t *state, int8_t *data_buffer, int frame_size, int capacity)
{
    sliding_window_state *s = (sliding_window_state *)state;
    if (s->skip >= frame_size) {
        s->skip -= frame_size;
        return 0;
    }
    if (s->count + frame_size - s->skip > capacity)
        return -2;
    memcpy((float *)data_buffer + s->count, input + s->skip, (frame_size - s->skip) * sizeof(float));
    s->count += frame_size - s->skip;
    s->skip = 0;
    return 0;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "sliding_window_dequeue"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "sliding_window_state"
/* Returns 0 with the oldest window in output, then drops stride_size values; -1 while the
   buffer holds less than a window. */
static int sliding_window_dequeue(float *output, int8_t *state, int8_t *data_buffer, int window_size, int stride_size)
{
    sliding_window_state *s = (sliding_window_state *)state;
    float *buffer = (float *)data_buffer;
    if (s->count < window_size)
        return -1;
    memcpy(output, buffer, window_size * sizeof(float));
    if (stride_size < s->count) {
        memmove(buffer, buffer + stride_size, (s->count - stride_size) * sizeof(float));
        s->count -= stride_size;
    } else {
        s->skip = stride_size - s->count;
        s->count = 0;
    }
    return 0;
}
#pragma DRARELIX_FRAGMENT_END
