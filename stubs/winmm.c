/* Stand-in for the Windows multimedia timer (winmm.dll): the four calls CommonUtilities imports.
   Built by the build into libwinmm.so beside every program and the tests. */
#include <stdint.h>
#include <time.h>

typedef struct { uint32_t wPeriodMin; uint32_t wPeriodMax; } TIMECAPS;

/* Milliseconds on CLOCK_MONOTONIC, the clock Mono's Environment.TickCount reads. */
uint32_t timeGetTime(void)
{
    struct timespec ts;
    clock_gettime(CLOCK_MONOTONIC, &ts);
    return (uint32_t)((uint64_t)ts.tv_sec * 1000u + (uint64_t)ts.tv_nsec / 1000000u);
}

uint32_t timeGetDevCaps(TIMECAPS *caps, uint32_t size)
{
    (void)size;
    caps->wPeriodMin = 1;
    caps->wPeriodMax = 1000000;
    return 0;
}

uint32_t timeBeginPeriod(uint32_t period) { (void)period; return 0; }

uint32_t timeEndPeriod(uint32_t period) { (void)period; return 0; }
