/*
 * Stand-in, not part of ASiConnect: a small C library for machines without a serial port or
 * WinUSB.
 *  - Preloaded (LD_PRELOAD) it lets the modem-line ioctls that Mono's SerialPort sends when it
 *    opens a port succeed on a pty, so a pty made by socat serves as COM port.
 *  - Mapped by ASiConnect.dll.config it stands in for winusb.dll, setupapi.dll and kernel32.dll:
 *    it lists one device while the environment variable ASI_USB_PTY names a pty, opens that pty in
 *    CreateFile and reads and writes it in WinUsb_ReadPipe and WinUsb_WritePipe.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <poll.h>
#include <stdarg.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <termios.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list ap;
    void *arg;
    int result;
    va_start(ap, request);
    arg = va_arg(ap, void *);
    va_end(ap);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    result = real_ioctl(fd, request, arg);
    if (result < 0 && (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS
                       || request == TIOCMBIC) && isatty(fd)) {
        if (request == TIOCMGET)
            *(int *)arg = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CAR;
        return 0;
    }
    return result;
}

/* WinUSB interface handle: the pty's descriptor and the IN pipe's timeout */
typedef struct { int fd; unsigned timeout_ms; } usb_handle;

#define ERROR_SEM_TIMEOUT 121

static const char *device_path(void)
{
    const char *path = getenv("ASI_USB_PTY");
    return (path && access(path, R_OK | W_OK) == 0) ? path : NULL;
}

intptr_t SetupDiGetClassDevs(const void *guid, const char *enumerator, void *hwnd, unsigned flags)
{
    return 1;
}

int SetupDiEnumDeviceInterfaces(intptr_t set, void *info, const void *guid, unsigned index,
                                void *interface_data)
{
    return index == 0 && device_path() != NULL;
}

/* the path stands from byte 4 of the detail data, after its cbSize */
int SetupDiGetDeviceInterfaceDetail(intptr_t set, void *interface_data, char *detail,
                                    unsigned size, unsigned *required, void *info)
{
    const char *path = device_path();
    unsigned need;
    if (!path)
        return 0;
    need = 4 + strlen(path) + 1;
    if (required)
        *required = need;
    if (!detail || size < need) {
        errno = 122; /* ERROR_INSUFFICIENT_BUFFER */
        return 0;
    }
    strcpy(detail + 4, path);
    return 1;
}

int SetupDiDestroyDeviceInfoList(intptr_t set)
{
    return 1;
}

intptr_t CreateFile(const char *name, unsigned access, unsigned share, void *security,
                    unsigned disposition, unsigned flags, void *template_file)
{
    struct termios tio;
    int fd = open(name, O_RDWR | O_NOCTTY);
    if (fd < 0)
        return -1;
    if (tcgetattr(fd, &tio) == 0) {
        cfmakeraw(&tio);
        tcsetattr(fd, TCSANOW, &tio);
    }
    return fd;
}

int CloseHandle(intptr_t handle)
{
    return handle > 0 && close((int)handle) == 0;
}

int WinUsb_Initialize(intptr_t device, usb_handle **interface_handle)
{
    usb_handle *h;
    if (device <= 0 || !(h = calloc(1, sizeof *h)))
        return 0;
    h->fd = (int)device;
    *interface_handle = h;
    return 1;
}

int WinUsb_Free(usb_handle *h)
{
    free(h);
    return h != NULL;
}

/* only PIPE_TRANSFER_TIMEOUT (3) is kept */
int WinUsb_SetPipePolicy(usb_handle *h, unsigned char pipe, unsigned policy, unsigned length,
                         const unsigned *value)
{
    if (h && policy == 3 && length == 4)
        h->timeout_ms = *value;
    return h != NULL;
}

int WinUsb_ReadPipe(usb_handle *h, unsigned char pipe, unsigned char *buffer, unsigned length,
                    unsigned *transferred, void *overlapped)
{
    struct pollfd p = { h->fd, POLLIN, 0 };
    ssize_t n;
    *transferred = 0;
    /* a signal (Mono's garbage collector sends some) ends poll early: counted as the timeout */
    if (poll(&p, 1, h->timeout_ms ? (int)h->timeout_ms : -1) <= 0) {
        errno = ERROR_SEM_TIMEOUT;
        return 0;
    }
    n = read(h->fd, buffer, length);
    if (n < 0)
        return 0;
    *transferred = (unsigned)n;
    return 1;
}

int WinUsb_WritePipe(usb_handle *h, unsigned char pipe, const unsigned char *buffer,
                     unsigned length, unsigned *transferred, void *overlapped)
{
    ssize_t n = write(h->fd, buffer, length);
    if (n < 0)
        return 0;
    *transferred = (unsigned)n;
    return 1;
}
