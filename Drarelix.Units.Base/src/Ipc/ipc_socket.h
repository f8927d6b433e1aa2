#pragma DRARELIX_INCLUDES_BEGIN
#include <stdint.h>
#include <stdbool.h>
#include <string.h>
#pragma DRARELIX_INCLUDES_END

#pragma DRARELIX_FRAGMENT_BEGIN "ipc_open_network"
#include <netinet/in.h>
#include <sys/socket.h>
#include <unistd.h>

/* Listens on the port, on every address of this machine (the studio connects to it as the remote
   host, whatever address names it here), and waits until the studio connects. */
static inline int ipc_open_network(int8_t *handle, int port, const char *address, bool writable)
{
	struct sockaddr_in server_address = { .sin_family = AF_INET, .sin_port = htons(port), .sin_addr.s_addr = htonl(INADDR_ANY) };
	int reuse = 1;
	int server = socket(AF_INET, SOCK_STREAM, 0);
	if (server < 0 || setsockopt(server, SOL_SOCKET, SO_REUSEADDR, &reuse, sizeof reuse) != 0
		|| bind(server, (struct sockaddr *)&server_address, sizeof server_address) != 0 || listen(server, 1) != 0)
		return -2;
	intptr_t value = accept(server, NULL, NULL);
	close(server);
	if (value < 0)
		return -2;
	memcpy(handle, &value, sizeof value);
	return 0;
}
#pragma DRARELIX_FRAGMENT_END
