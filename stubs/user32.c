/*
 * Stand-in for Windows' user32.dll on Linux under Mono, where no native Windows windows exist.
 * It is not Windows: it lets Quarelix.Core's own code run here. It exports the entry points
 * that the library declares with [DllImport("user32.dll")], with plain behaviour: there are no
 * windows to find, so enumerations call back for none and return FALSE; look-ups return
 * NULL/0/FALSE with their output buffers emptied or zeroed; changes change nothing and return
 * 0/FALSE; CallNextHookEx returns 0.
 * Built by src/Quarelix.Core.csproj with gcc into libuser32.so on a non-Windows build.
 */
#include <stdint.h>
#include <string.h>

typedef void *HWND;
typedef int BOOL;
typedef intptr_t LRESULT;
typedef struct { int left, top, right, bottom; } RECT;
typedef struct { int x, y; } POINT;

BOOL EnumChildWindows(HWND parent, void *proc, intptr_t lParam) { return 0; }
BOOL EnumThreadWindows(int threadId, void *proc, intptr_t lParam) { return 0; }
BOOL EnumWindows(void *proc, intptr_t lParam) { return 0; }

int GetClassName(HWND hWnd, uint16_t *name, int maxCount)
{
	if (name && maxCount > 0)
		name[0] = 0;
	return 0;
}

int GetWindowText(HWND hWnd, uint16_t *text, int maxCount)
{
	if (text && maxCount > 0)
		text[0] = 0;
	return 0;
}

BOOL SetWindowText(HWND hWnd, const uint16_t *text) { return 0; }

BOOL GetWindowRect(HWND hWnd, RECT *rect)
{
	if (rect)
		memset(rect, 0, sizeof(RECT));
	return 0;
}

BOOL GetClientRect(HWND hWnd, RECT *rect)
{
	if (rect)
		memset(rect, 0, sizeof(RECT));
	return 0;
}

/* Fails, so the point is left as it was given. */
BOOL ClientToScreen(HWND hWnd, POINT *point) { return 0; }

BOOL RedrawWindow(HWND hWnd, const RECT *update, void *region, unsigned int flags) { return 0; }
BOOL MoveWindow(HWND hWnd, int x, int y, int width, int height, BOOL repaint) { return 0; }
void *SetWindowsHookEx(int idHook, void *proc, void *hInstance, int threadId) { return 0; }
BOOL UnhookWindowsHookEx(void *hook) { return 0; }
LRESULT CallNextHookEx(void *hook, int code, intptr_t wParam, intptr_t lParam) { return 0; }
LRESULT SendMessage(HWND hWnd, unsigned int msg, intptr_t wParam, intptr_t lParam) { return 0; }
BOOL SetForegroundWindow(HWND hWnd) { return 0; }
HWND SetParent(HWND child, HWND newParent) { return 0; }
HWND GetDlgItem(HWND dialog, int id) { return 0; }
HWND SetFocus(HWND hWnd) { return 0; }
HWND GetParent(HWND hWnd) { return 0; }

/* COMBOBOXINFO: cbSize, then the rest, which is zeroed. */
BOOL GetComboBoxInfo(HWND combo, int *info)
{
	if (info && info[0] > (int)sizeof(int))
		memset(info + 1, 0, (size_t)info[0] - sizeof(int));
	return 0;
}
