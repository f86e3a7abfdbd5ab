/*
 * Stand-in for the native SolFS driver library (SolFSDrv.dll), which installs a Windows file
 * system driver: a device, so it is not rebuilt. This plain library exports only what the
 * installer's jobs reach (StorageInstall, StorageUninstall, StorageInitialize) and does plain
 * file work instead: an install checks the cab file, records the program's modules in a file
 * under the install path and in a registry folder (SOLFS_REGISTRY, else ~/.solfs), and never asks
 * for a restart. Strings arrive as SolFSImport marshals them: the program name as a narrow
 * string, paths as UTF-16; Windows backslashes in paths are read as '/'.
 */
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/stat.h>
#include <unistd.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_INVALID_PARAMETER 87
#define ERROR_UNKNOWN_PRODUCT 1605

/* UTF-16 to UTF-8, with '\' turned into '/'; NULL for a missing or empty string. */
static char *path_from_utf16(const uint16_t *s)
{
    size_t n = 0, o = 0;
    char *out;
    if (s == NULL || s[0] == 0)
        return NULL;
    while (s[n])
        n++;
    out = malloc(n * 4 + 1);
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c == '\\')
            c = '/';
        if (c < 0x80) {
            out[o++] = (char)c;
        } else if (c < 0x800) {
            out[o++] = (char)(0xC0 | (c >> 6));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else if (c < 0x10000) {
            out[o++] = (char)(0xE0 | (c >> 12));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        } else {
            out[o++] = (char)(0xF0 | (c >> 18));
            out[o++] = (char)(0x80 | ((c >> 12) & 0x3F));
            out[o++] = (char)(0x80 | ((c >> 6) & 0x3F));
            out[o++] = (char)(0x80 | (c & 0x3F));
        }
    }
    out[o] = 0;
    return out;
}

static int make_dirs(const char *path)
{
    char buf[4096];
    snprintf(buf, sizeof buf, "%s", path);
    for (char *p = buf + 1; *p; p++) {
        if (*p == '/') {
            *p = 0;
            if (mkdir(buf, 0755) != 0 && errno != EEXIST)
                return -1;
            *p = '/';
        }
    }
    return (mkdir(buf, 0755) != 0 && errno != EEXIST) ? -1 : 0;
}

/* The registry entry of a program: the file that holds its install path. */
static void registry_entry(const char *program, char *buf, size_t size)
{
    const char *dir = getenv("SOLFS_REGISTRY");
    char home[4096];
    if (dir == NULL || dir[0] == 0) {
        snprintf(home, sizeof home, "%s/.solfs", getenv("HOME") ? getenv("HOME") : "/tmp");
        dir = home;
    }
    make_dirs(dir);
    snprintf(buf, size, "%s/%s", dir, program);
}

static int valid_program(const char *program)
{
    return program != NULL && program[0] != 0 && strchr(program, '/') == NULL && strchr(program, '\\') == NULL;
}

int StorageInstall(const char *ProgramName, const uint16_t *CabFileName, const uint16_t *PathToInstall,
                   uint8_t SupportPnP, uint32_t ModulesToInstall, uint32_t *RebootNeeded)
{
    char *cab = path_from_utf16(CabFileName), *path = path_from_utf16(PathToInstall);
    char entry[4096], record[4096];
    struct stat st;
    int result = ERROR_SUCCESS;
    FILE *f;

    if (RebootNeeded)
        *RebootNeeded = 0;
    if (!valid_program(ProgramName) || path == NULL)
        result = ERROR_INVALID_PARAMETER;
    else if (cab == NULL || stat(cab, &st) != 0 || !S_ISREG(st.st_mode))
        result = ERROR_FILE_NOT_FOUND;
    else if (make_dirs(path) != 0)
        result = ERROR_INVALID_PARAMETER;
    if (result == ERROR_SUCCESS) {
        snprintf(record, sizeof record, "%s/%s.modules", path, ProgramName);
        f = fopen(record, "w");
        if (f == NULL) {
            result = ERROR_INVALID_PARAMETER;
        } else {
            fprintf(f, "modules=%u\npnp=%u\ncab=%s\n", ModulesToInstall, SupportPnP ? 1u : 0u, cab);
            fclose(f);
            registry_entry(ProgramName, entry, sizeof entry);
            f = fopen(entry, "w");
            if (f == NULL) {
                result = ERROR_INVALID_PARAMETER;
            } else {
                fprintf(f, "%s\n", path);
                fclose(f);
            }
        }
    }
    free(cab);
    free(path);
    return result;
}

int StorageUninstall(const char *ProgramName, const uint16_t *CabFileName, const uint16_t *PathToInstall,
                     uint32_t *RebootNeeded)
{
    char *path = path_from_utf16(PathToInstall);
    char entry[4096], record[4096], installed[4096] = "";
    int result = ERROR_SUCCESS;
    FILE *f;

    (void)CabFileName;
    if (RebootNeeded)
        *RebootNeeded = 0;
    if (!valid_program(ProgramName) || path == NULL) {
        free(path);
        return ERROR_INVALID_PARAMETER;
    }
    registry_entry(ProgramName, entry, sizeof entry);
    f = fopen(entry, "r");
    if (f != NULL) {
        if (fgets(installed, sizeof installed, f) != NULL)
            installed[strcspn(installed, "\n")] = 0;
        fclose(f);
    }
    if (strcmp(installed, path) != 0) {
        result = ERROR_UNKNOWN_PRODUCT;
    } else {
        snprintf(record, sizeof record, "%s/%s.modules", path, ProgramName);
        unlink(record);
        unlink(entry);
        rmdir(path);
    }
    free(path);
    return result;
}

int StorageInitialize(const char *ProgramName)
{
    char entry[4096];
    struct stat st;
    if (!valid_program(ProgramName))
        return ERROR_INVALID_PARAMETER;
    registry_entry(ProgramName, entry, sizeof entry);
    return stat(entry, &st) == 0 ? ERROR_SUCCESS : ERROR_UNKNOWN_PRODUCT;
}
