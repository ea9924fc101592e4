/*
 * modbusunit: stand-in for drive units on a Modbus network. A Modbus slave that answers as
 * each unit (slave address) its data file holds, on Modbus TCP at 127.0.0.1 and/or Modbus RTU
 * on a serial device (e.g. one end of a socat pty pair). Function codes 03, 06, 16 (holding
 * registers), 20, 21 (file records, reference type 6) and 43/14 (device identification, stream
 * access codes 1 to 3). It starts from the data file, keeps what is written in memory and
 * answers exception 02 for a register, file or record it does not hold. A request for a unit
 * it does not hold gets no answer.
 *
 * Usage: modbusunit DATAFILE [-t PORT] [-s DEVICE] [-b BAUD] [-p N|E|O]
 *
 * Data file lines ('#' starts a comment; numbers are decimal or 0x hex; addresses as on the wire):
 *   unit ADDRESS                      the lines below belong to this slave address
 *   ident ID TEXT                     device identification object ID (0..255), text as bytes
 *   identw ID TEXT                    the same, text as UTF-16 little-endian
 *   registers START COUNT [VALUE...]  holds COUNT holding registers from START, first values
 *   file NUMBER RECORDS [VALUE...]    holds file NUMBER with records 0..RECORDS-1, first values
 */
#include <ctype.h>
#include <errno.h>
#include <fcntl.h>
#include <netinet/in.h>
#include <arpa/inet.h>
#include <poll.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <sys/socket.h>
#include <termios.h>
#include <unistd.h>

#define MAXUNITS 16
#define MAXFILES 16
#define MAXCLIENTS 8

typedef struct
{
    int number;
    int size;
    unsigned short *rec;
} file_t;

typedef struct
{
    int addr;
    unsigned char *ident[256];
    int identLen[256];
    unsigned short reg[65536];
    unsigned char held[65536];
    file_t files[MAXFILES];
    int nfiles;
} unit_t;

static unit_t *units[MAXUNITS];
static int nunits;

static unit_t *find_unit(int addr)
{
    for (int i = 0; i < nunits; i++)
        if (units[i]->addr == addr)
            return units[i];
    return NULL;
}

static file_t *find_file(unit_t *u, int number)
{
    for (int i = 0; i < u->nfiles; i++)
        if (u->files[i].number == number)
            return &u->files[i];
    return NULL;
}

static void fail(const char *what, int line)
{
    fprintf(stderr, "modbusunit: %s (data file line %d)\n", what, line);
    exit(1);
}

static void load(const char *path)
{
    FILE *f = fopen(path, "r");
    char *line = NULL, *p, *end;
    size_t cap = 0;
    int lineNo = 0;
    unit_t *u = NULL;
    if (f == NULL)
    {
        perror(path);
        exit(1);
    }
    while (getline(&line, &cap, f) > 0)
    {
        lineNo++;
        line[strcspn(line, "#\r\n")] = 0;
        char *key = strtok_r(line, " \t", &p);
        if (key == NULL)
            continue;
        long a = strtol(p, &end, 0);
        if (end == p)
            fail("number expected", lineNo);
        p = end;
        if (strcmp(key, "unit") == 0)
        {
            if (nunits == MAXUNITS || a < 1 || a > 247)
                fail("bad unit", lineNo);
            u = units[nunits++] = calloc(1, sizeof(unit_t));
            u->addr = (int)a;
            continue;
        }
        if (u == NULL)
            fail("unit line expected first", lineNo);
        if (strcmp(key, "ident") == 0 || strcmp(key, "identw") == 0)
        {
            int wide = key[5] == 'w';
            p += strspn(p, " \t");
            for (int end = (int)strlen(p); end > 0 && isspace((unsigned char)p[end - 1]); end--)
                p[end - 1] = 0;
            int n = (int)strlen(p) * (wide ? 2 : 1);
            if (a < 0 || a > 255 || n > 240)
                fail("bad ident", lineNo);
            u->ident[a] = calloc(1, n + 1);
            u->identLen[a] = n;
            for (int i = 0; p[i]; i++)
                u->ident[a][wide ? 2 * i : i] = (unsigned char)p[i];
            continue;
        }
        long count = strtol(p, &end, 0);
        if (end == p || count < 1)
            fail("count expected", lineNo);
        p = end;
        unsigned short *values;
        if (strcmp(key, "registers") == 0)
        {
            if (a < 0 || a + count > 65536)
                fail("bad registers", lineNo);
            memset(u->held + a, 1, count);
            values = u->reg + a;
        }
        else if (strcmp(key, "file") == 0)
        {
            if (u->nfiles == MAXFILES || a < 1 || a > 0xFFFF || count > 10000)
                fail("bad file", lineNo);
            file_t *fl = &u->files[u->nfiles++];
            fl->number = (int)a;
            fl->size = (int)count;
            fl->rec = calloc(count, sizeof(unsigned short));
            values = fl->rec;
        }
        else
            fail("unknown keyword", lineNo);
        for (long i = 0; i < count; i++, p = end)
        {
            long v = strtol(p, &end, 0);
            if (end == p)
                break;
            values[i] = (unsigned short)v;
        }
    }
    free(line);
    fclose(f);
    if (nunits == 0)
        fail("no unit", lineNo);
}

static int put16(unsigned char *p, int v)
{
    p[0] = (v >> 8) & 0xFF;
    p[1] = v & 0xFF;
    return 2;
}

static int get16(const unsigned char *p)
{
    return (p[0] << 8) | p[1];
}

static int exception(const unsigned char *req, unsigned char *rsp, int code)
{
    rsp[0] = req[0] | 0x80;
    rsp[1] = (unsigned char)code;
    return 2;
}

static int registers_held(unit_t *u, int start, int count)
{
    for (int i = start; i < start + count; i++)
        if (i > 0xFFFF || !u->held[i])
            return 0;
    return 1;
}

/* Checks the sub-requests of a file record request (20 or 21); 0 or an exception code */
static int check_records(unit_t *u, const unsigned char *req, int len)
{
    int write = req[0] == 21;
    if (len < 2 || len != 2 + req[1] || req[1] < 7)
        return 3;
    for (int pos = 2; pos < len;)
    {
        if (pos + 7 > len)
            return 3;
        int n = get16(req + pos + 5);
        file_t *f = find_file(u, get16(req + pos + 1));
        int rec = get16(req + pos + 3);
        if (n < 1 || (write && pos + 7 + 2 * n > len))
            return 3;
        if (req[pos] != 6 || f == NULL || rec + n > f->size)
            return 2;
        pos += 7 + (write ? 2 * n : 0);
    }
    return 0;
}

static int device_identification(unit_t *u, const unsigned char *req, int len, unsigned char *rsp)
{
    static const int last[] = { 0, 0x02, 0x7F, 0xFF };
    if (len != 4 || req[1] != 14)
        return exception(req, rsp, 1);
    int code = req[2], id = req[3];
    if (code < 1 || code > 3)
        return exception(req, rsp, 3);
    if (id > last[code] || u->ident[id] == NULL)
        id = 0;
    int level = 1, n = 7, count = 0;
    for (int i = 0; i < 256; i++)
        if (u->ident[i] != NULL)
            level = i >= 0x80 ? 3 : i > 2 && level < 2 ? 2 : level;
    memcpy(rsp, req, 3);
    rsp[3] = (unsigned char)level;
    rsp[4] = rsp[5] = 0;
    for (; id <= last[code]; id++)
    {
        if (u->ident[id] == NULL)
            continue;
        if (n + 2 + u->identLen[id] > 253)
        {
            rsp[4] = 0xFF;
            rsp[5] = (unsigned char)id;
            break;
        }
        rsp[n] = (unsigned char)id;
        rsp[n + 1] = (unsigned char)u->identLen[id];
        memcpy(rsp + n + 2, u->ident[id], u->identLen[id]);
        n += 2 + u->identLen[id];
        count++;
    }
    if (count == 0)
        return exception(req, rsp, 2);
    rsp[6] = (unsigned char)count;
    return n;
}

/* Answers a request PDU for unit u; returns the reply PDU length */
static int handle(unit_t *u, const unsigned char *req, int len, unsigned char *rsp)
{
    int start = len >= 3 ? get16(req + 1) : 0, count = len >= 5 ? get16(req + 3) : 0, n, err;
    switch (req[0])
    {
    case 3:
        if (len != 5 || count < 1 || count > 125)
            return exception(req, rsp, 3);
        if (!registers_held(u, start, count))
            return exception(req, rsp, 2);
        rsp[0] = 3;
        rsp[1] = (unsigned char)(2 * count);
        for (int i = 0; i < count; i++)
            put16(rsp + 2 + 2 * i, u->reg[start + i]);
        return 2 + 2 * count;
    case 6:
        if (len != 5)
            return exception(req, rsp, 3);
        if (!registers_held(u, start, 1))
            return exception(req, rsp, 2);
        u->reg[start] = (unsigned short)count;
        memcpy(rsp, req, 5);
        return 5;
    case 16:
        if (len < 6 || count < 1 || count > 123 || req[5] != 2 * count || len != 6 + 2 * count)
            return exception(req, rsp, 3);
        if (!registers_held(u, start, count))
            return exception(req, rsp, 2);
        for (int i = 0; i < count; i++)
            u->reg[start + i] = (unsigned short)get16(req + 6 + 2 * i);
        memcpy(rsp, req, 5);
        return 5;
    case 20:
        if ((err = check_records(u, req, len)) != 0)
            return exception(req, rsp, err);
        n = 2;
        for (int pos = 2; pos < len; pos += 7)
        {
            file_t *f = find_file(u, get16(req + pos + 1));
            int rec = get16(req + pos + 3), cnt = get16(req + pos + 5);
            if (n + 2 + 2 * cnt > 253)
                return exception(req, rsp, 3);
            rsp[n++] = (unsigned char)(1 + 2 * cnt);
            rsp[n++] = 6;
            for (int i = 0; i < cnt; i++)
                n += put16(rsp + n, f->rec[rec + i]);
        }
        rsp[0] = 20;
        rsp[1] = (unsigned char)(n - 2);
        return n;
    case 21:
        if ((err = check_records(u, req, len)) != 0)
            return exception(req, rsp, err);
        for (int pos = 2; pos < len;)
        {
            file_t *f = find_file(u, get16(req + pos + 1));
            int rec = get16(req + pos + 3), cnt = get16(req + pos + 5);
            for (int i = 0; i < cnt; i++)
                f->rec[rec + i] = (unsigned short)get16(req + pos + 7 + 2 * i);
            pos += 7 + 2 * cnt;
        }
        memcpy(rsp, req, len);
        return len;
    case 43:
        return device_identification(u, req, len, rsp);
    }
    return exception(req, rsp, 1);
}

static unsigned short crc16(const unsigned char *p, int len)
{
    unsigned short crc = 0xFFFF;
    while (len-- > 0)
    {
        crc ^= *p++;
        for (int i = 0; i < 8; i++)
            crc = (crc & 1) ? (crc >> 1) ^ 0xA001 : crc >> 1;
    }
    return crc;
}

/* Reads len bytes, each within ms milliseconds; 0 on success */
static int read_bytes(int fd, unsigned char *buf, int len, int ms)
{
    while (len > 0)
    {
        struct pollfd p = { fd, POLLIN, 0 };
        if (poll(&p, 1, ms) != 1)
            return -1;
        int n = (int)read(fd, buf, len);
        if (n <= 0)
            return -1;
        buf += n;
        len -= n;
    }
    return 0;
}

/* Total length of an RTU request (CRC included) from its first bytes; 0 if not known */
static int rtu_length(const unsigned char *f, int got)
{
    switch (f[1])
    {
    case 3: case 6: return 8;
    case 16: return got < 7 ? 7 : 9 + f[6];
    case 20: case 21: return got < 3 ? 3 : 5 + f[2];
    case 43: return 7;
    }
    return 0;
}

static void serve_rtu(int fd)
{
    unsigned char f[300], rsp[260];
    int got = 2, len;
    if (read_bytes(fd, f, 2, 0) != 0)
        return;
    while ((len = rtu_length(f, got)) > got)
    {
        if (read_bytes(fd, f + got, len - got, 500) != 0)
            return;
        got = len;
    }
    if (len == 0) /* unknown function: the request ends when the line goes quiet */
        while (got < (int)sizeof(f) && read_bytes(fd, f + got, 1, 50) == 0)
            got++;
    unit_t *u = find_unit(f[0]);
    if (got < 4 || (f[got - 2] | (f[got - 1] << 8)) != crc16(f, got - 2) || u == NULL)
        return;
    int n = handle(u, f + 1, got - 3, rsp + 1);
    rsp[0] = f[0];
    unsigned short crc = crc16(rsp, n + 1);
    rsp[n + 1] = crc & 0xFF;
    rsp[n + 2] = crc >> 8;
    if (write(fd, rsp, n + 3) < 0)
        perror("serial write");
}

/* Answers one MBAP request; returns -1 when the connection is to be closed */
static int serve_tcp(int fd)
{
    unsigned char f[270], rsp[270];
    if (read_bytes(fd, f, 7, 0) != 0)
        return -1;
    int len = get16(f + 4);
    if (get16(f + 2) != 0 || len < 2 || len > 254 || read_bytes(fd, f + 7, len - 1, 1000) != 0)
        return -1;
    unit_t *u = find_unit(f[6]);
    if (u == NULL)
        return 0;
    int n = handle(u, f + 7, len - 1, rsp + 7);
    memcpy(rsp, f, 4);
    put16(rsp + 4, n + 1);
    rsp[6] = f[6];
    return send(fd, rsp, n + 7, MSG_NOSIGNAL) == n + 7 ? 0 : -1;
}

static int open_serial(const char *dev, int baud, char parity)
{
    static const int rates[] = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
    static const speed_t speeds[] = { B1200, B2400, B4800, B9600, B19200, B38400, B57600, B115200 };
    struct termios t;
    int fd = open(dev, O_RDWR | O_NOCTTY);
    if (fd < 0 || tcgetattr(fd, &t) != 0)
    {
        perror(dev);
        exit(1);
    }
    cfmakeraw(&t);
    for (int i = 0; i < 8; i++)
        if (rates[i] == baud)
        {
            cfsetispeed(&t, speeds[i]);
            cfsetospeed(&t, speeds[i]);
        }
    t.c_cflag &= ~(PARENB | PARODD | CSTOPB | CRTSCTS);
    t.c_cflag |= CLOCAL | CREAD | (parity == 'E' ? PARENB : parity == 'O' ? PARENB | PARODD : 0);
    tcsetattr(fd, TCSANOW, &t);
    tcflush(fd, TCIOFLUSH);
    return fd;
}

static int open_tcp(int port)
{
    struct sockaddr_in a = { 0 };
    int one = 1, fd = socket(AF_INET, SOCK_STREAM, 0);
    a.sin_family = AF_INET;
    a.sin_port = htons((unsigned short)port);
    a.sin_addr.s_addr = htonl(INADDR_LOOPBACK);
    setsockopt(fd, SOL_SOCKET, SO_REUSEADDR, &one, sizeof(one));
    if (bind(fd, (struct sockaddr *)&a, sizeof(a)) != 0 || listen(fd, MAXCLIENTS) != 0)
    {
        perror("tcp");
        exit(1);
    }
    return fd;
}

int main(int argc, char **argv)
{
    struct pollfd fds[2 + MAXCLIENTS];
    int nfds = 0, port = 0, baud = 19200, serial = -1, listener = -1, opt;
    char parity = 'E', *device = NULL;
    while ((opt = getopt(argc, argv, "t:s:b:p:")) != -1)
    {
        switch (opt)
        {
        case 't': port = atoi(optarg); break;
        case 's': device = optarg; break;
        case 'b': baud = atoi(optarg); break;
        case 'p': parity = optarg[0]; break;
        default: optind = argc; port = -1;
        }
    }
    if (optind != argc - 1 || port < 0 || (port == 0 && device == NULL))
    {
        fprintf(stderr, "usage: modbusunit DATAFILE [-t PORT] [-s DEVICE] [-b BAUD] [-p N|E|O]\n");
        return 2;
    }
    load(argv[optind]);
    if (device != NULL)
    {
        serial = open_serial(device, baud, parity);
        fds[nfds++] = (struct pollfd){ serial, POLLIN, 0 };
        printf("modbusunit: rtu on %s\n", device);
    }
    if (port > 0)
    {
        listener = open_tcp(port);
        fds[nfds++] = (struct pollfd){ listener, POLLIN, 0 };
        printf("modbusunit: tcp on 127.0.0.1:%d\n", port);
    }
    fflush(stdout);
    int fixed = nfds;
    for (;;)
    {
        if (poll(fds, nfds, -1) < 0 && errno != EINTR)
            return 1;
        for (int i = nfds - 1; i >= 0; i--)
        {
            if (fds[i].revents == 0)
                continue;
            if (fds[i].fd == serial && (fds[i].revents & (POLLHUP | POLLERR)))
            {
                fprintf(stderr, "modbusunit: %s closed\n", device);
                return 1;
            }
            if (fds[i].fd == serial)
                serve_rtu(serial);
            else if (fds[i].fd == listener)
            {
                int c = accept(listener, NULL, NULL);
                if (c >= 0 && nfds < fixed + MAXCLIENTS)
                    fds[nfds++] = (struct pollfd){ c, POLLIN, 0 };
                else if (c >= 0)
                    close(c);
            }
            else if (serve_tcp(fds[i].fd) != 0)
            {
                close(fds[i].fd);
                fds[i] = fds[--nfds];
            }
        }
    }
}
