#pragma DRARELIX_FRAGMENT_BEGIN "code"
/*
 * Runner for a model generated with the prefix ___PROJECT_PREFIX___.
 * Build:  gcc -O2 -DMODEL_HEADER='"model.h"' runner.c model.c -lm
 * Reads input values (separated by commas or white space) from stdin,
 * ___PROJECT_PREFIX_UPPER___DATA_IN_COUNT values per frame, and writes each
 * output as one line of comma separated values. A model built with
 * --collect-stats also takes "--output-bounds file": the bounds seen are
 * written there at the end, ready for --quantize. A model built with
 * --collect-qerror takes "--output-qerror file" for the quantization errors.
 */
#include <stdio.h>
#include <string.h>
#include <math.h>

#ifndef MODEL_HEADER
#define MODEL_HEADER "model.h"
#endif
#include MODEL_HEADER

static int read_frame(float *values, int count)
{
    for (int i = 0; i < count; i++) {
        if (scanf(" %f ,", &values[i]) != 1)
            return 0;
    }
    return 1;
}

static void write_frame(const ___PROJECT_PREFIX_UPPER___DATA_OUT_TYPE *values, int count)
{
    for (int i = 0; i < count; i++) {
#if ___PROJECT_PREFIX_UPPER___DATA_OUT_IS_QUANTIZED
        printf(i ? ",%g" : "%g", (double)___PROJECT_PREFIX_UPPER___DATA_OUT_DEQUANTIZE(values[i]));
#else
        printf(i ? ",%g" : "%g", (double)values[i]);
#endif
    }
    printf("\n");
}

int main(int argc, char **argv)
{
    float frame[___PROJECT_PREFIX_UPPER___DATA_IN_COUNT];
    ___PROJECT_PREFIX_UPPER___DATA_IN_TYPE input[___PROJECT_PREFIX_UPPER___DATA_IN_COUNT];
    ___PROJECT_PREFIX_UPPER___DATA_OUT_TYPE output[___PROJECT_PREFIX_UPPER___DATA_OUT_COUNT];

    ___PROJECT_PREFIX___init();
    while (read_frame(frame, ___PROJECT_PREFIX_UPPER___DATA_IN_COUNT)) {
        for (int i = 0; i < ___PROJECT_PREFIX_UPPER___DATA_IN_COUNT; i++) {
#if ___PROJECT_PREFIX_UPPER___DATA_IN_IS_QUANTIZED
            input[i] = ___PROJECT_PREFIX_UPPER___DATA_IN_QUANTIZE(frame[i]);
#else
            input[i] = frame[i];
#endif
        }
#if defined(___PROJECT_PREFIX_UPPER___API_FUNCTION)
        ___PROJECT_PREFIX___compute(input, output);
        write_frame(output, ___PROJECT_PREFIX_UPPER___DATA_OUT_COUNT);
#elif defined(___PROJECT_PREFIX_UPPER___API_QUEUE)
        if (___PROJECT_PREFIX___enqueue(input) < 0)
            return 1;
        while (___PROJECT_PREFIX___dequeue(output) == ___PROJECT_PREFIX_UPPER___RET_SUCCESS)
            write_frame(output, ___PROJECT_PREFIX_UPPER___DATA_OUT_COUNT);
#else
#error "This runner supports the function and queue APIs without timestamps."
#endif
    }
#ifdef ___PROJECT_PREFIX_UPPER___API_QBOUNDS
    if (argc == 3 && strcmp(argv[1], "--output-bounds") == 0) {
        FILE *file = fopen(argv[2], "w");
        if (file == NULL)
            return 1;
        ___PROJECT_PREFIX___qbounds_write(file);
        fclose(file);
    }
#endif
#ifdef ___PROJECT_PREFIX_UPPER___API_QERROR
    if (argc == 3 && strcmp(argv[1], "--output-qerror") == 0) {
        FILE *file = fopen(argv[2], "w");
        if (file == NULL)
            return 1;
        ___PROJECT_PREFIX___qerror_write(file);
        fclose(file);
    }
#endif
    return 0;
}
#pragma DRARELIX_FRAGMENT_END
