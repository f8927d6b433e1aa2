#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "conv2d_dilated_f32"
/* output[y][x][f] = sum of weight[f][ky][kx][c] * input[y * stride_height + ky * dilation_height - top][x * stride_width + kx * dilation_width - left][c];
   positions outside the input count as zero. */
static void conv2d_dilated_f32(const float *input, const float *weight, float *output, int height, int width, int channels,
                               int filters, int kernel_height, int kernel_width, int stride_height, int stride_width,
                               int dilation_height, int dilation_width, int top, int left, int output_height, int output_width)
{
    for (int y = 0; y < output_height; y++) {
        for (int x = 0; x < output_width; x++) {
            for (int f = 0; f < filters; f++) {
                float sum = 0;
                for (int ky = 0; ky < kernel_height; ky++) {
                    int iy = y * stride_height + ky * dilation_height - top;
                    if (iy < 0 || iy >= height)
                        continue;
                    for (int kx = 0; kx < kernel_width; kx++) {
                        int ix = x * stride_width + kx * dilation_width - left;
                        if (ix < 0 || ix >= width)
                            continue;
                        for (int c = 0; c < channels; c++)
                            sum += weight[((f * kernel_height + ky) * kernel_width + kx) * channels + c] * input[(iy * width + ix) * channels + c];
                    }
                }
                output[(y * output_width + x) * filters + f] = sum;
            }
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "conv2d_f32"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "conv2d_dilated_f32"
/* conv2d_dilated_f32 without dilation. */
static void conv2d_f32(const float *input, const float *weight, float *output, int height, int width, int channels,
                       int filters, int kernel_height, int kernel_width, int stride_height, int stride_width,
                       int top, int left, int output_height, int output_width)
{
    conv2d_dilated_f32(input, weight, output, height, width, channels, filters, kernel_height, kernel_width,
                       stride_height, stride_width, 1, 1, top, left, output_height, output_width);
}
#pragma DRARELIX_FRAGMENT_END
