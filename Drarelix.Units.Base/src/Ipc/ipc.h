#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <string.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "ipc_base"
#if defined(_WIN32) || defined(__CYGWIN__)
#include <windows.h>
#else
#include <sys/socket.h>
#include <unistd.h>
#endif

/* The handle of a pipe is 8 bytes of static memory: the pipe's HANDLE on Windows, its socket
   elsewhere; 0 once closed. */
static inline intptr_t ipc_handle(const int8_t *handle)
{
	intptr_t value;
	memcpy(&value, handle, sizeof value);
	return value;
}

static inline void ipc_close(int8_t *handle)
{
	intptr_t value = ipc_handle(handle);
	if (value)
	{
#if defined(_WIN32) || defined(__CYGWIN__)
		CloseHandle((HANDLE)value);
#else
		close((int)value);
#endif
	}
	memset(handle, 0, sizeof value);
}

/* 0 while the pipe is open, -2 (error) if it never opened. */
static inline int ipc_status(const int8_t *handle)
{
	return ipc_handle(handle) ? 0 : -2;
}

/* Reads or writes count bytes; -3 (stream end) once the other side has closed the pipe. */
static inline int ipc_transfer(const int8_t *handle, char *position, int count, int writing)
{
	while (count > 0)
	{
#if defined(_WIN32) || defined(__CYGWIN__)
		DWORD done = 0;
		HANDLE pipe = (HANDLE)ipc_handle(handle);
		if (!(writing ? WriteFile(pipe, position, count, &done, NULL) : ReadFile(pipe, position, count, &done, NULL)) || done == 0)
			return -3;
#else
		int descriptor = (int)ipc_handle(handle);
		ssize_t done = writing ? send(descriptor, position, count, MSG_NOSIGNAL) : recv(descriptor, position, count, 0);
		if (done <= 0)
			return -3;
#endif
		position += done;
		count -= done;
	}
	return 0;
}

static inline int ipc_read(const int8_t *handle, void *buffer, int count)
{
	return ipc_transfer(handle, buffer, count, 0);
}

static inline int ipc_write(const int8_t *handle, const void *buffer, int count)
{
	return ipc_transfer(handle, (char *)buffer, count, 1);
}

/* One packet of a track: its time values, then its data. */
static inline int ipc_write_packet(const int8_t *handle, const void *time, int time_bytes, const void *data, int data_bytes)
{
	int result = ipc_write(handle, time, time_bytes);
	return result < 0 ? result : ipc_write(handle, data, data_bytes);
}
#pragma DRARELIX_FRAGMENT_END
