/*
 * Stand-in for SQLSrvBackup.dll, the native SQL Server access DLL that
 * CalmeFen/AdvanceBackup/SQLInstance.cs P/Invokes (GetDatabaseList, GetFilePaths).
 * Built by gcc as libSQLSrvBackup.so; CalmeFen.dll.config maps SQLSrvBackup.dll to it for Mono.
 *
 * A "SQL Server" here is a folder: $SQLSERVER_STANDIN_ROOT\<server name> on this machine.
 * Each database <db> is the file <db>.mdf in it, with its log <db>_log.ldf when present.
 * Dumps (<db>.dmp) are written by the id_sqlbackup.exe stand-in: a text header
 * ("SQLSTANDIN DUMP", then one "D|L<TAB>name<TAB>path<TAB>length" line per file, then an
 * empty line) followed by the files' bytes.  Credentials are not checked.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <dirent.h>
#include <sys/stat.h>

#define MAXP 4096

/* Windows-style paths from the callers: backslashes become slashes for the file system. */
static void fs_path(char *dst, const char *src)
{
    snprintf(dst, MAXP, "%s", src ? src : "");
    for (char *p = dst; *p; p++)
        if (*p == '\\') *p = '/';
}

/* AppPath + file name, adding a separator only when AppPath lacks one. */
static void join(char *dst, const char *dir, const char *name)
{
    char tmp[MAXP];
    size_t n = dir ? strlen(dir) : 0;
    snprintf(tmp, MAXP, "%s%s%s", dir ? dir : "", (n && (dir[n - 1] == '\\' || dir[n - 1] == '/')) ? "" : "\\", name ? name : "");
    fs_path(dst, tmp);
}

static void write_text(const char *dir, const char *name, const char *mode, const char *text)
{
    char p[MAXP];
    FILE *f;
    if (!name || !*name) return;
    join(p, dir, name);
    if ((f = fopen(p, mode)) != NULL) { fputs(text, f); fclose(f); }
}

static int fail(const char *dir, const char *errlog, const char *trace, const char *msg)
{
    write_text(dir, errlog, "w", msg);
    write_text(dir, trace, "a", msg);
    return 0;
}

/* The server's folder as the callers see it (ROOT\server); 0 when the server is unknown. */
static int server_folder(const char *server, char *win)
{
    const char *root = getenv("SQLSERVER_STANDIN_ROOT");
    char p[MAXP];
    struct stat st;
    size_t n;
    if (!root || !*root || !server || !*server) return 0;
    snprintf(win, MAXP, "%s", root);
    n = strlen(win);
    while (n > 1 && (win[n - 1] == '/' || win[n - 1] == '\\')) win[--n] = 0;
    snprintf(win + n, MAXP - n, "\\%s", server);
    fs_path(p, win);
    return stat(p, &st) == 0 && S_ISDIR(st.st_mode);
}

static long long file_size(const char *winpath)
{
    char p[MAXP];
    struct stat st;
    fs_path(p, winpath);
    return (stat(p, &st) == 0 && S_ISREG(st.st_mode)) ? (long long)st.st_size : -1;
}

/* "[Sales]" names the database Sales. */
static void unbracket(char *dst, const char *name)
{
    size_t n = strlen(name);
    if (n >= 2 && name[0] == '[' && name[n - 1] == ']')
        snprintf(dst, MAXP, "%.*s", (int)(n - 2), name + 1);
    else
        snprintf(dst, MAXP, "%s", name);
}

static int by_name(const struct dirent **a, const struct dirent **b)
{
    return strcmp((*a)->d_name, (*b)->d_name);
}

int GetDatabaseList(const char *sServerName, const char *sUsername, const char *sPassword, const char *sError,
                    const char *sAppPath, const char *sOutputLog, const char *sErrorLog, const char *sTraceFile)
{
    char folder[MAXP], p[MAXP], line[MAXP];
    struct dirent **names;
    int n, count = 0;
    FILE *out;
    if (!server_folder(sServerName, folder)) {
        snprintf(line, MAXP, "SQL Server '%s' does not exist or access denied.\r\n", sServerName ? sServerName : "");
        return fail(sAppPath, sErrorLog, sTraceFile, line);
    }
    fs_path(p, folder);
    if ((n = scandir(p, &names, NULL, by_name)) < 0)
        return fail(sAppPath, sErrorLog, sTraceFile, "Cannot read the server's databases.\r\n");
    join(p, sAppPath, sOutputLog);
    out = fopen(p, "w");
    for (int i = 0; i < n; i++) {
        size_t len = strlen(names[i]->d_name);
        if (out && len > 4 && strcmp(names[i]->d_name + len - 4, ".mdf") == 0) {
            char db[MAXP], file[MAXP];
            long long bytes, logbytes;
            snprintf(db, MAXP, "%.*s", (int)(len - 4), names[i]->d_name);
            snprintf(file, MAXP, "%s\\%s", folder, names[i]->d_name);
            bytes = file_size(file);
            snprintf(file, MAXP, "%s\\%s_log.ldf", folder, db);
            logbytes = file_size(file);
            if (bytes >= 0) {
                /* Size in KB, as sp_databases reports it. */
                fprintf(out, "%s\r\n%lld\r\n", db, (bytes + (logbytes > 0 ? logbytes : 0) + 1023) / 1024);
                count++;
            }
        }
        free(names[i]);
    }
    free(names);
    if (!out)
        return fail(sAppPath, sErrorLog, sTraceFile, "Cannot write the database list.\r\n");
    fclose(out);
    snprintf(line, MAXP, "GetDatabaseList %s: %d database(s)\r\n", sServerName, count);
    write_text(sAppPath, sTraceFile, "a", line);
    return 1;
}

/* iType 3: sDataBase is a dump file, list the files inside it (-RestoreFileList, types D and L).
   iType 4: sDataBase is a database of the server, list its files (-LocalFileList, "data only"/"log only"). */
int GetFilePaths(const char *sServerName, const char *sDataBase, const char *sUsername, const char *sPassword, const char *sError,
                 const char *sAppPath, const char *sOutputLog, const char *sErrorLog, const char *sTraceFile, int iType)
{
    char p[MAXP], line[MAXP], list[4 * MAXP] = "";
    join(p, sAppPath, sOutputLog);
    remove(p);
    if (iType == 3) {
        FILE *f;
        fs_path(p, sDataBase);
        if (!(f = fopen(p, "rb")) || !fgets(line, MAXP, f) || strncmp(line, "SQLSTANDIN DUMP", 15) != 0) {
            if (f) fclose(f);
            snprintf(line, MAXP, "Cannot open backup device '%s'.\r\n", sDataBase ? sDataBase : "");
            return fail(sAppPath, sErrorLog, sTraceFile, line);
        }
        strcpy(list, "-RestoreFileList\r\n");
        while (fgets(line, MAXP, f) && line[0] != '\n') {
            char *type = strtok(line, "\t\n"), *name = strtok(NULL, "\t\n"), *path = strtok(NULL, "\t\n");
            if (type && name && path)
                snprintf(list + strlen(list), sizeof list - strlen(list), "%s\b%s\b%s\r\n", name, path, type);
        }
        fclose(f);
    } else if (iType == 4) {
        char folder[MAXP], db[MAXP], file[MAXP];
        if (!server_folder(sServerName, folder)) {
            snprintf(line, MAXP, "SQL Server '%s' does not exist or access denied.\r\n", sServerName ? sServerName : "");
            return fail(sAppPath, sErrorLog, sTraceFile, line);
        }
        unbracket(db, sDataBase ? sDataBase : "");
        snprintf(file, MAXP, "%s\\%s.mdf", folder, db);
        if (file_size(file) < 0) {
            snprintf(line, MAXP, "Database '%s' does not exist.\r\n", db);
            return fail(sAppPath, sErrorLog, sTraceFile, line);
        }
        snprintf(list, sizeof list, "-LocalFileList\r\n%s\b%s\bdata only\r\n", db, file);
        snprintf(file, MAXP, "%s\\%s_log.ldf", folder, db);
        if (file_size(file) >= 0)
            snprintf(list + strlen(list), sizeof list - strlen(list), "%s_log\b%s\blog only\r\n", db, file);
    } else {
        return fail(sAppPath, sErrorLog, sTraceFile, "Unknown list type.\r\n");
    }
    write_text(sAppPath, sOutputLog, "w", list);
    snprintf(line, MAXP, "GetFilePaths %d %s\r\n", iType, sDataBase ? sDataBase : "");
    write_text(sAppPath, sTraceFile, "a", line);
    return 1;
}
