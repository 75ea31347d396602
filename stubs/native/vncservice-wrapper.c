/* Stand-in for vncservice-wrapper.dll, the TightVNC server (a renderer, not rebuilt here).
 * ServiceStart listens on the port, greets each client with the RFB version line and echoes
 * what it sends. */
#include <errno.h>
#include <netinet/in.h>
#include <pthread.h>
#include <stdbool.h>
#include <string.h>
#include <sys/socket.h>
#include <unistd.h>

#define RETRY(call) ({ ssize_t r_; do r_ = (call); while (r_ < 0 && errno == EINTR); r_; })

static int listen_fd = -1;
static int server_port = 5900;
static char password[64];
static int clients[64];
static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;

static void *serve_client(void *arg)
{
    int fd = (int)(long)arg, slot = -1;
    char buf[4096];
    ssize_t n;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 64; i++)
        if (clients[i] == 0) { clients[i] = fd; slot = i; break; }
    pthread_mutex_unlock(&lock);
    if (RETRY(write(fd, "RFB 003.008\n", 12)) == 12)
        while ((n = RETRY(read(fd, buf, sizeof buf))) > 0)
            if (RETRY(write(fd, buf, n)) != n) break;
    pthread_mutex_lock(&lock);
    if (slot >= 0) clients[slot] = 0;
    pthread_mutex_unlock(&lock);
    close(fd);
    return NULL;
}

static void *accept_loop(void *arg)
{
    int lfd = (int)(long)arg, fd;
    pthread_t t;
    while ((fd = RETRY(accept(lfd, NULL, NULL))) >= 0) {
        pthread_create(&t, NULL, serve_client, (void *)(long)fd);
        pthread_detach(t);
    }
    close(lfd);
    return NULL;
}

bool ServiceStart(int port)
{
    struct sockaddr_in addr = { .sin_family = AF_INET, .sin_addr.s_addr = htonl(INADDR_ANY) };
    int one = 1, fd;
    pthread_t t;
    if (listen_fd >= 0) return false;
    fd = socket(AF_INET, SOCK_STREAM, 0);
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    addr.sin_port = htons(port);
    if (bind(fd, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(fd, 16) < 0) {
        close(fd);
        return false;
    }
    listen_fd = fd;
    server_port = port;
    pthread_create(&t, NULL, accept_loop, (void *)(long)fd);
    pthread_detach(t);
    return true;
}

bool ServiceIsStarted(void) { return listen_fd >= 0; }

void ServiceStop(void)
{
    if (listen_fd < 0) return;
    shutdown(listen_fd, SHUT_RDWR);
    listen_fd = -1;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < 64; i++)
        if (clients[i]) shutdown(clients[i], SHUT_RDWR);
    pthread_mutex_unlock(&lock);
}

void ServiceSetPassword(const char *pw) { strncpy(password, pw ? pw : "", sizeof password - 1); }
int ServiceGetPort(void) { return server_port; }
void ServiceSetPort(int port) { server_port = port; }
