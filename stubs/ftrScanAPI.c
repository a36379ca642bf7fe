/* Stand-in for ftrScanAPI, the FS80 scanner's native library, which comes only with the device.
 * No device is driven: the scanner counts as plugged in while the environment variable FS80_IMAGE
 * is set, a finger lies on the sensor while the file it names exists, and the image is that file,
 * a binary greyscale PGM (P5, maxval 255). The two diodes are kept in the device handle. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

typedef struct { int width; int height; int byte_count; } image_size; /* ImageSize */
typedef struct { int width; int height; } capture_info;               /* CaptureInfo */
typedef struct { char *path; int green; int red; } device;

static int read_number(FILE *file) {
    int c = fgetc(file), value = 0;
    while (c == ' ' || c == '\t' || c == '\r' || c == '\n' || c == '#') {
        if (c == '#') {
            while (c != '\n' && c != EOF) c = fgetc(file);
        }
        c = fgetc(file);
    }
    if (c < '0' || c > '9') return -1;
    while (c >= '0' && c <= '9') {
        value = value * 10 + (c - '0');
        c = fgetc(file);
    }
    return value; /* the single white space after the number is consumed */
}

/* Opens the image and reads its header; the file is left at the first pixel byte. */
static FILE *open_image(device *dev, int *width, int *height) {
    FILE *file = dev ? fopen(dev->path, "rb") : NULL;
    if (!file) return NULL;
    if (fgetc(file) != 'P' || fgetc(file) != '5') {
        fclose(file);
        return NULL;
    }
    *width = read_number(file);
    *height = read_number(file);
    if (*width <= 0 || *height <= 0 || read_number(file) != 255) {
        fclose(file);
        return NULL;
    }
    return file;
}

void *ftrScanOpenDevice(void) {
    const char *path = getenv("FS80_IMAGE");
    if (!path || !*path) return NULL;
    device *dev = calloc(1, sizeof(device));
    dev->path = strdup(path);
    return dev;
}

void ftrScanCloseDevice(void *handle) {
    device *dev = handle;
    if (!dev) return;
    free(dev->path);
    free(dev);
}

int ftrScanIsFingerPresent(void *handle, capture_info *info) {
    int width, height;
    FILE *file = open_image(handle, &width, &height);
    if (!file) return 0;
    fclose(file);
    if (info) {
        info->width = width;
        info->height = height;
    }
    return 1;
}

int ftrScanGetImageSize(void *handle, image_size *size) {
    int width, height;
    FILE *file = open_image(handle, &width, &height);
    if (!file) return 0;
    fclose(file);
    size->width = width;
    size->height = height;
    size->byte_count = width * height;
    return 1;
}

int ftrScanGetImage(void *handle, int dose, unsigned char *buffer) {
    int width, height;
    FILE *file = open_image(handle, &width, &height);
    (void)dose;
    if (!file) return 0;
    size_t count = fread(buffer, 1, (size_t)width * height, file);
    fclose(file);
    return count == (size_t)width * height;
}

int ftrScanSetDiodesStatus(void *handle, unsigned char green, unsigned char red) {
    device *dev = handle;
    if (!dev) return 0;
    dev->green = green != 0;
    dev->red = red != 0;
    return 1;
}

int ftrScanGetDiodesStatus(void *handle, int *green, int *red) {
    device *dev = handle;
    if (!dev) return 0;
    *green = dev->green;
    *red = dev->red;
    return 1;
}
