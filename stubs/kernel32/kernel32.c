/* Stand-in for the Windows API (kernel32.dll) under Mono: only the functions the plug-in calls.
 * TELVATIX.dll.config maps kernel32.dll here. A handle points at a struct whose first field tells
 * what it is. */
#include <pthread.h>
#include <stdlib.h>
#include <time.h>
#include <unistd.h>

#define INFINITE 0xFFFFFFFFu
#define WAIT_OBJECT_0 0u
#define WAIT_TIMEOUT 0x102u

enum kind { KIND_MUTEX = 1 };

struct mutex_handle {
    int kind;
    pthread_mutex_t mutex;
};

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

int CancelIo(void *handle)
{
    (void)handle;
    return 1;
}

int CloseHandle(void *handle)
{
    struct mutex_handle *h = handle;
    if (handle == NULL || handle == (void *)-1)
        return 0;
    if (h->kind == KIND_MUTEX)
        pthread_mutex_destroy(&h->mutex);
    free(h);
    return 1;
}
