/*
 * Stand-in for the Windows host libraries that the project reaches through DllImport:
 * Gauche.dll (executeStdWOutput, ConnectDebugLog, DisconnectDebugLog), wincommon.dll (the CC_*
 * credential cache) and ADVAPI32.DLL (SetServiceStatus). Mono maps those names to this library
 * through the <dllmap> entries of FenvoLio.dll.config, SyriRix.exe.config and
 * RecoveryManagerOnlineUpgradeService.exe.config. SetServiceStatus answers success. Every Gauche
 * command and credential-cache call is handed to the storage system stand-in (HostStandIn.exe,
 * run under mono with this process's environment): the call name and its strings go to its stdin
 * and its answer comes back on stdout, each field UTF-8 and ending in a NUL byte; the answer's
 * first field is the call's result. Calls are serialised on the state file (flock). Strings come
 * in as UTF-16; out strings are malloc'ed UTF-16, which Marshal.FreeCoTaskMem frees under Mono.
 */
#define _GNU_SOURCE
#include <fcntl.h>
#include <spawn.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/file.h>
#include <sys/wait.h>
#include <unistd.h>

#ifndef STANDIN_EXE
#error "build with -DSTANDIN_EXE=<path of HostStandIn.exe> (see Makefile)"
#endif

extern char **environ;
typedef uint16_t wchar16;

/* File named by ConnectDebugLog; each Gauche command and reply is appended to it. */
static char *g_debugLog;

static char *to_utf8(const wchar16 *s)
{
    size_t n = 0;
    while (s && s[n]) n++;
    char *o = malloc(n * 3 + 1), *p = o;
    for (size_t i = 0; i < n; i++) {
        uint32_t c = s[i];
        if (c >= 0xD800 && c < 0xDC00 && i + 1 < n && s[i + 1] >= 0xDC00 && s[i + 1] < 0xE000)
            c = 0x10000 + ((c - 0xD800) << 10) + (s[++i] - 0xDC00);
        if (c < 0x80) *p++ = c;
        else if (c < 0x800) { *p++ = 0xC0 | c >> 6; *p++ = 0x80 | (c & 0x3F); }
        else if (c < 0x10000) { *p++ = 0xE0 | c >> 12; *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
        else { *p++ = 0xF0 | c >> 18; *p++ = 0x80 | (c >> 12 & 0x3F); *p++ = 0x80 | (c >> 6 & 0x3F); *p++ = 0x80 | (c & 0x3F); }
    }
    *p = 0;
    return o;
}

static wchar16 *to_utf16(const char *s)
{
    const unsigned char *u = (const unsigned char *)(s ? s : "");
    wchar16 *o = malloc((strlen((const char *)u) + 1) * sizeof(wchar16)), *p = o;
    while (*u) {
        uint32_t c = *u++;
        int more = c >= 0xF0 ? 3 : c >= 0xE0 ? 2 : c >= 0xC0 ? 1 : 0;
        c &= more ? 0x3F >> more : 0x7F;
        while (more-- && (*u & 0xC0) == 0x80) c = c << 6 | (*u++ & 0x3F);
        if (c >= 0x10000) { c -= 0x10000; *p++ = 0xD800 | c >> 10; *p++ = 0xDC00 | (c & 0x3FF); }
        else *p++ = c;
    }
    *p = 0;
    return o;
}

/* Runs the stand-in program with the given fields; returns its answer fields (n found in *count). */
static char *run(const char **fields, int n, const char **answer, int max, int *count)
{
    *count = 0;
    const char *state = getenv("HOST_STANDIN_STATE");
    int lock = state ? open(state, O_RDONLY | O_CLOEXEC) : -1;
    if (lock >= 0) flock(lock, LOCK_EX);

    int in[2], out[2];
    char *buf = NULL;
    size_t len = 0, cap = 0;
    if (pipe2(in, O_CLOEXEC) == 0 && pipe2(out, O_CLOEXEC) == 0) {
        posix_spawn_file_actions_t fa;
        posix_spawn_file_actions_init(&fa);
        posix_spawn_file_actions_adddup2(&fa, in[0], 0);
        posix_spawn_file_actions_adddup2(&fa, out[1], 1);
        char *argv[] = { "mono", STANDIN_EXE, NULL };
        pid_t pid;
        int spawned = posix_spawnp(&pid, "mono", &fa, NULL, argv, environ) == 0;
        posix_spawn_file_actions_destroy(&fa);
        close(in[0]);
        close(out[1]);
        for (int i = 0; spawned && i < n; i++)
            if (write(in[1], fields[i], strlen(fields[i]) + 1) < 0) break;
        close(in[1]);
        for (ssize_t r = 1; spawned && r > 0; len += r) {
            if (len + 4096 > cap) buf = realloc(buf, cap = cap * 2 + 4096);
            r = read(out[0], buf + len, cap - len - 1);
            if (r < 0) r = 0;
        }
        close(out[0]);
        if (spawned) waitpid(pid, NULL, 0);
    }
    if (lock >= 0) close(lock);
    if (!buf) return NULL;
    buf[len] = 0;
    for (size_t i = 0; i < len && *count < max; i += strlen(buf + i) + 1)
        answer[(*count)++] = buf + i;
    return buf;
}

/* Calls the stand-in with up to three strings; returns the result and copies out up to two strings. */
static int call(const char *name, const wchar16 *a, const wchar16 *b, const wchar16 *c, wchar16 **out1, wchar16 **out2)
{
    const char *fields[4] = { name, NULL, NULL, NULL }, *answer[3];
    int n = 1, count, rc = -1;
    const wchar16 *args[3] = { a, b, c };
    for (; n < 4 && args[n - 1]; n++) fields[n] = to_utf8(args[n - 1]);
    char *buf = run(fields, n, answer, 3, &count);
    if (count > 0) rc = atoi(answer[0]);
    if (out1 && (rc == 0 || !strcmp(name, "gauche"))) *out1 = to_utf16(count > 1 ? answer[1] : "");
    if (out2 && rc == 0) *out2 = to_utf16(count > 2 ? answer[2] : "");
    if (g_debugLog && !strcmp(name, "gauche")) {
        FILE *f = fopen(g_debugLog, "a");
        if (f) { fprintf(f, "%s\n%s\n\n", fields[1], count > 1 ? answer[1] : ""); fclose(f); }
    }
    for (int i = 1; i < n; i++) free((char *)fields[i]);
    free(buf);
    return rc;
}

int executeStdWOutput(const wchar16 *strInput, wchar16 **outputPtr)
{
    return call("gauche", strInput, NULL, NULL, outputPtr, NULL);
}

int ConnectDebugLog(const wchar16 *strFilePath)
{
    free(g_debugLog);
    g_debugLog = to_utf8(strFilePath);
    /* Windows form to this machine's, as MONO_IOMAP does: no drive letter, '/' separators. */
    if (g_debugLog[0] && g_debugLog[1] == ':') memmove(g_debugLog, g_debugLog + 2, strlen(g_debugLog) - 1);
    for (char *p = g_debugLog; *p; p++) if (*p == '\\') *p = '/';
    return 0;
}

int DisconnectDebugLog(void)
{
    free(g_debugLog);
    g_debugLog = NULL;
    return 0;
}

int CC_Cache(const wchar16 *groupName, const wchar16 *userName, const wchar16 *password)
{
    return call("CC_Cache", groupName, userName, password, NULL, NULL);
}

int CC_CacheGroupIPList(const wchar16 *groupName, const wchar16 *strIpList)
{
    return call("CC_CacheGroupIPList", groupName, strIpList, NULL, NULL, NULL);
}

int CC_FetchV(const wchar16 *groupName, wchar16 **userName, wchar16 **password)
{
    return call("CC_FetchV", groupName, NULL, NULL, userName, password);
}

int CC_FetchGroupIPList(const wchar16 *groupName, wchar16 **strIpList)
{
    return call("CC_FetchGroupIPList", groupName, NULL, NULL, strIpList, NULL);
}

int CC_Clear(const wchar16 *groupName)
{
    return call("CC_Clear", groupName, NULL, NULL, NULL, NULL);
}

/* Win32 BOOL: non-zero is success. There is no service control manager to tell. */
int SetServiceStatus(void *hServiceStatus, void *lpServiceStatus)
{
    return 1;
}
