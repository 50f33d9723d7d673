/* Replacement for the native playlist library behind Playlist.Interop: loads and saves M3U, M3U8,
 * PLS, WPL and XSPF playlists. Strings cross as UTF-16 (returned ones from the CoTaskMem allocator,
 * malloc off Windows); item URIs are kept in the "scheme:" form ("file:/home/a/b.mp3", "file:/C:/a.mp3",
 * '%', '?' and '#' escaped) or relative to the playlist's folder. Every handle starts with its release function (playlist_shared_release). */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#include <objbase.h>
#define API __declspec(dllexport)
#define CALL __stdcall
#define OUT_ALLOC CoTaskMemAlloc
#define NL "\r\n"
#else
#define API __attribute__((visibility("default")))
#define CALL
#define OUT_ALLOC malloc
#define NL "\n"
#endif

typedef uint16_t u16;

/* ---- growable text buffer ---- */

typedef struct Buf { char *p; size_t n, cap; } Buf;

static void add_n(Buf *b, const char *s, size_t n)
{
    if (b->n + n + 1 > b->cap)
    {
        b->cap = (b->n + n + 1) * 2;
        b->p = realloc(b->p, b->cap);
    }
    memcpy(b->p + b->n, s, n);
    b->n += n;
    b->p[b->n] = 0;
}

static void add(Buf *b, const char *s) { add_n(b, s, strlen(s)); }

static char *buf_str(Buf *b) { if (!b->p) add_n(b, "", 0); return b->p; }

static char *dup(const char *s) { Buf b = { 0 }; if (!s) return NULL; add(&b, s); return b.p; }

static void add_utf8(Buf *b, uint32_t c)
{
    char u[4];
    size_t n = c < 0x80 ? 1 : c < 0x800 ? 2 : c < 0x10000 ? 3 : 4;
    if (n == 1) u[0] = (char)c;
    else
    {
        size_t i;
        for (i = n - 1; i > 0; i--, c >>= 6) u[i] = (char)(0x80 | (c & 0x3F));
        u[0] = (char)((n == 2 ? 0xC0 : n == 3 ? 0xE0 : 0xF0) | c);
    }
    add_n(b, u, n);
}

/* ---- UTF-16 <-> UTF-8 ---- */

/* Next code point of UTF-8 text; a byte that starts no valid sequence is read as Latin-1. */
static uint32_t next_cp(const unsigned char **pp)
{
    const unsigned char *p = *pp;
    uint32_t c = p[0], v;
    int n = (c >= 0xC2 && c <= 0xDF) ? 1 : (c >= 0xE0 && c <= 0xEF) ? 2 : (c >= 0xF0 && c <= 0xF4) ? 3 : 0;
    int i;
    v = c & (n == 1 ? 0x1F : n == 2 ? 0x0F : 0x07);
    for (i = 1; i <= n && (p[i] & 0xC0) == 0x80; i++) v = (v << 6) | (p[i] & 0x3F);
    if (n == 0 || i <= n)
    {
        *pp = p + 1;
        return c;
    }
    *pp = p + n + 1;
    return v;
}

static char *from16(const u16 *s)
{
    Buf b = { 0 };
    if (!s) return NULL;
    for (; *s; s++)
    {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (s[1] - 0xDC00);
            s++;
        }
        add_utf8(&b, c);
    }
    return buf_str(&b);
}

/* A new caller-owned UTF-16 copy (freed with Marshal.FreeCoTaskMem); NULL for NULL. */
static u16 *to16(const char *s)
{
    const unsigned char *p = (const unsigned char *)s;
    u16 *r, *o;
    if (!s) return NULL;
    r = o = OUT_ALLOC((strlen(s) + 1) * sizeof(u16));
    while (*p)
    {
        uint32_t c = next_cp(&p);
        if (c >= 0x10000)
        {
            c -= 0x10000;
            *o++ = (u16)(0xD800 + (c >> 10));
            c = 0xDC00 + (c & 0x3FF);
        }
        *o++ = (u16)c;
    }
    *o = 0;
    return r;
}

/* ---- URIs and paths ---- */

static int ieq(const char *a, const char *b, size_t n)
{
    for (; n > 0; n--, a++, b++)
        if (tolower((unsigned char)*a) != tolower((unsigned char)*b)) return 0;
    return 1;
}

/* Length of the URI scheme ("file" in "file:/a"), 0 without one; a single letter is a drive. */
static size_t scheme_len(const char *s)
{
    size_t i = 0;
    while (isalnum((unsigned char)s[i]) || s[i] == '+' || s[i] == '-' || s[i] == '.') i++;
    return (i > 1 && s[i] == ':' && isalpha((unsigned char)s[0])) ? i : 0;
}

static int is_file_uri(const char *s) { return scheme_len(s) == 4 && ieq(s, "file", 4); }

static int is_absolute(const char *p)
{
    return p[0] == '/' || p[0] == '\\' || (isalpha((unsigned char)p[0]) && p[1] == ':');
}

static int hex(char c) { return isdigit((unsigned char)c) ? c - '0' : tolower((unsigned char)c) - 'a' + 10; }

/* The path of a file URI or plain path, with forward slashes ("file://server/x" keeps
 * "//server/x"); "%XX" decoded when asked. */
static char *file_path(const char *s, int decode)
{
    Buf b = { 0 };
    if (is_file_uri(s))
    {
        s += 5;
        if (s[0] == '/' && s[1] == '/' && (s[2] == '/' || ieq(s + 2, "localhost/", 10)))
            s = strchr(s + 2, '/');
    }
    for (; *s; s++)
    {
        char c = *s == '\\' ? '/' : *s;
        if (decode && c == '%' && isxdigit((unsigned char)s[1]) && isxdigit((unsigned char)s[2]))
        {
            c = (char)(hex(s[1]) * 16 + hex(s[2]));
            s += 2;
        }
        add_n(&b, &c, 1);
    }
    return buf_str(&b);
}

/* Turns a file_path result into the platform's native form (in place). */
static char *native(char *p)
{
#ifdef _WIN32
    char *c;
    if (p[0] == '/' && isalpha((unsigned char)p[1]) && p[2] == ':') memmove(p, p + 1, strlen(p));
    for (c = p; *c; c++) if (*c == '/') *c = '\\';
#endif
    return p;
}

/* Drops "." and resolves ".." segments of a slash path (in place). */
static void dots(char *p)
{
    char *o = p, *s = p;
    while (*s)
    {
        char *e = strchr(s, '/');
        size_t n = e ? (size_t)(e - s) : strlen(s);
        if (n == 2 && s[0] == '.' && s[1] == '.' && o > p + 1)
            for (o--; o > p && o[-1] != '/'; o--) {}
        else if (!(n == 1 && s[0] == '.') && !(n == 2 && s[0] == '.' && s[1] == '.'))
        {
            memmove(o, s, n + (e ? 1 : 0));
            o += n + (e ? 1 : 0);
        }
        s += n + (e ? 1 : 0);
    }
    *o = 0;
}

/* A location read from a playlist as an absolute URI in "scheme:" form; relative entries are
 * resolved against dir (the playlist's folder path, ending with '/'). */
static char *to_uri(const char *loc, const char *dir, int decode)
{
    Buf b = { 0 }, u = { 0 };
    char *p, *c;
    if (scheme_len(loc) && !is_file_uri(loc)) return dup(loc);
    p = file_path(loc, decode || scheme_len(loc));
    if (!is_absolute(p)) add(&b, dir);
    else if (p[0] != '/') add(&b, "/");
    add(&b, p);
    free(p);
    dots(b.p);
    add(&u, "file:");
    for (c = b.p; *c; c++)
        if (*c == '%' || *c == '?' || *c == '#')
        {
            char e[4];
            sprintf(e, "%%%02X", *c);
            add(&u, e);
        }
        else add_n(&u, c, 1);
    free(b.p);
    return u.p;
}

/* An item URI as written into a file: a native path (relative ones stay relative) or, when
 * url is set, a file URL; other schemes unchanged. */
static char *to_location(const char *uri, int url)
{
    static const char safe[] = "-._~/!$&'()*+,;=:@";
    Buf b = { 0 };
    char *p, *c;
    if (scheme_len(uri) && !is_file_uri(uri)) return dup(uri);
    p = file_path(uri, 1);
    if (!url) return native(p);
    if (is_absolute(p)) add(&b, p[0] == '/' ? "file://" : "file:///");
    for (c = p; *c; c++)
    {
        char e[4];
        if (isalnum((unsigned char)*c) || strchr(safe, *c)) add_n(&b, c, 1);
        else
        {
            sprintf(e, "%%%02X", (unsigned char)*c);
            add(&b, e);
        }
    }
    free(p);
    return buf_str(&b);
}

/* The folder of a playlist URI as a slash path ending with '/', the form to_uri expects. */
static char *folder_of(const char *uri)
{
    char *p = file_path(uri, 1), *s = strrchr(p, '/');
    Buf b = { 0 };
    if (s) s[1] = 0; else p[0] = 0;
    if (p[0] && p[0] != '/') add(&b, "/");
    add(&b, p);
    free(p);
    return buf_str(&b);
}

static FILE *open_file(const char *uri, const char *mode)
{
    char *path = native(file_path(uri, 1));
    FILE *f;
#ifdef _WIN32
    u16 *w = to16(path), m[4] = { 0 };
    size_t i;
    for (i = 0; mode[i] && i < 3; i++) m[i] = (u16)mode[i];
    f = _wfopen((const wchar_t *)w, (const wchar_t *)m);
    CoTaskMemFree(w);
#else
    f = fopen(path, mode);
#endif
    free(path);
    return f;
}

/* ---- native objects ---- */

typedef struct Obj { void (*release)(void *); } Obj;
typedef struct Item { Obj o; char *uri, *title; } Item;
typedef struct List { Obj o; Item **v; int n, cap; } List;

static void item_release(void *h)
{
    Item *it = h;
    free(it->uri);
    free(it->title);
    free(it);
}

static Item *item_new(const char *uri, const char *title)
{
    Item *it = calloc(1, sizeof(Item));
    it->o.release = item_release;
    it->uri = dup(uri);
    it->title = dup(title);
    return it;
}

static void list_release(void *h)
{
    List *l = h;
    int i;
    for (i = 0; i < l->n; i++) item_release(l->v[i]);
    free(l->v);
    free(l);
}

static List *list_new(void)
{
    List *l = calloc(1, sizeof(List));
    l->o.release = list_release;
    return l;
}

static void list_add(List *l, Item *it)
{
    if (l->n == l->cap)
    {
        l->cap = l->cap ? l->cap * 2 : 16;
        l->v = realloc(l->v, l->cap * sizeof(Item *));
    }
    l->v[l->n++] = it;
}

/* ---- text helpers for the formats ---- */

static void add_xml(Buf *b, const char *s)
{
    for (; *s; s++)
    {
        const char *e = *s == '&' ? "&amp;" : *s == '<' ? "&lt;" : *s == '>' ? "&gt;" : *s == '"' ? "&quot;" : NULL;
        if (e) add(b, e); else add_n(b, s, 1);
    }
}

static char *xml_unescape(const char *s, size_t n)
{
    static const char *names[] = { "amp;&", "lt;<", "gt;>", "quot;\"", "apos;'" };
    Buf b = { 0 };
    const char *e = s + n;
    while (s < e)
    {
        size_t i, k;
        if (*s != '&')
        {
            add_n(&b, s++, 1);
            continue;
        }
        if (s[1] == '#')
        {
            char *end;
            uint32_t c = (uint32_t)(s[2] == 'x' ? strtoul(s + 3, &end, 16) : strtoul(s + 2, &end, 10));
            if (*end == ';')
            {
                add_utf8(&b, c);
                s = end + 1;
                continue;
            }
        }
        for (i = 0; i < 5; i++)
        {
            k = strlen(names[i]) - 1;
            if (!strncmp(s + 1, names[i], k)) break;
        }
        if (i < 5)
        {
            add_n(&b, names[i] + k, 1);
            s += k + 1;
        }
        else add_n(&b, s++, 1);
    }
    return buf_str(&b);
}

/* The attributes of the next element <tag ...> from s on, or NULL. */
static char *find_tag(char *s, const char *tag)
{
    size_t n = strlen(tag);
    while ((s = strchr(s, '<')) != NULL)
        if (!strncmp(++s, tag, n) && (s[n] == '>' || s[n] == '/' || isspace((unsigned char)s[n])))
            return s + n;
    return NULL;
}

/* The unescaped text of the first element <tag> in s, without surrounding whitespace when trim is set, or NULL. */
static char *tag_text(char *s, const char *tag, int trim)
{
    char *e;
    if (!(s = find_tag(s, tag)) || !(s = strchr(s, '>'))) return NULL;
    if (s[-1] == '/') return dup("");
    if (!(e = strstr(++s, "</"))) return NULL;
    while (trim && s < e && isspace((unsigned char)*s)) s++;
    while (trim && e > s && isspace((unsigned char)e[-1])) e--;
    return xml_unescape(s, e - s);
}

/* The unescaped value of attribute name in the attributes a, or NULL. */
static char *tag_attr(char *a, const char *name)
{
    size_t n = strlen(name);
    char *e = strchr(a, '>');
    for (; e && a < e; a++)
        if (isspace((unsigned char)a[-1]) && !strncmp(a, name, n) && a[n] == '=' && (a[n + 1] == '"' || a[n + 1] == '\''))
        {
            char *v = a + n + 2, *q = strchr(v, a[n + 1]);
            return q ? xml_unescape(v, q - v) : NULL;
        }
    return NULL;
}

/* Cuts the next line out of *s, trimmed; NULL at the end. */
static char *next_line(char **s)
{
    char *p = *s, *e;
    if (!*p) return NULL;
    e = p + strcspn(p, "\r\n");
    *s = *e ? e + 1 : e;
    while (e > p && isspace((unsigned char)e[-1])) e--;
    *e = 0;
    while (isspace((unsigned char)*p)) p++;
    return p;
}

static void add_entry(List *l, const char *loc, const char *title, const char *dir, int decode)
{
    char *uri;
    if (!loc || !*loc) return;
    uri = to_uri(loc, dir, decode);
    list_add(l, item_new(uri, title && *title ? title : NULL));
    free(uri);
}

/* ---- formats ---- */

static void save_m3u(Buf *b, List *l)
{
    int i;
    add(b, "#EXTM3U" NL);
    for (i = 0; i < l->n; i++)
    {
        char *loc = to_location(l->v[i]->uri, 0);
        if (l->v[i]->title)
        {
            add(b, "#EXTINF:-1,");
            add(b, l->v[i]->title);
            add(b, NL);
        }
        add(b, loc);
        add(b, NL);
        free(loc);
    }
}

static void load_m3u(char *t, List *l, const char *dir)
{
    char *line, *title = NULL;
    while ((line = next_line(&t)) != NULL)
    {
        if (*line == '#')
        {
            if (!strncmp(line, "#EXTINF:", 8) && strchr(line, ',')) title = strchr(line, ',') + 1;
        }
        else if (*line)
        {
            add_entry(l, line, title, dir, 0);
            title = NULL;
        }
    }
}

static void save_pls(Buf *b, List *l)
{
    char num[64];
    int i;
    add(b, "[playlist]" NL);
    for (i = 0; i < l->n; i++)
    {
        char *loc = to_location(l->v[i]->uri, 0);
        sprintf(num, "File%d=", i + 1);
        add(b, num);
        add(b, loc);
        add(b, NL);
        free(loc);
        if (l->v[i]->title)
        {
            sprintf(num, "Title%d=", i + 1);
            add(b, num);
            add(b, l->v[i]->title);
            add(b, NL);
        }
    }
    sprintf(num, "NumberOfEntries=%d" NL "Version=2" NL, l->n);
    add(b, num);
}

typedef struct PlsEntry { long n; char *loc, *title; } PlsEntry;

static int pls_cmp(const void *a, const void *b)
{
    long x = ((const PlsEntry *)a)->n, y = ((const PlsEntry *)b)->n;
    return x < y ? -1 : x > y;
}

static void load_pls(char *t, List *l, const char *dir)
{
    PlsEntry *v = NULL;
    int n = 0, i;
    char *line;
    while ((line = next_line(&t)) != NULL)
    {
        size_t k = ieq(line, "file", 4) ? 4 : ieq(line, "title", 5) ? 5 : 0;
        char *eq = strchr(line, '=');
        long num;
        if (!k || !eq || !isdigit((unsigned char)line[k])) continue;
        num = strtol(line + k, NULL, 10);
        for (i = 0; i < n && v[i].n != num; i++) {}
        if (i == n)
        {
            v = realloc(v, (n + 1) * sizeof(PlsEntry));
            v[n].n = num;
            v[n].loc = v[n].title = NULL;
            n++;
        }
        if (k == 4) v[i].loc = eq + 1; else v[i].title = eq + 1;
    }
    qsort(v, n, sizeof(PlsEntry), pls_cmp);
    for (i = 0; i < n; i++) add_entry(l, v[i].loc, v[i].title, dir, 0);
    free(v);
}

static void save_wpl(Buf *b, List *l)
{
    int i;
    add(b, "<?wpl version=\"1.0\"?>" NL "<smil>" NL "  <body>" NL "    <seq>" NL);
    for (i = 0; i < l->n; i++)
    {
        char *loc = to_location(l->v[i]->uri, 0);
        add(b, "      <media src=\"");
        add_xml(b, loc);
        add(b, "\"/>" NL);
        free(loc);
    }
    add(b, "    </seq>" NL "  </body>" NL "</smil>" NL);
}

static void load_wpl(char *t, List *l, const char *dir)
{
    while ((t = find_tag(t, "media")) != NULL)
    {
        char *src = tag_attr(t, "src");
        add_entry(l, src, NULL, dir, 0);
        free(src);
    }
}

static void save_xspf(Buf *b, List *l)
{
    int i;
    add(b, "<?xml version=\"1.0\" encoding=\"UTF-8\"?>" NL "<playlist version=\"1\" xmlns=\"http://xspf.org/ns/0/\">" NL
        "  <trackList>" NL);
    for (i = 0; i < l->n; i++)
    {
        char *loc = to_location(l->v[i]->uri, 1);
        add(b, "    <track>" NL "      <location>");
        add_xml(b, loc);
        add(b, "</location>" NL);
        free(loc);
        if (l->v[i]->title)
        {
            add(b, "      <title>");
            add_xml(b, l->v[i]->title);
            add(b, "</title>" NL);
        }
        add(b, "    </track>" NL);
    }
    add(b, "  </trackList>" NL "</playlist>" NL);
}

static void load_xspf(char *t, List *l, const char *dir)
{
    while ((t = find_tag(t, "track")) != NULL)
    {
        char *end = strstr(t, "</track>"), *loc, *title;
        if (!end) break;
        *end = 0;
        loc = tag_text(t, "location", 1);
        title = tag_text(t, "title", 0);
        add_entry(l, loc, title, dir, 1);
        free(loc);
        free(title);
        t = end + 1;
    }
}

typedef struct Format
{
    const char *name, *ext;
    void (*save)(Buf *, List *);
    void (*load)(char *, List *, const char *);
} Format;

static const Format formats[] =
{
    { "M3U Playlist", ".m3u", save_m3u, load_m3u },
    { "M3U8 Playlist (UTF-8)", ".m3u8", save_m3u, load_m3u },
    { "PLS Playlist", ".pls", save_pls, load_pls },
    { "Windows Media Playlist", ".wpl", save_wpl, load_wpl },
    { "XSPF Playlist", ".xspf", save_xspf, load_xspf },
};
#define FORMAT_COUNT ((int)(sizeof(formats) / sizeof(formats[0])))

typedef struct Type { Obj o; const Format *f; } Type;

/* Whether ext (with or without the dot) is the format's extension, ignoring case. */
static int has_ext(const Format *f, const char *ext)
{
    if (*ext == '.') ext++;
    return strlen(ext) == strlen(f->ext + 1) && ieq(ext, f->ext + 1, strlen(ext));
}

static const Format *format_of(const char *uri)
{
    const char *dot = strrchr(uri, '.');
    int i;
    if (!dot || strchr(dot, '/') || strchr(dot, '\\')) return NULL;
    for (i = 0; i < FORMAT_COUNT; i++)
        if (has_ext(&formats[i], dot)) return &formats[i];
    return NULL;
}

static List *load(const Format *f, const char *uri)
{
    FILE *fp = f ? open_file(uri, "rb") : NULL;
    Buf b = { 0 };
    char chunk[8192], *text, *dir;
    size_t n;
    List *l;
    if (!fp) return NULL;
    while ((n = fread(chunk, 1, sizeof(chunk), fp)) > 0) add_n(&b, chunk, n);
    fclose(fp);
    text = buf_str(&b);
    if (!strncmp(text, "\xEF\xBB\xBF", 3)) text += 3;
    dir = folder_of(uri);
    l = list_new();
    f->load(text, l, dir);
    free(dir);
    free(b.p);
    return l;
}

static int save(const Format *f, List *l, const char *uri)
{
    Buf b = { 0 };
    FILE *fp;
    int ok;
    if (!f || !l || !(fp = open_file(uri, "wb"))) return 0;
    f->save(&b, l);
    ok = fwrite(buf_str(&b), 1, b.n, fp) == b.n;
    ok = fclose(fp) == 0 && ok;
    free(b.p);
    return ok;
}

/* ---- exports ---- */

API void CALL playlist_shared_release(void *h)
{
    if (h) ((Obj *)h)->release(h);
}

API void *CALL playlist_shared_PlaylistFactory_loadPlaylist(const u16 *uri)
{
    char *u = from16(uri);
    List *l = u ? load(format_of(u), u) : NULL;
    free(u);
    return l;
}

API int CALL playlist_shared_PlaylistFactory_savePlaylist(void *pl, const u16 *uri)
{
    char *u = from16(uri);
    int ok = u ? save(format_of(u), pl, u) : 0;
    free(u);
    return ok;
}

API void *CALL playlist_shared_PlaylistFactory_getEmptyPlaylist(void) { return list_new(); }

API int CALL playlist_shared_PlaylistFactory_isPlaylistSupported(const u16 *uri)
{
    char *u = from16(uri);
    int ok = u && format_of(u) != NULL;
    free(u);
    return ok;
}

API int CALL playlist_shared_PlaylistFactory_getSupportedFileTypesCount(void) { return FORMAT_COUNT; }

API void *CALL playlist_shared_PlaylistFactory_getSupportedFileTypeAt(int index)
{
    Type *t;
    if (index < 0 || index >= FORMAT_COUNT) return NULL;
    t = malloc(sizeof(Type));
    t->o.release = free;
    t->f = &formats[index];
    return t;
}

API int CALL playlist_shared_Playlist_getItemsCount(void *pl) { return pl ? ((List *)pl)->n : 0; }

API void *CALL playlist_shared_Playlist_getItemAt(void *pl, int index)
{
    List *l = pl;
    if (!l || index < 0 || index >= l->n) return NULL;
    return item_new(l->v[index]->uri, l->v[index]->title);
}

API int CALL playlist_shared_Playlist_addItem(void *pl, void *item)
{
    Item *it = item;
    if (!pl || !it || !it->uri) return 0;
    list_add(pl, item_new(it->uri, it->title));
    return 1;
}

API void *CALL playlist_shared_PlayListItem_createNew(void) { return item_new(NULL, NULL); }

API void *CALL playlist_shared_PlayListItem_createNew1(const u16 *uri, const u16 *title)
{
    Item *it = item_new(NULL, NULL);
    it->uri = from16(uri);
    it->title = from16(title);
    return it;
}

API u16 *CALL playlist_shared_PlayListItem_getTitle(void *item) { return item ? to16(((Item *)item)->title) : NULL; }

API int CALL playlist_shared_PlayListItem_setTitle(void *item, const u16 *title)
{
    if (!item) return 0;
    free(((Item *)item)->title);
    ((Item *)item)->title = from16(title);
    return 1;
}

API u16 *CALL playlist_shared_PlayListItem_getUri(void *item) { return item ? to16(((Item *)item)->uri) : NULL; }

API int CALL playlist_shared_PlayListItem_setUri(void *item, const u16 *uri)
{
    if (!item) return 0;
    free(((Item *)item)->uri);
    ((Item *)item)->uri = from16(uri);
    return 1;
}

API void *CALL playlist_shared_PlaylistFileType_loadPlaylist(void *type, const u16 *uri)
{
    char *u = from16(uri);
    List *l = type && u ? load(((Type *)type)->f, u) : NULL;
    free(u);
    return l;
}

API int CALL playlist_shared_PlaylistFileType_savePlaylist(void *type, void *pl, const u16 *uri)
{
    char *u = from16(uri);
    int ok = type && u ? save(((Type *)type)->f, pl, u) : 0;
    free(u);
    return ok;
}

API int CALL playlist_shared_PlaylistFileType_isExtensionSupported(void *type, const u16 *ext)
{
    char *e = from16(ext);
    int ok = type && e && has_ext(((Type *)type)->f, e);
    free(e);
    return ok;
}

API u16 *CALL playlist_shared_PlaylistFileType_getDisplayName(void *type) { return type ? to16(((Type *)type)->f->name) : NULL; }

API int CALL playlist_shared_PlaylistFileType_getExtensionsCount(void *type) { return type ? 1 : 0; }

API u16 *CALL playlist_shared_PlaylistFileType_getExtensionAt(void *type, int index)
{
    return type && index == 0 ? to16(((Type *)type)->f->ext) : NULL;
}
