/*
 * libadvapi32: stand-in for the three advapi32 registry calls that SerialPorts (001) makes
 * (RegOpenKeyEx, RegQueryValueExW, RegCloseKey). It reads the same store that Mono's
 * Microsoft.Win32.Registry reads: HKEY_LOCAL_MACHINE\A\B is the file
 * $MONO_REGISTRY_PATH/LocalMachine/a/b/values.xml (default /etc/mono/registry), with lines
 * <value name="NAME" type="string">DATA</value>. Only string values are read.
 * serialcomm.sh writes the SERIALCOMM key there.
 */
#include <ctype.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define ERROR_SUCCESS 0
#define ERROR_FILE_NOT_FOUND 2
#define ERROR_MORE_DATA 234
#define HKEY_LOCAL_MACHINE 0x80000002u
#define REG_SZ 1

/* UTF-16 string from the caller, as ASCII (names of keys and values are plain ASCII) */
static void narrow(const uint16_t *s, char *out, int max)
{
    int i = 0;
    while (s[i] && i < max - 1)
    {
        out[i] = (char)s[i];
        i++;
    }
    out[i] = 0;
}

int RegOpenKeyEx(uintptr_t hKey, const uint16_t *subKey, uint32_t options, int sam, uintptr_t *phkResult)
{
    char key[512], *path = malloc(1024);
    const char *store = getenv("MONO_REGISTRY_PATH");
    *phkResult = 0;
    if (hKey != HKEY_LOCAL_MACHINE || subKey == NULL)
    {
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    narrow(subKey, key, sizeof(key));
    for (char *c = key; *c; c++)
        *c = *c == '\\' ? '/' : (char)tolower((unsigned char)*c);
    snprintf(path, 1024, "%s/LocalMachine/%s/values.xml", store ? store : "/etc/mono/registry", key);
    FILE *f = fopen(path, "r");
    if (f == NULL)
    {
        free(path);
        return ERROR_FILE_NOT_FOUND;
    }
    fclose(f);
    *phkResult = (uintptr_t)path;
    return ERROR_SUCCESS;
}

int RegQueryValueExW(uintptr_t hKey, const uint16_t *valueName, int reserved, uint32_t *type,
                     uint16_t *data, uint32_t *cbData)
{
    char name[512], pattern[520];
    FILE *f = hKey ? fopen((const char *)hKey, "r") : NULL;
    if (f == NULL || valueName == NULL)
    {
        if (f)
            fclose(f);
        return ERROR_FILE_NOT_FOUND;
    }
    fseek(f, 0, SEEK_END);
    long size = ftell(f);
    char *text = malloc(size + 1);
    rewind(f);
    text[fread(text, 1, size, f)] = 0;
    fclose(f);
    narrow(valueName, name, sizeof(name));
    snprintf(pattern, sizeof(pattern), "name=\"%s\"", name);
    char *p = strstr(text, pattern), *end = NULL;
    int result = ERROR_FILE_NOT_FOUND;
    if (p != NULL && (p = strchr(p, '>')) != NULL && (end = strstr(++p, "</value>")) != NULL)
    {
        uint32_t need = (uint32_t)(end - p + 1) * 2;
        *type = REG_SZ;
        result = ERROR_MORE_DATA;
        if (data != NULL && *cbData >= need)
        {
            for (int i = 0; p + i < end; i++)
                data[i] = (unsigned char)p[i];
            data[end - p] = 0;
            result = ERROR_SUCCESS;
        }
        *cbData = need;
    }
    free(text);
    return result;
}

int RegCloseKey(uintptr_t hKey)
{
    free((void *)hKey);
    return ERROR_SUCCESS;
}
