/*
 * Stand-in of the native Otd driver library (Otd.dll) and of the Gardenor touch screens behind it.
 * Not the real driver: a plain, memory-backed device for running Gardenor.Otd where no driver or
 * touch screen exists. Every entry point has the signature of its delegate in OtdDll.OtdDllLoader;
 * 0 means done, anything else failed.
 *
 * Touch screens come from OTD_STANDIN_DEVICES ("path=serial;path=serial"), read once, and from
 * OtdStandInPlug / OtdStandInUnplug; OtdStandInReport plays a touch screen sending a report.
 * Those three are the stand-in's own and are called by tests only.
 */
#include <stdarg.h>
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#define DONE 0
#define FAIL 1
#define MAX_SCREENS 16
#define MAX_MANAGERS 16
#define MAX_NOTIFICATIONS 16
#define REPORT_KINDS 4 /* diagnosis, raw touch, touch, virtual key */
#define ARRIVAL 0
#define REMOVE_COMPLETE 1
#define BOARDS 3 /* the main board 0 and its slaves 1 and 2 */
#define FLASH_AREAS 3 /* storage, setting, swap */
#define SECTOR_COUNT 4
#define SECTOR_SIZE 256
#define IMAGE_WIDTH 64
#define IMAGE_HEIGHT 16
#define IP_BLOCKS 4
#define BLOCK_SIZE 60 /* OtdDll.MAX_DATA_SIZE */
#define AREA_SIZE (IP_BLOCKS * BLOCK_SIZE)
#define CHIP_ID 0x0D7D0001u
#define FIRMWARE_MAJOR 3
#define FIRMWARE_MINOR 7
#define DRIVER_MAJOR 2
#define DRIVER_MINOR 4

typedef void (*EnumCallback)(void *destination, const char *path, const uint16_t *sn);
typedef void (*NotificationCallback)(void *destination, uint8_t action, const char *path);
typedef void (*ReportCallback)(void *destination, const void *data);

typedef struct
{
    uint8_t R, G, B;
} ColorRgb;

typedef struct
{
    uint16_t Value;
} LedPwm;

typedef struct
{
    uint8_t Major, Minor;
} Version;

typedef struct
{
    uint32_t Id, FlashSize;
} ChipInformation;

typedef struct
{
    uint16_t Period, Length;
} BeepParameter;

typedef struct
{
    uint16_t SectorCount, SectorSize;
} SectorInfo;

typedef struct
{
    uint16_t SectorIndex, Offset;
} DataIndex;

typedef struct
{
    uint16_t Width, Height;
} ImageInformation;

typedef struct
{
    uint16_t ParamLength, ResultLength;
} CommandInformation;

typedef struct
{
    uint16_t BlockCount;
    uint8_t BlockSize;
} PacketInformation;

typedef struct
{
    uint32_t Value;
} Parameters; /* CcbParameters, FcbParameters */

enum { STORAGE, SETTING, SWAP };
enum { IP_SETTING, IP_SETTING_CACHE, IP_CONTEXT, IP_CONTEXT_CACHE, IP_PARAM, IP_AREAS };

typedef struct
{
    uint8_t id, status, light;
    LedPwm pwm, settingPwm, ccbSettingPwm;
    uint8_t flash[FLASH_AREAS][SECTOR_COUNT][SECTOR_SIZE];
    uint8_t image[IMAGE_WIDTH * IMAGE_HEIGHT];
    uint8_t ip[IP_AREAS][AREA_SIZE], result[AREA_SIZE];
    uint16_t resultLength;
    Parameters fcb;
} Board;

typedef struct
{
    int plugged, open;
    char path[128], serial[64];
    uint8_t dataMode, workingMode;
    Parameters ccb;
    Board boards[BOARDS];
} Screen;

typedef struct
{
    int used;
    Screen *screen;
    ReportCallback callbacks[REPORT_KINDS];
    void *destinations[REPORT_KINDS];
} CallbackManager;

typedef struct
{
    int used;
    NotificationCallback callback;
    void *destination;
} Notification;

static Screen screens[MAX_SCREENS];
static CallbackManager managers[MAX_MANAGERS];
static Notification notifications[MAX_NOTIFICATIONS];

/* A handle is its slot's index + 1. */
#define SLOT(array, count, handle) ((uintptr_t)(handle) - 1 < (count) && (array)[(uintptr_t)(handle) - 1].used ? &(array)[(uintptr_t)(handle) - 1] : NULL)
#define HANDLE(array, item) ((void *)(uintptr_t)((item) - (array) + 1))

static void plug(const char *path, const char *serial);

/* Plugs the touch screens of OTD_STANDIN_DEVICES, once. */
static void load(void)
{
    static int loaded;
    char *list, *item, *save;
    if (loaded)
        return;
    loaded = 1;
    list = getenv("OTD_STANDIN_DEVICES") ? strdup(getenv("OTD_STANDIN_DEVICES")) : NULL;
    for (item = list ? strtok_r(list, ";", &save) : NULL; item; item = strtok_r(NULL, ";", &save))
    {
        char *serial = strchr(item, '=');
        if (serial)
        {
            *serial++ = 0;
            plug(item, serial);
        }
    }
    free(list);
}

static Screen *find(const char *path)
{
    load();
    for (int i = 0; i < MAX_SCREENS; i++)
        if (screens[i].plugged && strcmp(screens[i].path, path) == 0)
            return &screens[i];
    return NULL;
}

/* The serial number (ASCII) in UTF-16 with its terminator; returns its length in characters. */
static size_t serialNumber(const Screen *s, uint16_t *sn)
{
    size_t n = 0;
    do
        sn[n] = (uint8_t)s->serial[n];
    while (s->serial[n++]);
    return n;
}

static Screen *screen(void *handle)
{
    uintptr_t i = (uintptr_t)handle - 1;
    return i < MAX_SCREENS && screens[i].open ? &screens[i] : NULL;
}

static void notify(uint8_t action, const char *path)
{
    for (int i = 0; i < MAX_NOTIFICATIONS; i++)
        if (notifications[i].used)
            notifications[i].callback(notifications[i].destination, action, path);
}

static void plug(const char *path, const char *serial)
{
    Screen *s = find(path);
    for (int i = 0; !s && i < MAX_SCREENS; i++)
        if (!screens[i].plugged)
            s = &screens[i];
    if (!s)
        return;
    memset(s, 0, sizeof *s);
    s->plugged = 1;
    for (uint8_t devId = 0; devId < BOARDS; devId++)
        s->boards[devId].id = devId;
    snprintf(s->path, sizeof s->path, "%s", path);
    snprintf(s->serial, sizeof s->serial, "%s", serial);
}

void OtdStandInPlug(const char *path, const char *serial)
{
    plug(path, serial);
    notify(ARRIVAL, path);
}

void OtdStandInUnplug(const char *path)
{
    Screen *s = find(path);
    if (!s)
        return;
    s->plugged = s->open = 0;
    notify(REMOVE_COMPLETE, path);
}

/* The touch screen at path sends a report: the callbacks of that kind get the driver's copy of it. */
uint32_t OtdStandInReport(const char *path, uint8_t kind, const void *data, uint32_t length)
{
    static uint8_t report[256];
    Screen *s = find(path);
    if (!s || kind >= REPORT_KINDS || length > sizeof report)
        return FAIL;
    memcpy(report, data, length);
    for (int i = 0; i < MAX_MANAGERS; i++)
        if (managers[i].used && managers[i].screen == s && managers[i].callbacks[kind])
            managers[i].callbacks[kind](managers[i].destinations[kind], report);
    return DONE;
}

void OtdEnumTouchScreens(EnumCallback callback, void *destination)
{
    load();
    for (int i = 0; i < MAX_SCREENS; i++)
        if (screens[i].plugged)
        {
            uint16_t sn[sizeof screens[i].serial];
            serialNumber(&screens[i], sn);
            callback(destination, screens[i].path, sn);
        }
}

uint32_t OtdOpenTouchScreen(const char *path, void **handle)
{
    Screen *s = find(path);
    if (!s)
        return FAIL;
    s->open = 1;
    *handle = HANDLE(screens, s);
    return DONE;
}

uint32_t OtdCloseTouchScreen(void *handle)
{
    Screen *s = screen(handle);
    if (!s)
        return FAIL;
    s->open = 0;
    return DONE;
}

/* Asked with too small a buffer, it gives the size it needs in bytes. */
uint32_t OtdGetTouchScreenSerialNumber(void *handle, uint16_t *sn, uint32_t snSize, uint32_t *snSizeRequired)
{
    Screen *s = screen(handle);
    uint16_t buffer[sizeof s->serial];
    if (!s)
        return FAIL;
    *snSizeRequired = serialNumber(s, buffer) * sizeof(uint16_t);
    if (!sn || snSize < *snSizeRequired)
        return FAIL;
    memcpy(sn, buffer, *snSizeRequired);
    return DONE;
}

uint32_t OtdCreateCallbackManager(void **context, void *device)
{
    Screen *s = screen(device);
    for (int i = 0; s && i < MAX_MANAGERS; i++)
        if (!managers[i].used)
        {
            memset(&managers[i], 0, sizeof managers[i]);
            managers[i].used = 1;
            managers[i].screen = s;
            *context = HANDLE(managers, &managers[i]);
            return DONE;
        }
    return FAIL;
}

uint32_t OtdDeleteCallbackManager(void *context)
{
    CallbackManager *cm = SLOT(managers, MAX_MANAGERS, context);
    if (!cm)
        return FAIL;
    cm->used = 0;
    return DONE;
}

static uint32_t setCallback(void *context, int kind, ReportCallback callback, void *destination)
{
    CallbackManager *cm = SLOT(managers, MAX_MANAGERS, context);
    if (!cm)
        return FAIL;
    cm->callbacks[kind] = callback;
    cm->destinations[kind] = destination;
    return DONE;
}

uint32_t OtdRegisterDiagnosisCallback(void *cm, ReportCallback callback, void *destination) { return setCallback(cm, 0, callback, destination); }
uint32_t OtdUnregisterDiagnosisCallback(void *cm) { return setCallback(cm, 0, NULL, NULL); }
uint32_t OtdRegisterRawtouchCallback(void *cm, ReportCallback callback, void *destination) { return setCallback(cm, 1, callback, destination); }
uint32_t OtdUnregisterRawtouchCallback(void *cm) { return setCallback(cm, 1, NULL, NULL); }
uint32_t OtdRegisterTouchCallback(void *cm, ReportCallback callback, void *destination) { return setCallback(cm, 2, callback, destination); }
uint32_t OtdUnregisterTouchCallback(void *cm) { return setCallback(cm, 2, NULL, NULL); }
uint32_t OtdRegisterVirtualKeyCallback(void *cm, ReportCallback callback, void *destination) { return setCallback(cm, 3, callback, destination); }
uint32_t OtdUnregisterVirtualKeyCallback(void *cm) { return setCallback(cm, 3, NULL, NULL); }

uint32_t OtdUnregisterAllCallback(void *context)
{
    uint32_t result = DONE;
    for (int kind = 0; kind < REPORT_KINDS; kind++)
        result |= setCallback(context, kind, NULL, NULL);
    return result;
}

uint32_t OtdCreateTouchScreenNotification(void **handle, NotificationCallback callback, void *destination)
{
    for (int i = 0; i < MAX_NOTIFICATIONS; i++)
        if (!notifications[i].used)
        {
            notifications[i].used = 1;
            notifications[i].callback = callback;
            notifications[i].destination = destination;
            *handle = HANDLE(notifications, &notifications[i]);
            return DONE;
        }
    return FAIL;
}

uint32_t OtdDeleteTouchScreenNotification(void *handle)
{
    Notification *n = SLOT(notifications, MAX_NOTIFICATIONS, handle);
    if (!n)
        return FAIL;
    n->used = 0;
    return DONE;
}

static Board *board(void *handle, uint8_t devId)
{
    Screen *s = screen(handle);
    return s && devId < BOARDS ? &s->boards[devId] : NULL;
}

/* One line on standard error, for a command whose effect no get reads. */
static uint8_t say(const char *format, ...)
{
    va_list args;
    va_start(args, format);
    fputs("Otd stand-in: ", stderr);
    vfprintf(stderr, format, args);
    fputc('\n', stderr);
    va_end(args);
    return DONE;
}

/* A get and a set of one value kept per touch screen or per board. */
#define SCREEN_VALUE(result, Get, Set, type, field) \
    result Get(void *handle, type *value) { Screen *s = screen(handle); if (!s) return FAIL; *value = s->field; return DONE; } \
    result Set(void *handle, type value) { Screen *s = screen(handle); if (!s) return FAIL; s->field = value; return DONE; }
#define BOARD_VALUE(Get, Set, type, field) \
    uint8_t Get(void *handle, uint8_t devId, type *value) { Board *b = board(handle, devId); if (!b) return FAIL; *value = b->field; return DONE; } \
    uint8_t Set(void *handle, uint8_t devId, type value) { Board *b = board(handle, devId); if (!b) return FAIL; b->field = value; return DONE; }
/* A command on a board that only changes state no get reads. */
#define BOARD_COMMAND(name) \
    uint8_t name(void *handle, uint8_t devId) { return board(handle, devId) ? say(#name " board %u", devId) : FAIL; }

SCREEN_VALUE(uint32_t, OtdGetTouchScreenDataMode, OtdSetTouchScreenDataMode, uint8_t, dataMode)
SCREEN_VALUE(uint32_t, OtdGetTouchScreenWorkingMode, OtdSetTouchScreenWorkingMode, uint8_t, workingMode)
BOARD_VALUE(OtdGetDeviceID, OtdSetDeviceID, uint8_t, id)
BOARD_VALUE(OtdGetDeviceStatus, OtdSetDeviceStatus, uint8_t, status)
BOARD_VALUE(OtdGetDeviceLight, OtdSetDeviceLight, uint8_t, light)
BOARD_VALUE(OtdGetLightSourcePwm, OtdSetLightSourcePwm, LedPwm, pwm)
BOARD_VALUE(OtdGetSettingLightSourcePwm, OtdSetSettingLightSourcePwm, LedPwm, settingPwm)
BOARD_COMMAND(OtdSetProtectFlash)
BOARD_COMMAND(OtdSetResetDevice)

/* The link test: the board sends back the bytes it was given. */
uint8_t OtdGetTest(void *handle, uint8_t devId, const uint8_t *dataOut, uint8_t dataOutLength, uint8_t *dataIn, uint8_t *dataInLength)
{
    if (!board(handle, devId) || dataOutLength > *dataInLength)
        return FAIL;
    if (dataOutLength)
        memcpy(dataIn, dataOut, dataOutLength);
    *dataInLength = dataOutLength;
    return DONE;
}

uint8_t OtdSetTest(void *handle, uint8_t devId, const uint8_t *dataOut, uint8_t dataOutLength)
{
    char text[3 * 255 + 1] = "";
    if (!board(handle, devId))
        return FAIL;
    for (int i = 0; i < dataOutLength; i++)
        sprintf(text + 3 * i, " %02X", dataOut[i]);
    return say("OtdSetTest board %u:%s", devId, text);
}

uint8_t OtdSetColor(void *handle, uint8_t devId, ColorRgb value)
{
    return board(handle, devId) ? say("OtdSetColor board %u: R %u G %u B %u", devId, value.R, value.G, value.B) : FAIL;
}

uint8_t OtdSetBeep(void *handle, uint8_t devId, BeepParameter beep)
{
    return board(handle, devId) ? say("OtdSetBeep board %u: Period %u Length %u", devId, beep.Period, beep.Length) : FAIL;
}

uint8_t OtdSetPenStatus(void *handle, uint8_t devId, uint8_t penStatus)
{
    return board(handle, devId) ? say("OtdSetPenStatus board %u: %u", devId, penStatus) : FAIL;
}

/* The CCB setting keeps the setting light-source PWM; the cache is what OtdSetSettingLightSourcePwm sets. */
uint8_t OtdSetCacheSaveToCcbSetting(void *handle, uint8_t devId)
{
    Board *b = board(handle, devId);
    if (!b)
        return FAIL;
    b->ccbSettingPwm = b->settingPwm;
    return DONE;
}

uint8_t OtdSetCacheLoadFromCcbSetting(void *handle, uint8_t devId)
{
    Board *b = board(handle, devId);
    if (!b)
        return FAIL;
    b->settingPwm = b->ccbSettingPwm;
    return DONE;
}

static uint8_t giveVersion(void *handle, uint8_t devId, Version *version, uint8_t major, uint8_t minor)
{
    if (!board(handle, devId))
        return FAIL;
    version->Major = major;
    version->Minor = minor;
    return DONE;
}

uint8_t OtdGetDeviceVersion(void *handle, uint8_t devId, Version *version)
{
    return giveVersion(handle, devId, version, FIRMWARE_MAJOR, FIRMWARE_MINOR);
}

uint8_t OtdGetChipInformation(void *handle, uint8_t devId, ChipInformation *ci)
{
    if (!board(handle, devId))
        return FAIL;
    ci->Id = CHIP_ID;
    ci->FlashSize = FLASH_AREAS * SECTOR_COUNT * SECTOR_SIZE;
    return DONE;
}

/* The main board answers with its slaves' ids; asked with too small a buffer, it fails with the count it needs. */
uint8_t OtdGetAllSlaveID(void *handle, uint8_t devId, uint8_t *devIds, uint8_t *count)
{
    uint8_t slaves = devId == 0 ? BOARDS - 1 : 0;
    if (!board(handle, devId))
        return FAIL;
    if (*count < slaves)
    {
        *count = slaves;
        return FAIL;
    }
    for (int i = 0; i < slaves; i++)
        devIds[i] = screen(handle)->boards[i + 1].id;
    *count = slaves;
    return DONE;
}

/* The characteristics are the touch screen's serial number and the board's id and status. */
static const char *const characteristicKeys[] = { "SerialNumber", "DeviceID", "DeviceStatus" };
#define CHARACTERISTICS (sizeof characteristicKeys / sizeof *characteristicKeys)

static uint8_t characteristic(void *handle, uint8_t devId, uint8_t index, int value, char *data, uint8_t *length)
{
    Board *b = board(handle, devId);
    char text[128];
    size_t n;
    if (!b || index >= CHARACTERISTICS)
        return FAIL;
    if (!value)
        snprintf(text, sizeof text, "%s", characteristicKeys[index]);
    else if (index == 0)
        snprintf(text, sizeof text, "%s", screen(handle)->serial);
    else
        snprintf(text, sizeof text, "%u", index == 1 ? b->id : b->status);
    n = strlen(text);
    if (n > *length)
        return FAIL;
    memcpy(data, text, n);
    *length = (uint8_t)n;
    return DONE;
}

uint8_t OtdGetCharacteristicCount(void *handle, uint8_t devId, uint8_t *count)
{
    if (!board(handle, devId))
        return FAIL;
    *count = CHARACTERISTICS;
    return DONE;
}

uint8_t OtdGetIndexedCharacteristicKey(void *handle, uint8_t devId, uint8_t index, char *data, uint8_t *length)
{
    return characteristic(handle, devId, index, 0, data, length);
}

uint8_t OtdGetIndexedCharacteristicValue(void *handle, uint8_t devId, uint8_t index, char *data, uint8_t *length)
{
    return characteristic(handle, devId, index, 1, data, length);
}

/* Copies length bytes between data and memory at offset; fails past the end of its size. */
static uint8_t copy(uint8_t *memory, size_t size, size_t offset, void *data, size_t length, int write)
{
    if (offset + length > size)
        return FAIL;
    if (write)
        memcpy(memory + offset, data, length);
    else
        memcpy(data, memory + offset, length);
    return DONE;
}

/* Flash, per board: storage, setting and swap areas of SECTOR_COUNT sectors. */
static uint8_t flashBlock(void *handle, uint8_t devId, int area, DataIndex at, uint8_t *buffer, uint8_t length, int write)
{
    Board *b = board(handle, devId);
    return b && at.SectorIndex < SECTOR_COUNT ? copy(b->flash[area][at.SectorIndex], SECTOR_SIZE, at.Offset, buffer, length, write) : FAIL;
}

static uint8_t flashErase(void *handle, uint8_t devId, int area, uint16_t sectorIndex)
{
    Board *b = board(handle, devId);
    if (!b || sectorIndex >= SECTOR_COUNT)
        return FAIL;
    memset(b->flash[area][sectorIndex], 0xFF, SECTOR_SIZE);
    return DONE;
}

static uint8_t flashCopy(void *handle, uint8_t devId, int fromArea, uint16_t from, int toArea, uint16_t to)
{
    Board *b = board(handle, devId);
    if (!b || from >= SECTOR_COUNT || to >= SECTOR_COUNT)
        return FAIL;
    memcpy(b->flash[toArea][to], b->flash[fromArea][from], SECTOR_SIZE);
    return DONE;
}

static uint8_t sectorInfo(void *handle, uint8_t devId, SectorInfo *info)
{
    if (!board(handle, devId))
        return FAIL;
    info->SectorCount = SECTOR_COUNT;
    info->SectorSize = SECTOR_SIZE;
    return DONE;
}

uint8_t OtdGetStorageInfo(void *handle, uint8_t devId, SectorInfo *info) { return sectorInfo(handle, devId, info); }
uint8_t OtdSetStorageErase(void *handle, uint8_t devId, uint16_t sectorIndex) { return flashErase(handle, devId, STORAGE, sectorIndex); }
uint8_t OtdGetStorageBlock(void *handle, uint8_t devId, DataIndex at, uint8_t *buffer, uint8_t length) { return flashBlock(handle, devId, STORAGE, at, buffer, length, 0); }
uint8_t OtdSetStorageBlock(void *handle, uint8_t devId, DataIndex at, uint8_t *buffer, uint8_t length) { return flashBlock(handle, devId, STORAGE, at, buffer, length, 1); }
uint8_t OtdGetSettingInfo(void *handle, uint8_t devId, SectorInfo *info) { return sectorInfo(handle, devId, info); }
uint8_t OtdSetSettingErase(void *handle, uint8_t devId, uint16_t sectorIndex) { return flashErase(handle, devId, SETTING, sectorIndex); }
uint8_t OtdGetSettingBlock(void *handle, uint8_t devId, DataIndex at, uint8_t *buffer, uint8_t length) { return flashBlock(handle, devId, SETTING, at, buffer, length, 0); }
uint8_t OtdSetSettingBlock(void *handle, uint8_t devId, DataIndex at, uint8_t *buffer, uint8_t length) { return flashBlock(handle, devId, SETTING, at, buffer, length, 1); }
uint8_t OtdSetSwapErase(void *handle, uint8_t devId, uint16_t sectorIndex) { return flashErase(handle, devId, SWAP, sectorIndex); }
uint8_t OtdGetSwapBlock(void *handle, uint8_t devId, DataIndex at, uint8_t *buffer, uint8_t length) { return flashBlock(handle, devId, SWAP, at, buffer, length, 0); }
uint8_t OtdSetSwapBlock(void *handle, uint8_t devId, DataIndex at, uint8_t *buffer, uint8_t length) { return flashBlock(handle, devId, SWAP, at, buffer, length, 1); }

uint8_t OtdSetSwapLoadFromStorage(void *handle, uint8_t devId, uint16_t swapSectorIndex, uint16_t objectSectorIndex)
{
    return flashCopy(handle, devId, STORAGE, objectSectorIndex, SWAP, swapSectorIndex);
}

uint8_t OtdSetSwapSaveToStorage(void *handle, uint8_t devId, uint16_t swapSectorIndex, uint16_t objectSectorIndex)
{
    return flashCopy(handle, devId, SWAP, swapSectorIndex, STORAGE, objectSectorIndex);
}

/* Image, per board: a frame computed from the capture mode, the live light-source PWM and each pixel's place. */
uint8_t OtdGetImageInformation(void *handle, uint8_t devId, ImageInformation *info)
{
    if (!board(handle, devId))
        return FAIL;
    info->Width = IMAGE_WIDTH;
    info->Height = IMAGE_HEIGHT;
    return DONE;
}

uint8_t OtdSetCaptureImage(void *handle, uint8_t devId, uint8_t mode)
{
    Board *b = board(handle, devId);
    if (!b)
        return FAIL;
    for (int y = 0; y < IMAGE_HEIGHT; y++)
        for (int x = 0; x < IMAGE_WIDTH; x++)
            b->image[y * IMAGE_WIDTH + x] = (uint8_t)(mode * 40 + b->pwm.Value / 8 + x * 3 + y * 5);
    return DONE;
}

uint8_t OtdSetProcessImage(void *handle, uint8_t devId)
{
    Board *b = board(handle, devId);
    if (!b)
        return FAIL;
    for (int i = 0; i < IMAGE_WIDTH * IMAGE_HEIGHT; i++)
        b->image[i] = 255 - b->image[i];
    return DONE;
}

uint8_t ODT_SetImageDeviceId(void *handle, uint8_t devId, uint8_t imageDeviceId)
{
    return board(handle, devId) ? say("ODT_SetImageDeviceId board %u: %u", devId, imageDeviceId) : FAIL;
}

uint8_t OtdGetImageBlock(void *handle, uint8_t devId, uint16_t blockIndex, uint8_t *buffer, uint8_t length)
{
    Board *b = board(handle, devId);
    return b ? copy(b->image, sizeof b->image, (size_t)blockIndex * length, buffer, length, 0) : FAIL;
}

/*
 * Image processor, per board: a setting and a context area of IP_BLOCKS blocks, each with a cache.
 * Command cmdId with parameters p gives ResultLength bytes r[i] = cmdId + i + p[i % ParamLength].
 */
static const CommandInformation commands[] = { [1] = { 8, 8 }, [2] = { 60, 4 }, [3] = { 120, 120 } };
#define COMMANDS (sizeof commands / sizeof *commands)

static uint8_t ipBlock(void *handle, uint8_t devId, int area, unsigned blockIndex, uint8_t *data, uint8_t length, int write)
{
    Board *b = board(handle, devId);
    return b && blockIndex < IP_BLOCKS && length <= BLOCK_SIZE ? copy(b->ip[area], AREA_SIZE, blockIndex * BLOCK_SIZE, data, length, write) : FAIL;
}

/* Gives the whole block to a caller's buffer of *length bytes. */
static uint8_t ipBlockOut(void *handle, uint8_t devId, int area, unsigned blockIndex, uint8_t *data, uint8_t *length)
{
    if (*length < BLOCK_SIZE)
        return FAIL;
    *length = BLOCK_SIZE;
    return ipBlock(handle, devId, area, blockIndex, data, BLOCK_SIZE, 0);
}

static uint8_t ipCopy(void *handle, uint8_t devId, int from, int to)
{
    Board *b = board(handle, devId);
    if (!b)
        return FAIL;
    memcpy(b->ip[to], b->ip[from], AREA_SIZE);
    return DONE;
}

static uint8_t packetInfo(void *handle, uint8_t devId, PacketInformation *info)
{
    if (!board(handle, devId))
        return FAIL;
    info->BlockCount = IP_BLOCKS;
    info->BlockSize = BLOCK_SIZE;
    return DONE;
}

uint8_t OtdGetImageProcessorSettingInformation(void *handle, uint8_t devId, PacketInformation *info) { return packetInfo(handle, devId, info); }
uint8_t OtdGetImageProcessorContextInformation(void *handle, uint8_t devId, PacketInformation *info) { return packetInfo(handle, devId, info); }
uint8_t OtdSetCacheLoadFromImageProcessorSetting(void *handle, uint8_t devId) { return ipCopy(handle, devId, IP_SETTING, IP_SETTING_CACHE); }
uint8_t OtdSetCacheSaveToImageProcessorSetting(void *handle, uint8_t devId) { return ipCopy(handle, devId, IP_SETTING_CACHE, IP_SETTING); }
uint8_t OtdSetCacheLoadFromImageProcessorContext(void *handle, uint8_t devId) { return ipCopy(handle, devId, IP_CONTEXT, IP_CONTEXT_CACHE); }
uint8_t OtdSetCacheSaveToImageProcessorContext(void *handle, uint8_t devId) { return ipCopy(handle, devId, IP_CONTEXT_CACHE, IP_CONTEXT); }
uint8_t OtdGetCacheOfImageProcessorSetting(void *handle, uint8_t devId, uint8_t blockIndex, uint8_t *data, uint8_t *length) { return ipBlockOut(handle, devId, IP_SETTING_CACHE, blockIndex, data, length); }
uint8_t OtdSetCacheOfImageProcessorSetting(void *handle, uint8_t devId, uint8_t blockIndex, uint8_t *data, uint8_t length) { return ipBlock(handle, devId, IP_SETTING_CACHE, blockIndex, data, length, 1); }
uint8_t OtdGetCacheOfImageProcessorContext(void *handle, uint8_t devId, uint8_t blockIndex, uint8_t *data, uint8_t *length) { return ipBlockOut(handle, devId, IP_CONTEXT_CACHE, blockIndex, data, length); }
uint8_t OtdSetCacheOfImageProcessorContext(void *handle, uint8_t devId, uint8_t blockIndex, uint8_t *data, uint8_t length) { return ipBlock(handle, devId, IP_CONTEXT_CACHE, blockIndex, data, length, 1); }
uint8_t ODT_Expired_GetAlgorithmBufferFromCache(void *handle, uint8_t devId, uint16_t blockIndex, uint8_t *buffer, uint8_t length) { return ipBlock(handle, devId, IP_SETTING_CACHE, blockIndex, buffer, length, 0); }
uint8_t ODT_Expired_SetAlgorithmBufferToCache(void *handle, uint8_t devId, uint16_t blockIndex, uint8_t *buffer, uint8_t length) { return ipBlock(handle, devId, IP_SETTING_CACHE, blockIndex, buffer, length, 1); }

uint8_t OtdGetImageProcessorCommandInformation(void *handle, uint8_t devId, uint8_t cmdId, CommandInformation *info)
{
    if (!board(handle, devId) || cmdId >= COMMANDS || !commands[cmdId].ResultLength)
        return FAIL;
    *info = commands[cmdId];
    return DONE;
}

/* Runs a command on the parameters in one of the board's areas. */
static uint8_t run(void *handle, uint8_t devId, uint8_t cmdId, int area)
{
    Board *b = board(handle, devId);
    CommandInformation c;
    if (OtdGetImageProcessorCommandInformation(handle, devId, cmdId, &c))
        return FAIL;
    for (int i = 0; i < c.ResultLength; i++)
        b->result[i] = (uint8_t)(cmdId + i + b->ip[area][i % c.ParamLength]);
    b->resultLength = c.ResultLength;
    return DONE;
}

/* Runs a command and gives its whole result to a caller's buffer of *length bytes. */
static uint8_t runAndGive(void *handle, uint8_t devId, uint8_t cmdId, int area, uint8_t *data, uint8_t *length)
{
    Board *b = board(handle, devId);
    if (run(handle, devId, cmdId, area) || b->resultLength > *length)
        return FAIL;
    *length = (uint8_t)b->resultLength;
    return copy(b->result, b->resultLength, 0, data, b->resultLength, 0);
}

/* Writes the parameters into one of the board's areas, then runs the command on them. */
static uint8_t writeAndRun(void *handle, uint8_t devId, uint8_t cmdId, int area, uint8_t *data, uint8_t length)
{
    Board *b = board(handle, devId);
    return b && !copy(b->ip[area], AREA_SIZE, 0, data, length, 1) ? run(handle, devId, cmdId, area) : FAIL;
}

uint8_t OtdSetImageProcessorCommandParam(void *handle, uint8_t devId, uint16_t blockIndex, uint8_t *data, uint8_t length)
{
    Board *b = board(handle, devId);
    return b && length <= BLOCK_SIZE ? copy(b->ip[IP_PARAM], AREA_SIZE, (size_t)blockIndex * BLOCK_SIZE, data, length, 1) : FAIL;
}

uint8_t OtdSetExecuteImageProcessorCommand(void *handle, uint8_t devId, uint8_t cmdId)
{
    return run(handle, devId, cmdId, IP_PARAM);
}

uint8_t OtdGetImageProcessorCommandResult(void *handle, uint8_t devId, uint16_t blockIndex, uint8_t *data, uint8_t *length)
{
    Board *b = board(handle, devId);
    size_t offset = (size_t)blockIndex * BLOCK_SIZE;
    size_t n = b && offset < b->resultLength ? b->resultLength - offset : 0;
    if (!n)
        return FAIL;
    if (n > BLOCK_SIZE)
        n = BLOCK_SIZE;
    if (n > *length)
        return FAIL;
    *length = (uint8_t)n;
    return copy(b->result, b->resultLength, offset, data, n, 0);
}

uint8_t OtdSetExecuteImageProcessorCommandDirect(void *handle, uint8_t devId, uint8_t cmdId, uint8_t *data, uint8_t *length)
{
    return writeAndRun(handle, devId, cmdId, IP_PARAM, data, *length);
}

uint8_t OtdGetExecuteImageProcessorCommandDirect(void *handle, uint8_t devId, uint8_t cmdId, uint8_t *data, uint8_t *length)
{
    return runAndGive(handle, devId, cmdId, IP_PARAM, data, length);
}

uint8_t OtdSetExecuteImageProcessorCommandByCache(void *handle, uint8_t devId, uint8_t cmdId, uint8_t *data, uint8_t *length)
{
    return writeAndRun(handle, devId, cmdId, IP_SETTING_CACHE, data, *length);
}

uint8_t OtdGetExecuteImageProcessorCommandByCache(void *handle, uint8_t devId, uint8_t cmdId, uint8_t *data, uint8_t *length)
{
    return runAndGive(handle, devId, cmdId, IP_SETTING_CACHE, data, length);
}

uint8_t ODT_Expired_GetExeAlgorithmBufferByCache(void *handle, uint8_t devId, uint8_t cmdId, uint8_t *data, uint8_t *length)
{
    return runAndGive(handle, devId, cmdId, IP_SETTING_CACHE, data, length);
}

/* Firmware upgrade: the board's driver version is a fixed fact; the upgrade steps only print. */
uint8_t OtdGetDriverVersion(void *handle, uint8_t devId, Version *version)
{
    return giveVersion(handle, devId, version, DRIVER_MAJOR, DRIVER_MINOR);
}

BOARD_COMMAND(OtdSetUpgradeBegin)
BOARD_COMMAND(OtdSetEraseCrc)
BOARD_COMMAND(OtdSetSetCrc)
BOARD_COMMAND(OtdSetCheckCrc)
BOARD_COMMAND(OtdSetUpgradeEnd)
BOARD_COMMAND(OtdSetDriverUpdate)

uint8_t OtdParameterDriverUpdate(void *handle, uint8_t updateType)
{
    return screen(handle) ? say("OtdParameterDriverUpdate type %u", updateType) : FAIL;
}

/* The debug context is the board's image-processor context. */
uint8_t OtdGetDebugContextInformation(void *handle, uint8_t devId, PacketInformation *info)
{
    return packetInfo(handle, devId, info);
}

uint8_t OtdGetDebugContextBlock(void *handle, uint8_t devId, uint16_t blockIndex, uint8_t *data, uint8_t *length)
{
    return ipBlockOut(handle, devId, IP_CONTEXT, blockIndex, data, length);
}

/* CCB parameters per touch screen, FCB parameters per board; erased, they are zero. */
SCREEN_VALUE(uint8_t, OtdParameterCcbGet, OtdParameterCcbSet, Parameters, ccb)
BOARD_VALUE(OtdParameterFcbGet, OtdParameterFcbSet, Parameters, fcb)

uint8_t OtdParameterCcbErase(void *handle)
{
    Parameters erased = { 0 };
    return OtdParameterCcbSet(handle, erased);
}

uint8_t OtdParameterFcbErase(void *handle, uint8_t devId)
{
    Parameters erased = { 0 };
    return OtdParameterFcbSet(handle, devId, erased);
}
