/*
 * Stand-in for a serial port's modem lines, preloaded into the test host (LD_PRELOAD) so that
 * SerialInterface can open a pseudo-terminal as if it were the pad's serial port.
 *
 * A pseudo-terminal refuses the modem-line ioctls that SerialPort makes for DtrEnable, RtsEnable
 * and DsrHolding. This answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC as a port with DSR and
 * CTS up would, keeping the DTR and RTS that the host sets, and passes every other call on to the
 * real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>

/* Lines driven by the pad, always up. */
#define PAD_LINES (TIOCM_DSR | TIOCM_CTS)

static int lines = PAD_LINES;

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    void *arg;

    va_start(args, request);
    arg = va_arg(args, void *);
    va_end(args);

    switch (request) {
    case TIOCMGET:
        *(int *)arg = lines;
        return 0;
    case TIOCMSET:
        lines = *(int *)arg | PAD_LINES;
        return 0;
    case TIOCMBIS:
        lines |= *(int *)arg;
        return 0;
    case TIOCMBIC:
        lines = (lines & ~*(int *)arg) | PAD_LINES;
        return 0;
    }
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    return real_ioctl(fd, request, arg);
}
