#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <math.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "global_average_pool1d_f32"
/* output[c] is the mean of input[r][c] over the rows r of an interleaved (rows x channels) input. */
static void global_average_pool1d_f32(const float *input, float *output, int rows, int channels)
{
    for (int c = 0; c < channels; c++) {
        float sum = 0;
        for (int r = 0; r < rows; r++)
            sum += input[r * channels + c];
        output[c] = sum / rows;
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "global_average_pool1d_q16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/Units/Math/math.c:q16_saturate"
static void global_average_pool1d_q16(const int16_t *input, int16_t *output, int rows, int channels,
                                      float input_scale, float input_offset, float output_scale, float output_offset)
{
    for (int c = 0; c < channels; c++) {
        float sum = 0;
        for (int r = 0; r < rows; r++)
            sum += input[r * channels + c] - input_offset;
        output[c] = q16_saturate(sum / rows * input_scale / output_scale + output_offset);
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "global_average_pool1d_q8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/Units/Math/math.c:q8_saturate"
static void global_average_pool1d_q8(const int8_t *input, int8_t *output, int rows, int channels,
                                     float input_scale, float input_offset, float output_scale, float output_offset)
{
    for (int c = 0; c < channels; c++) {
        float sum = 0;
        for (int r = 0; r < rows; r++)
            sum += input[r * channels + c] - input_offset;
        output[c] = q8_saturate(sum / rows * input_scale / output_scale + output_offset);
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "max_pool1d_f32"
/* Output row r holds, per channel, the largest of the pool_size input rows from r * strides on. */
static void max_pool1d_f32(const float *input, float *output, int n_output_rows, int channels, int pool_size, int strides)
{
    for (int r = 0; r < n_output_rows; r++) {
        for (int c = 0; c < channels; c++) {
            float max = input[r * strides * channels + c];
            for (int t = 1; t < pool_size; t++) {
                float x = input[(r * strides + t) * channels + c];
                max = x > max ? x : max;
            }
            output[r * channels + c] = max;
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "max_pool1d_q16"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/Units/Math/math.c:q16_saturate"
static void max_pool1d_q16(const int16_t *input, int16_t *output, int n_output_rows, int channels, int pool_size, int strides,
                           float input_scale, float input_offset, float output_scale, float output_offset)
{
    for (int r = 0; r < n_output_rows; r++) {
        for (int c = 0; c < channels; c++) {
            int16_t max = input[r * strides * channels + c];
            for (int t = 1; t < pool_size; t++) {
                int16_t x = input[(r * strides + t) * channels + c];
                max = x > max ? x : max;
            }
            output[r * channels + c] = q16_saturate((max - input_offset) * input_scale / output_scale + output_offset);
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "max_pool1d_q8"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "/Units/Math/math.c:q8_saturate"
static void max_pool1d_q8(const int8_t *input, int8_t *output, int n_output_rows, int channels, int pool_size, int strides,
                          float input_scale, float input_offset, float output_scale, float output_offset)
{
    for (int r = 0; r < n_output_rows; r++) {
        for (int c = 0; c < channels; c++) {
            int8_t max = input[r * strides * channels + c];
            for (int t = 1; t < pool_size; t++) {
                int8_t x = input[(r * strides + t) * channels + c];
                max = x > max ? x : max;
            }
            output[r * channels + c] = q8_saturate((max - input_offset) * input_scale / output_scale + output_offset);
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "pool2d_f32"
/* Maximum, or with average the mean, per channel of each pool_rows x pool_columns window, taken
   every stride_rows rows and stride_columns columns of an interleaved (rows x columns x channels)
   input. Windows start top rows and left columns before the input ('same' padding); positions
   outside the input are left out. */
static void pool2d_f32(const float *input, float *output, int rows, int columns, int channels,
                       int n_output_rows, int n_output_columns, int pool_rows, int pool_columns,
                       int stride_rows, int stride_columns, int top, int left, int average)
{
    for (int r = 0; r < n_output_rows; r++) {
        for (int c = 0; c < n_output_columns; c++) {
            for (int k = 0; k < channels; k++) {
                float value = average ? 0 : -INFINITY;
                int count = 0;
                for (int i = r * stride_rows - top; i < r * stride_rows - top + pool_rows; i++) {
                    for (int j = c * stride_columns - left; j < c * stride_columns - left + pool_columns; j++) {
                        if (i < 0 || i >= rows || j < 0 || j >= columns)
                            continue;
                        float x = input[(i * columns + j) * channels + k];
                        value = average ? value + x : (x > value ? x : value);
                        count++;
                    }
                }
                output[(r * n_output_columns + c) * channels + k] = average ? value / count : value;
            }
        }
    }
}
#pragma DRARELIX_FRAGMENT_END
