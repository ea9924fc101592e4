/*
 * libmbusmaster: stand-in for the native Modbus master library that mbusmaster
 * (MbusMasterFunctions and the FieldTalk protocol classes) binds to as "libmbusmaster.dll".
 * Only the entry points those classes call for the drivers in ModbusRtu.cs and ModbusTcp.cs:
 * Modbus RTU over a serial device (termios, CRC-16, replies framed by function code) and
 * Modbus TCP (MBAP header) over a socket, with response timeout, retries and poll delay.
 * Calls return 0 on success, else the error numbers the drivers map (1 argument, 2 not open,
 * 65.. I/O, 129.. protocol, 160 + code for a Modbus exception). Register and record
 * references are 1-based, as the callers pass them.
 */
#include <errno.h>
#include <fcntl.h>
#include <netdb.h>
#include <netinet/in.h>
#include <netinet/tcp.h>
#include <poll.h>
#include <stdlib.h>
#include <string.h>
#include <sys/ioctl.h>
#include <sys/socket.h>
#include <sys/time.h>
#include <termios.h>
#include <unistd.h>

#define E_OK 0
#define E_ARGUMENT 1
#define E_NOT_OPEN 2
#define E_IO 65
#define E_NO_PORT 66
#define E_NO_SOCKET 66
#define E_ALREADY_OPEN 67
#define E_CONNECT 68
#define E_CONNECTION_CLOSED 69
#define E_HOSTNAME 72
#define E_NO_ACCESS 74
#define E_CHECKSUM 129
#define E_FRAME 130
#define E_INVALID_REPLY 131
#define E_REPLY_TIMEOUT 132
#define E_SEND_TIMEOUT 133
#define E_EXCEPTION 160

enum { RTU, TCP };

typedef struct
{
    int kind;
    int fd;
    int timeout;
    int retryCnt;
    int pollDelay;
    int rtsDelay;
    int bigEndianInts;
    int swappedFloats;
    int devResTime;
    unsigned short transId;
} mbus_t;

static long now_ms(void)
{
    struct timeval tv;
    gettimeofday(&tv, NULL);
    return tv.tv_sec * 1000L + tv.tv_usec / 1000;
}

/* Reads exactly len bytes before the deadline: 0, E_REPLY_TIMEOUT, E_CONNECTION_CLOSED or E_IO */
static int read_all(mbus_t *m, unsigned char *buf, int len, long deadline)
{
    while (len > 0)
    {
        struct pollfd p = { m->fd, POLLIN, 0 };
        long left = deadline - now_ms();
        if (left <= 0 || poll(&p, 1, (int)left) == 0)
            return E_REPLY_TIMEOUT;
        int n = (int)read(m->fd, buf, len);
        if (n == 0)
            return m->kind == TCP ? E_CONNECTION_CLOSED : E_IO;
        if (n < 0)
        {
            if (errno == EINTR || errno == EAGAIN)
                continue;
            return E_IO;
        }
        buf += n;
        len -= n;
    }
    return E_OK;
}

static int write_all(mbus_t *m, const unsigned char *buf, int len)
{
    long deadline = now_ms() + m->timeout;
    while (len > 0)
    {
        struct pollfd p = { m->fd, POLLOUT, 0 };
        long left = deadline - now_ms();
        if (left <= 0 || poll(&p, 1, (int)left) == 0)
            return E_SEND_TIMEOUT;
        int n = m->kind == TCP ? (int)send(m->fd, buf, len, MSG_NOSIGNAL) : (int)write(m->fd, buf, len);
        if (n < 0)
        {
            if (errno == EINTR || errno == EAGAIN)
                continue;
            return E_IO;
        }
        buf += n;
        len -= n;
    }
    return E_OK;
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

/* Length of the rest of an RTU reply after the bytes in frame[0..got-1]; -1 if it can't be known */
static int rtu_more(const unsigned char *frame, int got)
{
    unsigned char fc = frame[1];
    if (fc & 0x80)
        return got < 3 ? 3 - got : 0;
    switch (fc)
    {
    case 3: case 20: case 21:
        return got < 3 ? 3 - got : 3 + frame[2] - got;
    case 6: case 16:
        return 6 - got;
    case 43:
        if (got < 8)
            return 8 - got;
        {
            int pos = 8;
            for (int i = 0; i < frame[7]; i++)
            {
                if (got < pos + 2)
                    return pos + 2 - got;
                pos += 2 + frame[pos + 1];
            }
            return pos - got;
        }
    }
    return -1;
}

/* One RTU exchange: returns the reply PDU in rsp (without address and CRC), its length in *rspLen */
static int rtu_exchange(mbus_t *m, int slave, const unsigned char *pdu, int pduLen,
                        unsigned char *rsp, int *rspLen, long *sentAt)
{
    unsigned char frame[260];
    frame[0] = (unsigned char)slave;
    memcpy(frame + 1, pdu, pduLen);
    unsigned short crc = crc16(frame, pduLen + 1);
    frame[pduLen + 1] = crc & 0xFF;
    frame[pduLen + 2] = crc >> 8;
    tcflush(m->fd, TCIFLUSH);
    int rts = TIOCM_RTS;
    if (m->rtsDelay > 0)
        ioctl(m->fd, TIOCMBIS, &rts);
    int err = write_all(m, frame, pduLen + 3);
    if (m->rtsDelay > 0)
    {
        tcdrain(m->fd);
        usleep(m->rtsDelay * 1000);
        ioctl(m->fd, TIOCMBIC, &rts);
    }
    if (err)
        return err;
    *sentAt = now_ms();
    long deadline = *sentAt + m->timeout;
    int got = 0, more = 2;
    while (more > 0)
    {
        if (got + more + 2 > (int)sizeof(frame))
            return E_FRAME;
        err = read_all(m, frame + got, more, deadline);
        if (err)
            return (err == E_REPLY_TIMEOUT && got > 0) ? E_FRAME : err;
        got += more;
        more = rtu_more(frame, got);
        if (more < 0)
            return E_INVALID_REPLY;
    }
    if ((err = read_all(m, frame + got, 2, deadline)) != E_OK)
        return err == E_REPLY_TIMEOUT ? E_FRAME : err;
    if ((frame[got] | (frame[got + 1] << 8)) != crc16(frame, got))
        return E_CHECKSUM;
    if (frame[0] != slave)
        return E_INVALID_REPLY;
    *rspLen = got - 1;
    memcpy(rsp, frame + 1, got - 1);
    return E_OK;
}

/* One TCP exchange: MBAP header, the reply's transaction id must match the request's */
static int tcp_exchange(mbus_t *m, int slave, const unsigned char *pdu, int pduLen,
                        unsigned char *rsp, int *rspLen, long *sentAt)
{
    unsigned char frame[260 + 7];
    unsigned short id = ++m->transId;
    frame[0] = id >> 8;
    frame[1] = id & 0xFF;
    frame[2] = frame[3] = 0;
    frame[4] = (pduLen + 1) >> 8;
    frame[5] = (pduLen + 1) & 0xFF;
    frame[6] = (unsigned char)slave;
    memcpy(frame + 7, pdu, pduLen);
    int err = write_all(m, frame, pduLen + 7);
    if (err)
        return err;
    *sentAt = now_ms();
    long deadline = *sentAt + m->timeout;
    for (;;)
    {
        if ((err = read_all(m, frame, 7, deadline)) != E_OK)
            return err;
        int len = (frame[4] << 8) | frame[5];
        if (frame[2] != 0 || frame[3] != 0 || len < 2 || len > 254)
            return E_FRAME;
        if ((err = read_all(m, frame + 7, len - 1, deadline)) != E_OK)
            return err;
        if (((frame[0] << 8) | frame[1]) != id)
            continue; /* late reply to an earlier request */
        if (frame[6] != slave)
            return E_INVALID_REPLY;
        *rspLen = len - 1;
        memcpy(rsp, frame + 7, len - 1);
        return E_OK;
    }
}

/* Sends a request PDU with retries on timeout; checks the function code and exception replies */
static int transact(mbus_t *m, int slave, const unsigned char *pdu, int pduLen,
                    unsigned char *rsp, int *rspLen)
{
    if (m == NULL)
        return E_ARGUMENT;
    if (m->fd < 0)
        return E_NOT_OPEN;
    if (slave < 0 || slave > 255)
        return E_ARGUMENT;
    int err = E_REPLY_TIMEOUT;
    for (int attempt = 0; attempt <= m->retryCnt; attempt++)
    {
        long sentAt = now_ms();
        if (m->pollDelay > 0)
            usleep(m->pollDelay * 1000);
        err = m->kind == TCP ? tcp_exchange(m, slave, pdu, pduLen, rsp, rspLen, &sentAt)
                             : rtu_exchange(m, slave, pdu, pduLen, rsp, rspLen, &sentAt);
        m->devResTime = (int)(now_ms() - sentAt);
        if (err != E_REPLY_TIMEOUT && err != E_CHECKSUM)
            break;
    }
    if (err)
        return err;
    if (rsp[0] == (pdu[0] | 0x80))
    {
        if (*rspLen < 2)
            return E_INVALID_REPLY;
        int code = rsp[1];
        return (code >= 1 && code <= 4) || code == 10 || code == 11 ? E_EXCEPTION + code : E_EXCEPTION;
    }
    return rsp[0] == pdu[0] ? E_OK : E_INVALID_REPLY;
}

static void put16(unsigned char *p, int v)
{
    p[0] = (v >> 8) & 0xFF;
    p[1] = v & 0xFF;
}

static int get16(const unsigned char *p)
{
    return (p[0] << 8) | p[1];
}

/* ---- create and settings ---- */

void *mbusMaster_createRtuProtocol(void)
{
    mbus_t *m = calloc(1, sizeof(mbus_t));
    m->kind = RTU;
    m->fd = -1;
    m->timeout = 1000;
    return m;
}

void *mbusMaster_createTcpProtocol(void)
{
    mbus_t *m = mbusMaster_createRtuProtocol();
    m->kind = TCP;
    return m;
}

int mbusMaster_setTimeout(mbus_t *m, int timeOut)
{
    if (m == NULL || timeOut < 1 || timeOut > 100000)
        return E_ARGUMENT;
    m->timeout = timeOut;
    return E_OK;
}

int mbusMaster_setRetryCnt(mbus_t *m, int retryCnt)
{
    if (m == NULL || retryCnt < 0 || retryCnt > 10)
        return E_ARGUMENT;
    m->retryCnt = retryCnt;
    return E_OK;
}

int mbusMaster_setPollDelay(mbus_t *m, int pollDelay)
{
    if (m == NULL || pollDelay < 0 || pollDelay > 100000)
        return E_ARGUMENT;
    m->pollDelay = pollDelay;
    return E_OK;
}

void mbusMaster_configureBigEndianInts(mbus_t *m) { if (m) m->bigEndianInts = 1; }
void mbusMaster_configureLittleEndianInts(mbus_t *m) { if (m) m->bigEndianInts = 0; }
void mbusMaster_configureSwappedFloats(mbus_t *m) { if (m) m->swappedFloats = 1; }
void mbusMaster_configureIeeeFloats(mbus_t *m) { if (m) m->swappedFloats = 0; }

int mbusMaster_enableRs485Mode(mbus_t *m, int rtsDelay)
{
    if (m == NULL || rtsDelay < 0 || rtsDelay > 100000)
        return E_ARGUMENT;
    m->rtsDelay = rtsDelay;
    return E_OK;
}

int mbusMaster_getDevResTime(mbus_t *m)
{
    return m ? m->devResTime : 0;
}

/* ---- open and close ---- */

int mbusMaster_openSerial(mbus_t *m, const char *portName, int baudRate, int dataBits, int stopBits, int parity)
{
    static const int rates[] = { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 };
    static const speed_t speeds[] = { B1200, B2400, B4800, B9600, B19200, B38400, B57600, B115200 };
    speed_t speed = 0;
    for (int i = 0; i < 8; i++)
        if (rates[i] == baudRate)
            speed = speeds[i];
    if (m == NULL || m->kind != RTU || portName == NULL || speed == 0 || (dataBits != 7 && dataBits != 8)
        || (stopBits != 1 && stopBits != 2) || parity < 0 || parity > 2)
        return E_ARGUMENT;
    if (m->fd >= 0)
        return E_ALREADY_OPEN;
    /* The callers name a port in the device path form \\.\PORT; here PORT is the device. */
    if (strncmp(portName, "\\\\.\\", 4) == 0)
        portName += 4;
    int fd = open(portName, O_RDWR | O_NOCTTY | O_NONBLOCK);
    if (fd < 0)
        return errno == ENOENT || errno == ENXIO || errno == ENODEV ? E_NO_PORT
             : errno == EACCES || errno == EBUSY ? E_NO_ACCESS : E_IO;
    struct termios t;
    if (tcgetattr(fd, &t) != 0)
    {
        close(fd);
        return E_NO_PORT;
    }
    cfmakeraw(&t);
    cfsetispeed(&t, speed);
    cfsetospeed(&t, speed);
    t.c_cflag &= ~(CSIZE | CSTOPB | PARENB | PARODD | CRTSCTS);
    t.c_cflag |= CLOCAL | CREAD | (dataBits == 7 ? CS7 : CS8) | (stopBits == 2 ? CSTOPB : 0)
               | (parity == 1 ? PARENB | PARODD : parity == 2 ? PARENB : 0);
    tcsetattr(fd, TCSANOW, &t); /* a pty keeps its own parity: no error for that */
    tcflush(fd, TCIOFLUSH);
    m->fd = fd;
    return E_OK;
}

int mbusMaster_openTcp(mbus_t *m, const char *hostName, int port)
{
    if (m == NULL || m->kind != TCP || hostName == NULL)
        return E_ARGUMENT;
    if (m->fd >= 0)
        return E_ALREADY_OPEN;
    struct addrinfo hints = { 0 }, *ai;
    hints.ai_family = AF_INET;
    hints.ai_socktype = SOCK_STREAM;
    if (getaddrinfo(hostName, NULL, &hints, &ai) != 0)
        return E_HOSTNAME;
    struct sockaddr_in addr = *(struct sockaddr_in *)ai->ai_addr;
    freeaddrinfo(ai);
    addr.sin_port = htons((unsigned short)port);
    int fd = socket(AF_INET, SOCK_STREAM, 0);
    if (fd < 0)
        return E_NO_SOCKET;
    fcntl(fd, F_SETFL, O_NONBLOCK);
    int err = connect(fd, (struct sockaddr *)&addr, sizeof(addr)) == 0 ? 0 : errno;
    if (err == EINPROGRESS)
    {
        struct pollfd p = { fd, POLLOUT, 0 };
        socklen_t len = sizeof(err);
        err = poll(&p, 1, m->timeout) == 1 ? 0 : ETIMEDOUT;
        if (err == 0)
            getsockopt(fd, SOL_SOCKET, SO_ERROR, &err, &len);
    }
    if (err)
    {
        close(fd);
        return E_CONNECT;
    }
    int one = 1;
    setsockopt(fd, IPPROTO_TCP, TCP_NODELAY, &one, sizeof(one));
    m->fd = fd;
    return E_OK;
}

int mbusMaster_isOpen(mbus_t *m)
{
    return m != NULL && m->fd >= 0;
}

void mbusMaster_closeProtocol(mbus_t *m)
{
    if (m != NULL && m->fd >= 0)
    {
        close(m->fd);
        m->fd = -1;
    }
}

/* ---- protocol functions ---- */

int mbusMaster_readMultipleRegisters(mbus_t *m, int slaveAddr, int startRef, short *regArr, int refCnt)
{
    unsigned char pdu[5], rsp[256];
    int len;
    if (regArr == NULL || startRef < 1 || startRef > 0x10000 || refCnt < 1 || refCnt > 125)
        return E_ARGUMENT;
    pdu[0] = 3;
    put16(pdu + 1, startRef - 1);
    put16(pdu + 3, refCnt);
    int err = transact(m, slaveAddr, pdu, 5, rsp, &len);
    if (err)
        return err;
    if (len != 2 + 2 * refCnt || rsp[1] != 2 * refCnt)
        return E_INVALID_REPLY;
    for (int i = 0; i < refCnt; i++)
        regArr[i] = (short)get16(rsp + 2 + 2 * i);
    return E_OK;
}

int mbusMaster_writeSingleRegister(mbus_t *m, int slaveAddr, int reg, short regVal)
{
    unsigned char pdu[5], rsp[256];
    int len;
    if (reg < 1 || reg > 0x10000)
        return E_ARGUMENT;
    pdu[0] = 6;
    put16(pdu + 1, reg - 1);
    put16(pdu + 3, (unsigned short)regVal);
    int err = transact(m, slaveAddr, pdu, 5, rsp, &len);
    if (err)
        return err;
    return len == 5 && memcmp(rsp, pdu, 5) == 0 ? E_OK : E_INVALID_REPLY;
}

int mbusMaster_writeMultipleRegisters(mbus_t *m, int slaveAddr, int startRef, const short *regArr, int refCnt)
{
    unsigned char pdu[6 + 246], rsp[256];
    int len;
    if (regArr == NULL || startRef < 1 || startRef > 0x10000 || refCnt < 1 || refCnt > 123)
        return E_ARGUMENT;
    pdu[0] = 16;
    put16(pdu + 1, startRef - 1);
    put16(pdu + 3, refCnt);
    pdu[5] = (unsigned char)(2 * refCnt);
    for (int i = 0; i < refCnt; i++)
        put16(pdu + 6 + 2 * i, (unsigned short)regArr[i]);
    int err = transact(m, slaveAddr, pdu, 6 + 2 * refCnt, rsp, &len);
    if (err)
        return err;
    return len == 5 && memcmp(rsp, pdu, 5) == 0 ? E_OK : E_INVALID_REPLY;
}

int mbusMaster_readFileRecord(mbus_t *m, int slaveAddr, int referenceType, int fileNumber, int startRef,
                              short *regArr, int numRegs)
{
    unsigned char pdu[9], rsp[256];
    int len;
    if (regArr == NULL || fileNumber < 1 || fileNumber > 0xFFFF || startRef < 1 || startRef > 10000
        || numRegs < 1 || numRegs > 124)
        return E_ARGUMENT;
    pdu[0] = 20;
    pdu[1] = 7;
    pdu[2] = (unsigned char)referenceType;
    put16(pdu + 3, fileNumber);
    put16(pdu + 5, startRef - 1);
    put16(pdu + 7, numRegs);
    int err = transact(m, slaveAddr, pdu, 9, rsp, &len);
    if (err)
        return err;
    if (len != 4 + 2 * numRegs || rsp[1] != 2 + 2 * numRegs || rsp[2] != 1 + 2 * numRegs || rsp[3] != pdu[2])
        return E_INVALID_REPLY;
    for (int i = 0; i < numRegs; i++)
        regArr[i] = (short)get16(rsp + 4 + 2 * i);
    return E_OK;
}

int mbusMaster_writeFileRecord(mbus_t *m, int slaveAddr, int referenceType, int fileNumber, int startRef,
                               const short *regArr, int numRegs)
{
    unsigned char pdu[9 + 244], rsp[256];
    int len;
    if (regArr == NULL || fileNumber < 1 || fileNumber > 0xFFFF || startRef < 1 || startRef > 10000
        || numRegs < 1 || numRegs > 122)
        return E_ARGUMENT;
    pdu[0] = 21;
    pdu[1] = (unsigned char)(7 + 2 * numRegs);
    pdu[2] = (unsigned char)referenceType;
    put16(pdu + 3, fileNumber);
    put16(pdu + 5, startRef - 1);
    put16(pdu + 7, numRegs);
    for (int i = 0; i < numRegs; i++)
        put16(pdu + 9 + 2 * i, (unsigned short)regArr[i]);
    int err = transact(m, slaveAddr, pdu, 9 + 2 * numRegs, rsp, &len);
    if (err)
        return err;
    return len == 9 + 2 * numRegs && memcmp(rsp, pdu, len) == 0 ? E_OK : E_INVALID_REPLY;
}

/*
 * byteArr receives the reply from the conformity level on, behind one byte holding the count of
 * the bytes that follow it: [0] count, [1] conformity, [2] more follows, [3] next object id,
 * [4] number of objects, then id, length and value of each object.
 */
int mbusMaster_readDeviceIdentification(mbus_t *m, int slaveAddr, int readDeviceIDcode, int objectId,
                                        unsigned char *byteArr)
{
    unsigned char pdu[4], rsp[256];
    int len;
    if (byteArr == NULL || readDeviceIDcode < 1 || readDeviceIDcode > 4 || objectId < 0 || objectId > 255)
        return E_ARGUMENT;
    pdu[0] = 43;
    pdu[1] = 14;
    pdu[2] = (unsigned char)readDeviceIDcode;
    pdu[3] = (unsigned char)objectId;
    int err = transact(m, slaveAddr, pdu, 4, rsp, &len);
    if (err)
        return err;
    if (len < 7 || rsp[1] != 14 || rsp[2] != pdu[2])
        return E_INVALID_REPLY;
    byteArr[0] = (unsigned char)(len - 3);
    memcpy(byteArr + 1, rsp + 3, len - 3);
    return E_OK;
}
