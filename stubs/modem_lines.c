/*
 * Stand-in for the modem control lines of a real serial port, for tests and tries on a
 * virtual serial port (socat pty pair). Preloaded with LD_PRELOAD into the program's
 * process. A pty has no DTR/RTS lines, so Mono's SerialPort.Open fails there with
 * "Inappropriate ioctl for device". This library lets TIOCMGET (reading 0), TIOCMSET,
 * TIOCMBIS and TIOCMBIC succeed, and only when the real ioctl fails with ENOTTY or EINVAL.
 * Every other call goes to the real ioctl unchanged.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <stddef.h>
#include <sys/ioctl.h>

typedef int (*ioctl_function)(int, unsigned long, void *);

int ioctl(int fd, unsigned long request, ...)
{
    static ioctl_function real_ioctl = NULL;
    va_list args;
    void *argument;
    int result;

    va_start(args, request);
    argument = va_arg(args, void *);
    va_end(args);

    if (real_ioctl == NULL)
        real_ioctl = (ioctl_function)dlsym(RTLD_NEXT, "ioctl");

    result = real_ioctl(fd, request, argument);
    if ((result == -1) && ((errno == ENOTTY) || (errno == EINVAL)) &&
        ((request == TIOCMGET) || (request == TIOCMSET) || (request == TIOCMBIS) || (request == TIOCMBIC)))
    {
        if ((request == TIOCMGET) && (argument != NULL))
            *(int *)argument = 0;
        return 0;
    }
    return result;
}
