/*
 * Stand-in for Windows' kernel32.dll on Linux under Mono, where no native Windows windows exist.
 * It exports the one entry point that Quarelix.Core declares with [DllImport("kernel32.dll")]:
 * GetCurrentThreadId, which returns the calling thread's real id. Mono maps kernel32.dll to its
 * own functions, so Quarelix.Core.dll.config maps it to libkernel32.so for this library.
 * Built by src/Quarelix.Core.csproj with gcc into libkernel32.so on a non-Windows build.
 */
#define _GNU_SOURCE
#include <unistd.h>
#include <sys/syscall.h>

int GetCurrentThreadId(void)
{
	return (int)syscall(SYS_gettid);
}
