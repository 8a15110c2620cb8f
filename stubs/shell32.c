/* Stand-in for shell32's SHGetKnownFolderPath, which only Windows has; the program's .config maps
   shell32.dll to this library under Mono. It knows the Downloads folder alone: XDG_DOWNLOAD_DIR,
   else $HOME/Downloads, in UTF-16 and allocated with malloc, which Marshal.FreeCoTaskMem frees. */
#include <iconv.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const unsigned char downloads[16] = {0x90, 0xE2, 0x4D, 0x37, 0x3F, 0x12, 0x65, 0x45,
                                            0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B};

int SHGetKnownFolderPath(const void *rfid, uint32_t flags, void *token, uint16_t **path)
{
    char buf[4096];
    const char *dir = getenv("XDG_DOWNLOAD_DIR");
    if (memcmp(rfid, downloads, sizeof downloads) != 0)
        return (int)0x80070002; /* no such folder */
    if (dir == NULL)
        snprintf(buf, sizeof buf, "%s/Downloads", getenv("HOME"));
    else
        snprintf(buf, sizeof buf, "%s", dir);

    size_t inLeft = strlen(buf), outLeft = 2 * inLeft + 2;
    char *in = buf, *out = malloc(outLeft);
    *path = (uint16_t *)out;
    iconv_t cd = iconv_open("UTF-16LE", "UTF-8");
    iconv(cd, &in, &inLeft, &out, &outLeft);
    iconv_close(cd);
    out[0] = out[1] = 0;
    return 0;
}
