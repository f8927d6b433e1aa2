#pragma DRARELIX_FRAGMENT_BEGIN "separable_conv2d_f32"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "activation.c:activation_f32"
/* Per output position of an interleaved (rows x columns x channels) input: each channel is
   convolved with its depth_multiplier kernels (kernel_rows x kernel_columns, dilated), which
   gives channels * depth_multiplier values, and these are combined into filters outputs by a 1x1
   convolution plus bias, if any. Windows start top rows and left columns before the input ('same'
   padding), where the input counts as zero. The activation of kind follows, as in activation_f32. */
static void separable_conv2d_f32(const float *input, const float *depthwise, const float *pointwise, const float *bias, float *output,
                                 int rows, int columns, int channels, int n_output_rows, int n_output_columns,
                                 int kernel_rows, int kernel_columns, int stride_rows, int stride_columns,
                                 int dilation_rows, int dilation_columns, int top, int left, int depth_multiplier, int filters, int kind)
{
    int depth = channels * depth_multiplier;
    float values[depth];
    for (int r = 0; r < n_output_rows; r++) {
        for (int c = 0; c < n_output_columns; c++) {
            for (int d = 0; d < depth; d++) {
                float sum = 0;
                for (int i = 0; i < kernel_rows; i++) {
                    for (int j = 0; j < kernel_columns; j++) {
                        int y = r * stride_rows - top + i * dilation_rows, x = c * stride_columns - left + j * dilation_columns;
                        if (y >= 0 && y < rows && x >= 0 && x < columns)
                            sum += input[(y * columns + x) * channels + d / depth_multiplier] * depthwise[(i * kernel_columns + j) * depth + d];
                    }
                }
                values[d] = sum;
            }
            for (int f = 0; f < filters; f++) {
                float sum = bias ? bias[f] : 0;
                for (int d = 0; d < depth; d++)
                    sum += values[d] * pointwise[d * filters + f];
                output[(r * n_output_columns + c) * filters + f] = sum;
            }
        }
    }
    activation_f32(output, output, n_output_rows * n_output_columns * filters, kind);
}
#pragma DRARELIX_FRAGMENT_END
