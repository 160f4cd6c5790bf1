/*
 * Stand-in for the Windows share functions (Netapi32.dll NetShareAdd/NetShareDel/NetShareSetInfo
 * and advapi32.dll SetNamedSecurityInfoW for SE_LMSHARE) that Alvotor.Win32.LMShareTool and
 * GeneralSecurity call; this machine has no such network shares. Mono finds these as libNetapi32.so and
 * libadvapi32.so. Each share is kept as a file <name> in $LMSHARES_DIR (default /tmp/lmshares):
 * line 1 path, line 2 remark, line 3 the number of ACEs of the last DACL set on it.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>

#define NERR_Success 0
#define ERROR_INVALID_PARAMETER 87
#define ERROR_INVALID_ACL 1336
#define NERR_UnknownDevDir 2116
#define NERR_DuplicateShare 2118
#define NERR_NetNameNotFound 2310
#define SE_LMSHARE 5

typedef uint16_t wchar16;

typedef struct {
    wchar16 *netname;
    uint32_t type;
    wchar16 *remark;
    uint32_t permissions;
    int32_t max_uses;
    uint32_t current_uses;
    wchar16 *path;
    wchar16 *passwd;
} SHARE_INFO_2;

typedef struct {
    wchar16 *remark;
} SHARE_INFO_1004;

static void narrow(const wchar16 *w, char *out, size_t size)
{
    size_t i = 0;
    if (w != NULL)
        for (; w[i] != 0 && i + 1 < size; i++)
            out[i] = (w[i] < 128 && w[i] != '/') ? (char)w[i] : '_';
    out[i] = 0;
}

static void narrow_path(const wchar16 *w, char *out, size_t size)
{
    size_t i = 0;
    if (w != NULL)
        for (; w[i] != 0 && i + 1 < size; i++)
            out[i] = w[i] < 128 ? (char)w[i] : '?';
    out[i] = 0;
}

static void share_file(const char *name, char *out, size_t size)
{
    const char *dir = getenv("LMSHARES_DIR");
    if (dir == NULL || dir[0] == 0) dir = "/tmp/lmshares";
    mkdir(dir, 0777);
    snprintf(out, size, "%s/%s", dir, name);
}

static int read_share(const char *file, char *path, char *remark, char *acl, size_t size)
{
    FILE *f = fopen(file, "r");
    if (f == NULL) return 0;
    path[0] = remark[0] = acl[0] = 0;
    if (fgets(path, size, f)) path[strcspn(path, "\n")] = 0;
    if (fgets(remark, size, f)) remark[strcspn(remark, "\n")] = 0;
    if (fgets(acl, size, f)) acl[strcspn(acl, "\n")] = 0;
    fclose(f);
    return 1;
}

static int write_share(const char *file, const char *path, const char *remark, const char *acl)
{
    FILE *f = fopen(file, "w");
    if (f == NULL) return 0;
    fprintf(f, "%s\n%s\n%s\n", path, remark, acl);
    fclose(f);
    return 1;
}

int NetShareAdd(const wchar16 *server, uint32_t level, SHARE_INFO_2 *buf, uint32_t *parm_err)
{
    char name[256], path[1024], remark[1024], file[1400];
    struct stat st;
    if (parm_err) *parm_err = 0;
    if (level != 2 || buf == NULL || buf->netname == NULL || buf->path == NULL) return ERROR_INVALID_PARAMETER;
    narrow(buf->netname, name, sizeof name);
    narrow_path(buf->path, path, sizeof path);
    narrow_path(buf->remark, remark, sizeof remark);
    if (stat(path, &st) != 0 || !S_ISDIR(st.st_mode)) return NERR_UnknownDevDir;
    share_file(name, file, sizeof file);
    if (stat(file, &st) == 0) return NERR_DuplicateShare;
    return write_share(file, path, remark, "") ? NERR_Success : ERROR_INVALID_PARAMETER;
}

int NetShareDel(const wchar16 *server, const wchar16 *netname, uint32_t reserved)
{
    char name[256], file[1400];
    narrow(netname, name, sizeof name);
    share_file(name, file, sizeof file);
    return remove(file) == 0 ? NERR_Success : NERR_NetNameNotFound;
}

int NetShareSetInfo(const wchar16 *server, const wchar16 *netname, uint32_t level, SHARE_INFO_1004 *buf, uint32_t *parm_err)
{
    char name[256], file[1400], path[1024], remark[1024], acl[1024];
    if (parm_err) *parm_err = 0;
    if (level != 1004 || buf == NULL) return ERROR_INVALID_PARAMETER;
    narrow(netname, name, sizeof name);
    share_file(name, file, sizeof file);
    if (!read_share(file, path, remark, acl, sizeof path)) return NERR_NetNameNotFound;
    narrow_path(buf->remark, remark, sizeof remark);
    return write_share(file, path, remark, acl) ? NERR_Success : ERROR_INVALID_PARAMETER;
}

/* advapi32: only the DACL of an SE_LMSHARE object is kept. */
uint32_t SetNamedSecurityInfoW(const wchar16 *objectName, int32_t objectType, uint32_t securityInfo,
                               void *owner, void *group, const uint8_t *dacl, void *sacl)
{
    char name[256], file[1400], path[1024], remark[1024], acl[1024];
    uint16_t aclSize, aceCount;
    if (objectType != SE_LMSHARE || dacl == NULL) return ERROR_INVALID_PARAMETER;
    aclSize = (uint16_t)(dacl[2] | (dacl[3] << 8));
    aceCount = (uint16_t)(dacl[4] | (dacl[5] << 8));
    if ((dacl[0] != 2 && dacl[0] != 4) || aclSize < 8) return ERROR_INVALID_ACL;
    narrow(objectName, name, sizeof name);
    share_file(name, file, sizeof file);
    if (!read_share(file, path, remark, acl, sizeof path)) return NERR_NetNameNotFound;
    snprintf(acl, sizeof acl, "%u", aceCount);
    return write_share(file, path, remark, acl) ? NERR_Success : ERROR_INVALID_PARAMETER;
}
