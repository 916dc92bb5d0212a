/*
 * Stand-in for Windows' kernel32, so that WinEnumerator runs off Windows. It serves real folders of
 * this machine: FindFirstFile, FindNextFile and FindClose list a folder; CreateFile, DeviceIoControl
 * and CloseHandle read a folder tree, on its one file system, as if it were an NTFS volume read
 * through its USN journal. Strings are UTF-8; a failure sets errno to the Win32 error code.
 * Built with gcc as libkernel32.so into the output folder (kernel32.targets).
 */
#define _GNU_SOURCE
#include <dirent.h>
#include <errno.h>
#include <fnmatch.h>
#include <fts.h>
#include <stddef.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <time.h>

#define ERROR_INVALID_FUNCTION 1
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_PATH_NOT_FOUND 3
#define ERROR_NO_MORE_FILES 18
#define ERROR_HANDLE_EOF 38
#define FSCTL_ENUM_USN_DATA 0x000900b3
#define FSCTL_QUERY_USN_JOURNAL 0x000900f4
#define INVALID_HANDLE_VALUE ((intptr_t)-1)

typedef struct { uint32_t low, high; } FILETIME;

typedef struct {
    uint32_t attributes;
    FILETIME created, accessed, written;
    uint32_t sizeHigh, sizeLow, reserved0, reserved1;
    char name[260];
    char alternateName[14];
} WIN32_FIND_DATA;

typedef struct {
    uint32_t RecordLength;
    uint16_t MajorVersion, MinorVersion;
    uint64_t FileReferenceNumber, ParentFileReferenceNumber;
    int64_t Usn, TimeStamp;
    uint32_t Reason, SourceInfo, SecurityId, FileAttributes;
    uint16_t FileNameLength, FileNameOffset;
    uint16_t FileName[];
} USN_RECORD_V2;

typedef struct { DIR *dir; char folder[4096]; char pattern[256]; } Search;

typedef struct { FTS *fts; FTSENT *pending; dev_t dev; } Volume;

/* 100-nanosecond ticks since 1601, as in a FILETIME. */
static uint64_t ticks(struct timespec t)
{
    return (uint64_t)t.tv_sec * 10000000u + t.tv_nsec / 100 + 116444736000000000u;
}

static FILETIME filetime(struct timespec t)
{
    uint64_t v = ticks(t);
    return (FILETIME){ (uint32_t)v, (uint32_t)(v >> 32) };
}

/* Directory or archive; names that begin with "." are hidden. */
static uint32_t attributes(const char *name, const struct stat *st)
{
    return (S_ISDIR(st->st_mode) ? 0x10 : 0x20) | (name[0] == '.' ? 0x2 : 0);
}

static int next_entry(Search *s, WIN32_FIND_DATA *data)
{
    struct dirent *e;
    struct stat st;
    char path[4400];
    while ((e = readdir(s->dir))) {
        snprintf(path, sizeof path, "%s/%s", s->folder, e->d_name);
        if (fnmatch(s->pattern, e->d_name, 0) || lstat(path, &st))
            continue;
        uint64_t size = S_ISDIR(st.st_mode) ? 0 : (uint64_t)st.st_size;
        memset(data, 0, sizeof *data);
        data->attributes = attributes(e->d_name, &st);
        data->created = filetime(st.st_ctim);
        data->accessed = filetime(st.st_atim);
        data->written = filetime(st.st_mtim);
        data->sizeHigh = (uint32_t)(size >> 32);
        data->sizeLow = (uint32_t)size;
        snprintf(data->name, sizeof data->name, "%s", e->d_name);
        return 1;
    }
    return 0;
}

/* spec is "folder/pattern". */
intptr_t FindFirstFile(const char *spec, WIN32_FIND_DATA *data)
{
    Search *s = calloc(1, sizeof *s);
    const char *slash = strrchr(spec, '/');
    int folderLength = slash ? (slash == spec ? 1 : (int)(slash - spec)) : 1;
    snprintf(s->folder, sizeof s->folder, "%.*s", folderLength, slash ? spec : ".");
    snprintf(s->pattern, sizeof s->pattern, "%s", slash ? slash + 1 : spec);
    if (!(s->dir = opendir(s->folder))) {
        free(s);
        errno = ERROR_PATH_NOT_FOUND;
        return INVALID_HANDLE_VALUE;
    }
    if (!next_entry(s, data)) {
        closedir(s->dir);
        free(s);
        errno = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE_VALUE;
    }
    return (intptr_t)s;
}

int FindNextFile(intptr_t handle, WIN32_FIND_DATA *data)
{
    if (next_entry((Search *)handle, data))
        return 1;
    errno = ERROR_NO_MORE_FILES;
    return 0;
}

int FindClose(intptr_t handle)
{
    Search *s = (Search *)handle;
    closedir(s->dir);
    free(s);
    return 1;
}

/* name is "\\.\" then the folder that stands for the volume. */
intptr_t CreateFile(const char *name, uint32_t access, uint32_t share, void *security,
                    uint32_t disposition, uint32_t flags, void *templateFile)
{
    struct stat st;
    if (!strncmp(name, "\\\\.\\", 4))
        name += 4;
    if (stat(name, &st) || !S_ISDIR(st.st_mode)) {
        errno = ERROR_FILE_NOT_FOUND;
        return INVALID_HANDLE_VALUE;
    }
    char *paths[] = { (char *)name, NULL };
    Volume *v = calloc(1, sizeof *v);
    v->dev = st.st_dev;
    v->fts = fts_open(paths, FTS_PHYSICAL | FTS_XDEV | FTS_NOCHDIR, NULL);
    return (intptr_t)v;
}

/* UTF-8 to UTF-16; returns the number of 16-bit units. */
static size_t utf16(const unsigned char *s, uint16_t *out)
{
    size_t n = 0;
    while (*s) {
        uint32_t c = *s++;
        int extra = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= extra ? 0x7F >> (extra + 1) : 0x7F;
        for (; extra && (*s & 0xC0) == 0x80; extra--)
            c = (c << 6) | (*s++ & 0x3F);
        if (c >= 0x10000) {
            c -= 0x10000;
            out[n++] = (uint16_t)(0xD800 | (c >> 10));
            c = 0xDC00 | (c & 0x3FF);
        }
        out[n++] = (uint16_t)c;
    }
    return n;
}

/* FSCTL_QUERY_USN_JOURNAL fills USN_JOURNAL_DATA (NextUsn at offset 16). FSCTL_ENUM_USN_DATA gives
 * the next start reference, then one USN_RECORD_V2 per entry below the folder, the inode as file
 * reference; ERROR_HANDLE_EOF when none are left. */
int DeviceIoControl(intptr_t handle, uint32_t code, void *in, uint32_t inSize, void *out,
                    uint32_t outSize, uint32_t *returned, void *overlapped)
{
    Volume *v = (Volume *)handle;
    struct timespec now;
    uint64_t nextReference = 0;
    uint32_t used = 8;
    FTSENT *e;

    if (code == FSCTL_QUERY_USN_JOURNAL) {
        clock_gettime(CLOCK_REALTIME, &now);
        memset(out, 0, outSize);
        *(uint64_t *)((char *)out + 16) = ticks(now);
        *returned = outSize;
        return 1;
    }
    if (code != FSCTL_ENUM_USN_DATA) {
        errno = ERROR_INVALID_FUNCTION;
        return 0;
    }
    while ((e = v->pending ? v->pending : fts_read(v->fts))) {
        v->pending = NULL;
        if (e->fts_level == 0 || e->fts_info == FTS_DP || e->fts_info == FTS_NS || e->fts_info == FTS_ERR
            || e->fts_statp->st_dev != v->dev)
            continue;
        uint16_t name[256];
        size_t units = utf16((const unsigned char *)e->fts_name, name);
        uint32_t length = (offsetof(USN_RECORD_V2, FileName) + units * 2 + 7) & ~7u;
        if (used + length > outSize) {
            v->pending = e;
            break;
        }
        USN_RECORD_V2 *r = (USN_RECORD_V2 *)((char *)out + used);
        memset(r, 0, length);
        r->RecordLength = length;
        r->MajorVersion = 2;
        r->FileReferenceNumber = e->fts_statp->st_ino;
        r->ParentFileReferenceNumber = e->fts_parent->fts_statp->st_ino;
        r->TimeStamp = (int64_t)ticks(e->fts_statp->st_mtim);
        r->FileAttributes = attributes(e->fts_name, e->fts_statp);
        r->FileNameLength = (uint16_t)(units * 2);
        r->FileNameOffset = offsetof(USN_RECORD_V2, FileName);
        memcpy(r->FileName, name, units * 2);
        nextReference = r->FileReferenceNumber + 1;
        used += length;
    }
    if (used == 8) {
        errno = ERROR_HANDLE_EOF;
        return 0;
    }
    *(uint64_t *)out = nextReference;
    *returned = used;
    return 1;
}

int CloseHandle(intptr_t handle)
{
    Volume *v = (Volume *)handle;
    fts_close(v->fts);
    free(v);
    return 1;
}
