/* Part of the device stand-in: Mono's SerialPort sets the modem lines (DTR/RTS) with ioctls that a
 * pseudo-terminal refuses (ENOTTY). Loaded with LD_PRELOAD, this lets TIOCMGET (reading 0), TIOCMSET,
 * TIOCMBIS and TIOCMBIC succeed on a terminal and hands every other call on unchanged.
 * Build: gcc -shared -fPIC -o libptyshim.so ptyshim.c -ldl */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>
#include <unistd.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, void *);
	va_list ap;
	void *arg;
	int r;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, void *))dlsym(RTLD_NEXT, "ioctl");
	r = real_ioctl(fd, request, arg);
	if (r == -1 && (errno == ENOTTY || errno == EINVAL) && isatty(fd) &&
	    (request == TIOCMGET || request == TIOCMSET || request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET && arg)
			*(int *)arg = 0;
		return 0;
	}
	return r;
}
