/*
 * Stand-in for the FTDI D2XX driver (ftd2xx.dll) and the device behind it, which can't be had
 * here. Built into libftd2xx.so; it exports only the calls FTInterface makes and does the
 * device's work: one device with the description DESCRIPTION, 64 KiB of flash behind a bootloader
 * that break on/off starts, and out of the bootloader the 1024-byte settings record, kept in
 * RECORD_FILE in the working folder.
 */
#include <stdio.h>
#include <string.h>

#define FT_OK 0
#define FT_INVALID_HANDLE 1
#define FT_DEVICE_NOT_FOUND 2
#define FT_DEVICE_NOT_OPENED 3
#define FT_OPEN_BY_DESCRIPTION 2

#define DESCRIPTION "LANNOBEX"
#define RECORD_FILE "device.rec"
#define FLASH_SIZE 0x10000
#define STX 0x0F
#define ETX 0x04
#define DLE 0x05

static struct {
    int open, brk, bootloader, erased;
    unsigned char flash[FLASH_SIZE];
    unsigned char record[1024];
    unsigned char queue[2 * FLASH_SIZE + 16];
    unsigned int head, tail;
} dev;

static void put(unsigned char b)
{
    if (dev.tail < sizeof dev.queue) dev.queue[dev.tail++] = b;
}

/* flash[address .. address+length) gets data, or 0xFF where data is NULL; past the end is dropped */
static void store(unsigned long address, const unsigned char *data, unsigned long length)
{
    for (unsigned long i = 0; i < length && address + i < FLASH_SIZE; i++)
        dev.flash[address + i] = data ? data[i] : 0xFF;
}

/* answer frame: STX, the bytes (escaped when asked), two check bytes, ETX */
static void answer(const unsigned char *data, unsigned long length, int escape)
{
    unsigned int sum = 0;
    put(STX);
    for (unsigned long i = 0; i < length; i++) {
        if (escape && (data[i] == STX || data[i] == ETX || data[i] == DLE)) put(DLE);
        put(data[i]);
        sum += data[i];
    }
    put(sum & 0xFF);
    put((sum >> 8) & 0xFF);
    put(ETX);
}

static void bootloader(const unsigned char *buf, unsigned int n)
{
    static unsigned char f[4096];
    unsigned int len = 0;

    if (n == 1 && buf[0] == STX) { put(STX); return; }
    if (buf[0] != STX) return;
    for (unsigned int i = 1; i < n && buf[i] != ETX && len < sizeof f; i++) {
        if (buf[i] == DLE && i + 1 < n) i++;
        f[len++] = buf[i];
    }
    /* f: command, fields, two check bytes */
    unsigned long address = f[1] | f[2] << 8 | (unsigned long)f[3] << 16;
    switch (f[0]) {
    case 0x00:
        answer((const unsigned char[]){ 0x00, 0x01, 0x00 }, 3, 1);
        break;
    case 0x03:
        store(f[1] | f[2] << 8, NULL, f[5] * 64UL);
        answer(f, 1, 1);
        break;
    case 0x04:
        if (len >= 8) store(address, f + 6, f[5] * 64UL < len - 8 ? f[5] * 64UL : len - 8);
        answer(f, 1, 1);
        break;
    case 0x01: {
        unsigned long count = f[5] | f[6] << 8;
        if (address > FLASH_SIZE) address = FLASH_SIZE;
        if (address + count > FLASH_SIZE) count = FLASH_SIZE - address;
        answer(dev.flash + address, count, 1);
        break;
    }
    case 0x08:
        dev.bootloader = 0;
        break;
    }
}

/* 'R' answers the record; 'W', two digits for the block and its 64 bytes stores and echoes it */
static void application(const unsigned char *buf, unsigned int n)
{
    if (buf[0] == 'R') {
        for (int i = 0; i < 1024; i++) put(dev.record[i]);
    } else if (buf[0] == 'W' && n == 67) {
        int block = (buf[1] - '0') * 10 + (buf[2] - '0');
        if (block < 0 || block > 15) return;
        memcpy(dev.record + block * 64, buf + 3, 64);
        FILE *file = fopen(RECORD_FILE, "wb");
        if (file) { fwrite(dev.record, 1, sizeof dev.record, file); fclose(file); }
        for (unsigned int i = 0; i < n; i++) put(buf[i]);
    }
}

static int valid(void *handle)
{
    return handle == (void *)&dev && dev.open;
}

unsigned int FT_OpenEx(const char *description, unsigned int flags, void **handle)
{
    if (flags != FT_OPEN_BY_DESCRIPTION || !description || strcmp(description, DESCRIPTION) != 0)
        return FT_DEVICE_NOT_FOUND;
    if (dev.open) return FT_DEVICE_NOT_OPENED;
    if (!dev.erased) { memset(dev.flash, 0xFF, sizeof dev.flash); dev.erased = 1; }
    memset(dev.record, 0xFF, sizeof dev.record);
    FILE *file = fopen(RECORD_FILE, "rb");
    if (file) { fread(dev.record, 1, sizeof dev.record, file); fclose(file); }
    dev.open = 1;
    dev.head = dev.tail = 0;
    *handle = &dev;
    return FT_OK;
}

unsigned int FT_Close(void *handle)
{
    if (!valid(handle)) return FT_INVALID_HANDLE;
    dev.open = 0;
    return FT_OK;
}

unsigned int FT_SetBreakOn(void *handle)
{
    if (!valid(handle)) return FT_INVALID_HANDLE;
    dev.brk = 1;
    return FT_OK;
}

/* the end of a break resets the device into its bootloader */
unsigned int FT_SetBreakOff(void *handle)
{
    if (!valid(handle)) return FT_INVALID_HANDLE;
    if (dev.brk) { dev.bootloader = 1; dev.head = dev.tail = 0; }
    dev.brk = 0;
    return FT_OK;
}

unsigned int FT_Write(void *handle, const unsigned char *buffer, unsigned int length, unsigned int *written)
{
    if (!valid(handle)) return FT_INVALID_HANDLE;
    *written = length;
    if (length == 0 || dev.brk) return FT_OK;
    if (dev.bootloader) bootloader(buffer, length);
    else application(buffer, length);
    return FT_OK;
}

unsigned int FT_GetQueueStatus(void *handle, unsigned int *count)
{
    if (!valid(handle)) return FT_INVALID_HANDLE;
    *count = dev.tail - dev.head;
    return FT_OK;
}

unsigned int FT_Read(void *handle, unsigned char *buffer, unsigned int length, unsigned int *read)
{
    if (!valid(handle)) return FT_INVALID_HANDLE;
    *read = dev.tail - dev.head < length ? dev.tail - dev.head : length;
    memcpy(buffer, dev.queue + dev.head, *read);
    dev.head += *read;
    if (dev.head == dev.tail) dev.head = dev.tail = 0;
    return FT_OK;
}
