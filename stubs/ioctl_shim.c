/*
 * Part of the device stand-ins: lets Mono's SerialPort open a pseudo-terminal.
 *
 * SerialPort.Open sets and reads the modem lines (DTR, RTS) through TIOCMGET, TIOCMSET,
 * TIOCMBIS and TIOCMBIC, which a pty refuses with ENOTTY. Loaded with LD_PRELOAD, this
 * ioctl lets those four requests succeed on such a file, with no modem line up; every
 * other request, and every real serial port, goes to the C library as before.
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <stdarg.h>
#include <sys/ioctl.h>

int ioctl(int fd, unsigned long request, ...)
{
	static int (*real_ioctl)(int, unsigned long, ...);
	va_list ap;
	void *arg;
	int ret;

	va_start(ap, request);
	arg = va_arg(ap, void *);
	va_end(ap);
	if (!real_ioctl)
		real_ioctl = (int (*)(int, unsigned long, ...))dlsym(RTLD_NEXT, "ioctl");
	ret = real_ioctl(fd, request, arg);
	if (ret == -1 && errno == ENOTTY && (request == TIOCMGET || request == TIOCMSET
			|| request == TIOCMBIS || request == TIOCMBIC)) {
		if (request == TIOCMGET)
			*(int *)arg = 0;
		return 0;
	}
	return ret;
}
