/* Stand-in for the Windows ole32.dll function StadtCAD calls (CoTaskMemFree): not Windows.
 * Frees what SHGetKnownFolderPath (shell32.c) hands out; both use the C heap, as Mono's Marshal.FreeCoTaskMem does. */
#include <stdlib.h>
#include "win32.h"

WINAPI void CoTaskMemFree(void *pv)
{
    free(pv);
}
