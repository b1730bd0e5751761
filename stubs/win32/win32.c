/*
 * Stand-in for the Windows shell and user32 (shell32.dll, user32.dll), which Mono on Linux does
 * not have. It is built with gcc by the build into libvallavio-win32.so and mapped with <dllmap>
 * (win32/dllmap.config, copied beside each assembly as <assembly>.config). Each entry point
 * records its call on stderr and answers success; no shell behind it.
 */
#include <stdio.h>
#include <stdint.h>

static void record(const char *call)
{
  fprintf(stderr, "[win32-stub] %s\n", call);
  fflush(stderr);
}

/* shell32: SHChangeNotify(LONG wEventId, UINT uFlags, LPCVOID dwItem1, LPCVOID dwItem2) */
void SHChangeNotify(uint32_t eventId, uint32_t flags, const void *item1, const void *item2)
{
  char line[96];
  snprintf(line, sizeof line, "SHChangeNotify event=0x%08X flags=0x%04X", eventId, flags);
  record(line);
}

/* shell32: SHGetFileInfoW(LPCWSTR pszPath, DWORD dwFileAttributes, SHFILEINFOW *psfi, UINT cbFileInfo,
 * UINT uFlags). There are no shell icons here: the info comes back zeroed (no hIcon). */
#include <string.h>
uintptr_t SHGetFileInfoW(const uint16_t *path, uint32_t attributes, void *info, uint32_t cbInfo, uint32_t flags)
{
  char line[96];
  if (info)
    memset(info, 0, cbInfo);
  snprintf(line, sizeof line, "SHGetFileInfoW attributes=0x%X flags=0x%X", attributes, flags);
  record(line);
  return 1;
}
