/*
 * Stand-in for the device's HID library (CmHIDSDK.dll): it opens no HID device. Its endpoints and
 * their properties come from a plain text file, named by the environment variable
 * CMHIDSDK_DEVICE_FILE or else CmHIDSDK.txt beside this library: a line "endpoint" starts an
 * endpoint, and each line after it is "<name> int|string|bytes <value>". CmGetProperty and
 * CmSetProperty read and keep those values through the Cm value structs, each property in the
 * type the file gives it. A report written to OutputReport that asks for the battery (55 65) is
 * answered at once through the endpoint's data callback as 55 65 <BatteryLevel> <BatteryState>.
 */
#ifndef _WIN32
#define _GNU_SOURCE
#endif
#include <stdint.h>
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

#ifdef _WIN32
#include <windows.h>
#define CMAPI __declspec(dllexport) int __stdcall
#else
#include <dlfcn.h>
#define CMAPI __attribute__((visibility("default"))) int
#endif

typedef uint16_t char16;

enum { CE_OK, CE_UnknownError, CE_LicensingError, CE_Unsupported, CE_DeviceNotFound, CE_InvalidParameter, CE_PropertyGetSetError };
enum { CHEID_Unknown, CHEID_DeviceRemoval, CHEID_DeviceArrival, CHEID_DataArrival };
enum { T_INT, T_STRING, T_BYTES };

#define STRING_MAX 512

typedef void (*fp_NotifyEventHIDData)(void *sdkObj, void *hidEndpointObj, int eventID, const uint8_t *data, int dataSize, void *userData);
typedef void (*fp_NotifyEventHIDRemovalArrival)(void *sdkObj, int eventID, void *userData);
typedef void (*fp_LogCallback)(const char16 *log, void *userData);

typedef struct { fp_NotifyEventHIDData callback; void *userData; } CmValueEventCallbackHIDData;
typedef struct { fp_NotifyEventHIDRemovalArrival callback; void *userData; } CmValueEventCallbackHIDRemovalArrival;
typedef struct { int value; } CmValueINT32;
typedef struct { char16 value[STRING_MAX]; } CmValueString;
typedef struct { int dataSize; uint8_t *data; } CmValueVariableSizedArrayBYTE;
typedef struct { int logType; char16 filePath[STRING_MAX]; fp_LogCallback callback; void *userData; } CmValueLogSettings;

typedef struct Property {
    char name[64];
    int type;
    int value;
    char text[STRING_MAX];
    uint8_t *bytes;
    int size;
    struct Property *next;
} Property;

typedef struct Endpoint {
    Property *properties;
    CmValueEventCallbackHIDData data;
    struct Endpoint *next;
} Endpoint;

typedef struct {
    Endpoint *endpoints;
    CmValueEventCallbackHIDRemovalArrival removalArrival;
} Sdk;

static CmValueLogSettings logSettings;

static void library_folder(char *path, size_t size)
{
#ifdef _WIN32
    HMODULE module;
    GetModuleHandleExA(GET_MODULE_HANDLE_EX_FLAG_FROM_ADDRESS | GET_MODULE_HANDLE_EX_FLAG_UNCHANGED_REFCOUNT, (LPCSTR)&library_folder, &module);
    GetModuleFileNameA(module, path, (DWORD)size);
#else
    Dl_info info;
    dladdr((void *)&library_folder, &info);
    snprintf(path, size, "%s", info.dli_fname);
#endif
    char *slash = strrchr(path, '/');
    char *backslash = strrchr(path, '\\');
    if (backslash > slash) slash = backslash;
    if (slash) slash[1] = '\0'; else path[0] = '\0';
}

static Property *parse_property(char *line)
{
    char name[64], type[16];
    int used = 0;
    if (sscanf(line, "%63s %15s %n", name, type, &used) < 2) return NULL;
    char *rest = line + used;
    rest[strcspn(rest, "\r\n")] = '\0';

    Property *p = calloc(1, sizeof(Property));
    snprintf(p->name, sizeof p->name, "%s", name);
    if (strcmp(type, "int") == 0) {
        p->type = T_INT;
        p->value = (int)strtol(rest, NULL, 0);
    } else if (strcmp(type, "string") == 0) {
        p->type = T_STRING;
        snprintf(p->text, sizeof p->text, "%s", rest);
    } else {
        p->type = T_BYTES;
        p->bytes = malloc(strlen(rest) / 2 + 1);
        for (char *end; ; rest = end) {
            long b = strtol(rest, &end, 16);
            if (end == rest) break;
            p->bytes[p->size++] = (uint8_t)b;
        }
    }
    return p;
}

static void load(Sdk *sdk)
{
    char path[1024];
    const char *file = getenv("CMHIDSDK_DEVICE_FILE");
    if (file && *file) {
        snprintf(path, sizeof path, "%s", file);
    } else {
        library_folder(path, sizeof path - 16);
        strcat(path, "CmHIDSDK.txt");
    }
    FILE *f = fopen(path, "r");
    if (!f) return;

    char line[2048];
    Endpoint **last = &sdk->endpoints;
    Endpoint *endpoint = NULL;
    while (fgets(line, sizeof line, f)) {
        if (line[0] == '#' || strspn(line, " \t\r\n") == strlen(line)) continue;
        if (strncmp(line, "endpoint", 8) == 0) {
            endpoint = calloc(1, sizeof(Endpoint));
            *last = endpoint;
            last = &endpoint->next;
        } else if (endpoint) {
            Property *p = parse_property(line);
            if (p) {
                p->next = endpoint->properties;
                endpoint->properties = p;
            }
        }
    }
    fclose(f);
}

static Endpoint *find_endpoint(Sdk *sdk, void *hidEndpointObj)
{
    for (Endpoint *e = sdk ? sdk->endpoints : NULL; e; e = e->next) {
        if (e == hidEndpointObj) return e;
    }
    return NULL;
}

static Property *find_property(Endpoint *e, const char16 *name)
{
    char ascii[64];
    size_t i = 0;
    for (; name[i] && i < sizeof ascii - 1; i++) ascii[i] = (char)name[i];
    ascii[i] = '\0';
    for (Property *p = e->properties; p; p = p->next) {
        if (strcmp(p->name, ascii) == 0) return p;
    }
    return NULL;
}

static int property_value(Property *p, const char *name)
{
    for (; p; p = p->next) {
        if (strcmp(p->name, name) == 0) return p->value;
    }
    return 0;
}

CMAPI CmHIDSDKInit(void **sdkObj)
{
    if (!sdkObj) return CE_InvalidParameter;
    Sdk *sdk = calloc(1, sizeof(Sdk));
    load(sdk);
    *sdkObj = sdk;
    return CE_OK;
}

CMAPI CmHIDSDKUninit(void *sdkObj)
{
    Sdk *sdk = sdkObj;
    if (!sdk) return CE_InvalidParameter;
    while (sdk->endpoints) {
        Endpoint *e = sdk->endpoints;
        sdk->endpoints = e->next;
        while (e->properties) {
            Property *p = e->properties;
            e->properties = p->next;
            free(p->bytes);
            free(p);
        }
        free(e);
    }
    free(sdk);
    return CE_OK;
}

/* The list is read once by CmHIDSDKInit, so the endpoints stay as they are. */
CMAPI CmRebuildDeviceList(void *sdkObj)
{
    return sdkObj ? CE_OK : CE_InvalidParameter;
}

CMAPI CmGetHIDEndpointCount(void *sdkObj, int *count)
{
    Sdk *sdk = sdkObj;
    if (!sdk || !count) return CE_InvalidParameter;
    *count = 0;
    for (Endpoint *e = sdk->endpoints; e; e = e->next) (*count)++;
    return CE_OK;
}

CMAPI CmGetHIDEndpointByIndex(void *sdkObj, int index, void **hidEndpointObj)
{
    Sdk *sdk = sdkObj;
    if (!sdk || !hidEndpointObj) return CE_InvalidParameter;
    Endpoint *e = sdk->endpoints;
    for (int i = 0; e && i < index; i++) e = e->next;
    if (index < 0 || !e) return CE_InvalidParameter;
    *hidEndpointObj = e;
    return CE_OK;
}

/*
 * A bytes property is read in two steps: with data NULL only dataSize is filled; otherwise at
 * most dataSize bytes are copied and dataSize tells how many.
 */
CMAPI CmGetProperty(void *sdkObj, void *hidEndpointObj, const char16 *property, void *value)
{
    Endpoint *e = find_endpoint(sdkObj, hidEndpointObj);
    if (!e) return CE_DeviceNotFound;
    if (!property || !value) return CE_InvalidParameter;
    Property *p = find_property(e, property);
    if (!p) return CE_Unsupported;

    if (p->type == T_INT) {
        ((CmValueINT32 *)value)->value = p->value;
    } else if (p->type == T_STRING) {
        CmValueString *s = value;
        size_t i = 0;
        for (; p->text[i] && i < STRING_MAX - 1; i++) s->value[i] = (unsigned char)p->text[i];
        s->value[i] = 0;
    } else {
        CmValueVariableSizedArrayBYTE *a = value;
        if (a->data) {
            if (a->dataSize > p->size) a->dataSize = p->size;
            memcpy(a->data, p->bytes, (size_t)a->dataSize);
        } else {
            a->dataSize = p->size;
        }
    }
    return CE_OK;
}

CMAPI CmSetProperty(void *sdkObj, void *hidEndpointObj, const char16 *property, void *value)
{
    Endpoint *e = find_endpoint(sdkObj, hidEndpointObj);
    if (!e) return CE_DeviceNotFound;
    if (!property || !value) return CE_InvalidParameter;
    Property *p = find_property(e, property);
    if (!p) return CE_Unsupported;

    if (p->type == T_INT) {
        p->value = ((CmValueINT32 *)value)->value;
    } else if (p->type == T_STRING) {
        CmValueString *s = value;
        size_t i = 0;
        for (; s->value[i] && i < STRING_MAX - 1; i++) p->text[i] = (char)s->value[i];
        p->text[i] = '\0';
    } else {
        CmValueVariableSizedArrayBYTE *a = value;
        if (a->dataSize < 0 || (a->dataSize > 0 && !a->data)) return CE_InvalidParameter;
        free(p->bytes);
        p->bytes = malloc((size_t)a->dataSize + 1);
        memcpy(p->bytes, a->data, (size_t)a->dataSize);
        p->size = a->dataSize;

        if (strcmp(p->name, "OutputReport") == 0 && p->size >= 2 && p->bytes[0] == 0x55 && p->bytes[1] == 0x65 && e->data.callback) {
            uint8_t answer[4] = { 0x55, 0x65, (uint8_t)property_value(e->properties, "BatteryLevel"), (uint8_t)property_value(e->properties, "BatteryState") };
            e->data.callback(sdkObj, e, CHEID_DataArrival, answer, (int)sizeof answer, e->data.userData);
        }
    }
    return CE_OK;
}

CMAPI CmGetHIDEndpointEventCallback(void *sdkObj, void *hidEndpointObj, void *value)
{
    Endpoint *e = find_endpoint(sdkObj, hidEndpointObj);
    if (!e) return CE_DeviceNotFound;
    if (!value) return CE_InvalidParameter;
    *(CmValueEventCallbackHIDData *)value = e->data;
    return CE_OK;
}

CMAPI CmSetHIDEndpointEventCallback(void *sdkObj, void *hidEndpointObj, void *value)
{
    Endpoint *e = find_endpoint(sdkObj, hidEndpointObj);
    if (!e) return CE_DeviceNotFound;
    if (!value) return CE_InvalidParameter;
    e->data = *(CmValueEventCallbackHIDData *)value;
    return CE_OK;
}

CMAPI CmGetEventCallbackHIDRemovalArrival(void *sdkObj, void *value)
{
    Sdk *sdk = sdkObj;
    if (!sdk || !value) return CE_InvalidParameter;
    *(CmValueEventCallbackHIDRemovalArrival *)value = sdk->removalArrival;
    return CE_OK;
}

CMAPI CmSetEventCallbackHIDRemovalArrival(void *sdkObj, void *value)
{
    Sdk *sdk = sdkObj;
    if (!sdk || !value) return CE_InvalidParameter;
    sdk->removalArrival = *(CmValueEventCallbackHIDRemovalArrival *)value;
    return CE_OK;
}

CMAPI CmGetLogSettings(void *value)
{
    if (!value) return CE_InvalidParameter;
    *(CmValueLogSettings *)value = logSettings;
    return CE_OK;
}

CMAPI CmSetLogSettings(void *value)
{
    if (!value) return CE_InvalidParameter;
    logSettings = *(CmValueLogSettings *)value;
    return CE_OK;
}
