#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <string.h>
#include "tensorflow/lite/c/c_api.h"
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "tflite_init"
static inline void tflite_init(int8_t* restrict interpreter, const char* file_path)
{
	TfLiteInterpreter* created = TfLiteInterpreterCreate(TfLiteModelCreateFromFile(file_path), NULL);
	TfLiteInterpreterAllocateTensors(created);
	memcpy(interpreter, &created, sizeof created);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "tflite_handle"
static inline void tflite_handle(const int8_t* restrict interpreter, int8_t* restrict handle)
{
	memcpy(handle, interpreter, sizeof(TfLiteInterpreter*));
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "tflite_set_input"
static inline void tflite_set_input(const int8_t* restrict handle, const void* restrict input, int input_index)
{
	TfLiteInterpreter* interpreter;
	memcpy(&interpreter, handle, sizeof interpreter);
	TfLiteTensor* tensor = TfLiteInterpreterGetInputTensor(interpreter, input_index);
	TfLiteTensorCopyFromBuffer(tensor, input, TfLiteTensorByteSize(tensor));
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "tflite_invoke"
static inline void tflite_invoke(const int8_t* restrict handle)
{
	TfLiteInterpreter* interpreter;
	memcpy(&interpreter, handle, sizeof interpreter);
	TfLiteInterpreterInvoke(interpreter);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "tflite_get_output"
static inline void tflite_get_output(const int8_t* restrict handle, void* restrict output, int output_index)
{
	TfLiteInterpreter* interpreter;
	memcpy(&interpreter, handle, sizeof interpreter);
	const TfLiteTensor* tensor = TfLiteInterpreterGetOutputTensor(interpreter, output_index);
	TfLiteTensorCopyToBuffer(tensor, output, TfLiteTensorByteSize(tensor));
}
#pragma DRARELIX_FRAGMENT_END
