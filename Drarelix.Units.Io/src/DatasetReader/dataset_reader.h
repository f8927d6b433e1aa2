#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "dataset_reader_init"
static inline void dataset_reader_init(int8_t* restrict handle, const char* files)
{
	*(FILE**)handle = NULL;
	*(const char**)(handle + sizeof(FILE*)) = files;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dataset_reader_read"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "../CsvFileReader/csv_file_reader.h:csv_file_reader_init"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "../CsvFileReader/csv_file_reader.h:csv_file_reader_read"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "../CsvFileReader/csv_file_reader.h:csv_file_reader_close"
static inline int dataset_reader_read(int8_t* restrict handle, float* restrict output, int count, int time_columns, int8_t* restrict frames, float* restrict time, double rate)
{
	// Reads a row of the open data file; at its end, opens the next file of the list.
	char path[4096];
	while (*(FILE**)handle == NULL || csv_file_reader_read(handle, output, count, time_columns, frames, time, rate) != 0)
	{
		csv_file_reader_close(handle);
		const char* files = *(const char**)(handle + sizeof(FILE*));
		const char* end = strchr(files, ';');
		if (end == NULL || end - files >= (long)sizeof path)
		{
			// With no file left there is no more data (-1), and the status ends the stream.
			*(FILE**)handle = NULL;
			return end == NULL ? -1 : -2;
		}
		memcpy(path, files, end - files);
		path[end - files] = '\0';
		*(const char**)(handle + sizeof(FILE*)) = end + 1;
		csv_file_reader_init(handle, path);
		if (*(FILE**)handle == NULL)
			return -2;
	}
	return 0;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "dataset_reader_status"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "../CsvFileReader/csv_file_reader.h:csv_file_reader_status"
static inline int dataset_reader_status(int8_t* restrict handle)
{
	// Stream end once no file is left in the list and the open one is read to its end.
	const char* files = *(const char**)(handle + sizeof(FILE*));
	return *files != '\0' || (*(FILE**)handle != NULL && csv_file_reader_status(handle) == 0) ? 0 : -3;
}
#pragma DRARELIX_FRAGMENT_END
