/*
 * STAND-IN for the two Windows calls of BS4IconExt, shell32's SHGetFileInfo and user32's
 * DestroyIcon, which this machine lacks. Built into libshell32.so and libuser32.so, the names that
 * Mono looks for on DllImport("shell32.dll") and DllImport("user32.dll"). An icon here is a
 * libgdiplus bitmap, as Mono's System.Drawing takes it through Icon.FromHandle.
 */
#include <stdint.h>

#define SHGFI_SMALLICON 0x1
#define PIXEL_FORMAT_32BPP_ARGB 0x26200A

typedef struct
{
  uint32_t GdiplusVersion;
  void *DebugEventCallback;
  int SuppressBackgroundThread;
  int SuppressExternalCodecs;
} GdiplusStartupInput;

/* The start of SHFILEINFO: the only field that is written. */
typedef struct
{
  void *hIcon;
} SHFILEINFO;

int GdiplusStartup(uintptr_t *token, const GdiplusStartupInput *input, void *output);
void GdiplusShutdown(uintptr_t token);
int GdipCreateBitmapFromScan0(int width, int height, int stride, int format, uint8_t *scan0, void **bitmap);
int GdipCreateHICONFromBitmap(void *bitmap, void **hicon);
int GdipDisposeImage(void *image);

/* Gives a blank white icon of the size asked: 16x16 with SHGFI_SMALLICON, else 32x32. libgdiplus
 * gives a token to its first starter alone, and Mono's System.Drawing frees no image without one:
 * so GDI+ is started here only for the call, when nothing else has started it. */
void *SHGetFileInfo(const char *pszPath, uint32_t dwFileAttributes, SHFILEINFO *psfi, uint32_t cbFileInfo, uint32_t uFlags)
{
  uintptr_t token = 0;
  static uint32_t pixels[32 * 32];
  GdiplusStartupInput input = { 1, 0, 0, 0 };
  void *bitmap = 0;
  int size = (uFlags & SHGFI_SMALLICON) ? 16 : 32;
  int i;

  if (GdiplusStartup(&token, &input, 0) != 0)
    return 0;
  for (i = 0; i < size * size; ++i)
    pixels[i] = 0xFFFFFFFF;
  psfi->hIcon = 0;
  if (GdipCreateBitmapFromScan0(size, size, size * 4, PIXEL_FORMAT_32BPP_ARGB, (uint8_t *)pixels, &bitmap) == 0)
  {
    GdipCreateHICONFromBitmap(bitmap, &psfi->hIcon);
    GdipDisposeImage(bitmap);
  }
  if (token != 0)
    GdiplusShutdown(token);
  return psfi->hIcon;
}

int DestroyIcon(void *hIcon)
{
  return GdipDisposeImage(hIcon) == 0;
}
