#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <stdbool.h>
#include <string.h>
#include <stdio.h>
#include <stdlib.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "ipc_open_pipe"
#if defined(_WIN32) || defined(__CYGWIN__)
#include <windows.h>
#else
#include <sys/socket.h>
#include <sys/un.h>
#include <unistd.h>
#endif

/* Makes the pipe \\.\pipe\<name> and waits until the studio connects to it. Off Windows, .NET's
   pipe client connects to the Unix socket <temp folder>/CoreFxPipe_<name>, which is made here. */
static inline int ipc_open_pipe(int8_t *handle, const char *path, bool writable)
{
#if defined(_WIN32) || defined(__CYGWIN__)
	HANDLE pipe = CreateNamedPipeA(path, writable ? PIPE_ACCESS_OUTBOUND : PIPE_ACCESS_INBOUND, PIPE_TYPE_BYTE | PIPE_WAIT, 1, 65536, 65536, 0, NULL);
	if (pipe == INVALID_HANDLE_VALUE)
		return -2;
	if (!ConnectNamedPipe(pipe, NULL) && GetLastError() != ERROR_PIPE_CONNECTED)
	{
		CloseHandle(pipe);
		return -2;
	}
	intptr_t value = (intptr_t)pipe;
#else
	const char *name = strrchr(path, '\\');
	const char *temp = getenv("TMPDIR");
	struct sockaddr_un address = { .sun_family = AF_UNIX };
	snprintf(address.sun_path, sizeof address.sun_path, "%s/CoreFxPipe_%s", temp && *temp ? temp : "/tmp", name ? name + 1 : path);
	unlink(address.sun_path);
	int server = socket(AF_UNIX, SOCK_STREAM, 0);
	if (server < 0 || bind(server, (struct sockaddr *)&address, sizeof address) != 0 || listen(server, 1) != 0)
		return -2;
	intptr_t value = accept(server, NULL, NULL);
	close(server);
	unlink(address.sun_path);
	if (value < 0)
		return -2;
#endif
	memcpy(handle, &value, sizeof value);
	return 0;
}
#pragma DRARELIX_FRAGMENT_END
