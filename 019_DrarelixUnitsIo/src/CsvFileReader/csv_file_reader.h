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

#pragma DRARELIX_FRAGMENT_BEGIN "csv_file_reader_read"
static inline int csv_file_reader_read(int8_t* restrict handle, float* restrict output, int count, int time_columns)
{
	FILE* file = *(FILE**)handle;
	double value;
	for (int i = 0; i < time_columns + count; ++i)
	{
		// A value, then the comma or the end of the line. At the end of the file there is no
		// more data (-1), and the status ends the stream.
		if (fscanf(file, " %lf ,", &value) != 1)
			return feof(file) ? -1 : -2;
		if (i >= time_columns)
			output[i - time_columns] = (float)value;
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
