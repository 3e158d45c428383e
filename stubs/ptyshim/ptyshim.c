/*
 * Stand-in for the modem lines of a real serial device, preloaded (LD_PRELOAD) only for runs and
 * tests against a virtual serial port: Mono's SerialPort.Open sets DTR, which the kernel refuses
 * on a pty. For a pty this answers TIOCMGET, TIOCMSET, TIOCMBIS and TIOCMBIC as done (all lines
 * up); every other call goes to the real ioctl.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <sys/stat.h>
#include <sys/sysmacros.h>

int ioctl(int fd, unsigned long request, ...)
{
    static int (*real_ioctl)(int, unsigned long, ...);
    va_list args;
    va_start(args, request);
    void *argument = va_arg(args, void *);
    va_end(args);
    if (!real_ioctl)
        real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
    if (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)
    {
        struct stat st;
        if (fstat(fd, &st) == 0 && S_ISCHR(st.st_mode) && major(st.st_rdev) >= 136 && major(st.st_rdev) <= 143)
        {
            if (request == TIOCMGET && argument)
                *(int *)argument = TIOCM_DTR | TIOCM_RTS | TIOCM_CTS | TIOCM_DSR | TIOCM_CD;
            return 0;
        }
    }
    return real_ioctl(fd, request, argument);
}
