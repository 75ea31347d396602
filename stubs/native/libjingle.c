/* Stand-in for the vendor's libjingle.dll, a sign-in and relay service that is not rebuilt here.
 * Sign-in succeeds when the username and password keys are set. While signed in, remote apps are
 * played by connections to 127.0.0.1 at LIBJINGLE_REQUEST_PORT (default 15222), one request line
 * each: "tunnel <jid> vnc|rdp encrypted|plain", "wol <mac> <ip;ip;...>", "exec <program>". */
#include <netinet/in.h>
#include <errno.h>
#include <poll.h>
#include <pthread.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <arpa/inet.h>
#include <unistd.h>

/* Mono's signals interrupt the system calls of threads that have called into managed code */
#define RETRY(call) ({ ssize_t r_; do r_ = (call); while (r_ < 0 && errno == EINTR); r_; })

typedef void (*void_cb)(void);
typedef void (*int2_cb)(int, int);
typedef void (*str_cb)(const char *);
typedef void (*status_cb)(const char *, int, int);
typedef void (*strint_cb)(const char *, int);
typedef void (*int_cb)(int);
typedef void (*str2_cb)(const char *, const char *);
typedef char *(*mac_cb)(void);

static void_cb on_login_state_change, on_listener_stopped;
static int2_cb on_local_listening;
static str_cb on_log, on_execute_request;
static status_cb on_remote_status_change;
static strint_cb on_incoming_tunnel, on_tunnel_accepted;
static int_cb on_tunnel_closed;
static str2_cb on_wol_request;
static mac_cb get_router_mac, get_host_mac;

enum { SIGNED_OUT = 0, SIGNED_IN = 1 };
enum { ERROR_NONE = 0, ERROR_INVALID_CREDENTIALS = 13 };

static pthread_mutex_t lock = PTHREAD_MUTEX_INITIALIZER;
static int login_state = SIGNED_OUT, error_code = ERROR_NONE, request_fd = -1;
static char jid[512];

#define MAX_KEYS 64
static char *keys[MAX_KEYS], *values[MAX_KEYS];

#define MAX_IDS 256
static char tunnel_ip[MAX_IDS][64];
static int tunnel_port[MAX_IDS][2], armed_id;

void Init(void_cb a, void_cb b, int2_cb c, str_cb d, status_cb e, strint_cb f, strint_cb g,
          int_cb h, str2_cb i, str_cb j, mac_cb k, mac_cb l)
{
    on_login_state_change = a; on_listener_stopped = b; on_local_listening = c; on_log = d;
    on_remote_status_change = e; on_incoming_tunnel = f; on_tunnel_accepted = g;
    on_tunnel_closed = h; on_wol_request = i; on_execute_request = j;
    get_router_mac = k; get_host_mac = l;
}

void SetValueForKey(const char *value, const char *key)
{
    int free_slot = -1;
    pthread_mutex_lock(&lock);
    for (int i = 0; i < MAX_KEYS; i++) {
        if (keys[i] && strcmp(keys[i], key) == 0) { free_slot = i; break; }
        if (!keys[i] && free_slot < 0) free_slot = i;
    }
    if (free_slot >= 0) {
        if (!keys[free_slot]) keys[free_slot] = strdup(key);
        free(values[free_slot]);
        values[free_slot] = strdup(value ? value : "");
    }
    pthread_mutex_unlock(&lock);
}

static const char *value_for(const char *key)
{
    for (int i = 0; i < MAX_KEYS; i++)
        if (keys[i] && strcmp(keys[i], key) == 0) return values[i];
    return "";
}

int GetLoginState(void) { return login_state; }
int GetError(void) { return error_code; }
const char *GetJidStr(void) { return jid; }

static void logf_(const char *fmt, const char *a, const char *b)
{
    char line[8192];
    snprintf(line, sizeof line, fmt, a, b);
    if (on_log) on_log(line);
}

static void ask_mac(mac_cb cb, const char *key)
{
    char *mac = cb ? cb() : NULL;
    SetValueForKey(mac ? mac : "", key);
    logf_("libjingle: %s = %s", key, mac ? mac : "(unknown)");
    free(mac);
}

/* relays bytes between two sockets until either side closes */
static void relay(int a, int b)
{
    char buf[16384];
    struct pollfd fds[2] = { { .fd = a, .events = POLLIN }, { .fd = b, .events = POLLIN } };
    for (;;) {
        if (RETRY(poll(fds, 2, -1)) < 0) return;
        int from = fds[0].revents ? a : b, to = from == a ? b : a;
        ssize_t n = RETRY(read(from, buf, sizeof buf));
        if (n <= 0 || RETRY(write(to, buf, n)) != n) return;
    }
}

static void tunnel_request(int fd, const char *remote, const char *type, const char *mode,
                           const char *rest, size_t rest_len)
{
    int encrypted = strcmp(mode, "encrypted") == 0, st = strcmp(type, "rdp") == 0 ? 1 : 0, id, out;
    struct sockaddr_in addr = { .sin_family = AF_INET };
    on_remote_status_change(remote, encrypted, 1);
    pthread_mutex_lock(&lock);
    id = armed_id;
    pthread_mutex_unlock(&lock);
    on_incoming_tunnel(remote, id);
    addr.sin_addr.s_addr = inet_addr(tunnel_ip[id % MAX_IDS]);
    addr.sin_port = htons(tunnel_port[id % MAX_IDS][st]);
    out = socket(AF_INET, SOCK_STREAM, 0);
    if (RETRY(connect(out, (struct sockaddr *)&addr, sizeof addr)) == 0) {
        on_tunnel_accepted(remote, id);
        if (rest_len == 0 || RETRY(write(out, rest, rest_len)) == (ssize_t)rest_len) relay(fd, out);
    } else {
        logf_("libjingle: tunnel for %s to a %s service failed", remote, type);
    }
    close(out);
    on_tunnel_closed(id);
    on_remote_status_change(remote, encrypted, 0);
}

static void *serve_request(void *arg)
{
    int fd = (int)(long)arg;
    char buf[4096], a[1024] = "", b[1024] = "", c[64] = "";
    size_t len = 0;
    char *nl = NULL;
    ssize_t n;
    while (len < sizeof buf - 1 && (n = RETRY(read(fd, buf + len, sizeof buf - 1 - len))) > 0) {
        len += n;
        buf[len] = 0;
        if ((nl = strchr(buf, '\n'))) break;
    }
    if (nl) {
        *nl = 0;
        if (nl > buf && nl[-1] == '\r') nl[-1] = 0;
        if (sscanf(buf, "tunnel %1023s %1023s %63s", a, b, c) == 3)
            tunnel_request(fd, a, b, c, nl + 1, len - (nl + 1 - buf));
        else if (sscanf(buf, "wol %1023s %1023s", a, b) >= 1)
            on_wol_request(a, b);
        else if (strncmp(buf, "exec ", 5) == 0)
            on_execute_request(buf + 5);
        else
            logf_("libjingle: unknown request '%s'%s", buf, "");
    }
    close(fd);
    return NULL;
}

static void *request_loop(void *arg)
{
    int lfd = (int)(long)arg, fd;
    pthread_t t;
    while ((fd = RETRY(accept(lfd, NULL, NULL))) >= 0) {
        pthread_create(&t, NULL, serve_request, (void *)(long)fd);
        pthread_detach(t);
    }
    close(lfd);
    return NULL;
}

static void start_requests(void)
{
    const char *env = getenv("LIBJINGLE_REQUEST_PORT");
    struct sockaddr_in addr = { .sin_family = AF_INET, .sin_addr.s_addr = htonl(INADDR_LOOPBACK) };
    int one = 1, fd = socket(AF_INET, SOCK_STREAM, 0);
    pthread_t t;
    addr.sin_port = htons(env ? atoi(env) : 15222);
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof one);
    if (bind(fd, (struct sockaddr *)&addr, sizeof addr) < 0 || listen(fd, 16) < 0) {
        logf_("libjingle: request port %s%s is taken", env ? env : "15222", "");
        close(fd);
        return;
    }
    request_fd = fd;
    pthread_create(&t, NULL, request_loop, (void *)(long)fd);
    pthread_detach(t);
}

static void *login_change(void *arg)
{
    int target = (int)(long)arg;
    pthread_mutex_lock(&lock);
    if (target != 0 && *value_for("JingleKVUsername") && *value_for("JingleKVPassword")) {
        snprintf(jid, sizeof jid, "%s/%s", value_for("JingleKVUsername"), value_for("JingleKVResourceID"));
        pthread_mutex_unlock(&lock);
        ask_mac(get_host_mac, "JingleKVWOLHostMac");
        ask_mac(get_router_mac, "JingleKVWOLRouterMac");
        if (request_fd < 0) start_requests();
        pthread_mutex_lock(&lock);
        login_state = SIGNED_IN;
        error_code = ERROR_NONE;
    } else {
        if (request_fd >= 0) shutdown(request_fd, SHUT_RDWR);
        request_fd = -1;
        jid[0] = 0;
        login_state = SIGNED_OUT;
        error_code = target != 0 ? ERROR_INVALID_CREDENTIALS : ERROR_NONE;
    }
    pthread_mutex_unlock(&lock);
    if (on_login_state_change) on_login_state_change();
    return NULL;
}

void SetLoginTarget(int target)
{
    pthread_t t;
    pthread_create(&t, NULL, login_change, (void *)(long)target);
    pthread_detach(t);
}

void ListenForJingleTunnelAndConnectLocallyToIpWithDelegateID(const char *ip, int id)
{
    pthread_mutex_lock(&lock);
    snprintf(tunnel_ip[id % MAX_IDS], sizeof tunnel_ip[0], "%s", ip);
    armed_id = id;
    pthread_mutex_unlock(&lock);
}

void SetPortForServiceTypeWithDelegateID(int port, int type, int id)
{
    pthread_mutex_lock(&lock);
    tunnel_port[id % MAX_IDS][type ? 1 : 0] = port;
    pthread_mutex_unlock(&lock);
}

void SendAppList(const char *remote, const char *list) { logf_("libjingle: app list for %s: %s", remote, list); }
void SendActiveAppList(const char *remote, const char *list) { logf_("libjingle: active app list for %s: %s", remote, list); }

void SendCurrentActiveApp(const char *remote, const char *process, const char *title)
{
    char app[4096];
    snprintf(app, sizeof app, "%s (%s)", process, title);
    logf_("libjingle: current app for %s: %s", remote, app);
}
