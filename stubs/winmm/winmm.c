/* Stand-in for winmm.dll's timer: milliseconds from a monotonic clock. The timer period needs no
 * setting here, so timeBeginPeriod and timeEndPeriod do nothing. */
#include <time.h>

unsigned int timeGetTime(void)
{
    struct timespec t;
    clock_gettime(CLOCK_MONOTONIC, &t);
    return (unsigned int)(t.tv_sec * 1000L + t.tv_nsec / 1000000L);
}

unsigned int timeBeginPeriod(unsigned int period)
{
    return 0;
}

unsigned int timeEndPeriod(unsigned int period)
{
    return 0;
}
