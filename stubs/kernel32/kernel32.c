/*
 * Stand-in for the two kernel32.dll profile (INI file) functions that the code reaches through
 * [DllImport("kernel32")] (018's XConfigManager, 005): GetPrivateProfileString and
 * WritePrivateProfileString. Mono on Linux resolves "kernel32" to libkernel32.so beside the
 * program, so gcc builds this file into that library. Strings arrive as UTF-8.
 *
 * Behaviour, as the callers use it: sections and keys match without regard to case, values are
 * trimmed of blanks and of one pair of surrounding quotes, a missing file, section or key gives
 * the default, and a result longer than the buffer is cut to size - 1 characters. Writing replaces
 * the key's value in place, or adds the key at the end of its section, or adds the section at the
 * end of the file, creating the file when it is missing. Backslashes in the path count as
 * separators, and a file's name matches without regard to case, as on Windows.
 */
#include <ctype.h>
#include <dirent.h>
#include <errno.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <unistd.h>

typedef struct {
    char **lines;
    int count;
    int crlf;
} ini_file;

static char *unix_path(const char *path)
{
    char *p = strdup(path), *c, *name;
    DIR *dir;
    struct dirent *entry;

    for (c = p; *c; c++)
        if (*c == '\\')
            *c = '/';
    /* A file that isn't there under this spelling is looked up in its folder regardless of case. */
    name = strrchr(p, '/');
    if (name && access(p, F_OK) != 0) {
        *name = '\0';
        dir = opendir(*p ? p : "/");
        *name = '/';
        while (dir && (entry = readdir(dir)) != NULL) {
            if (strcasecmp(entry->d_name, name + 1) == 0) {
                strcpy(name + 1, entry->d_name);
                break;
            }
        }
        if (dir)
            closedir(dir);
    }
    return p;
}

/* Reads the whole file into lines without their line ends; returns 0 when it cannot be opened. */
static int ini_load(const char *path, ini_file *ini)
{
    char *unixPath = unix_path(path);
    FILE *f = fopen(unixPath, "rb");
    char *data, *start, *c;
    long size;

    free(unixPath);
    memset(ini, 0, sizeof(*ini));
    if (!f)
        return 0;
    fseek(f, 0, SEEK_END);
    size = ftell(f);
    fseek(f, 0, SEEK_SET);
    data = malloc(size + 1);
    size = (long)fread(data, 1, size, f);
    fclose(f);
    data[size] = '\0';
    ini->crlf = strchr(data, '\r') != NULL;
    ini->lines = malloc(sizeof(char *) * (size + 1));
    for (start = c = data; ; c++) {
        if (*c == '\n' || *c == '\0') {
            int end = *c == '\0';
            long len = c - start;
            if (len > 0 && start[len - 1] == '\r')
                len--;
            if (!(end && len == 0)) {
                ini->lines[ini->count] = malloc(len + 1);
                memcpy(ini->lines[ini->count], start, len);
                ini->lines[ini->count][len] = '\0';
                ini->count++;
            }
            if (end)
                break;
            start = c + 1;
        }
    }
    free(data);
    return 1;
}

static void ini_free(ini_file *ini)
{
    int i;
    for (i = 0; i < ini->count; i++)
        free(ini->lines[i]);
    free(ini->lines);
}

/* Copies s without leading and trailing blanks into a new string. */
static char *trimmed(const char *s, size_t len)
{
    char *r;
    while (len > 0 && isspace((unsigned char)*s)) {
        s++;
        len--;
    }
    while (len > 0 && isspace((unsigned char)s[len - 1]))
        len--;
    r = malloc(len + 1);
    memcpy(r, s, len);
    r[len] = '\0';
    return r;
}

/* Returns the section name of a "[name]" line, or NULL for any other line. */
static char *section_of(const char *line)
{
    char *t = trimmed(line, strlen(line)), *r = NULL;
    size_t len = strlen(t);
    if (len >= 2 && t[0] == '[' && t[len - 1] == ']')
        r = trimmed(t + 1, len - 2);
    free(t);
    return r;
}

/* Returns the key of a "key=value" line, or NULL for any other line. */
static char *key_of(const char *line)
{
    const char *eq = strchr(line, '=');
    if (!eq || line[0] == ';')
        return NULL;
    return trimmed(line, eq - line);
}

/* Finds the line of the section header (or -1), of the key inside it (or -1) and the section's
 * last line that is not blank, after which a new key goes. */
static void ini_find(ini_file *ini, const char *section, const char *key, int *sectionLine, int *keyLine, int *lastLine)
{
    int i, inSection = 0;
    *sectionLine = *keyLine = *lastLine = -1;
    for (i = 0; i < ini->count; i++) {
        char *name = section_of(ini->lines[i]);
        if (name) {
            if (inSection) {
                free(name);
                return;
            }
            inSection = *sectionLine < 0 && strcasecmp(name, section) == 0;
            if (inSection)
                *sectionLine = *lastLine = i;
            free(name);
        } else if (inSection && *keyLine < 0) {
            if (strspn(ini->lines[i], " \t") < strlen(ini->lines[i]))
                *lastLine = i;
            char *k = key_of(ini->lines[i]);
            if (k && strcasecmp(k, key) == 0)
                *keyLine = i;
            free(k);
        }
    }
}

static int copy_out(const char *value, char *buffer, int size)
{
    size_t len = strlen(value);
    if (size <= 0 || !buffer)
        return 0;
    if ((int)len > size - 1)
        len = size - 1;
    memcpy(buffer, value, len);
    buffer[len] = '\0';
    return (int)len;
}

int GetPrivateProfileString(const char *section, const char *key, const char *def, char *retVal, int size, const char *filePath)
{
    ini_file ini;
    int sectionLine, keyLine, lastLine, result;
    char *value;

    if (section && key && filePath && ini_load(filePath, &ini)) {
        ini_find(&ini, section, key, &sectionLine, &keyLine, &lastLine);
        if (keyLine >= 0) {
            const char *line = ini.lines[keyLine];
            value = trimmed(strchr(line, '=') + 1, strlen(strchr(line, '=') + 1));
            size_t len = strlen(value);
            if (len >= 2 && (value[0] == '"' || value[0] == '\'') && value[len - 1] == value[0]) {
                memmove(value, value + 1, len - 2);
                value[len - 2] = '\0';
            }
            result = copy_out(value, retVal, size);
            free(value);
            ini_free(&ini);
            return result;
        }
        ini_free(&ini);
    }
    value = trimmed(def ? def : "", def ? strlen(def) : 0);
    result = copy_out(value, retVal, size);
    free(value);
    return result;
}

int WritePrivateProfileString(const char *section, const char *key, const char *value, const char *filePath)
{
    ini_file ini;
    int sectionLine, keyLine, lastLine, i;
    char *unixPath, *newLine;
    const char *eol;
    FILE *f;

    if (!section || !key || !value || !filePath) {
        errno = EINVAL;
        return 0;
    }
    if (!ini_load(filePath, &ini))
        ini.crlf = 1;
    eol = ini.crlf ? "\r\n" : "\n";
    ini_find(&ini, section, key, &sectionLine, &keyLine, &lastLine);

    newLine = malloc(strlen(key) + strlen(value) + 2);
    sprintf(newLine, "%s=%s", key, value);

    unixPath = unix_path(filePath);
    f = fopen(unixPath, "wb");
    free(unixPath);
    if (!f) {
        free(newLine);
        ini_free(&ini);
        return 0;
    }
    for (i = 0; i < ini.count; i++) {
        if (i == keyLine)
            fprintf(f, "%s%s", newLine, eol);
        else
            fprintf(f, "%s%s", ini.lines[i], eol);
        if (keyLine < 0 && i == lastLine)
            fprintf(f, "%s%s", newLine, eol);
    }
    if (sectionLine < 0)
        fprintf(f, "[%s]%s%s%s", section, eol, newLine, eol);
    fclose(f);
    free(newLine);
    ini_free(&ini);
    return 1;
}
