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
