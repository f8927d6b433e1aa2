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
