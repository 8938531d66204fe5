/*
 * Stand-in for the Windows event log API of Advapi32.dll (RegisterEventSource, ReportEvent,
 * DeregisterEventSource), for LSEventLog under Mono on Linux. It is built with gcc into
 * libAdvapi32.so beside the assemblies, where Mono finds it for DllImport("Advapi32.dll").
 * Each reported event is appended as one line to the file named by EVENTLOG_STUB_FILE
 * (default /tmp/eventlog-stub.log): source, event type number, category, event id and the
 * insertion strings as UTF-8, separated by tabs; a line break in a string is written as \n.
 */
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>

/* Writes a UTF-16 string as UTF-8. */
static void write_utf8(FILE *f, const uint16_t *s)
{
    for (; s && *s; s++)
    {
        uint32_t c = *s;
        if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000)
        {
            c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
        }
        if (c == '\n')
            fputs("\\n", f);
        else if (c == '\r')
            continue;
        else if (c < 0x80)
            fputc(c, f);
        else if (c < 0x800)
            fprintf(f, "%c%c", 0xC0 | c >> 6, 0x80 | (c & 0x3F));
        else if (c < 0x10000)
            fprintf(f, "%c%c%c", 0xE0 | c >> 12, 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
        else
            fprintf(f, "%c%c%c%c", 0xF0 | c >> 18, 0x80 | (c >> 12 & 0x3F), 0x80 | (c >> 6 & 0x3F), 0x80 | (c & 0x3F));
    }
}

static const char *log_file(void)
{
    const char *path = getenv("EVENTLOG_STUB_FILE");
    return path && *path ? path : "/tmp/eventlog-stub.log";
}

/* The handle is a copy of the source name. */
void *RegisterEventSource(const uint16_t *server, const uint16_t *source)
{
    size_t n = 0;
    while (source && source[n])
        n++;
    uint16_t *copy = calloc(n + 1, sizeof(uint16_t));
    for (size_t i = 0; copy && i < n; i++)
        copy[i] = source[i];
    return copy;
}

int DeregisterEventSource(void *handle)
{
    free(handle);
    return handle != NULL;
}

int ReportEvent(void *handle, int16_t type, uint16_t category, uint32_t event_id, void *user_sid,
                int16_t num_strings, int32_t data_len, const uint16_t **strings, void *raw_data)
{
    FILE *f = handle ? fopen(log_file(), "a") : NULL;
    if (!f)
        return 0;
    write_utf8(f, handle);
    fprintf(f, "\t%d\t%u\t%u", type, category, event_id);
    for (int i = 0; i < num_strings; i++)
    {
        fputc('\t', f);
        write_utf8(f, strings[i]);
    }
    fputc('\n', f);
    return fclose(f) == 0;
}
