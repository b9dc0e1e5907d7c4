/* Stand-in for the device behind the native API: the X-ray spectrometer and the microscope's
   imaging, simulated in memory. Every function returns a ReturnCodes value (0 = Success). */
#include <stdio.h>
#include <string.h>

enum { SUCCESS = 0, NOT_CONNECTED = -22, NO_SERVER = -29, IN_EXECUTION = -1 };

#define CLIENTS 64
#define CHECK(client) if (client < 1 || client > CLIENTS || !open_clients[client]) return NOT_CONNECTED;

static const char servers[] = "localhost";
static int open_clients[CLIENTS + 1];

int QueryServers(char *text, int size)
{
    snprintf(text, size, "%s", servers);
    return SUCCESS;
}

int OpenClient(const char *server, const char *user, const char *password, int start_new, int show_gui, int *client)
{
    if (strcmp(server, servers))
        return NO_SERVER;
    for (int id = 1; id <= CLIENTS; id++)
        if (!open_clients[id]) {
            open_clients[id] = 1;
            *client = id;
            return SUCCESS;
        }
    return IN_EXECUTION;
}

int CloseClient(int client)
{
    CHECK(client)
    open_clients[client] = 0;
    return SUCCESS;
}

int TestConnection(int client)
{
    CHECK(client)
    return SUCCESS;
}

int GetDetectorType(int client, char *text, int size)
{
    CHECK(client)
    snprintf(text, size, "SDD");
    return SUCCESS;
}
