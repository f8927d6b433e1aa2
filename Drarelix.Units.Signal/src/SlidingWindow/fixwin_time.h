#pragma DRARELIX_INCLUDES_BEGIN
#include <stdbool.h>
#include <stdint.h>
#include <string.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "fixwin_time_state"
/* A time-stamped FIFO in one static buffer: this header in its first 100 bytes, then window_count
   slots of a double time stamp followed by input_size bytes of data. */
typedef struct {
    int32_t input_size;
    int32_t window_count;
    int32_t first;
    int32_t count;
} fixwin_time_state;

static inline int8_t *fixwin_time_slot(fixwin_time_state *s, int index)
{
    return (int8_t *)s + 100 + (s->first + index) % s->window_count * (8 + s->input_size);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "fixwin_time_clear"
/* Clears the (first, last) time stamps of the data taken in one step. */
static void fixwin_time_clear(float *buffer)
{
    buffer[0] = 0;
    buffer[1] = 0;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "fixwin_time_init"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "fixwin_time_state"
static void fixwin_time_init(void *handle, int input_size, int window_count)
{
    fixwin_time_state *s = (fixwin_time_state *)handle;
    s->input_size = input_size;
    s->window_count = window_count;
    s->first = 0;
    s->count = 0;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "fixwin_time_can_enqueue"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "fixwin_time_state"
/* Returns 0, or -2 when there is no room for win_count more elements. */
static int fixwin_time_can_enqueue(void *handle, int win_count)
{
    fixwin_time_state *s = (fixwin_time_state *)handle;
    return s->count + win_count <= s->window_count ? 0 : -2;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "fixwin_time_enqueue"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "fixwin_time_can_enqueue"
/* Appends data with the last of its time_count time stamps (0 without any), Float32 as the sources
   give them; returns 0, or -2 when the queue is full. */
static int fixwin_time_enqueue(void *handle, const void *data, const float *time, int time_count)
{
    fixwin_time_state *s = (fixwin_time_state *)handle;
    double stamp = time != NULL && time_count > 0 ? time[time_count - 1] : 0;
    if (fixwin_time_can_enqueue(handle, 1) != 0)
        return -2;
    int8_t *slot = fixwin_time_slot(s, s->count);
    memcpy(slot, &stamp, 8);
    memcpy(slot + 8, data, s->input_size);
    s->count++;
    return 0;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "fixwin_time_can_dequeue"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "fixwin_time_state"
/* Returns 0, or -1 while fewer than win_count elements are queued. */
static int fixwin_time_can_dequeue(void *handle, int win_count)
{
    fixwin_time_state *s = (fixwin_time_state *)handle;
    return s->count >= win_count ? 0 : -1;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "fixwin_time_dequeue"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "fixwin_time_can_dequeue"
/* Copies the data of the oldest win_count elements into data and drops stride_count of them;
   with merge_time, time (first, last) is widened by their time stamps. Returns 0, or -1 while
   fewer than win_count elements are queued, leaving data as it was. */
static int fixwin_time_dequeue(void *handle, void *data, int win_count, int stride_count, float *time, int merge_time)
{
    fixwin_time_state *s = (fixwin_time_state *)handle;
    if (fixwin_time_can_dequeue(handle, win_count) != 0)
        return -1;
    for (int i = 0; i < win_count; i++) {
        int8_t *slot = fixwin_time_slot(s, i);
        double stamp;
        memcpy(&stamp, slot, 8);
        memcpy((int8_t *)data + i * s->input_size, slot + 8, s->input_size);
        if (merge_time && time != NULL) {
            if ((time[0] == 0 && time[1] == 0) || stamp < time[0])
                time[0] = stamp;
            if (stamp > time[1])
                time[1] = stamp;
        }
    }
    s->first = (s->first + stride_count) % s->window_count;
    s->count -= stride_count;
    return 0;
}
#pragma DRARELIX_FRAGMENT_END
