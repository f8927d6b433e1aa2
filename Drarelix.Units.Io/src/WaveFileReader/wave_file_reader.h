#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <stdio.h>
#include <string.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "wave_file_reader_init"
static inline void wave_file_reader_init(int8_t* restrict handle, const char* file_path)
{
	FILE* file = fopen(file_path, "rb");
	// Skips the RIFF header and the chunks up to the "data" chunk, keeping the format tag of the
	// "fmt " chunk (1: 16-bit PCM, 3: 32-bit float).
	char id[4];
	uint8_t size[4];
	uint16_t format = 1;
	if (file != NULL && fseek(file, 12, SEEK_SET) == 0)
	{
		while (fread(id, 1, 4, file) == 4 && fread(size, 1, 4, file) == 4 && memcmp(id, "data", 4) != 0)
		{
			long skip = (long)(size[0] | size[1] << 8 | size[2] << 16 | (uint32_t)size[3] << 24);
			if (memcmp(id, "fmt ", 4) == 0 && fread(&format, 2, 1, file) == 1)
				skip -= 2;
			fseek(file, skip, SEEK_CUR);
		}
	}
	*(FILE**)handle = file;
	*(uint16_t*)(handle + sizeof(FILE*)) = format;
}
#pragma DRARELIX_FRAGMENT_END

#pragma DRARELIX_FRAGMENT_BEGIN "wave_file_reader_read"
#pragma DRARELIX_FRAGMENT_DEPENDENCY "../CsvFileReader/csv_file_reader.h:frame_time"
static inline int wave_file_reader_read(int8_t* restrict handle, float* restrict output, int count, int8_t* restrict frames, float* restrict time, double rate)
{
	FILE* file = *(FILE**)handle;
	int is_float = *(uint16_t*)(handle + sizeof(FILE*)) == 3;
	uint8_t sample[4];
	if (file == NULL)
		return -2;
	for (int i = 0; i < count; ++i)
	{
		// At the end of the file there is no more data (-1), and the status ends the stream.
		if (fread(sample, is_float ? 4 : 2, 1, file) != 1)
			return feof(file) ? -1 : -2;
		if (is_float)
			memcpy(&output[i], sample, 4);
		else
			output[i] = (int16_t)(sample[0] | sample[1] << 8) / 32768.0f;
	}
	frame_time(frames, time, rate);
	return 0;
}
#pragma DRARELIX_FRAGMENT_END
