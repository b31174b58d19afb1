/*
 * Stand-in for _controlfp of the Windows C runtime (msvcrt.dll), built into libmsvcrt.so.
 * BelraVel.dll.config maps msvcrt.dll to this library under Mono.
 * The control word uses the Windows bit layout: exception masks in 0x8001F, rounding in 0x300.
 */
#define _GNU_SOURCE
#include <fenv.h>

#define EM_INEXACT   0x00001u
#define EM_UNDERFLOW 0x00002u
#define EM_OVERFLOW  0x00004u
#define EM_ZERODIV   0x00008u
#define EM_INVALID   0x00010u
#define EM_DENORMAL  0x80000u
#define MCW_RC       0x00300u

static const struct { unsigned int win; int fe; } exceptions[] = {
    { EM_INEXACT, FE_INEXACT }, { EM_UNDERFLOW, FE_UNDERFLOW }, { EM_OVERFLOW, FE_OVERFLOW },
    { EM_ZERODIV, FE_DIVBYZERO }, { EM_INVALID, FE_INVALID },
};

static const int roundings[] = { FE_TONEAREST, FE_DOWNWARD, FE_UPWARD, FE_TOWARDZERO };

static unsigned int current_word(void)
{
    unsigned int word = EM_DENORMAL;
    int enabled = fegetexcept();
    for (unsigned int i = 0; i < sizeof exceptions / sizeof exceptions[0]; i++)
        if (!(enabled & exceptions[i].fe))
            word |= exceptions[i].win;
    int mode = fegetround();
    for (unsigned int i = 0; i < 4; i++)
        if (roundings[i] == mode)
            word |= i << 8;
    return word;
}

unsigned int _controlfp(unsigned int new_word, unsigned int mask)
{
    unsigned int word = (current_word() & ~mask) | (new_word & mask);
    for (unsigned int i = 0; i < sizeof exceptions / sizeof exceptions[0]; i++) {
        if (word & exceptions[i].win)
            fedisableexcept(exceptions[i].fe);
        else
            feenableexcept(exceptions[i].fe);
    }
    fesetround(roundings[(word & MCW_RC) >> 8]);
    return current_word();
}
