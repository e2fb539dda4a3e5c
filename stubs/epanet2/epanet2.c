/*
 * Stands in for the EPANET toolkit's native library epanet2 (epanet2.dll), as libepanet2.so.
 *
 * The plug-in calls it through P/Invoke [DllImport("epanet2.dll")]; under Mono that name is
 * served by libepanet2.so lying next to ZALBENEX.dll. Only the toolkit functions the plug-in calls
 * are here: ENopen, ENsolveH, ENgetcount, ENgetnodevalue, ENgetlinkvalue, ENclose. The hydraulic
 * work is handed on to the npm package epanet-js (EPANET compiled to WebAssembly) through node:
 * ENsolveH runs `node epanet2.js <input> <report>` and reads the results it prints (see
 * epanet2.js for the format). Every function returns EPANET's error code (0 when all went well).
 *
 * Built by epanet2.csproj: gcc -shared -fPIC -DEPANET2_SOURCE_DIR="<this folder>" epanet2.c -ldl
 */
#define _GNU_SOURCE
#include <dlfcn.h>
#include <errno.h>
#include <fcntl.h>
#include <limits.h>
#include <spawn.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/wait.h>
#include <unistd.h>

#ifndef EPANET2_SOURCE_DIR
#define EPANET2_SOURCE_DIR ""
#endif

#define EXPORT __attribute__((visibility("default")))

extern char **environ;

/* EPANET error codes used here. */
#define ERR_NO_DATA        102 /* no network data available */
#define ERR_UNDEF_NODE     203 /* undefined node */
#define ERR_UNDEF_LINK     204 /* undefined link */
#define ERR_ILLEGAL_CODE   251 /* illegal parameter code */
#define ERR_INPUT_FILE     302 /* cannot open input file */
#define ERR_REPORT_FILE    303 /* cannot open report file */
#define ERR_NO_SOLVER      307 /* the solver's results could not be read */

/* Parameter codes answered. */
#define EN_DEMAND   9  /* node */
#define EN_HEAD     10 /* node */
#define EN_FLOW     8  /* link */
#define EN_VELOCITY 9  /* link */
#define EN_HEADLOSS 10 /* link */
#define COUNT_CODES 6  /* EN_NODECOUNT .. EN_CONTROLCOUNT */

static int is_open;
static int is_solved;
static char input_path[PATH_MAX];
static char report_path[PATH_MAX];
static int counts[COUNT_CODES];
static int node_count;
static float *node_demand, *node_head;
static int link_count;
static float *link_flow, *link_velocity, *link_headloss;

/* Forgets the results of the last solve. */
static void free_results(void)
{
    free(node_demand); free(node_head);
    free(link_flow); free(link_velocity); free(link_headloss);
    node_demand = node_head = link_flow = link_velocity = link_headloss = NULL;
    node_count = link_count = 0;
    memset(counts, 0, sizeof counts);
    is_solved = 0;
}

/*
 * Maps a Windows path to this system: a leading drive letter ("C:") is dropped and backslashes
 * become '/'. Returns 0 when the result does not fit.
 */
static int map_path(const char *in, char *out, size_t size)
{
    size_t n;
    if (((in[0] >= 'A' && in[0] <= 'Z') || (in[0] >= 'a' && in[0] <= 'z')) && in[1] == ':')
        in += 2;
    n = strlen(in);
    if (n >= size)
        return 0;
    for (size_t i = 0; i <= n; i++)
        out[i] = in[i] == '\\' ? '/' : in[i];
    return 1;
}

/* Appends a line to the report file, if one was named. */
static void report_line(const char *text)
{
    FILE *f;
    if (!report_path[0])
        return;
    f = fopen(report_path, "a");
    if (!f)
        return;
    fprintf(f, "  %s\n", text);
    fclose(f);
}

/* The folder this library was loaded from, without a trailing '/'. */
static int own_folder(char *out, size_t size)
{
    Dl_info info;
    char full[PATH_MAX];
    char *slash;
    if (!dladdr((void *)&own_folder, &info) || !info.dli_fname)
        return 0;
    if (!realpath(info.dli_fname, full))
        return 0;
    slash = strrchr(full, '/');
    if (!slash)
        return 0;
    *slash = '\0';
    if (strlen(full) >= size)
        return 0;
    strcpy(out, full);
    return 1;
}

/*
 * The script that runs epanet-js: epanet2.js beside this library, else the one in the source
 * folder recorded at build time.
 */
static int find_script(char *out, size_t size)
{
    char dir[PATH_MAX];
    if (own_folder(dir, sizeof dir) &&
        snprintf(out, size, "%s/epanet2.js", dir) < (int)size && access(out, R_OK) == 0)
        return 1;
    if (EPANET2_SOURCE_DIR[0] &&
        snprintf(out, size, "%s/epanet2.js", EPANET2_SOURCE_DIR) < (int)size && access(out, R_OK) == 0)
        return 1;
    return 0;
}

/*
 * Runs node on the script and returns everything it printed on standard output (malloc'ed,
 * NUL-terminated), or NULL when node could not be started.
 */
static char *run_node(const char *script)
{
    static const char node_path_name[] = "NODE_PATH=";
    char node_path[2 * PATH_MAX + 32];
    const char *old_path = getenv("NODE_PATH");
    char **env;
    size_t env_count = 0, k = 0;
    char *argv[5];
    posix_spawn_file_actions_t actions;
    int fds[2];
    pid_t pid;
    char *buf = NULL;
    size_t len = 0, cap = 0;
    int status;

    /* NODE_PATH points node at the node_modules folder that `npm ci` filled in the source folder. */
    snprintf(node_path, sizeof node_path, "%s%s/node_modules%s%s", node_path_name, EPANET2_SOURCE_DIR,
             old_path && *old_path ? ":" : "", old_path && *old_path ? old_path : "");
    while (environ[env_count])
        env_count++;
    env = calloc(env_count + 2, sizeof *env);
    if (!env)
        return NULL;
    for (size_t i = 0; i < env_count; i++)
        if (strncmp(environ[i], node_path_name, sizeof node_path_name - 1) != 0)
            env[k++] = environ[i];
    env[k++] = node_path;
    env[k] = NULL;

    argv[0] = "node";
    argv[1] = (char *)script;
    argv[2] = input_path;
    argv[3] = report_path;
    argv[4] = NULL;

    if (pipe(fds) != 0) {
        free(env);
        return NULL;
    }
    fcntl(fds[0], F_SETFD, FD_CLOEXEC);
    posix_spawn_file_actions_init(&actions);
    posix_spawn_file_actions_addopen(&actions, 0, "/dev/null", O_RDONLY, 0);
    posix_spawn_file_actions_adddup2(&actions, fds[1], 1);
    posix_spawn_file_actions_addclose(&actions, fds[1]);
    if (posix_spawnp(&pid, "node", &actions, NULL, argv, env) != 0) {
        posix_spawn_file_actions_destroy(&actions);
        close(fds[0]);
        close(fds[1]);
        free(env);
        return NULL;
    }
    posix_spawn_file_actions_destroy(&actions);
    close(fds[1]);
    free(env);

    for (;;) {
        ssize_t got;
        if (cap - len < 4096) {
            char *bigger = realloc(buf, cap ? cap * 2 : 65536);
            if (!bigger)
                break;
            buf = bigger;
            cap = cap ? cap * 2 : 65536;
        }
        got = read(fds[0], buf + len, cap - len - 1);
        if (got < 0 && errno == EINTR)
            continue;
        if (got <= 0)
            break;
        len += (size_t)got;
    }
    close(fds[0]);
    /* The exit status is not needed: the script's last line tells the outcome. */
    while (waitpid(pid, &status, 0) < 0 && errno == EINTR)
        ;
    if (!buf)
        return NULL;
    buf[len] = '\0';
    return buf;
}

/* Reads the script's output into the result tables; returns the error code it gave, or -1. */
static int parse_results(char *text)
{
    int code = -1;
    char *save = NULL;

    for (char *line = strtok_r(text, "\n", &save); line; line = strtok_r(NULL, "\n", &save)) {
        int a, i;
        double x, y, z;
        if (sscanf(line, "count %d %d", &a, &i) == 2) {
            if (a >= 0 && a < COUNT_CODES)
                counts[a] = i;
            if (a == 0 && i > 0 && !node_demand) {
                node_count = i;
                node_demand = calloc((size_t)i, sizeof(float));
                node_head = calloc((size_t)i, sizeof(float));
                if (!node_demand || !node_head)
                    return -1;
            }
            if (a == 2 && i > 0 && !link_flow) {
                link_count = i;
                link_flow = calloc((size_t)i, sizeof(float));
                link_velocity = calloc((size_t)i, sizeof(float));
                link_headloss = calloc((size_t)i, sizeof(float));
                if (!link_flow || !link_velocity || !link_headloss)
                    return -1;
            }
        } else if (sscanf(line, "node %d %lf %lf", &i, &x, &y) == 3) {
            if (i >= 1 && i <= node_count) {
                node_demand[i - 1] = (float)x;
                node_head[i - 1] = (float)y;
            }
        } else if (sscanf(line, "link %d %lf %lf %lf", &i, &x, &y, &z) == 4) {
            if (i >= 1 && i <= link_count) {
                link_flow[i - 1] = (float)x;
                link_velocity[i - 1] = (float)y;
                link_headloss[i - 1] = (float)z;
            }
        } else if (sscanf(line, "error %d", &a) == 1) {
            code = a;
        }
    }
    return code;
}

/*
 * Opens a project: records the input and report files (paths in Windows form are mapped), creates
 * the report file and checks the input file can be read. The output file is not used.
 */
EXPORT int ENopen(const char *inpFile, const char *rptFile, const char *outFile)
{
    char mapped[PATH_MAX];
    int literal = 0;
    FILE *f;
    (void)outFile;

    free_results();
    is_open = 0;
    input_path[0] = report_path[0] = '\0';
    if (!inpFile || !map_path(inpFile, mapped, sizeof mapped))
        return ERR_INPUT_FILE;
    /* The caller may have written the file under the unmapped name (backslashes kept as
     * characters); the report then goes beside it the same way. */
    if (access(mapped, R_OK) != 0 && strlen(inpFile) < sizeof input_path && access(inpFile, R_OK) == 0)
        literal = 1;
    strcpy(input_path, literal ? inpFile : mapped);

    /* The report file is created even when the input cannot be read, so that the error can be
     * read from it. */
    if (rptFile && *rptFile) {
        if (literal) {
            if (strlen(rptFile) >= sizeof report_path)
                return ERR_REPORT_FILE;
            strcpy(report_path, rptFile);
        } else if (!map_path(rptFile, report_path, sizeof report_path)) {
            report_path[0] = '\0';
            return ERR_REPORT_FILE;
        }
        f = fopen(report_path, "w");
        if (!f) {
            report_path[0] = '\0';
            return ERR_REPORT_FILE;
        }
        fclose(f);
    }
    if (access(input_path, R_OK) != 0) {
        report_line("Error 302: cannot open input file");
        report_path[0] = '\0';
        return ERR_INPUT_FILE;
    }
    is_open = 1;
    return 0;
}

/*
 * Solves the network's hydraulics through epanet-js. Returns EPANET's code: 0, a warning
 * (1..6, results kept) or an error (100 and up, no results).
 */
EXPORT int ENsolveH(void)
{
    char script[PATH_MAX];
    char *output;
    int code;
    char message[PATH_MAX + 128];

    if (!is_open)
        return ERR_NO_DATA;
    free_results();
    if (!find_script(script, sizeof script)) {
        report_line("Error 307: epanet2.js not found beside libepanet2.so");
        return ERR_NO_SOLVER;
    }
    output = run_node(script);
    if (!output) {
        snprintf(message, sizeof message, "Error 307: cannot run node %s", script);
        report_line(message);
        return ERR_NO_SOLVER;
    }
    code = parse_results(output);
    free(output);
    if (code < 0) {
        free_results();
        report_line("Error 307: no results from epanet-js (is node installed and `npm ci --prefix stubs/epanet2` run?)");
        return ERR_NO_SOLVER;
    }
    if (code >= 100) {
        free_results();
        return code;
    }
    is_solved = 1;
    return code;
}

/* Number of objects of a kind (EN_NODECOUNT = 0 .. EN_CONTROLCOUNT = 5), known once solved. */
EXPORT int ENgetcount(int code, int *count)
{
    if (count)
        *count = 0;
    if (!is_solved)
        return ERR_NO_DATA;
    if (code < 0 || code >= COUNT_CODES)
        return ERR_ILLEGAL_CODE;
    if (count)
        *count = counts[code];
    return 0;
}

/* A node's computed EN_DEMAND (9) or EN_HEAD (10); index is 1-based in input order. */
EXPORT int ENgetnodevalue(int index, int code, float *value)
{
    if (value)
        *value = 0.0f;
    if (!is_solved)
        return ERR_NO_DATA;
    if (index < 1 || index > node_count)
        return ERR_UNDEF_NODE;
    if (code != EN_DEMAND && code != EN_HEAD)
        return ERR_ILLEGAL_CODE;
    if (value)
        *value = code == EN_DEMAND ? node_demand[index - 1] : node_head[index - 1];
    return 0;
}

/* A link's computed EN_FLOW (8), EN_VELOCITY (9) or EN_HEADLOSS (10); index is 1-based. */
EXPORT int ENgetlinkvalue(int index, int code, float *value)
{
    if (value)
        *value = 0.0f;
    if (!is_solved)
        return ERR_NO_DATA;
    if (index < 1 || index > link_count)
        return ERR_UNDEF_LINK;
    switch (code) {
    case EN_FLOW:     if (value) *value = link_flow[index - 1]; return 0;
    case EN_VELOCITY: if (value) *value = link_velocity[index - 1]; return 0;
    case EN_HEADLOSS: if (value) *value = link_headloss[index - 1]; return 0;
    default:          return ERR_ILLEGAL_CODE;
    }
}

/* Closes the project and frees its results. */
EXPORT int ENclose(void)
{
    free_results();
    is_open = 0;
    input_path[0] = report_path[0] = '\0';
    return 0;
}
