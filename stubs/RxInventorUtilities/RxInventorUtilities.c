/* Stand-in for the CAD host's native utility library (RxInventorUtilities), off Windows: the one
   call part 005 makes, CurrentLocaleName, the user's locale name ("de-DE") from the environment
   (LC_ALL, LC_MESSAGES or LANG, e.g. "de_DE.UTF-8"), written as UTF-16 into the caller's buffer.
   Returns 0 when no locale is set or the name does not fit. */
#include <stdlib.h>
#include <string.h>

int CurrentLocaleName(unsigned short *localeName, int size)
{
    const char *names[] = { "LC_ALL", "LC_MESSAGES", "LANG" };
    const char *value = NULL;
    for (int i = 0; i < 3 && (value == NULL || *value == '\0'); i++)
        value = getenv(names[i]);
    if (value == NULL || *value == '\0' || strcmp(value, "C") == 0 || strncmp(value, "C.", 2) == 0 || strcmp(value, "POSIX") == 0)
        return 0;
    int length = (int)strcspn(value, ".@");
    if (length + 1 > size)
        return 0;
    for (int i = 0; i < length; i++)
        localeName[i] = value[i] == '_' ? '-' : (unsigned char)value[i];
    localeName[length] = 0;
    return 1;
}
