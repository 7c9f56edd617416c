/* Stand-in for the Windows shell32.dll functions StadtCAD calls (SHGetFolderPath, SHGetKnownFolderPath): not Windows.
 * Answers with this machine's folders: the XDG user directories (~/.config/user-dirs.dirs), the XDG base
 * directories and $HOME, the system's font folder for Fonts. Mono passes the ANSI string of SHGetFolderPath
 * as UTF-8; SHGetKnownFolderPath hands out UTF-16 from the C heap, freed by CoTaskMemFree (ole32.c). */
#include <errno.h>
#include <pwd.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>
#include "win32.h"

#define MAX_PATH 260
#define CSIDL_FLAG_DONT_VERIFY 0x4000
#define CSIDL_FLAG_CREATE 0x8000
#define KF_FLAG_DONT_VERIFY 0x4000
#define KF_FLAG_CREATE 0x8000

typedef struct { uint32_t Data1; uint16_t Data2, Data3; uint8_t Data4[8]; } GUID;

enum Folder { F_NONE, F_DESKTOP, F_DOCUMENTS, F_DOWNLOADS, F_MUSIC, F_PICTURES, F_VIDEOS, F_TEMPLATES,
              F_FONTS, F_APPDATA, F_LOCALAPPDATA, F_PROGRAMDATA, F_PROFILE };

static const struct { int nCsidl; enum Folder eFolder; } CSIDLS[] = {
    { 0, F_DESKTOP },  /* CSIDL_DESKTOP */          { 16, F_DESKTOP },   /* CSIDL_DESKTOPDIRECTORY */
    { 5, F_DOCUMENTS },/* CSIDL_PERSONAL */         { 12, F_DOCUMENTS }, /* CSIDL_MYDOCUMENTS */
    { 13, F_MUSIC },   /* CSIDL_MYMUSIC */          { 14, F_VIDEOS },    /* CSIDL_MYVIDEO */
    { 39, F_PICTURES },/* CSIDL_MYPICTURES */       { 21, F_TEMPLATES }, /* CSIDL_TEMPLATES */
    { 20, F_FONTS },   /* CSIDL_FONTS */            { 26, F_APPDATA },   /* CSIDL_APPDATA */
    { 28, F_LOCALAPPDATA }, /* CSIDL_LOCAL_APPDATA */ { 35, F_PROGRAMDATA }, /* CSIDL_COMMON_APPDATA */
    { 40, F_PROFILE }, /* CSIDL_PROFILE */
};

static const struct { GUID id; enum Folder eFolder; } KNOWNFOLDERS[] = {
    { { 0xB4BFCC3A, 0xDB2C, 0x424C, { 0xB0, 0x29, 0x7F, 0xE9, 0x9A, 0x87, 0xC6, 0x41 } }, F_DESKTOP },
    { { 0xFDD39AD0, 0x238F, 0x46AF, { 0xAD, 0xB4, 0x6C, 0x85, 0x48, 0x03, 0x69, 0xC7 } }, F_DOCUMENTS },
    { { 0x374DE290, 0x123F, 0x4565, { 0x91, 0x64, 0x39, 0xC4, 0x92, 0x5E, 0x46, 0x7B } }, F_DOWNLOADS },
    { { 0x4BD8D571, 0x6D19, 0x48D3, { 0xBE, 0x97, 0x42, 0x22, 0x20, 0x08, 0x0E, 0x43 } }, F_MUSIC },
    { { 0x33E28130, 0x4E1E, 0x4676, { 0x83, 0x5A, 0x98, 0x39, 0x5C, 0x3B, 0xBC, 0x3B } }, F_PICTURES },
    { { 0x18989B1D, 0x99B5, 0x455B, { 0x84, 0x1C, 0xAB, 0x7C, 0x74, 0xE4, 0xDD, 0xFC } }, F_VIDEOS },
    { { 0xA63293E8, 0x664E, 0x48DB, { 0xA0, 0x79, 0xDF, 0x75, 0x9E, 0x05, 0x09, 0xF7 } }, F_TEMPLATES },
    { { 0xFD228CB7, 0xAE11, 0x4AE3, { 0x86, 0x4C, 0x16, 0xF3, 0x91, 0x0A, 0xB8, 0xFE } }, F_FONTS },
    { { 0x3EB685DB, 0x65F9, 0x4CF6, { 0xA0, 0x3A, 0xE3, 0xEF, 0x65, 0x72, 0x9F, 0x3D } }, F_APPDATA },
    { { 0xF1B32785, 0x6FBA, 0x4FCF, { 0x9D, 0x55, 0x7B, 0x8E, 0x7F, 0x15, 0x70, 0x91 } }, F_LOCALAPPDATA },
    { { 0x62AB5D82, 0xFDC1, 0x4DC3, { 0xA9, 0xDD, 0x07, 0x0D, 0x1D, 0x49, 0x5D, 0x97 } }, F_PROGRAMDATA },
    { { 0x5E6C858F, 0x0E22, 0x4760, { 0x9A, 0xFE, 0xEA, 0x33, 0x17, 0xB6, 0x71, 0x73 } }, F_PROFILE },
};

static const char *home_dir(void)
{
    const char *strHome = getenv("HOME");
    if (strHome == NULL || *strHome == '\0') {
        struct passwd *pw = getpwuid(getuid());
        strHome = pw != NULL ? pw->pw_dir : "/";
    }
    return strHome;
}

/* $VAR, or $HOME/strDefault when it is unset or not absolute (XDG base directories) */
static void env_dir(const char *strVar, const char *strDefault, char *buf, size_t n)
{
    const char *strVal = getenv(strVar);
    if (strVal != NULL && strVal[0] == '/') snprintf(buf, n, "%s", strVal);
    else snprintf(buf, n, "%s/%s", home_dir(), strDefault);
}

/* XDG_<strName>_DIR from user-dirs.dirs; missing: $HOME/strDefault, or $HOME when strDefault is NULL (as xdg-user-dir) */
static void user_dir(const char *strName, const char *strDefault, char *buf, size_t n)
{
    char strFile[4096], strLine[4096], strKey[64];
    int bFound = 0;
    env_dir("XDG_CONFIG_HOME", ".config", strFile, sizeof strFile);
    strncat(strFile, "/user-dirs.dirs", sizeof strFile - strlen(strFile) - 1);
    snprintf(strKey, sizeof strKey, "XDG_%s_DIR=\"", strName);
    FILE *f = fopen(strFile, "r");
    while (f != NULL && !bFound && fgets(strLine, sizeof strLine, f) != NULL) {
        char *p = strLine, *q;
        while (*p == ' ' || *p == '\t') p++;
        if (strncmp(p, strKey, strlen(strKey)) != 0) continue;
        p += strlen(strKey);
        if ((q = strchr(p, '"')) == NULL) continue;
        *q = '\0';
        if (strncmp(p, "$HOME", 5) == 0) snprintf(buf, n, "%s%s", home_dir(), p + 5);
        else if (p[0] == '/') snprintf(buf, n, "%s", p);
        else snprintf(buf, n, "%s/%s", home_dir(), p);
        bFound = 1;
    }
    if (f != NULL) fclose(f);
    if (!bFound) {
        if (strDefault != NULL) snprintf(buf, n, "%s/%s", home_dir(), strDefault);
        else snprintf(buf, n, "%s", home_dir());
    }
}

static int is_dir(const char *strPath)
{
    struct stat st;
    return stat(strPath, &st) == 0 && S_ISDIR(st.st_mode);
}

/* the system's font folder (Windows keeps one for all users): the first of fontconfig's usual folders that exists */
static void fonts_dir(char *buf, size_t n)
{
    snprintf(buf, n, "/usr/share/fonts");
    if (is_dir(buf)) return;
    snprintf(buf, n, "/usr/local/share/fonts");
    if (is_dir(buf)) return;
    env_dir("XDG_DATA_HOME", ".local/share", buf, n);
    strncat(buf, "/fonts", n - strlen(buf) - 1);
    if (is_dir(buf)) return;
    snprintf(buf, n, "%s/.fonts", home_dir());
    if (is_dir(buf)) return;
    snprintf(buf, n, "/usr/share/fonts");
}

static void folder_path(enum Folder eFolder, char *buf, size_t n)
{
    switch (eFolder) {
    case F_DESKTOP: user_dir("DESKTOP", "Desktop", buf, n); break;
    case F_DOCUMENTS: user_dir("DOCUMENTS", NULL, buf, n); break;
    case F_DOWNLOADS: user_dir("DOWNLOAD", NULL, buf, n); break;
    case F_MUSIC: user_dir("MUSIC", NULL, buf, n); break;
    case F_PICTURES: user_dir("PICTURES", NULL, buf, n); break;
    case F_VIDEOS: user_dir("VIDEOS", NULL, buf, n); break;
    case F_TEMPLATES: user_dir("TEMPLATES", NULL, buf, n); break;
    case F_FONTS: fonts_dir(buf, n); break;
    case F_APPDATA: env_dir("XDG_CONFIG_HOME", ".config", buf, n); break;
    case F_LOCALAPPDATA: env_dir("XDG_DATA_HOME", ".local/share", buf, n); break;
    case F_PROGRAMDATA: snprintf(buf, n, "/usr/share"); break;
    case F_PROFILE: snprintf(buf, n, "%s", home_dir()); break;
    default: buf[0] = '\0'; break;
    }
    /* no separator at the end, as Windows answers */
    size_t nLen = strlen(buf);
    while (nLen > 1 && buf[nLen - 1] == '/') buf[--nLen] = '\0';
}

static int make_dirs(const char *strPath)
{
    char strDir[4096];
    snprintf(strDir, sizeof strDir, "%s", strPath);
    for (char *p = strDir + 1; *p; p++)
        if (*p == '/') { *p = '\0'; if (mkdir(strDir, 0755) != 0 && errno != EEXIST) return 0; *p = '/'; }
    return mkdir(strDir, 0755) == 0 || errno == EEXIST;
}

WINAPI HRESULT SHGetFolderPath(void *hwndOwner, int nFolder, void *hToken, uint32_t dwFlags, char *pszPath)
{
    char strPath[4096];
    enum Folder eFolder = F_NONE;
    if (pszPath == NULL) return E_INVALIDARG;
    for (size_t i = 0; i < sizeof CSIDLS / sizeof CSIDLS[0]; i++)
        if (CSIDLS[i].nCsidl == (nFolder & 0xFF)) eFolder = CSIDLS[i].eFolder;
    if (eFolder == F_NONE) return E_INVALIDARG;
    folder_path(eFolder, strPath, sizeof strPath);
    if (strlen(strPath) >= MAX_PATH) return E_FAIL;
    if ((nFolder & CSIDL_FLAG_CREATE) && !make_dirs(strPath)) return E_FAIL;
    strcpy(pszPath, strPath);
    return is_dir(strPath) || (nFolder & CSIDL_FLAG_DONT_VERIFY) ? S_OK : S_FALSE;
}

/* UTF-8 to a new UTF-16 string on the C heap */
static WCHAR *to_utf16(const char *str)
{
    size_t nLen = strlen(str), n = 0;
    WCHAR *wstr = malloc((nLen + 1) * 2 * sizeof(WCHAR));
    const unsigned char *p = (const unsigned char *)str;
    if (wstr == NULL) return NULL;
    while (*p) {
        uint32_t c = *p++;
        int nMore = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        if (nMore) c &= 0x3F >> nMore;
        for (; nMore > 0 && (*p & 0xC0) == 0x80; nMore--) c = (c << 6) | (*p++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; wstr[n++] = 0xD800 | (c >> 10); wstr[n++] = 0xDC00 | (c & 0x3FF); }
        else wstr[n++] = (WCHAR)c;
    }
    wstr[n] = 0;
    return wstr;
}

WINAPI HRESULT SHGetKnownFolderPath(const GUID *rfid, uint32_t dwFlags, void *hToken, WCHAR **ppszPath)
{
    char strPath[4096];
    enum Folder eFolder = F_NONE;
    if (ppszPath == NULL) return E_INVALIDARG;
    *ppszPath = NULL;
    if (rfid == NULL) return E_INVALIDARG;
    for (size_t i = 0; i < sizeof KNOWNFOLDERS / sizeof KNOWNFOLDERS[0]; i++)
        if (memcmp(&KNOWNFOLDERS[i].id, rfid, sizeof(GUID)) == 0) eFolder = KNOWNFOLDERS[i].eFolder;
    if (eFolder == F_NONE) return E_INVALIDARG;
    folder_path(eFolder, strPath, sizeof strPath);
    if ((dwFlags & KF_FLAG_CREATE) && !make_dirs(strPath)) return E_FAIL;
    if (!(dwFlags & KF_FLAG_DONT_VERIFY) && !is_dir(strPath)) return HRESULT_FILE_NOT_FOUND;
    *ppszPath = to_utf16(strPath);
    return *ppszPath != NULL ? S_OK : E_FAIL;
}
