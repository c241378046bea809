/*
 * Stand-in for the native FTX host library (Renvonor) that started NorviVo for a scheduled job and
 * that NorviVo reports to through [DllImport("Renvonor")]: job results, the job state and the
 * contracts. Mono on Linux resolves "Renvonor" to libRenvonor.so beside NorviVo.exe; gcc builds it
 * from this file. Strings arrive as UTF-8.
 *
 * It keeps what it is handed in one text file, RENVONOR_STORE (default: Renvonor.txt in the current
 * folder), one record a line, fields separated by tabs (tab, CR, LF and backslash escaped as \t, \r,
 * \n and \\):
 *   JobResult   jobNr rc start end protocolFile rcText filename logFile reserved protocol bc
 *   Contract    number dbDir contractType bankName bankOrt tlnName tlnVorname reserved1..3
 *   ContractDetails  bankName tlnName tlnVorname
 *   JobState    state    (written by whoever plays the host's scheduler, e.g. 3 while it is busy)
 * GetEbicsJobState answers the state of the last JobState line, 0 when there is none. A contract
 * keeps the number it got first for its dbDir.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static const char *store_path(void)
{
    const char *path = getenv("RENVONOR_STORE");
    return path && *path ? path : "Renvonor.txt";
}

/* Returns value with tab, CR, LF and backslash escaped, in a new string. */
static char *escaped(const char *value)
{
    const char *c;
    char *result = malloc(2 * strlen(value ? value : "") + 1), *out = result;
    for (c = value ? value : ""; *c; c++) {
        const char *esc = *c == '\t' ? "\\t" : *c == '\r' ? "\\r" : *c == '\n' ? "\\n" : *c == '\\' ? "\\\\" : NULL;
        if (esc) {
            memcpy(out, esc, 2);
            out += 2;
        } else {
            *out++ = *c;
        }
    }
    *out = '\0';
    return result;
}

/* Appends one record: its kind and count fields. Returns 0 when the file cannot be written. */
static int append_record(const char *kind, int count, const char **fields)
{
    int i;
    FILE *f = fopen(store_path(), "ab");
    if (!f)
        return 0;
    fputs(kind, f);
    for (i = 0; i < count; i++) {
        char *field = escaped(fields[i]);
        fprintf(f, "\t%s", field);
        free(field);
    }
    fputc('\n', f);
    fclose(f);
    return 1;
}

/* Calls visit for each line of the store (without its line end) until it returns non-zero. */
static void each_line(int (*visit)(const char *line, void *state), void *state)
{
    char line[65536];
    FILE *f = fopen(store_path(), "rb");
    if (!f)
        return;
    while (fgets(line, sizeof line, f)) {
        line[strcspn(line, "\r\n")] = '\0';
        if (visit(line, state))
            break;
    }
    fclose(f);
}

static int visit_job_state(const char *line, void *state)
{
    if (strncmp(line, "JobState\t", 9) == 0)
        *(int *)state = atoi(line + 9);
    return 0;
}

typedef struct {
    char *dbDir;
    int count;
    int found;
} contract_search;

/* Counts the contracts and finds the number of the one kept for dbDir (escaped, as it is kept). */
static int visit_contract(const char *line, void *state)
{
    contract_search *search = state;
    const char *number, *dir;
    size_t len;
    if (strncmp(line, "Contract\t", 9) != 0)
        return 0;
    search->count++;
    number = line + 9;
    dir = strchr(number, '\t');
    if (!dir)
        return 0;
    dir++;
    len = strcspn(dir, "\t");
    if (strlen(search->dbDir) == len && strncmp(dir, search->dbDir, len) == 0) {
        search->found = atoi(number);
        return 1;
    }
    return 0;
}

int SaveJobResult(const char *jobNr, int jobRc, const char *jobStart, const char *jobEnd, const char *protocolFile, const char *jobRcText,
                  const char *filename, const char *logFile, const char *reserved, const char *protocol, int bc)
{
    char rc[16], bank[16];
    const char *fields[11];
    snprintf(rc, sizeof rc, "%d", jobRc);
    snprintf(bank, sizeof bank, "%d", bc);
    fields[0] = jobNr; fields[1] = rc; fields[2] = jobStart; fields[3] = jobEnd; fields[4] = protocolFile; fields[5] = jobRcText;
    fields[6] = filename; fields[7] = logFile; fields[8] = reserved; fields[9] = protocol; fields[10] = bank;
    return append_record("JobResult", 11, fields) ? 0 : -1;
}

int GetEbicsJobState(void)
{
    int state = 0;
    each_line(visit_job_state, &state);
    return state;
}

/* Keeps the contract and writes its number into result (a buffer the caller sized generously). */
int FTX_AddContract(const char *dbDir, int contractType, const char *bankName, const char *bankOrt, const char *tlnName, const char *tlnVorname,
                    const char *reserved1, const char *reserved2, const char *reserved3, char *result)
{
    contract_search search = { escaped(dbDir), 0, 0 };
    char number[16], type[16];
    const char *fields[10];
    int contract;
    each_line(visit_contract, &search);
    free(search.dbDir);
    contract = search.found ? search.found : search.count + 1;
    snprintf(number, sizeof number, "%d", contract);
    snprintf(type, sizeof type, "%d", contractType);
    fields[0] = number; fields[1] = dbDir; fields[2] = type; fields[3] = bankName; fields[4] = bankOrt; fields[5] = tlnName;
    fields[6] = tlnVorname; fields[7] = reserved1; fields[8] = reserved2; fields[9] = reserved3;
    if (!search.found && !append_record("Contract", 10, fields))
        return -1;
    if (result)
        strcpy(result, number);
    return contract;
}

int SetEbicsContractDetails(const char *bankName, const char *tlnName, const char *tlnVorname)
{
    const char *fields[3] = { bankName, tlnName, tlnVorname };
    return append_record("ContractDetails", 3, fields) ? 0 : -1;
}
