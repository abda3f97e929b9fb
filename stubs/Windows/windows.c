/* Stand-in for the handler's two Windows calls, built into libshell32.so and libkernel32.so */
#include <stdio.h>
#include <string.h>

/* prints what the shell is told */
void SHChangeNotify(int eventId, int flags, void *item1, void *item2)
{
    printf("SHChangeNotify: event 0x%08x, flags 0x%04x\n", eventId, flags);
    fflush(stdout);
}

/* this file system keeps no 8.3 names, so the long path is the path itself */
int GetLongPathName(const char *shortPath, char *longPath, int size)
{
    int length = strlen(shortPath);
    if (length >= size)
    {
        return length + 1;
    }
    strcpy(longPath, shortPath);
    return length;
}
