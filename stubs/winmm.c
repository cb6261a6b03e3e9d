/* Stand-in for Windows' winmm.dll: the audio device list that NAudio 1.10.0 reads through
   waveInGetNumDevs/waveInGetDevCaps and waveOutGetNumDevs/waveOutGetDevCaps. Built into
   libwinmm.so. The devices are the names in WINMM_IN and WINMM_OUT, separated by ';', device 0
   first; unset or empty means no device. Only the product name of the capabilities is filled. */
#include <stdlib.h>
#include <string.h>

#define MMSYSERR_BADDEVICEID 2
#define PRODUCT_NAME_OFFSET 8
#define PRODUCT_NAME_LENGTH 32

static unsigned device_count(const char *variable)
{
    const char *names = getenv(variable);
    unsigned count = 1;

    if (names == NULL || *names == '\0')
        return 0;
    for (; *names != '\0'; names++)
        count += *names == ';';
    return count;
}

static unsigned device_caps(const char *variable, size_t device, char *caps, unsigned size)
{
    const char *name = getenv(variable);
    size_t length;

    if (device >= device_count(variable) || size < PRODUCT_NAME_OFFSET + PRODUCT_NAME_LENGTH)
        return MMSYSERR_BADDEVICEID;
    while (device-- > 0)
        name = strchr(name, ';') + 1;
    length = strcspn(name, ";");
    if (length > PRODUCT_NAME_LENGTH - 1)
        length = PRODUCT_NAME_LENGTH - 1;
    memset(caps, 0, size);
    memcpy(caps + PRODUCT_NAME_OFFSET, name, length);
    return 0;
}

unsigned waveInGetNumDevs(void) { return device_count("WINMM_IN"); }
unsigned waveOutGetNumDevs(void) { return device_count("WINMM_OUT"); }

unsigned waveInGetDevCaps(size_t device, char *caps, unsigned size)
{
    return device_caps("WINMM_IN", device, caps, size);
}

unsigned waveOutGetDevCaps(size_t device, char *caps, unsigned size)
{
    return device_caps("WINMM_OUT", device, caps, size);
}
