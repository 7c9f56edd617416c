/* Stand-in for the Windows user32.dll window functions StadtCAD calls (FindWindow, EnumWindows, GetWindowText,
 * SetForegroundWindow, EnableWindow, IsWindowEnabled): not Windows. Works on the X11 windows of the display in
 * $DISPLAY: a window handle (HWND) is an X11 window id, as a Form's Handle is under Mono's Windows Forms; the
 * top-level windows are the children of the root window (or, under a window manager that frames them, the
 * titled window in the frame); a window's text is its title (_NET_WM_NAME, else WM_NAME).
 * EnableWindow/IsWindowEnabled keep a flag per window in this process. libX11 is opened at run time (dlopen);
 * without it or without a display there are no windows. */
#include <dlfcn.h>
#include <pthread.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <X11/Xlib.h>
#include <X11/Xatom.h>
#include <X11/Xutil.h>
#include "win32.h"

typedef BOOL (*WNDENUMPROC)(HWND hWnd, intptr_t lParam);

#define XFN(name) __typeof__(X##name) *name
static struct {
    int bTried, bOk;
    XFN(OpenDisplay); XFN(CloseDisplay); XFN(QueryTree); XFN(Free); XFN(InternAtom); XFN(GetWindowProperty);
    XFN(GetClassHint); XFN(GetWindowAttributes); XFN(MapRaised); XFN(SetInputFocus); XFN(SendEvent); XFN(Sync);
    XFN(SetErrorHandler);
} X;

static pthread_mutex_t s_lock = PTHREAD_MUTEX_INITIALIZER;
static Display *s_dpy;
static XErrorHandler s_prevHandler;
static int s_nErrors;

static int load_x11(void)
{
    if (X.bTried) return X.bOk;
    X.bTried = 1;
    void *h = dlopen("libX11.so.6", RTLD_NOW | RTLD_GLOBAL);
    if (h == NULL) return 0;
#define XLOAD(name) if ((*(void **)&X.name = dlsym(h, "X" #name)) == NULL) return 0
    XLOAD(OpenDisplay); XLOAD(CloseDisplay); XLOAD(QueryTree); XLOAD(Free); XLOAD(InternAtom); XLOAD(GetWindowProperty);
    XLOAD(GetClassHint); XLOAD(GetWindowAttributes); XLOAD(MapRaised); XLOAD(SetInputFocus); XLOAD(SendEvent); XLOAD(Sync);
    XLOAD(SetErrorHandler);
    return X.bOk = 1;
}

/* errors on our own connection (a window that is gone) are counted, others go to the handler before ours
 * (Mono's Windows Forms has its own connection in this process) */
static int on_error(Display *d, XErrorEvent *e)
{
    if (d == s_dpy) { s_nErrors++; return 0; }
    return s_prevHandler != NULL ? s_prevHandler(d, e) : 0;
}

/* a connection of its own for one call; NULL without X11 or a display */
static Display *open_x(void)
{
    pthread_mutex_lock(&s_lock);
    if (!load_x11() || (s_dpy = X.OpenDisplay(NULL)) == NULL) { pthread_mutex_unlock(&s_lock); return NULL; }
    s_nErrors = 0;
    s_prevHandler = X.SetErrorHandler(on_error);
    return s_dpy;
}

static void close_x(Display *d)
{
    X.Sync(d, False);
    X.SetErrorHandler(s_prevHandler);
    X.CloseDisplay(d);
    s_dpy = NULL;
    pthread_mutex_unlock(&s_lock);
}

static int get_property(Display *d, Window w, Atom aProp, Atom aType, char *buf, size_t n)
{
    Atom aActual;
    int nFormat;
    unsigned long nItems, nAfter;
    unsigned char *pData = NULL;
    buf[0] = '\0';
    if (X.GetWindowProperty(d, w, aProp, 0, 1024, False, aType, &aActual, &nFormat, &nItems, &nAfter, &pData) != Success || pData == NULL)
        return 0;
    int bOk = nFormat == 8 && aActual == aType && nItems > 0;
    if (bOk) {
        size_t nLen = nItems < n - 1 ? nItems : n - 1;
        memcpy(buf, pData, nLen);
        buf[nLen] = '\0';
    }
    X.Free(pData);
    return bOk;
}

/* the window's title as UTF-8; "" when it has none */
static void window_title(Display *d, Window w, char *buf, size_t n)
{
    char strLatin1[1024];
    if (get_property(d, w, X.InternAtom(d, "_NET_WM_NAME", False), X.InternAtom(d, "UTF8_STRING", False), buf, n)) return;
    if (!get_property(d, w, XA_WM_NAME, XA_STRING, strLatin1, sizeof strLatin1)) return;
    char *p = buf;
    for (unsigned char *s = (unsigned char *)strLatin1; *s && (size_t)(p - buf) + 3 < n; s++) {
        if (*s < 0x80) *p++ = (char)*s;
        else { *p++ = (char)(0xC0 | (*s >> 6)); *p++ = (char)(0x80 | (*s & 0x3F)); }
    }
    *p = '\0';
}

static int has_title(Display *d, Window w)
{
    char strTitle[8];
    window_title(d, w, strTitle, sizeof strTitle);
    return strTitle[0] != '\0';
}

/* the top-level windows, the topmost first (EnumWindows' order); to free with free() */
static int top_windows(Display *d, Window **pList)
{
    Window wRoot, wParent, *pChildren = NULL;
    unsigned int nChildren = 0;
    *pList = NULL;
    if (!X.QueryTree(d, DefaultRootWindow(d), &wRoot, &wParent, &pChildren, &nChildren) || nChildren == 0) return 0;
    Window *pList2 = malloc(nChildren * sizeof(Window));
    for (unsigned int i = 0; i < nChildren; i++) {
        Window w = pChildren[nChildren - 1 - i], *pInner = NULL;
        unsigned int nInner = 0;
        /* a frame of a window manager: the titled window inside stands for it */
        if (!has_title(d, w) && X.QueryTree(d, w, &wRoot, &wParent, &pInner, &nInner)) {
            for (unsigned int k = 0; k < nInner; k++)
                if (has_title(d, pInner[k])) { w = pInner[k]; break; }
            if (pInner != NULL) X.Free(pInner);
        }
        pList2[i] = w;
    }
    X.Free(pChildren);
    *pList = pList2;
    return (int)nChildren;
}

/* the window's ancestor that is a child of the root window (the window itself if it is one); 0 if it is no window */
static Window top_level(Display *d, Window w)
{
    Window wRoot, wParent, *pChildren = NULL;
    unsigned int nChildren;
    while (w != 0) {
        if (!X.QueryTree(d, w, &wRoot, &wParent, &pChildren, &nChildren) || s_nErrors) return 0;
        if (pChildren != NULL) X.Free(pChildren);
        if (wParent == wRoot) return w;
        w = wParent;
    }
    return 0;
}

static int class_matches(Display *d, Window w, const char *strClass)
{
    XClassHint hint = { NULL, NULL };
    int bMatch = 0;
    if (X.GetClassHint(d, w, &hint)) {
        bMatch = (hint.res_class != NULL && strcasecmp(hint.res_class, strClass) == 0)
              || (hint.res_name != NULL && strcasecmp(hint.res_name, strClass) == 0);
        if (hint.res_name != NULL) X.Free(hint.res_name);
        if (hint.res_class != NULL) X.Free(hint.res_class);
    }
    return bMatch;
}

/* the first top-level window with this class (WM_CLASS) and title, either NULL for any; case does not count */
WINAPI HWND FindWindow(const char *lpClassName, const char *lpWindowName)
{
    char strTitle[1024];
    Window *pList, wFound = 0;
    Display *d = open_x();
    if (d == NULL) return 0;
    int n = top_windows(d, &pList);
    for (int i = 0; i < n && wFound == 0; i++) {
        if (lpWindowName != NULL) {
            window_title(d, pList[i], strTitle, sizeof strTitle);
            if (strcasecmp(strTitle, lpWindowName) != 0) continue;
        }
        if (lpClassName != NULL && !class_matches(d, pList[i], lpClassName)) continue;
        wFound = pList[i];
    }
    free(pList);
    close_x(d);
    return (HWND)wFound;
}

/* calls lpEnumFunc for each top-level window until it answers FALSE */
WINAPI BOOL EnumWindows(WNDENUMPROC lpEnumFunc, intptr_t lParam)
{
    Window *pList;
    if (lpEnumFunc == NULL) return FALSE;
    Display *d = open_x();
    if (d == NULL) return TRUE;
    int n = top_windows(d, &pList);
    close_x(d);
    for (int i = 0; i < n; i++)
        if (!lpEnumFunc((HWND)pList[i], lParam)) break;
    free(pList);
    return TRUE;
}

/* the window's title as UTF-8 in at most nMaxCount bytes with the NUL; the number of bytes copied */
WINAPI int GetWindowText(HWND hWnd, char *lpString, int nMaxCount)
{
    char strTitle[1024];
    if (lpString == NULL || nMaxCount <= 0) return 0;
    lpString[0] = '\0';
    Display *d = open_x();
    if (d == NULL || hWnd == 0) { if (d != NULL) close_x(d); return 0; }
    window_title(d, (Window)hWnd, strTitle, sizeof strTitle);
    close_x(d);
    size_t nLen = strlen(strTitle);
    if (nLen > (size_t)nMaxCount - 1) {
        nLen = (size_t)nMaxCount - 1;
        while (nLen > 0 && ((unsigned char)strTitle[nLen] & 0xC0) == 0x80) nLen--;   /* not inside a character */
    }
    memcpy(lpString, strTitle, nLen);
    lpString[nLen] = '\0';
    return (int)nLen;
}

static int wm_supports(Display *d, Atom aFeature)
{
    Atom aActual, *pAtoms = NULL;
    int nFormat, bFound = 0;
    unsigned long nItems, nAfter;
    if (X.GetWindowProperty(d, DefaultRootWindow(d), X.InternAtom(d, "_NET_SUPPORTED", False), 0, 4096, False, XA_ATOM,
                            &aActual, &nFormat, &nItems, &nAfter, (unsigned char **)&pAtoms) != Success || pAtoms == NULL)
        return 0;
    for (unsigned long i = 0; i < nItems; i++) if (pAtoms[i] == aFeature) bFound = 1;
    X.Free(pAtoms);
    return bFound;
}

/* brings the window's top-level window to the front and gives it the input focus: through the window manager
 * where one runs (_NET_ACTIVE_WINDOW), else by mapping and raising it and setting the focus */
WINAPI BOOL SetForegroundWindow(HWND hWnd)
{
    XWindowAttributes attr;
    Display *d = open_x();
    if (d == NULL) return FALSE;
    Window wTop = hWnd != 0 ? top_level(d, (Window)hWnd) : 0;
    if (wTop == 0) { close_x(d); return FALSE; }
    Atom aActive = X.InternAtom(d, "_NET_ACTIVE_WINDOW", False);
    if (wm_supports(d, aActive)) {
        XEvent ev;
        memset(&ev, 0, sizeof ev);
        ev.xclient.type = ClientMessage;
        ev.xclient.window = has_title(d, wTop) ? wTop : (Window)hWnd;
        ev.xclient.message_type = aActive;
        ev.xclient.format = 32;
        ev.xclient.data.l[0] = 2;   /* source: a pager, so the request is not refused */
        ev.xclient.data.l[1] = CurrentTime;
        X.SendEvent(d, DefaultRootWindow(d), False, SubstructureRedirectMask | SubstructureNotifyMask, &ev);
    } else {
        X.MapRaised(d, wTop);
        X.Sync(d, False);
        if (X.GetWindowAttributes(d, wTop, &attr) && attr.map_state == IsViewable)
            X.SetInputFocus(d, wTop, RevertToParent, CurrentTime);
    }
    X.Sync(d, False);
    int bOk = s_nErrors == 0;
    close_x(d);
    return bOk;
}

/* windows disabled by EnableWindow(hWnd, FALSE) */
static HWND s_disabled[256];
static int s_nDisabled;

static int disabled_index(HWND hWnd)
{
    for (int i = 0; i < s_nDisabled; i++) if (s_disabled[i] == hWnd) return i;
    return -1;
}

/* enables or disables the window; TRUE if it was disabled before */
WINAPI BOOL EnableWindow(HWND hWnd, BOOL bEnable)
{
    if (hWnd == 0) return FALSE;
    pthread_mutex_lock(&s_lock);
    int i = disabled_index(hWnd);
    if (bEnable && i >= 0) s_disabled[i] = s_disabled[--s_nDisabled];
    else if (!bEnable && i < 0 && s_nDisabled < (int)(sizeof s_disabled / sizeof s_disabled[0])) s_disabled[s_nDisabled++] = hWnd;
    pthread_mutex_unlock(&s_lock);
    return i >= 0;
}

WINAPI BOOL IsWindowEnabled(HWND hWnd)
{
    if (hWnd == 0) return FALSE;
    pthread_mutex_lock(&s_lock);
    int i = disabled_index(hWnd);
    pthread_mutex_unlock(&s_lock);
    return i < 0;
}
