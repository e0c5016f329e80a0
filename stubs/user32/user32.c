/* A plain stand-in for user32 on this machine (Linux has none), loaded by Mono for "user32.dll" through the dllmap
 * in PelsaVanWin32.dll.config. It implements only the functions PelsaVan.Win32.Mfc calls, keeping each window's
 * title, bounds and show state and the registered hot keys per handle. Nothing of it is used on Windows. */
#include <dlfcn.h>
#include <stdint.h>
#include <stdlib.h>
#include <string.h>

typedef int BOOL;
typedef void *HWND;
typedef struct { int left, top, right, bottom; } RECT;

typedef struct {
    HWND hwnd;
    uint16_t *title;
    int length;
    RECT bounds, restore;
    int maximized, closed;
} Window;

typedef struct { HWND hwnd; int id; unsigned modifiers, vk; } HotKey;

static Window *windows;
static int window_count;
static HotKey *hot_keys;
static int hot_key_count;
static HWND foreground;

/* A handle is known from its first use on; after WM_CLOSE it is gone. */
static Window *find(HWND hwnd, int create)
{
    for (int i = 0; i < window_count; i++)
        if (windows[i].hwnd == hwnd) return windows[i].closed ? NULL : &windows[i];
    if (!create || hwnd == NULL) return NULL;
    windows = realloc(windows, sizeof(Window) * (window_count + 1));
    memset(&windows[window_count], 0, sizeof(Window));
    windows[window_count].hwnd = hwnd;
    return &windows[window_count++];
}

/* The primary screen, read from the X display when there is one. */
static void screen_bounds(RECT *rect)
{
    void *x11 = dlopen("libX11.so.6", RTLD_LAZY);
    if (!x11) return;
    void *(*open_display)(const char *) = dlsym(x11, "XOpenDisplay");
    int (*default_screen)(void *) = dlsym(x11, "XDefaultScreen");
    int (*width)(void *, int) = dlsym(x11, "XDisplayWidth");
    int (*height)(void *, int) = dlsym(x11, "XDisplayHeight");
    int (*close_display)(void *) = dlsym(x11, "XCloseDisplay");
    void *display = open_display ? open_display(NULL) : NULL;
    if (display) {
        int screen = default_screen(display);
        rect->left = rect->top = 0;
        rect->right = width(display, screen);
        rect->bottom = height(display, screen);
        close_display(display);
    }
}

BOOL GetWindowRect(HWND hwnd, RECT *rect)
{
    Window *w = find(hwnd, 0);
    if (!w) return 0;
    *rect = w->bounds;
    return 1;
}

BOOL MoveWindow(HWND hwnd, int x, int y, int width, int height, BOOL repaint)
{
    Window *w = find(hwnd, 1);
    if (!w) return 0;
    w->bounds.left = x;
    w->bounds.top = y;
    w->bounds.right = x + width;
    w->bounds.bottom = y + height;
    w->maximized = 0;
    return 1;
}

#define SW_MAXIMIZE 3
#define SW_RESTORE 9

BOOL ShowWindow(HWND hwnd, int command)
{
    Window *w = find(hwnd, 1);
    if (!w) return 0;
    if (command == SW_MAXIMIZE && !w->maximized) {
        w->restore = w->bounds;
        screen_bounds(&w->bounds);
        w->maximized = 1;
    } else if (command == SW_RESTORE && w->maximized) {
        w->bounds = w->restore;
        w->maximized = 0;
    }
    return 1;
}

BOOL SetForegroundWindow(HWND hwnd)
{
    if (!find(hwnd, 1)) return 0;
    foreground = hwnd;
    return 1;
}

int GetWindowTextLength(HWND hwnd)
{
    Window *w = find(hwnd, 0);
    return w ? w->length : 0;
}

int GetWindowTextW(HWND hwnd, uint16_t *text, int max_count)
{
    Window *w = find(hwnd, 0);
    if (max_count <= 0) return 0;
    int n = w ? w->length : 0;
    if (n > max_count - 1) n = max_count - 1;
    if (n > 0) memcpy(text, w->title, n * sizeof(uint16_t));
    text[n] = 0;
    return n;
}

BOOL SetWindowTextW(HWND hwnd, const uint16_t *text)
{
    Window *w = find(hwnd, 1);
    if (!w) return 0;
    int n = 0;
    while (text && text[n]) n++;
    free(w->title);
    w->title = malloc((n + 1) * sizeof(uint16_t));
    if (n > 0) memcpy(w->title, text, n * sizeof(uint16_t));
    w->title[n] = 0;
    w->length = n;
    return 1;
}

#define WM_CLOSE 0x0010

intptr_t SendMessage(HWND hwnd, int msg, intptr_t wparam, intptr_t lparam)
{
    Window *w = find(hwnd, 0);
    if (w && msg == WM_CLOSE) {
        w->closed = 1;
        if (foreground == hwnd) foreground = NULL;
    }
    return 0;
}

BOOL RegisterHotKey(HWND hwnd, int id, unsigned modifiers, unsigned vk)
{
    for (int i = 0; i < hot_key_count; i++)
        if (hot_keys[i].modifiers == modifiers && hot_keys[i].vk == vk) return 0;
    hot_keys = realloc(hot_keys, sizeof(HotKey) * (hot_key_count + 1));
    hot_keys[hot_key_count++] = (HotKey){ hwnd, id, modifiers, vk };
    return 1;
}

BOOL UnregisterHotKey(HWND hwnd, int id)
{
    for (int i = 0; i < hot_key_count; i++)
        if (hot_keys[i].hwnd == hwnd && hot_keys[i].id == id) {
            hot_keys[i] = hot_keys[--hot_key_count];
            return 1;
        }
    return 0;
}
