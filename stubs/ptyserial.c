/*
 * Stand-in shim, not part of TcuRead: lets Mono's SerialPort open a pseudo serial line (pty).
 * Mono's native set_signal lets only EINVAL from the TIOCMGET ioctl pass; Linux answers ENOTTY
 * for a pty. Loaded with LD_PRELOAD, this makes TIOCMGET and TIOCMSET that fail with ENOTTY
 * succeed, TIOCMGET reporting no line set.
 * Build: gcc -shared -fPIC -o stubs/ptyserial.so stubs/ptyserial.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;
    int result;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, arg);
    if (result == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET)) {
        if (request == TIOCMGET)
            *(int *)arg = 0;
        return 0;
    }
    return result;
}
