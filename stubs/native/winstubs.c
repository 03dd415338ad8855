/*
 * Stand-in for the Windows DLL functions that the programs call through P/Invoke and that do not
 * exist off Windows. Mono maps each DLL here by the <dllmap> entries of the program's app.config.
 * Each function is a plain stand-in for the host (see each group below), except the registry ones of advapi32, which hand
 * the call to the managed stand-in (stubs/managed/Advapi32.cs) through Mono's embedding API so that
 * it is done on the registry Mono serves.
 */
#include <dlfcn.h>
#include <errno.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>

typedef uint16_t WCHAR;
typedef uint32_t UINT;
typedef int32_t LONG;
typedef int32_t BOOL;

#define ERROR_INVALID_FUNCTION 1
#define ERROR_NO_MORE_ITEMS 259
#define ERROR_NOT_ALL_ASSIGNED 1300
#define ERROR_PRIVILEGE_NOT_HELD 1314
#define ERROR_UNKNOWN_PRODUCT 1605

/* msi.dll: no product is installed on this machine. */
UINT MsiEnumProductsW(UINT index, WCHAR *productCode) { return ERROR_NO_MORE_ITEMS; }
UINT MsiGetProductInfoW(const WCHAR *product, const WCHAR *property, WCHAR *value, UINT *length) { return ERROR_UNKNOWN_PRODUCT; }

/* advapi32 and kernel32 privileges: the token opens, but no privilege is held here. */
BOOL OpenProcessToken(void *process, UINT access, void **token) { *token = (void *)1; return 1; }
BOOL LookupPrivilegeValueW(const WCHAR *system, const WCHAR *name, int64_t *luid) { *luid = 0; return 1; }
BOOL AdjustTokenPrivileges(void *token, BOOL disableAll, void *newState, UINT length, void *previous, UINT *returned)
{
    errno = ERROR_NOT_ALL_ASSIGNED; /* what Mono reads back as the last Win32 error */
    return 1;
}
BOOL CloseHandle(void *handle) { return 1; }

/* shell32, comctl32 and user32: the shell has no icon, image list or string resource here. */
LONG SHGetStockIconInfo(UINT id, UINT flags, void *info) { return (LONG)0x80004005; /* E_FAIL */ }
void *SHGetFileInfoW(const WCHAR *path, UINT attributes, void *info, UINT size, UINT flags) { return NULL; }
UINT ExtractIconExW(const WCHAR *file, int index, void **large, void **small, UINT count) { return 0; }
void *ImageList_LoadImageW(void *instance, const void *name, int cx, int grow, UINT mask, UINT type, UINT flags) { return NULL; }
BOOL ImageList_Remove(void *list, int index) { return 0; }
BOOL DestroyIcon(void *icon) { return 1; }
int LoadStringW(void *instance, UINT id, WCHAR *buffer, int size) { return 0; }
/* Window messages: the managed controls do the work here, so a message changes nothing. */
intptr_t SendMessage(void *window, UINT message, intptr_t wParam, intptr_t lParam) { return 0; }
intptr_t SendMessageA(void *window, UINT message, intptr_t wParam, intptr_t lParam) { return 0; }
intptr_t SendMessageW(void *window, UINT message, intptr_t wParam, intptr_t lParam) { return 0; }
/* uxtheme: no visual styles here; the theme is taken as applied. */
LONG SetWindowTheme(void *window, const void *subApp, const void *subIdList) { return 0; }
/* kernel32: no Windows module can be loaded here. */
void *LoadLibraryExW(const WCHAR *file, void *reserved, UINT flags) { return NULL; }
BOOL FreeLibrary(void *module) { return 1; }
void *GetModuleHandle(const WCHAR *name) { return NULL; }
void *GetModuleHandleW(const WCHAR *name) { return NULL; }

/* shlwapi: looks the file up as a path, then in each folder of PATH; the full path replaces the
 * name in the caller's buffer (MAX_PATH characters, in the platform's character set). */
BOOL PathFindOnPathA(char *file, const char **otherDirs)
{
    char candidate[4096];
    if (!file || !*file) return 0;
    if (strchr(file, '/') && access(file, F_OK) == 0) return 1;
    const char *path = getenv("PATH");
    while (path && *path)
    {
        const char *end = strchr(path, ':');
        size_t length = end ? (size_t)(end - path) : strlen(path);
        if (length && snprintf(candidate, sizeof candidate, "%.*s/%s", (int)length, path, file) < (int)sizeof candidate
            && access(candidate, F_OK) == 0 && strlen(candidate) < 260)
        {
            strcpy(file, candidate);
            return 1;
        }
        path = end ? end + 1 : NULL;
    }
    return 0;
}
BOOL PathFindOnPath(char *file, const char **otherDirs) { return PathFindOnPathA(file, otherDirs); }

/* aclui and authz: the permissions dialog cannot open here. */
BOOL EditSecurity(void *owner, void *information) { errno = 120; /* ERROR_CALL_NOT_IMPLEMENTED */ return 0; }
BOOL AuthzInitializeResourceManager(UINT flags, void *check, void *compute, void *freeGroups, const WCHAR *name, void **manager)
{
    *manager = NULL;
    errno = 120;
    return 0;
}
BOOL AuthzFreeResourceManager(void *manager) { return 1; }

/* Hive files need the backup and restore privileges, which no one holds here. */
LONG RegSaveKeyW(void *key, const WCHAR *file, void *security) { return ERROR_PRIVILEGE_NOT_HELD; }
LONG RegLoadKeyW(void *key, const WCHAR *subKey, const WCHAR *file) { return ERROR_PRIVILEGE_NOT_HELD; }
LONG RegUnLoadKeyW(void *key, const WCHAR *subKey) { return ERROR_PRIVILEGE_NOT_HELD; }
/* The program names these three without the W. */
LONG RegSaveKey(void *key, const WCHAR *file, void *security) { return ERROR_PRIVILEGE_NOT_HELD; }
LONG RegLoadKey(void *key, const WCHAR *subKey, const WCHAR *file) { return ERROR_PRIVILEGE_NOT_HELD; }
LONG RegUnLoadKey(void *key, const WCHAR *subKey) { return ERROR_PRIVILEGE_NOT_HELD; }

/*
 * wtsapi32, kernel32 and advapi32 for the custom actions: the signed-in user is the one user that
 * runs here. Its token is its user id plus one; its SID is that of a Unix user, S-1-22-1-<uid>;
 * a program started as that user is started as this process's user.
 */
#define TokenUser 1

UINT WTSGetActiveConsoleSessionId(void) { return 1; }
BOOL WTSQueryUserToken(UINT session, void **token) { *token = (void *)(uintptr_t)(getuid() + 1); return 1; }

BOOL GetTokenInformation(void *token, UINT infoClass, void *info, UINT length, UINT *returned)
{
    /* TOKEN_USER (the SID's address and its attributes), then the SID itself. */
    size_t head = 2 * sizeof(void *);
    uint32_t uid = (uint32_t)((uintptr_t)token - 1);
    uint8_t sid[16] = { 1, 2, 0, 0, 0, 0, 0, 22, 1, 0, 0, 0 };
    *returned = (UINT)(head + sizeof sid);
    if (infoClass != TokenUser || !token) { errno = 87; /* ERROR_INVALID_PARAMETER */ return 0; }
    if (length < *returned) { errno = 122; /* ERROR_INSUFFICIENT_BUFFER */ return 0; }
    memcpy(sid + 12, &uid, sizeof uid);
    memcpy((uint8_t *)info + head, sid, sizeof sid);
    *(void **)info = (uint8_t *)info + head;
    *(UINT *)((uint8_t *)info + sizeof(void *)) = 0;
    return 1;
}

/* UTF-16 to a new UTF-8 string. */
static char *utf8(const WCHAR *text)
{
    size_t length = 0, out = 0;
    while (text[length]) length++;
    char *result = malloc(length * 3 + 1);
    for (size_t i = 0; i < length; i++)
    {
        uint32_t c = text[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < length) c = 0x10000 + ((c - 0xD800) << 10) + (text[++i] - 0xDC00);
        if (c < 0x80) result[out++] = (char)c;
        else if (c < 0x800) { result[out++] = (char)(0xC0 | c >> 6); result[out++] = (char)(0x80 | (c & 0x3F)); }
        else if (c < 0x10000) { result[out++] = (char)(0xE0 | c >> 12); result[out++] = (char)(0x80 | (c >> 6 & 0x3F)); result[out++] = (char)(0x80 | (c & 0x3F)); }
        else { result[out++] = (char)(0xF0 | c >> 18); result[out++] = (char)(0x80 | (c >> 12 & 0x3F)); result[out++] = (char)(0x80 | (c >> 6 & 0x3F)); result[out++] = (char)(0x80 | (c & 0x3F)); }
    }
    result[out] = 0;
    return result;
}

typedef struct { void *process, *thread; UINT processId, threadId; } PROCESS_INFORMATION;

BOOL CreateProcessAsUserW(void *token, const WCHAR *application, WCHAR *commandLine, void *processAttributes, void *threadAttributes,
    BOOL inheritHandles, UINT flags, void *environment, const WCHAR *directory, void *startupInfo, PROCESS_INFORMATION *info)
{
    if (!token || !application) { errno = 87; return 0; }
    char *path = utf8(application), *folder = directory ? utf8(directory) : NULL;
    if (access(path, X_OK) != 0) { free(path); free(folder); errno = 2; /* ERROR_FILE_NOT_FOUND */ return 0; }
    pid_t pid = fork();
    if (pid == 0)
    {
        if (folder && chdir(folder) != 0) _exit(126);
        execl(path, path, (char *)NULL);
        _exit(127);
    }
    free(path);
    free(folder);
    if (pid < 0) { errno = 8; /* ERROR_NOT_ENOUGH_MEMORY */ return 0; }
    info->process = (void *)(intptr_t)pid;
    info->thread = NULL;
    info->processId = (UINT)pid;
    info->threadId = 0;
    return 1;
}

/* Mono's embedding API, found in the running process. */
static void *mono(const char *name) { return dlsym(RTLD_DEFAULT, name); }

struct found { void *assembly; };

static void find_program(void *assembly, void *data)
{
    struct found *found = data;
    void *name = ((void *(*)(void *))mono("mono_assembly_get_name"))(assembly);
    if (!found->assembly && strcmp(((const char *(*)(void *))mono("mono_assembly_name_get_name"))(name), "RegeditSharp") == 0)
        found->assembly = assembly;
}

/* Calls the static method of RegeditSharp.Stubs.Advapi32 and gives the int it returns. */
static LONG call_managed(const char *method, int count, void **args)
{
    static void *klass;
    if (!klass)
    {
        struct found found = { 0 };
        ((void (*)(void (*)(void *, void *), void *))mono("mono_assembly_foreach"))(find_program, &found);
        if (!found.assembly) return ERROR_INVALID_FUNCTION;
        void *image = ((void *(*)(void *))mono("mono_assembly_get_image"))(found.assembly);
        klass = ((void *(*)(void *, const char *, const char *))mono("mono_class_from_name"))(image, "RegeditSharp.Stubs", "Advapi32");
        if (!klass) return ERROR_INVALID_FUNCTION;
    }
    void *target = ((void *(*)(void *, const char *, int))mono("mono_class_get_method_from_name"))(klass, method, count);
    void *exception = NULL;
    void *result = ((void *(*)(void *, void *, void **, void **))mono("mono_runtime_invoke"))(target, NULL, args, &exception);
    if (exception || !result) return ERROR_INVALID_FUNCTION;
    return *(LONG *)((void *(*)(void *))mono("mono_object_unbox"))(result);
}

static void *new_string(const WCHAR *text)
{
    int32_t length = 0;
    if (!text) return NULL;
    while (text[length]) length++;
    void *domain = ((void *(*)(void))mono("mono_domain_get"))();
    return ((void *(*)(void *, const WCHAR *, int32_t))mono("mono_string_new_utf16"))(domain, text, length);
}

LONG RegSetValueExW(void *key, const WCHAR *name, UINT reserved, UINT type, const uint8_t *data, UINT size)
{
    void *domain = ((void *(*)(void))mono("mono_domain_get"))();
    void *bytes = ((void *(*)(void *, void *, uintptr_t))mono("mono_array_new"))(domain, ((void *(*)(void))mono("mono_get_byte_class"))(), size);
    if (size) memcpy(((char *(*)(void *, int, uintptr_t))mono("mono_array_addr_with_size"))(bytes, 1, 0), data, size);
    intptr_t handle = (intptr_t)key;
    int32_t kind = (int32_t)type;
    void *args[] = { &handle, new_string(name), &kind, bytes };
    return call_managed("RegSetValueEx", 4, args);
}

LONG RegOpenKeyExW(void *key, const WCHAR *subKey, UINT options, UINT access, void **result)
{
    intptr_t handle = (intptr_t)key, opened = 0;
    int32_t desired = (int32_t)access;
    void *args[] = { &handle, new_string(subKey), &desired, &opened };
    LONG status = call_managed("RegOpenKeyEx", 4, args);
    *result = (void *)opened;
    return status;
}

LONG RegQueryInfoKeyW(void *key, WCHAR *className, UINT *classLength, UINT *reserved, UINT *subKeys, UINT *maxSubKeyLength,
    UINT *maxClassLength, UINT *values, UINT *maxValueNameLength, UINT *maxValueLength, UINT *securityLength, int64_t *lastWriteTime)
{
    intptr_t handle = (intptr_t)key;
    int64_t time = 0;
    void *args[] = { &handle, &time };
    LONG status = call_managed("RegQueryInfoKey", 2, args);
    if (lastWriteTime) *lastWriteTime = time;
    return status;
}

LONG RegQueryValueExW(void *key, const WCHAR *name, UINT *reserved, UINT *type, uint8_t *data, UINT *size)
{
    intptr_t handle = (intptr_t)key;
    int32_t kind = 0;
    void *bytes = NULL;
    void *args[] = { &handle, new_string(name), &kind, &bytes };
    LONG status = call_managed("RegQueryValueEx", 4, args);
    if (status != 0) return status;
    UINT length = (UINT)((uintptr_t (*)(void *))mono("mono_array_length"))(bytes);
    if (type) *type = (UINT)kind;
    /* As Windows: no buffer asks for the size, too small a buffer gets ERROR_MORE_DATA. */
    if (data && size && *size < length) status = 234;
    else if (data && length) memcpy(data, ((char *(*)(void *, int, uintptr_t))mono("mono_array_addr_with_size"))(bytes, 1, 0), length);
    if (size) *size = length;
    return status;
}
