/* Windows Server 2003 stand-in: preloaded with LD_PRELOAD, it makes uname() report the
   release "5.2" that Environment.OSVersion reads under Mono. Everything else is the real call. */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <string.h>
#include <sys/utsname.h>

int uname(struct utsname *buf)
{
	int (*real_uname)(struct utsname *) = (int (*)(struct utsname *))dlsym(RTLD_NEXT, "uname");
	int ret = real_uname(buf);
	if (ret == 0)
		strcpy(buf->release, "5.2");
	return ret;
}
