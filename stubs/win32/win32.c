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

/* Tray icon (TrayIcons/TrayIcon.cs): shell32 Shell_NotifyIcon, Shell_NotifyIconGetRect and user32
 * RegisterWindowMessage, SetForegroundWindow, ChangeWindowMessageFilter. Mono marshals the
 * CharSet.Auto strings as 8-bit text here, so NOTIFYICONDATA arrives in its ANSI layout. */
#include <string.h>

typedef struct
{
  uint32_t size; void *window; uint32_t id, flags, callbackMessage; void *icon;
  char tip[128]; uint32_t state, stateMask; char info[256]; uint32_t timeoutOrVersion;
  char infoTitle[64]; uint32_t infoFlags; uint8_t guid[16];
} NotifyIconDataA;

/* shell32: BOOL Shell_NotifyIcon(DWORD dwMessage, PNOTIFYICONDATA lpData) */
int Shell_NotifyIcon(uint32_t message, const NotifyIconDataA *data)
{
  static const char *names[] = { "Add", "Modify", "Delete", "SetFocus", "SetVersion" };
  char line[640];
  int n = snprintf(line, sizeof line, "Shell_NotifyIcon %s id=%u flags=0x%02X",
                   message < 5 ? names[message] : "?", data->id, data->flags);
  if (data->flags & 0x01) /* NIF_MESSAGE */
    n += snprintf(line + n, sizeof line - n, " callback=0x%04X", data->callbackMessage);
  if (data->flags & 0x04) /* NIF_TIP */
    n += snprintf(line + n, sizeof line - n, " tip=\"%.128s\"", data->tip);
  if (data->flags & 0x10) /* NIF_INFO */
    snprintf(line + n, sizeof line - n, " title=\"%.64s\" info=\"%.256s\" infoFlags=0x%02X",
             data->infoTitle, data->info, data->infoFlags);
  record(line);
  return 1;
}

/* shell32: HRESULT Shell_NotifyIconGetRect(const NOTIFYICONIDENTIFIER *, RECT *) */
int32_t Shell_NotifyIconGetRect(const void *identifier, int32_t *rect)
{
  memset(rect, 0, 4 * sizeof *rect);
  record("Shell_NotifyIconGetRect");
  return 0;
}

/* user32: UINT RegisterWindowMessage(LPCTSTR lpString): one id per name, 0xC000-0xFFFF */
uint32_t RegisterWindowMessage(const char *name)
{
  static char names[256][64];
  static unsigned count;
  char line[96];
  unsigned i;
  for (i = 0; i < count && strcmp(names[i], name) != 0; i++)
    ;
  if (i == count && count < 256)
    snprintf(names[count++], sizeof names[0], "%s", name);
  snprintf(line, sizeof line, "RegisterWindowMessage \"%.40s\" = 0x%04X", name, 0xC000 + i);
  record(line);
  return 0xC000 + i;
}

/* user32: BOOL SetForegroundWindow(HWND hWnd) */
int SetForegroundWindow(void *window)
{
  char line[64];
  snprintf(line, sizeof line, "SetForegroundWindow %p", window);
  record(line);
  return 1;
}

/* user32: BOOL ChangeWindowMessageFilter(UINT message, DWORD dwFlag) */
int ChangeWindowMessageFilter(uint32_t message, uint32_t flag)
{
  char line[80];
  snprintf(line, sizeof line, "ChangeWindowMessageFilter message=0x%04X flag=%u", message, flag);
  record(line);
  return 1;
}

/* Appends the UTF-16 text (at most `units` code units, up to a NUL) to line, non-ASCII as '?'. */
static int append_utf16(char *line, int n, int size, const uint16_t *text, size_t units)
{
  for (size_t i = 0; text && i < units && text[i] && n < size - 2; i++)
    line[n++] = text[i] < 0x80 ? (char)text[i] : '?';
  line[n] = 0;
  return n;
}

/* user32: LRESULT SendMessage(HWND, UINT, WPARAM, LPARAM). Records the message; the text of
   WM_COPYDATA (a COPYDATASTRUCT) and of EM_SETCUEBANNER (a wide string) is recorded too. */
intptr_t SendMessage(void *window, uint32_t message, uintptr_t wParam, uintptr_t lParam)
{
  char line[640];
  int n = snprintf(line, sizeof line, "SendMessage %p message=0x%04X ", window, message);
  if (message == 0x004A && lParam) /* WM_COPYDATA */
  {
    const struct { uintptr_t data; int32_t size; const uint16_t *text; } *copy = (const void *)lParam;
    n += snprintf(line + n, sizeof line - n, "data=0x%lX text=\"", (unsigned long)copy->data);
    n = append_utf16(line, n, (int)sizeof line - 1, copy->text, (size_t)copy->size / 2);
    snprintf(line + n, sizeof line - n, "\"");
  }
  else if (message == 0x1501) /* EM_SETCUEBANNER */
  {
    n += snprintf(line + n, sizeof line - n, "cue=\"");
    n = append_utf16(line, n, (int)sizeof line - 1, (const uint16_t *)lParam, 256);
    snprintf(line + n, sizeof line - n, "\"");
  }
  record(line);
  return 0;
}
/* shell32: SHGetFileInfoW(LPCWSTR pszPath, DWORD dwFileAttributes, SHFILEINFOW *psfi, UINT cbFileInfo,
 * UINT uFlags). There are no shell icons here: the info comes back zeroed (no hIcon). */
uintptr_t SHGetFileInfoW(const uint16_t *path, uint32_t attributes, void *info, uint32_t cbInfo, uint32_t flags)
{
  char line[96];
  if (info)
    memset(info, 0, cbInfo);
  snprintf(line, sizeof line, "SHGetFileInfoW attributes=0x%X flags=0x%X", attributes, flags);
  record(line);
  return 1;
}
