#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <stdio.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "csv_file_reader_init"
static inline void csv_file_reader_init(int8_t* restrict handle, const char* file_path)
{
	FILE* file = fopen(file_path, "r");
	// The first line is the header of the columns.
	int c = 0;
	while (file != NULL && c != '\n' && c != EOF)
		c = fgetc(file);
	*(FILE**)handle = file;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "csv_file_reader_status"
static inline int csv_file_reader_status(int8_t* restrict handle)
{
	FILE* file = *(FILE**)handle;
	if (file == NULL)
		return -2;
	int c = fgetc(file);
	if (c == EOF)
		return -3;
	ungetc(c, file);
	return 0;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "frame_time"
// The (begin, end) in seconds of the next frame of a stream of rate frames a second, from the
// count of the frames before it, kept in frames (8 bytes of static memory).
static inline void frame_time(int8_t* restrict frames, float* restrict time, double rate)
{
	int64_t frame = (*(int64_t*)frames)++;
	time[0] = (float)(frame / rate);
	time[1] = (float)((frame + 1) / rate);
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "ipc_read_frame"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "[Drarelix.Units.Base.Ipc]/ipc.h:ipc_base"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "frame_time"
// Reads a frame of count bytes from the pipe of an interop source, and gives its time.
static inline int ipc_read_frame(const int8_t* handle, void* output, int count, int8_t* restrict frames, float* restrict time, double rate)
{
	int result = ipc_read(handle, output, count);
	if (result == 0)
		frame_time(frames, time, rate);
	return result;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "csv_file_reader_read"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "frame_time"
static inline int csv_file_reader_read(int8_t* restrict handle, float* restrict output, int count, int time_columns, int8_t* restrict frames, float* restrict time, double rate)
{
	FILE* file = *(FILE**)handle;
	double value;
	// The time and length columns of the row; without a length a row lasts one frame.
	double row_time[2] = { 0, 1 / rate };
	for (int i = 0; i < time_columns + count; ++i)
	{
		// A value, then the comma or the end of the line. At the end of the file there is no
		// more data (-1), and the status ends the stream.
		if (fscanf(file, " %lf ,", &value) != 1)
			return feof(file) ? -1 : -2;
		if (i >= time_columns)
			output[i - time_columns] = (float)value;
		else if (i < 2)
			row_time[i] = value;
	}
	// The row's own time where it has one, else the frame's from its index.
	if (time_columns == 0)
		frame_time(frames, time, rate);
	else
	{
		time[0] = (float)row_time[0];
		time[1] = (float)(row_time[0] + row_time[1]);
	}
	return 0;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "csv_file_reader_close"
static inline void csv_file_reader_close(int8_t* restrict handle)
{
	FILE* file = *(FILE**)handle;
	if (file != NULL)
		fclose(file);
}
#pragma DRARELIX_FRAGMENT_END
