/* Stand-in for the Windows API functions StadtCAD calls through DllImport: not Windows.
 * Types and results shared by the files of libwin32.so. */
#ifndef STADTCAD_WIN32_H
#define STADTCAD_WIN32_H

#include <stdint.h>

#define WINAPI __attribute__((visibility("default")))

typedef int32_t BOOL;
typedef int32_t HRESULT;
typedef uintptr_t HWND;     /* an X11 window id */
typedef uint16_t WCHAR;     /* UTF-16, as Windows' wide strings */

#define TRUE 1
#define FALSE 0

#define S_OK ((HRESULT)0)
#define S_FALSE ((HRESULT)1)
#define E_FAIL ((HRESULT)0x80004005)
#define E_INVALIDARG ((HRESULT)0x80070057)
#define HRESULT_FILE_NOT_FOUND ((HRESULT)0x80070002)

#endif
