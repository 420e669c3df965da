/* Stand-in for the Windows API (kernel32.dll) under Mono: only the functions the plug-in calls.
 * TELVATIX.dll.config maps kernel32.dll here. A handle points at a struct whose first field tells
 * what it is. The USB HID device is a Unix socket: CreateFileA connects to the socket the device
 * path names, and the handles opened on one path share one connection. */
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <sys/un.h>
#include <time.h>
#include <unistd.h>

#define INFINITE 0xFFFFFFFFu
#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u

enum kind { KIND_MUTEX = 1, KIND_DEVICE = 2 };

struct mutex_handle {
    int kind;
    pthread_mutex_t mutex;
};

/* One connection per device path, closed when its last handle is. */
struct device_conn {
    char path[sizeof(((struct sockaddr_un *)0)->sun_path)];
    int fd;
    int refs;
    struct device_conn *next;
};

struct device_handle {
    int kind;
    struct device_conn *conn;
};

static pthread_mutex_t devices_lock = PTHREAD_MUTEX_INITIALIZER;
static struct device_conn *devices;

void Sleep(unsigned int ms) { usleep(ms * 1000u); }

unsigned int GetTickCount(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (unsigned int)(ts.tv_sec * 1000u + ts.tv_nsec / 1000000u);
}

/* A recursive mutex: the owning thread may wait on it again, and releases it as often. */
void *CreateMutexA(void *attributes, int initialOwner, const char *name)
{
    struct mutex_handle *h = malloc(sizeof *h);
    pthread_mutexattr_t attr;
    (void)attributes;
    (void)name;
    if (h == NULL)
        return NULL;
    h->kind = KIND_MUTEX;
    pthread_mutexattr_init(&attr);
    pthread_mutexattr_settype(&attr, PTHREAD_MUTEX_RECURSIVE);
    pthread_mutex_init(&h->mutex, &attr);
    pthread_mutexattr_destroy(&attr);
    if (initialOwner)
        pthread_mutex_lock(&h->mutex);
    return h;
}

unsigned int WaitForSingleObject(void *handle, unsigned int ms)
{
    struct mutex_handle *h = handle;
    if (ms == INFINITE)
        return pthread_mutex_lock(&h->mutex) == 0 ? WAIT_OBJECT_0 : WAIT_TIMEOUT;
    for (;;) {
        if (pthread_mutex_trylock(&h->mutex) == 0)
            return WAIT_OBJECT_0;
        if (ms == 0)
            return WAIT_TIMEOUT;
        usleep(1000);
        ms--;
    }
}

int ReleaseMutex(void *handle)
{
    return pthread_mutex_unlock(&((struct mutex_handle *)handle)->mutex) == 0;
}

/* Opens the device path (a Unix socket) for reading and writing; INVALID_HANDLE_VALUE when no
 * device listens there. */
void *CreateFileA(const char *name, unsigned int access, unsigned int share, void *security,
                  unsigned int disposition, unsigned int flags, void *templateFile)
{
    struct device_conn *c;
    struct device_handle *h;
    struct sockaddr_un addr;
    (void)access;
    (void)share;
    (void)security;
    (void)disposition;
    (void)flags;
    (void)templateFile;
    if (name == NULL || strlen(name) >= sizeof addr.sun_path)
        return (void *)-1;
    pthread_mutex_lock(&devices_lock);
    for (c = devices; c != NULL; c = c->next)
        if (strcmp(c->path, name) == 0)
            break;
    if (c == NULL) {
        int fd = socket(AF_UNIX, SOCK_STREAM, 0);
        memset(&addr, 0, sizeof addr);
        addr.sun_family = AF_UNIX;
        strcpy(addr.sun_path, name);
        if (fd < 0 || connect(fd, (struct sockaddr *)&addr, sizeof addr) != 0) {
            if (fd >= 0)
                close(fd);
            pthread_mutex_unlock(&devices_lock);
            return (void *)-1;
        }
        c = calloc(1, sizeof *c);
        strcpy(c->path, name);
        c->fd = fd;
        c->next = devices;
        devices = c;
    }
    c->refs++;
    h = malloc(sizeof *h);
    h->kind = KIND_DEVICE;
    h->conn = c;
    pthread_mutex_unlock(&devices_lock);
    return h;
}

/* Reads a whole report of the given size; fails on a closed, cancelled or interrupted
 * connection. */
int ReadFile(void *handle, void *buffer, unsigned int size, unsigned int *done, void *overlapped)
{
    unsigned int got = 0;
    (void)overlapped;
    while (got < size) {
        ssize_t n = recv(((struct device_handle *)handle)->conn->fd, (char *)buffer + got, size - got, 0);
        if (n <= 0)
            break;
        got += (unsigned int)n;
    }
    if (done != NULL)
        *done = got;
    return got == size;
}

int WriteFile(void *handle, const void *buffer, unsigned int size, unsigned int *done, void *overlapped)
{
    unsigned int sent = 0;
    (void)overlapped;
    while (sent < size) {
        ssize_t n = send(((struct device_handle *)handle)->conn->fd, (const char *)buffer + sent, size - sent, MSG_NOSIGNAL);
        if (n <= 0)
            break;
        sent += (unsigned int)n;
    }
    if (done != NULL)
        *done = sent;
    return sent == size;
}

/* Ends the transfers pending on the device: a blocked ReadFile or WriteFile returns failure. */
int CancelIo(void *handle)
{
    struct device_handle *h = handle;
    if (handle == NULL || handle == (void *)-1 || h->kind != KIND_DEVICE)
        return 0;
    shutdown(h->conn->fd, SHUT_RDWR);
    return 1;
}

int CloseHandle(void *handle)
{
    struct mutex_handle *h = handle;
    if (handle == NULL || handle == (void *)-1)
        return 0;
    if (h->kind == KIND_MUTEX)
        pthread_mutex_destroy(&h->mutex);
    if (h->kind == KIND_DEVICE) {
        struct device_conn *c = ((struct device_handle *)handle)->conn;
        struct device_conn **p;
        pthread_mutex_lock(&devices_lock);
        if (--c->refs == 0) {
            for (p = &devices; *p != c; p = &(*p)->next)
                ;
            *p = c->next;
            shutdown(c->fd, SHUT_RDWR);
            close(c->fd);
            free(c);
        }
        pthread_mutex_unlock(&devices_lock);
    }
    free(h);
    return 1;
}
