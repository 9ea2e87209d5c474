/* Stand-in for the logger's SCSI.dll (FindDevice, SendHReadData, SendHWriteData) and for
 * kernel32's CloseHandle, for running TempManage's DeviceService under Mono on Linux.
 * It behaves as one TempU03 logger (hardware 0104): identity, serial number, a config area
 * that keeps what is written and runs its clock on, and one recording (header, marks, alarm
 * blocks, temperature and humidity samples). Handles are real file descriptors.
 * Environment: SCSI_STUB_ABSENT set = no logger attached; SCSI_STUB_FIRMWARE = firmware as
 * decimal digits (default 321). Built by TempManage.csproj: gcc -shared -fPIC. */
#define _DEFAULT_SOURCE
#include <fcntl.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>
#include <time.h>
#include <unistd.h>

typedef struct { void *hdl; unsigned char u; } UHANDLE;

#define CFG_ADDR 0x18000
#define CFG_LEN 104
#define T_BASE 0x3C4000
#define RH_BASE 0x3D4000
#define AREA 64000
#define COUNT 120

static unsigned char cfg[CFG_LEN];
static long clock_off;  /* device wall clock (UTC here) minus time(NULL), seconds */
static time_t rec_begin; /* device time of the first sample */
static int ready;

static int present(void) { return getenv("SCSI_STUB_ABSENT") == NULL; }

static int firmware(void)
{
    const char *s = getenv("SCSI_STUB_FIRMWARE");
    return s ? atoi(s) : 321;
}

static void put16(unsigned char *p, int v) { p[0] = (unsigned char)v; p[1] = (unsigned char)(v >> 8); }
static void put32(unsigned char *p, int v) { put16(p, v); put16(p + 2, v >> 16); }
static int get16(const unsigned char *p) { return (int16_t)(p[0] | p[1] << 8); }

static void put_clock(unsigned char *p, time_t t, int y0)
{
    struct tm tm;
    gmtime_r(&t, &tm);
    p[0] = (unsigned char)(tm.tm_year + 1900 - y0);
    p[1] = tm.tm_mon + 1; p[2] = tm.tm_mday; p[3] = tm.tm_hour; p[4] = tm.tm_min; p[5] = tm.tm_sec;
}

static void init(void)
{
    if (ready) return;
    ready = 1;
    memcpy(cfg, "\x5A\xA5\x01", 3);
    put16(cfg + 4, 300);   /* high temperature 30.0 */
    put16(cfg + 6, -50);   /* low temperature -5.0 */
    put16(cfg + 8, 800);   /* high humidity 80 */
    put16(cfg + 10, 200);  /* low humidity 20 */
    put16(cfg + 12, 60);   /* interval, s */
    cfg[18] = 1;           /* button stop */
    cfg[42] = 15;          /* LCD off after 15 s */
    strcpy((char *)cfg + 48, "Stand-in logger");
    rec_begin = time(NULL) - (time_t)COUNT * 60;
}

/* Sample j as recorded: temperature -5.0 .. 34.9 and humidity 40.0 .. 69.9, in tenths. */
static int temp_at(int j) { return -50 + (j * 37) % 400; }
static int rh_at(int j) { return 400 + (j * 13) % 300; }

/* Word as stored: from firmware 321 on, sign and magnitude; before that, two's complement. */
static int encode_temp(int v) { return firmware() >= 321 && v < 0 ? 0x8000 | -v : v & 0xFFFF; }

static int alarms(int off, int (*at)(int))
{
    int n = 0, hi = get16(cfg + off), lo = get16(cfg + off + 2);
    for (int j = 0; j < COUNT; j++)
        if (at(j) > hi || at(j) < lo) n++;
    return n > 255 ? 255 : n;
}

static void header(unsigned char *b)
{
    memcpy(b, "TU\0\0&&", 6);
    unsigned char *p = b + 6;
    put16(p, 10); p[2] = 1; p[3] = 1; put16(p + 4, COUNT); /* no MKT or ring offset kept */
    struct tm tm;
    gmtime_r(&rec_begin, &tm);
    p[6] = tm.tm_year % 100; p[7] = tm.tm_mon + 1; p[8] = tm.tm_mday;
    p[9] = tm.tm_hour; p[10] = tm.tm_min; p[11] = tm.tm_sec;
    p += 12;
    put16(p, 10); p[3] = 1; /* two channels */
    put32(p + 4, T_BASE); put32(p + 8, RH_BASE);
    p += 12;
    put16(p, 3); p[2] = 2; p[3] = 8; p[4] = 2;     /* two marks, 2 bytes each */
    p += 5;
    put16(p, 3); p[2] = alarms(4, temp_at); p[4] = 8;
    p += 5;
    put16(p, 3); p[2] = alarms(8, rh_at); p[4] = 8;
    put16(b + 2, (int)(p + 5 - b));
}

static int sample_byte(unsigned addr)
{
    int base = addr >= RH_BASE ? RH_BASE : T_BASE, j = (int)(addr - base) / 2;
    if (addr < T_BASE || addr >= (unsigned)base + AREA || j >= COUNT) return 0xFF;
    int w = base == T_BASE ? encode_temp(temp_at(j)) : rh_at(j);
    return (addr - base) % 2 ? w >> 8 & 0xFF : w & 0xFF;
}

static int valid(void *h) { return present() && fcntl((int)(intptr_t)h, F_GETFD) != -1; }

int FindDevice(const uint16_t *ven, const uint16_t *product, const uint16_t *ver, UHANDLE *list, int total)
{
    static const char v[] = "Belrovel", p[] = "DataLogger";
    (void)ver;
    if (!present() || total < 1 || !ven || !product) return 0;
    for (int i = 0; i < (int)sizeof v; i++) if (ven[i] != (uint16_t)v[i]) return 0;
    for (int i = 0; i < (int)sizeof p; i++) if (product[i] != (uint16_t)p[i]) return 0;
    int fd = open("/dev/null", O_RDONLY | O_CLOEXEC);
    if (fd < 0) return 0;
    init();
    list[0].hdl = (void *)(intptr_t)fd;
    list[0].u = 0;
    return 1;
}

int SendHReadData(void *h, unsigned char cmd, unsigned char *buf, int len, int addr)
{
    if (!valid(h) || cmd != 0xEC || !buf || len < 0) return 0;
    int fw = firmware();
    memset(buf, 0, len);
    if (addr == 0x04000000 && len == 6) {
        unsigned char id[6] = { 3, 1, 1, 4, (fw / 1000 % 10) << 4 | fw / 100 % 10, (fw / 10 % 10) << 4 | fw % 10 };
        memcpy(buf, id, 6);
    } else if (addr == 0x2100 && len == 12) {
        memcpy(buf, "TZ0321000123", 12);
    } else if (addr == CFG_ADDR && len <= CFG_LEN) {
        put_clock(cfg + 20, time(NULL) + clock_off, 1980);
        memcpy(buf, cfg, len);
    } else if (addr == 0x05000000 && len == 64) {
        header(buf);
    } else if (addr == 0x07000000 && len == 64) {
        memcpy(buf, "TU\0\0&M", 6);
        put16(buf + 6, 8);
        put16(buf + 12, 10); put16(buf + 14, 50); /* marked samples */
    } else if ((addr == 0x08000000 || addr == 0x09000000) && len == 64) {
        memcpy(buf, addr == 0x08000000 ? "TU\0\0&T" : "TU\0\0&H", 6);
    } else if ((addr & 0xFF000000) == 0x01000000) {
        for (int i = 0; i < len; i++) buf[i] = (unsigned char)sample_byte((addr & 0xFFFFFF) + i);
    } else
        return 0;
    return 1;
}

int SendHWriteData(void *h, unsigned char cmd, unsigned char *buf, int len, int addr)
{
    if (!valid(h) || cmd != 0xCE || !buf || addr != CFG_ADDR || len > CFG_LEN) return 0;
    memcpy(cfg, buf, len);
    struct tm tm = { .tm_year = cfg[20] + 80, .tm_mon = cfg[21] - 1, .tm_mday = cfg[22],
                     .tm_hour = cfg[23], .tm_min = cfg[24], .tm_sec = cfg[25] };
    clock_off = (long)(timegm(&tm) - time(NULL));
    return 1;
}

int CloseHandle(void *h) { return close((int)(intptr_t)h) == 0; }
