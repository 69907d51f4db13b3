/*
 * win32.c - stand-in for the few Win32 functions (kernel32, user32, gdi32, winmm) that
 * 001_VForms calls through [DllImport] and that Mono on Linux lacks. Built as libvwin32.so:
 *     gcc -shared -fPIC -O2 -o libvwin32.so win32.c -ldl
 * 001_VForms/VForms.dll.config maps kernel32.dll, user32.dll, gdi32.dll and winmm.dll here.
 *  - kernel32 LoadLibrary/GetProcAddress/FreeLibrary/SetDllDirectory: dlopen/dlsym/dlclose
 *    (VCoreAPI.api loads the engine stand-in with them).
 *  - user32 GetAsyncKeyState: the X server's key state (XQueryKeymap on $DISPLAY); libX11 is
 *    opened with dlopen at run time, so no -dev package is needed to build.
 *  - user32 GetDC/ReleaseDC/UpdateLayeredWindow, gdi32 CreateCompatibleDC/SelectObject/
 *    DeleteObject/DeleteDC: plain no-ops, enough for VCoreAPI.SetBackground to run through
 *    (there is no layered-window support under X11 here, so nothing is drawn).
 *  - winmm PlaySound: plain stand-in for the sound device (plays nothing, returns TRUE).
 * Declared in VCoreAPI.Win32 but never called, so not provided: SendMessage, PostMessage,
 * PeekMessage, SetForegroundWindow.
 */
#include <dlfcn.h>
#include <stdlib.h>

#define EXPORT __attribute__((visibility("default")))

/* ---------------------------------------------------------------- kernel32 */
EXPORT void *LoadLibrary(const char *path) { return path ? dlopen(path, RTLD_NOW) : NULL; }
EXPORT void *LoadLibraryA(const char *path) { return LoadLibrary(path); }
EXPORT void *GetProcAddress(void *lib, const char *name) { return lib && name ? dlsym(lib, name) : NULL; }
EXPORT int FreeLibrary(void *lib) { return lib && dlclose(lib) == 0; }
EXPORT int SetDllDirectory(const char *path) { (void)path; return 1; }
EXPORT int SetDllDirectoryA(const char *path) { (void)path; return 1; }

/* ---------------------------------------------------------------- user32 GetAsyncKeyState */
typedef void *(*XOpenDisplay_t)(const char *);
typedef int (*XQueryKeymap_t)(void *, char[32]);
typedef unsigned char (*XKeysymToKeycode_t)(void *, unsigned long);

static void *x_dpy;
static XQueryKeymap_t x_query;
static XKeysymToKeycode_t x_code;
static int x_tried;
static volatile int x_lock;

static void lock(void) { while (__atomic_exchange_n(&x_lock, 1, __ATOMIC_ACQUIRE)) ; }
static void unlock(void) { __atomic_store_n(&x_lock, 0, __ATOMIC_RELEASE); }

static void x_open(void)                               /* once; holds the lock */
{
	void *lib;
	XOpenDisplay_t open_;
	if (x_tried) return;
	x_tried = 1;
	if (!getenv("DISPLAY") || !(lib = dlopen("libX11.so.6", RTLD_NOW | RTLD_LOCAL))) return;
	open_ = (XOpenDisplay_t)dlsym(lib, "XOpenDisplay");
	x_query = (XQueryKeymap_t)dlsym(lib, "XQueryKeymap");
	x_code = (XKeysymToKeycode_t)dlsym(lib, "XKeysymToKeycode");
	if (open_ && x_query && x_code) x_dpy = open_(NULL);
}

/* Windows virtual-key code -> up to two X keysyms */
static int vk_keysyms(int vk, unsigned long ks[2])
{
	ks[1] = 0;
	switch (vk) {
	case 0x10: ks[0] = 0xffe1; ks[1] = 0xffe2; return 2;     /* VK_SHIFT: Shift_L, Shift_R */
	case 0x11: ks[0] = 0xffe3; ks[1] = 0xffe4; return 2;     /* VK_CONTROL: Control_L, Control_R */
	case 0x12: ks[0] = 0xffe9; ks[1] = 0xffea; return 2;     /* VK_MENU: Alt_L, Alt_R */
	case 0xA0: ks[0] = 0xffe1; return 1;                     /* VK_LSHIFT */
	case 0xA1: ks[0] = 0xffe2; return 1;                     /* VK_RSHIFT */
	case 0xA2: ks[0] = 0xffe3; return 1;                     /* VK_LCONTROL */
	case 0xA3: ks[0] = 0xffe4; return 1;                     /* VK_RCONTROL */
	case 0xA4: ks[0] = 0xffe9; return 1;                     /* VK_LMENU */
	case 0xA5: ks[0] = 0xffea; ks[1] = 0xfe03; return 2;     /* VK_RMENU: Alt_R, ISO_Level3_Shift */
	case 0x1B: ks[0] = 0xff1b; return 1;                     /* VK_ESCAPE */
	case 0x13: ks[0] = 0xff13; return 1;                     /* VK_PAUSE */
	case 0x0D: ks[0] = 0xff0d; return 1;                     /* VK_RETURN */
	case 0x09: ks[0] = 0xff09; return 1;                     /* VK_TAB */
	case 0x20: ks[0] = 0x0020; return 1;                     /* VK_SPACE */
	}
	if ((vk >= '0' && vk <= '9')) { ks[0] = vk; return 1; }
	if (vk >= 'A' && vk <= 'Z') { ks[0] = vk - 'A' + 'a'; return 1; }
	if (vk >= 0x70 && vk <= 0x7B) { ks[0] = 0xffbe + (vk - 0x70); return 1; }   /* F1..F12 */
	return 0;
}

/* 0x8000 while the key is down, else 0 (the "pressed since last call" bit is never set) */
EXPORT short GetAsyncKeyState(int vk)
{
	unsigned long ks[2];
	char keys[32];
	int n, down = 0;
	if (!(n = vk_keysyms(vk, ks))) return 0;
	lock();
	x_open();
	if (x_dpy && x_query(x_dpy, keys))
		for (int i = 0; i < n; i++) {
			unsigned code = x_code(x_dpy, ks[i]);
			if (code && (keys[code >> 3] & (1 << (code & 7)))) down = 1;
		}
	unlock();
	return down ? (short)0x8000 : 0;
}

/* ---------------------------------------------------------------- user32 / gdi32 DC no-ops */
static char g_screen_dc, g_mem_dc;                    /* distinct non-null dummy handles */
EXPORT void *GetDC(void *hwnd) { (void)hwnd; return &g_screen_dc; }
EXPORT int ReleaseDC(void *hwnd, void *hdc) { (void)hwnd; (void)hdc; return 1; }
EXPORT int UpdateLayeredWindow(void *hwnd, void *dst, void *pt, void *size, void *src, void *srcpt, int key, void *blend, int flags)
{ (void)hwnd; (void)dst; (void)pt; (void)size; (void)src; (void)srcpt; (void)key; (void)blend; (void)flags; return 1; }
EXPORT void *CreateCompatibleDC(void *hdc) { (void)hdc; return &g_mem_dc; }
EXPORT void *SelectObject(void *hdc, void *obj) { (void)hdc; (void)obj; return NULL; }
EXPORT int DeleteObject(void *obj) { (void)obj; return 1; }
EXPORT int DeleteDC(void *hdc) { (void)hdc; return 1; }

/* ---------------------------------------------------------------- winmm */
EXPORT int PlaySound(const char *file, void *hmod, unsigned flags) { (void)file; (void)hmod; (void)flags; return 1; }
EXPORT int PlaySoundA(const char *file, void *hmod, unsigned flags) { return PlaySound(file, hmod, flags); }
