#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <stdbool.h>
#include <math.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "sub_average_f32"
/* Subtracts from the n values along one axis their mean; input is outer x n x inner. */
static void sub_average_f32(const float *input, float *output, int outer, int n, int inner)
{
    for (int o = 0; o < outer; o++) {
        for (int i = 0; i < inner; i++) {
            int first = o * n * inner + i;
            float sum = 0;
            for (int k = 0; k < n; k++)
                sum += input[first + k * inner];
            for (int k = 0; k < n; k++)
                output[first + k * inner] = input[first + k * inner] - sum / n;
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "cosine_window_f32"
/* Multiplies each row of n values by a0 - (1 - a0) * cos(2 pi k / d), where d is n - 1 for a
   symmetric window and n for a periodic one: a0 0.5 is Hann, 0.54 Hamming. */
static void cosine_window_f32(const float *input, float *output, int rows, int n, int sym, float a0)
{
    int d = sym ? n - 1 : n;
    for (int k = 0; k < n; k++) {
        float w = d > 0 ? a0 - (1 - a0) * cosf(2 * 3.14159265f * k / d) : 1;
        for (int r = 0; r < rows; r++)
            output[r * n + k] = input[r * n + k] * w;
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dft_f32"
/* Discrete Fourier transform along one axis, input outer x n x inner x input_parts, output
   outer x m x inner x 2 with (real, imaginary) pairs; input_parts is 1 for real and 2 for complex
   input. Output k is sum over t of x[t] * exp(-2 pi i k t / n), for k below m. */
static void dft_f32(const float *input, float *output, int outer, int n, int inner, int input_parts, int m)
{
    for (int o = 0; o < outer; o++) {
        for (int i = 0; i < inner; i++) {
            for (int k = 0; k < m; k++) {
                double re = 0, im = 0;
                for (int t = 0; t < n; t++) {
                    const float *x = input + ((o * n + t) * inner + i) * input_parts;
                    double angle = -2 * 3.14159265358979323846 * (double)((long)k * t % n) / n;
                    double xi = input_parts == 2 ? x[1] : 0;
                    re += x[0] * cos(angle) - xi * sin(angle);
                    im += x[0] * sin(angle) + xi * cos(angle);
                }
                float *y = output + ((o * m + k) * inner + i) * 2;
                y[0] = (float)re;
                y[1] = (float)im;
            }
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dct_f32"
/* Orthonormal DCT-II along one axis, the first m coefficients: input outer x n x inner, output
   outer x m x inner. */
static void dct_f32(const float *input, float *output, int outer, int n, int inner, int m)
{
    for (int o = 0; o < outer; o++) {
        for (int i = 0; i < inner; i++) {
            for (int k = 0; k < m; k++) {
                double sum = 0;
                for (int t = 0; t < n; t++)
                    sum += input[(o * n + t) * inner + i] * cos(3.14159265358979323846 * k * (2 * t + 1) / (2.0 * n));
                output[(o * m + k) * inner + i] = (float)(sum * sqrt((k == 0 ? 1.0 : 2.0) / n));
            }
        }
    }
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "fft_shift_f32"
/* Moves the zero frequency to the middle of the n values along one axis (value k goes to
   (k + n / 2) % n); input and output are outer x n x inner. */
static void fft_shift_f32(const float *input, float *output, int outer, int n, int inner)
{
    for (int o = 0; o < outer; o++)
        for (int k = 0; k < n; k++)
            for (int i = 0; i < inner; i++)
                output[(o * n + (k + n / 2) % n) * inner + i] = input[(o * n + k) * inner + i];
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "pow_to_db_f32"
/* 10 * log10(max(amin, x)) - 10 * log10(max(amin, ref)), then, when topdb is above 0, no value
   lower than the largest minus topdb. */
static void pow_to_db_f32(const float *input, float *output, int count, float ref, float amin, float topdb)
{
    float offset = 10 * log10f(ref > amin ? ref : amin);
    float largest = -INFINITY;
    for (int i = 0; i < count; i++) {
        output[i] = 10 * log10f(input[i] > amin ? input[i] : amin) - offset;
        largest = output[i] > largest ? output[i] : largest;
    }
    if (topdb > 0)
        for (int i = 0; i < count; i++)
            output[i] = output[i] < largest - topdb ? largest - topdb : output[i];
}
#pragma DRARELIX_FRAGMENT_END
