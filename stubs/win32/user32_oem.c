/* Stand-in for the Windows user32.dll functions StadtCAD calls to convert text between the OEM and the ANSI
 * code page (OemToCharA, CharToOem): not Windows. Converts for real between CP850 (OEM, Western Europe) and
 * CP1252 (ANSI); a character the other code page lacks becomes '?'.
 * What Mono hands over: strings as UTF-8 both ways, a char[] as the low byte of each char. So the OEM side is a
 * string of chars U+0000-U+00FF, one per OEM byte (read and write such text as ISO-8859-1), and the ANSI side is
 * the text itself. As on Windows, the source ends at a NUL and the caller gives a buffer that is big enough:
 * up to 2 bytes of UTF-8 per character here. */
#include <string.h>
#include "win32.h"

/* CP850 0x80-0xFF as Unicode */
static const uint16_t CP850[128] = {
    0x00C7, 0x00FC, 0x00E9, 0x00E2, 0x00E4, 0x00E0, 0x00E5, 0x00E7,
    0x00EA, 0x00EB, 0x00E8, 0x00EF, 0x00EE, 0x00EC, 0x00C4, 0x00C5,
    0x00C9, 0x00E6, 0x00C6, 0x00F4, 0x00F6, 0x00F2, 0x00FB, 0x00F9,
    0x00FF, 0x00D6, 0x00DC, 0x00F8, 0x00A3, 0x00D8, 0x00D7, 0x0192,
    0x00E1, 0x00ED, 0x00F3, 0x00FA, 0x00F1, 0x00D1, 0x00AA, 0x00BA,
    0x00BF, 0x00AE, 0x00AC, 0x00BD, 0x00BC, 0x00A1, 0x00AB, 0x00BB,
    0x2591, 0x2592, 0x2593, 0x2502, 0x2524, 0x00C1, 0x00C2, 0x00C0,
    0x00A9, 0x2563, 0x2551, 0x2557, 0x255D, 0x00A2, 0x00A5, 0x2510,
    0x2514, 0x2534, 0x252C, 0x251C, 0x2500, 0x253C, 0x00E3, 0x00C3,
    0x255A, 0x2554, 0x2569, 0x2566, 0x2560, 0x2550, 0x256C, 0x00A4,
    0x00F0, 0x00D0, 0x00CA, 0x00CB, 0x00C8, 0x0131, 0x00CD, 0x00CE,
    0x00CF, 0x2518, 0x250C, 0x2588, 0x2584, 0x00A6, 0x00CC, 0x2580,
    0x00D3, 0x00DF, 0x00D4, 0x00D2, 0x00F5, 0x00D5, 0x00B5, 0x00FE,
    0x00DE, 0x00DA, 0x00DB, 0x00D9, 0x00FD, 0x00DD, 0x00AF, 0x00B4,
    0x00AD, 0x00B1, 0x2017, 0x00BE, 0x00B6, 0x00A7, 0x00F7, 0x00B8,
    0x00B0, 0x00A8, 0x00B7, 0x00B9, 0x00B3, 0x00B2, 0x25A0, 0x00A0,
};

/* CP1252 0x80-0x9F as Unicode (0xA0-0xFF are Latin-1; the five unused bytes stand for themselves, as on Windows) */
static const uint16_t CP1252[32] = {
    0x20AC, 0x0081, 0x201A, 0x0192, 0x201E, 0x2026, 0x2020, 0x2021,
    0x02C6, 0x2030, 0x0160, 0x2039, 0x0152, 0x008D, 0x017D, 0x008F,
    0x0090, 0x2018, 0x2019, 0x201C, 0x201D, 0x2022, 0x2013, 0x2014,
    0x02DC, 0x2122, 0x0161, 0x203A, 0x0153, 0x009D, 0x017E, 0x0178,
};

static uint32_t from_cp850(unsigned char b) { return b < 0x80 ? b : CP850[b - 0x80]; }
static uint32_t from_cp1252(unsigned char b) { return b >= 0x80 && b < 0xA0 ? CP1252[b - 0x80] : b; }

static unsigned char to_cp850(uint32_t c)
{
    if (c < 0x80) return (unsigned char)c;
    for (int i = 0; i < 128; i++) if (CP850[i] == c) return (unsigned char)(0x80 + i);
    return '?';
}

static unsigned char to_cp1252(uint32_t c)
{
    if (c < 0x80 || (c >= 0xA0 && c <= 0xFF)) return (unsigned char)c;
    for (int i = 0; i < 32; i++) if (CP1252[i] == c) return (unsigned char)(0x80 + i);
    return '?';
}

static char *put_utf8(char *p, uint32_t c)
{
    if (c < 0x80) *p++ = (char)c;
    else if (c < 0x800) { *p++ = (char)(0xC0 | (c >> 6)); *p++ = (char)(0x80 | (c & 0x3F)); }
    else { *p++ = (char)(0xE0 | (c >> 12)); *p++ = (char)(0x80 | ((c >> 6) & 0x3F)); *p++ = (char)(0x80 | (c & 0x3F)); }
    return p;
}

static uint32_t get_utf8(const unsigned char **pp)
{
    const unsigned char *p = *pp;
    uint32_t c = *p++;
    int nMore = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : c >= 0x80 ? -1 : 0;
    if (nMore < 0) { *pp = p; return '?'; }
    if (nMore) c &= 0x3F >> nMore;
    for (; nMore > 0; nMore--) {
        if ((*p & 0xC0) != 0x80) { *pp = p; return '?'; }
        c = (c << 6) | (*p++ & 0x3F);
    }
    *pp = p;
    return c;
}

/* OEM (CP850) to ANSI (CP1252): each OEM byte to its ANSI character, handed back as UTF-8 */
WINAPI BOOL OemToCharA(const char *lpszSrc, char *lpszDst)
{
    if (lpszSrc == NULL || lpszDst == NULL) return FALSE;
    char *p = lpszDst;
    for (const unsigned char *s = (const unsigned char *)lpszSrc; *s; s++)
        p = put_utf8(p, from_cp1252(to_cp1252(from_cp850(*s))));
    *p = '\0';
    return TRUE;
}

/* ANSI (CP1252) to OEM (CP850): the text (UTF-8) to its OEM bytes, each handed back as the char of that value */
WINAPI BOOL CharToOem(const char *lpszSrc, char *lpszDst)
{
    if (lpszSrc == NULL || lpszDst == NULL) return FALSE;
    char *p = lpszDst;
    const unsigned char *s = (const unsigned char *)lpszSrc;
    while (*s)
        p = put_utf8(p, to_cp850(from_cp1252(to_cp1252(get_utf8(&s)))));
    *p = '\0';
    return TRUE;
}
