/*
 * vcore.c - plain stand-in for the native simulation and 3D rendering engine that
 * 001_VForms/src/VCoreAPI.cs binds by LoadLibrary/GetProcAddress (152 exports).
 * The real engine can't be had on these machines. This one draws nothing: it keeps just
 * enough state (tool table, property lists, project elements, time, status text, track-view
 * curves, one background job) for every job of the program to show a result computed from
 * the user's input. Built with gcc as a shared library named VCore.dll (an ELF .so):
 *     gcc -shared -fPIC -O2 -o VCore.dll vcore.c
 * Signatures: the delegates of 001_VForms/src/VCoreAPI.cs. Strings in are UTF-8; strings out live in
 * static buffers and are never freed by the caller; UTF-16 (char16_t) where the caller reads
 * with PtrToStringUni (props_Info with menu==0, core_CtrlInfo). Numbers in texts and files
 * always use '.', whatever the C locale.
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <strings.h>
#include <stdarg.h>
#include <uchar.h>

#define EXPORT __attribute__((visibility("default")))
typedef unsigned long long u64;
typedef const char *str;

/* ---------------------------------------------------------------- helpers */
static int g_flags;                                  /* pending update flags */
static void raise_(int f) { g_flags |= f | 0x1; }

static char16_t g_u16[32][1024];                     /* ring of UTF-16 copies */
static int g_u16pos;
static const char16_t *u16(const char *s)
{
	if (!s) return NULL;
	char16_t *d = g_u16[g_u16pos = (g_u16pos + 1) % 32];
	const unsigned char *p = (const unsigned char *)s;
	int n = 0;
	while (*p && n < 1020) {
		unsigned c = *p++;
		if (c >= 0xF0 && p[0] && p[1] && p[2]) { c = ((c & 7) << 18) | ((p[0] & 63) << 12) | ((p[1] & 63) << 6) | (p[2] & 63); p += 3; }
		else if (c >= 0xE0 && p[0] && p[1]) { c = ((c & 15) << 12) | ((p[0] & 63) << 6) | (p[1] & 63); p += 2; }
		else if (c >= 0xC0 && p[0]) { c = ((c & 31) << 6) | (p[0] & 63); p += 1; }
		if (c >= 0x10000) { c -= 0x10000; d[n++] = 0xD800 + (c >> 10); d[n++] = 0xDC00 + (c & 0x3FF); }
		else d[n++] = (char16_t)c;
	}
	d[n] = 0;
	return d;
}

static void cpy(char *d, const char *s, size_t n) { snprintf(d, n, "%s", s ? s : ""); }

/* locale-free number formatting/parsing */
static char *fmtd(char *b, double v, int dec)
{
	long long sc = 1; for (int i = 0; i < dec; i++) sc *= 10;
	int neg = v < 0; if (neg) v = -v;
	long long n = (long long)(v * sc + 0.5);
	if (dec) sprintf(b, "%s%lld.%0*lld", neg && n ? "-" : "", n / sc, dec, n % sc);
	else sprintf(b, "%s%lld", neg && n ? "-" : "", n);
	return b;
}
static double parsed(const char *s)
{
	double v = 0, f = 0.1; int neg = 0;
	while (*s == ' ') s++;
	if (*s == '-' || *s == '+') neg = *s++ == '-';
	while (*s >= '0' && *s <= '9') v = v * 10 + (*s++ - '0');
	if (*s == '.' || *s == ',') for (s++; *s >= '0' && *s <= '9'; f /= 10) v += (*s++ - '0') * f;
	return neg ? -v : v;
}
static int ends_with(const char *s, const char *ext)
{
	size_t a = s ? strlen(s) : 0, b = strlen(ext);
	return a >= b && strcasecmp(s + a - b, ext) == 0;
}
static void stem(char *d, size_t n, const char *path)       /* "dir/car_red.vcm" -> "car_red" */
{
	const char *b = path;
	for (const char *p = path; *p; p++) if (*p == '/' || *p == '\\') b = p + 1;
	cpy(d, b, n);
	char *dot = strrchr(d, '.'); if (dot && dot != d) *dot = 0;
}

static char g_status[1024], g_tip[512];
static const char *safe(const char *t)                /* a status parameter must not contain ':' */
{
	static char b[2][512];
	static int k;
	char *d = b[k ^= 1];
	cpy(d, t, sizeof b[0]);
	for (char *p = d; *p; p++) if (*p == ':') *p = ' ';
	return d;
}
static void status(const char *fmt, ...)
{
	va_list a; va_start(a, fmt); vsnprintf(g_status, sizeof g_status, fmt, a); va_end(a);
	raise_(0x800000);
}

/* ---------------------------------------------------------------- dimension names
 * Read as UTF-8 by some callers and UTF-16 by others: only "" or one ASCII char padded
 * with zero bytes reads right both ways. Index = VCoreAPI.DimensionType. */
static const char g_dim[21][4] = {
	"", "m", "", "%", "", "s", "", "", "", "", "", "", "", "N", "", "", "J", "", "", "", ""
};

/* ---------------------------------------------------------------- project elements */
typedef struct { char name[128]; int sel, hid, frz, open, cur, type, level; } Elem;
static Elem g_el[2][256];                            /* [0] project list, [1] layers list */
static int g_nel[2], g_listmode, g_modified, g_added;
static char g_path[1024];

static int el_add(int l, const char *name, int type, int level)
{
	if (g_nel[l] >= 256) return -1;
	Elem *e = &g_el[l][g_nel[l]];
	memset(e, 0, sizeof *e);
	cpy(e->name, name, sizeof e->name);
	e->type = type; e->level = level; e->open = (type == 2 || type == 3);
	return g_nel[l]++;
}
static void scene_default(int empty)
{
	g_nel[0] = g_nel[1] = 0;
	el_add(0, "Scene", 2, 0);
	if (!empty) {
		el_add(0, "Environment", 2, 1); el_add(0, "Ground", 1, 2); el_add(0, "Lights", 1, 2);
		el_add(0, "Camera 1", 1, 2);
		el_add(1, "Environment", 3, 0); el_add(1, "Ground", 1, 1); el_add(1, "Lights", 1, 1);
		el_add(1, "Camera 1", 1, 1);
	}
	el_add(0, "Objects", 2, 1);
	el_add(1, "Objects", 3, 0);
	g_el[1][g_nel[1] - 1].cur = 1;
	if (!empty) {
		int i = el_add(0, "Car A", 1, 2);
		g_el[0][i].cur = g_el[0][i].sel = 1;
		el_add(0, "Speed controller", 4, 3);
		el_add(1, "Car A", 1, 1);
	}
}
/* a new object goes to the end of both lists: under "Objects" (project) and the last layer */
static void add_object(const char *name, int type)
{
	el_add(0, name, type, 2);
	el_add(1, name, type, 1);
	g_modified = 1; g_added++;
	raise_(0x40 | 0x8 | 0x20);
}
static Elem *target_elem(void)                       /* first selected, else current */
{
	Elem *L = g_el[g_listmode];
	for (int i = 0; i < g_nel[g_listmode]; i++) if (L[i].sel) return &L[i];
	for (int i = 0; i < g_nel[g_listmode]; i++) if (L[i].cur) return &L[i];
	return NULL;
}

/* ---------------------------------------------------------------- properties */
typedef struct {
	int id, ctrl, type, dim;                          /* ControlType, ParamType, DimensionType */
	const char *cat, *name, *lang;
	double mn, mx, st;                                /* slider range */
	const char *const *ch;                            /* choice names, NULL-terminated */
	const double *chv;                                /* real choice values (else index) */
	const char *filter;                               /* file dialog filter */
	int i; double d, v[4]; char s[1024];              /* value */
} Prop;

static const char *const ch_driver[] = { "Cautious", "Normal", "Aggressive", NULL };
static const char *const ch_snap[] = { "Off", "Grid", "Vertex", NULL };
static const char *const ch_material[] = { "Steel", "Aluminium", "Glass", "Rubber", NULL };
static const char *const ch_scale[] = { "Linear", "Logarithmic", NULL };
static const char *const ch_step[] = { "0.01 s", "0.1 s", "1 s", NULL };
static const double chv_step[] = { 0.01, 0.1, 1.0 };
static const char *const ch_delim[] = { "Comma", "Semicolon", "Tab", NULL };

#define CAT0 "Object"
#define CAT0B "Files"
#define CAT0C "Appearance"
static const Prop P_def0[] = {          /* mode 0: project/properties panel, one of each ControlType */
	{ 1, 9, 9, 0, CAT0, "Name", "prop_name" },
	{ 2, 0, 7, 4, CAT0, "Colour", "prop_colour", .v = { 0.8, 0.1, 0.1, 1.0 } },
	{ 3, 1, 4, 8, CAT0, "Velocity [km/h]", "prop_velocity", 0, 200, 0.5, .d = 50 },
	{ 4, 2, 2, 3, CAT0, "Friction", "prop_friction", 5, 100, 1, .i = 70 },
	{ 5, 3, 1, 0, CAT0, "Collisions", "prop_collisions", .i = 1 },
	{ 6, 4, 1, 0, CAT0, "Show trajectory", "prop_trajectory" },
	{ 7, 5, 1, 0, CAT0, "Reset velocity", "prop_resetvel" },
	{ 8, 8, 2, 0, CAT0, "Driver", "prop_driver", .ch = ch_driver, .i = 1 },
	{ 9, 14, 4, 1, CAT0, "Braking distance at time", "prop_distance" },
	{ 10, 6, 9, 0, CAT0B, "Texture", "prop_texture", .filter = "Images (*.png;*.jpg;*.bmp)|*.png;*.jpg;*.bmp|All files (*.*)|*.*" },
	{ 11, 7, 9, 0, CAT0B, "Export report", "prop_report", .filter = "Text files (*.txt)|*.txt" },
	{ 12, 16, 0, 0, CAT0C, "Text settings", "prop_textsettings" },
	{ 13, 10, 9, 0, CAT0C, "Notes", "prop_notes", .s = "" },
	{ 14, 11, 9, 0, CAT0C, "Font", "prop_font", .s = "Sans" },
	{ 15, 12, 9, 0, CAT0C, "Material", "prop_material", .ch = ch_material, .s = "Steel" },
	{ 16, 13, 2, 0, CAT0C, "Sensors", "prop_sensors" },
	{ 17, 15, 4, 0, CAT0C, "Throttle", "prop_throttle" },
};
static const Prop P_def1[] = {          /* mode 1: tools (modifier) panel */
	{ 1, 1, 4, 1, "Tool", "Brush radius", "prop_radius", 0.1, 10, 0.1, .d = 1 },
	{ 2, 8, 2, 0, "Tool", "Snap", "prop_snap", .ch = ch_snap, .i = 1 },
	{ 3, 3, 1, 0, "Tool", "Show grid", "prop_grid" },
	{ 4, 5, 1, 0, "Tool", "Add marker", "prop_addmarker" },
};
static const Prop P_def2[] = {          /* mode 2: diagram (track view) */
	{ 1, 3, 1, 0, "Diagram", "Grid lines", "prop_gridlines", .i = 1 },
	{ 2, 0, 7, 4, "Diagram", "Background", "prop_background", .v = { 1, 1, 1, 1 } },
	{ 3, 1, 4, 0, "Diagram", "Line width", "prop_linewidth", 0.5, 5, 0.5, .d = 1 },
	{ 4, 8, 2, 0, "Diagram", "Scale", "prop_scale", .ch = ch_scale },
	{ 5, 8, 4, 5, "Diagram", "Sample step", "prop_step", .ch = ch_step, .chv = chv_step, .d = 0.1 },
	{ 6, 14, 9, 0, "Diagram", "Selected curve", "prop_selcurve" },
};
static const Prop P_def3[] = {          /* mode 3: import parameters (ImpExpForm) */
	{ 1, 14, 9, 0, "Import", "File", "imp_file" },
	{ 2, 9, 9, 0, "Import", "Element name", "imp_name" },
	{ 3, 8, 2, 0, "Import", "Delimiter", "imp_delim", .ch = ch_delim, .i = 1 },
	{ 4, 3, 1, 0, "Import", "First row is header", "imp_header", .i = 1 },
	{ 5, 1, 4, 0, "Import", "Scale", "imp_scale", 0.1, 10, 0.1, .d = 1 },
};
static const Prop *const P_def[4] = { P_def0, P_def1, P_def2, P_def3 };
static const int P_n[4] = { 17, 4, 6, 5 };
static Prop g_p[4][17];
static int g_pcur[4];
static const u64 P_cid[4] = { 0x4000000001ULL, 0x4000000002ULL, 0x4000000003ULL, 0x4000000004ULL };

static const char *const g_sensor[8] = { "Front", "Rear", "Left", "Right", "Roof", "Engine", "Wheel FL", "Wheel FR" };
static int g_sensor_sel[8] = { 1, 1 };

static const struct { u64 cid; const char *name, *lang, *icon; } g_ctrls[3] = {
	{ 0x5000000001ULL, "Constant", "ctrl_constant", "ui/icons/ctrl_constant.png" },
	{ 0x5000000002ULL, "Linear ramp", "ctrl_ramp", "ui/icons/ctrl_ramp.png" },
	{ 0x5000000003ULL, "Sine wave", "ctrl_sine", "ui/icons/ctrl_sine.png" },
};
static u64 g_ctrl = 0x5000000001ULL;                 /* controller on mode 0, id 17 */

static Prop *prop(int mode, int id)
{
	if (mode < 0 || mode > 3) return NULL;
	for (int k = 0; k < P_n[mode]; k++) if (g_p[mode][k].id == id) return &g_p[mode][k];
	return NULL;
}
static void props_reset(int mode)
{
	memcpy(g_p[mode], P_def[mode], P_n[mode] * sizeof(Prop));
	if (mode == 0) { memset(g_sensor_sel, 0, sizeof g_sensor_sel); g_sensor_sel[0] = g_sensor_sel[1] = 1; g_ctrl = g_ctrls[0].cid; }
}
static int prop_changed(int mode)
{
	if (mode == 2) raise_(0x8000 | 0x400);
	else raise_(0x20);
	if (mode < 2) g_modified = 1;
	return 1;
}

/* ---------------------------------------------------------------- time and physics */
static double g_t, g_tmax = 10.0;
static double decel(void) { double mu = prop(0, 4)->i / 100.0; return (mu < 0.05 ? 0.05 : mu) * 9.81; }
static double v0(void) { return prop(0, 3)->d / 3.6; }
static double stop_time(void) { return v0() / decel(); }
static double distance_at(double t)
{
	double a = decel(), v = v0(), ts = v / a;
	if (t > ts) t = ts;
	return v * t - 0.5 * a * t * t;
}

/* ---------------------------------------------------------------- tools */
typedef struct {
	u64 cid, gid; int cat, type, flags;
	const char *text, *lang, *menu, *menuLang, *icon, *shortcut, *filter;
} Tool;
#define T_NEW    0x138800000001ULL
#define T_OPEN   0x138800000002ULL
#define T_SAVE   0x138800000003ULL
#define T_MAP    0x138800000004ULL
#define T_EXPORT 0x138800000005ULL
#define T_ADDGRP 0x138900000001ULL
#define T_ADD2   0x138900000002ULL
#define T_ADD3   0x138900000003ULL
#define T_DIAG   0x138A00000001ULL
#define T_GRID   0x138B00000001ULL
#define T_GRIDTG 0x138B00000002ULL
#define T_SIM    0x138C00000001ULL
#define T_SIMSTP 0x138C00000002ULL
#define T_SUBT   0x138D00000001ULL
#define T_FIT    0x138E00000001ULL
#define T_CLOSE  0x138E00000002ULL
#define T_SHOWALL 0x138E00000003ULL
#define F_PROJECT "Project files (*.vc4)|*.vc4|CSV track data (*.csv)|*.csv|All files (*.*)|*.*"
static const Tool g_tools[] = {
	/* cid, gid, category, type, flags, text, langID, menu path, menu langID, icon, shortcut, filter */
	{ T_NEW, 0, 0, 999, 0x200, "New", "tool_new", "File", "mp_file", "ui/icons/tool_new.png", "Control, N" },
	{ T_OPEN, 0, 0, 1, 0x200, "Open...", "tool_open", "File", "mp_file", "ui/icons/tool_open.png", "Control, O", F_PROJECT },
	{ T_SAVE, 0, 0, 2, 0x20 | 0x80, "Save As...", "tool_save", "File", "mp_file", "ui/icons/tool_save.png", "Control, S", "Project files (*.vc4)|*.vc4" },
	{ T_MAP, 0, 0, 1, 0x40, "Map Location...", "tool_map", "File::Import", "mp_file_import", "ui/icons/tool_map.png", NULL, "GMaps2D" },
	{ T_EXPORT, 0, 0, 2, 0, "Export Track CSV...", "tool_export", "File::Export", "mp_file_export", NULL, NULL, "CSV track data (*.csv)|*.csv" },
	{ T_ADDGRP, T_ADDGRP, 0, 999, 0x8 | 0x10, "Add Barrier", "tool_add_barrier", "Edit::Add", "mp_edit_add", "ui/icons/tool_barrier.png", "Control, B" },
	{ T_ADD2, T_ADDGRP, 0, 999, 0x8, "Add Pole", "tool_add_pole", "Edit::Add", "mp_edit_add", "ui/icons/tool_pole.png", NULL },
	{ T_ADD3, T_ADDGRP, 0, 999, 0x8 | 0x20, "Add Camera", "tool_add_camera", "Edit::Add", "mp_edit_add", "ui/icons/tool_camera.png", NULL },
	{ T_SUBT, 0, 0, 999, 0x40, "Next Sub-type", "tool_subtype_next", "Edit", "mp_edit", NULL, "Control, T" },
	{ T_DIAG, 0, 0, 999, 0x10, "Diagram", "tool_diagram", "Window", "mp_window", "ui/icons/tool_diagram.png", "Control, D" },
	{ T_GRID, 0, 1, 0, 0x4, "Grid", "tool_grid", "View", "mp_view", "ui/icons/tool_grid.png", NULL },
	{ T_GRIDTG, 0, 1, 999, 0, "Toggle Grid", "tool_grid_toggle", "View", "mp_view", NULL, "Control, G" },
	{ T_SIM, 0, 1, 999, 0x10, "Run Simulation", "tool_sim_run", "Simulation", "mp_sim", "ui/icons/tool_simulate.png", "F5" },
	{ T_SIMSTP, 0, 1, 999, 0, "Stop Simulation", "tool_sim_stop", "Simulation", "mp_sim", "ui/icons/tool_sim_stop.png", "Shift, F5" },
	{ T_FIT, 0, 2, 999, 0, "Zoom to Fit", "tool_tv_fit", "Diagram", "mp_tv", "ui/icons/tool_zoomfit.png", NULL },
	{ T_SHOWALL, 0, 2, 999, 0, "Show All Curves", "tool_tv_showall", "Diagram", "mp_tv", "ui/icons/tool_showall.png", NULL },
	{ T_CLOSE, 0, 2, 999, 0x10, "Close Diagram", "tool_tv_close", "Diagram", "mp_tv", "ui/icons/tool_close.png", NULL },
};
#define NTOOLS ((int)(sizeof g_tools / sizeof g_tools[0]))
static int g_grid, g_sub = 1, g_subcur;

static const struct { const char *icon, *text, *lang, *shortcut; } g_subtypes[4] = {
	{ NULL, NULL, NULL, NULL },                       /* index 0 unused: it can't be marked hidden */
	{ "ui/icons/subtype_sedan.png", "Sedan", "subtype_sedan", "Control, D1" },
	{ "ui/icons/subtype_truck.png", "Truck", "subtype_truck", "Control, D2" },
	{ "ui/icons/subtype_bus.png", "Bus", "subtype_bus", "Control, D3" },
};

/* ---------------------------------------------------------------- track view */
typedef struct { const char *name, *lang; int postid, sel, show, type, level, dimx, dimy, color; } TvElem;
static TvElem g_tv[2][8];
static int g_ntv[2], g_tvmode, g_tvw = 400, g_tvh = 300, g_tvdrag, g_tvx, g_tvy;
static double g_vp[4] = { 0, -70, 10, 80 };     /* y is the negated value at the top edge, as VAxisControl shows it */
static void tview_default(void)
{
	static const TvElem d0[] = {
		{ "Car A", "tv_car", -1, 0, 1, 2, 0, 0, 0, 0 },
		{ "Velocity", "tv_velocity", 0, 0, 1, 4, 1, 5, 8, (int)0xFFD02020 },
		{ "Distance", "tv_distance", 0, 0, 1, 4, 1, 5, 1, (int)0xFF2060D0 },
		{ "Deceleration", "tv_decel", 0, 0, 0, 4, 1, 5, 14, (int)0xFF20A040 },
		{ "Barrier", "tv_barrier", -1, 0, 1, 2, 0, 0, 0, 0 },
		{ "Impact force", "tv_force", 0, 0, 0, 4, 1, 5, 13, (int)0xFFE08000 },
	};
	static const TvElem d1[] = {
		{ "Saved diagrams", "tv_saved", -1, 0, 1, 2, 0, 0, 0, 0 },
		{ "Braking", "tv_braking", 1, 0, 1, 1, 1, 5, 1, (int)0xFF8020C0 },
		{ "Stopping distance", "tv_stopdist", 2, 0, 1, 1, 1, 8, 1, (int)0xFF008080 },
	};
	memcpy(g_tv[0], d0, sizeof d0); g_ntv[0] = 6;
	memcpy(g_tv[1], d1, sizeof d1); g_ntv[1] = 3;
}

/* ---------------------------------------------------------------- background job */
static int g_job, g_poll;                            /* 0 idle, 1 running, 2 finished (one report left) */
#define JOB_POLLS 30
static void job_finish(int stopped)
{
	char a[32], b[32];
	if (stopped) snprintf(g_status, sizeof g_status, "sim_stopped::Simulation stopped at {0}::percent:%s", fmtd(a, 100.0 * g_poll / JOB_POLLS, 1));
	else {
		double ts = stop_time();
		g_tmax = ts < 1 ? 1 : ((int)(ts * 10) + 1) / 10.0;  /* time slider range follows the result */
		g_t = 0;
		snprintf(g_status, sizeof g_status, "sim_done::Simulation finished: stopping distance {0}, stopping time {1}::world:%s::time:%s",
			fmtd(a, distance_at(ts), 3), fmtd(b, ts, 3));
		g_vp[0] = 0; g_vp[2] = g_tmax;
		g_modified = 1;
	}
	g_job = 2;
}

/* ---------------------------------------------------------------- mouse */
static int g_mx, g_my, g_px, g_py, g_btn;
static double g_zoom = 1.0;

/* ---------------------------------------------------------------- files */
static void esc(FILE *f, const char *s)
{
	for (; *s; s++) { if (*s == '\n') fputs("\\n", f); else if (*s == '\\') fputs("\\\\", f); else if (*s != '\r') fputc(*s, f); }
}
static void unesc(char *s)
{
	char *d = s;
	for (; *s; s++) { if (*s == '\\' && s[1]) { s++; *d++ = *s == 'n' ? '\n' : *s; } else if (*s != '\r' && *s != '\n') *d++ = *s; }
	*d = 0;
}
static int write_project(const char *path)
{
	FILE *f = fopen(path, "w");
	char a[32], b[32];
	if (!f) return 0;
	fprintf(f, "VCSTUB-PROJECT 1\nT %s %s\nG %d %d\n", fmtd(a, g_tmax, 3), fmtd(b, g_t, 3), g_grid, g_sub);
	for (int l = 0; l < 2; l++)
		for (int i = 0; i < g_nel[l]; i++) {
			Elem *e = &g_el[l][i];
			fprintf(f, "E %d %d %d %d %d %d %d %d ", l, e->type, e->level, e->sel, e->hid, e->frz, e->open, e->cur);
			esc(f, e->name); fputc('\n', f);
		}
	for (int m = 0; m < 2; m++)
		for (int k = 0; k < P_n[m]; k++) {
			Prop *p = &g_p[m][k];
			char v[4][32];
			fprintf(f, "P %d %d %d %s %s %s %s %s ", m, p->id, p->i, fmtd(a, p->d, 4),
				fmtd(v[0], p->v[0], 4), fmtd(v[1], p->v[1], 4), fmtd(v[2], p->v[2], 4), fmtd(v[3], p->v[3], 4));
			esc(f, p->s); fputc('\n', f);
		}
	fclose(f);
	return 1;
}
static int read_project(const char *path)             /* 1 ok, 0 not a project file, -1 unreadable */
{
	FILE *f = fopen(path, "r");
	char line[2048];
	if (!f) return -1;
	if (!fgets(line, sizeof line, f) || strncmp(line, "VCSTUB-PROJECT", 14)) { fclose(f); return 0; }
	g_nel[0] = g_nel[1] = 0;
	props_reset(0); props_reset(1);
	while (fgets(line, sizeof line, f)) {
		char *p = line;
		int n[9], k = 0, off = 0;
		if (line[0] == 'T') { char *s = line + 2; g_tmax = parsed(s); s = strchr(s, ' '); if (s) g_t = parsed(s); }
		else if (line[0] == 'G') sscanf(line + 2, "%d %d", &g_grid, &g_sub);
		else if (line[0] == 'E' && sscanf(line + 2, "%d %d %d %d %d %d %d %d %n", &n[0], &n[1], &n[2], &n[3], &n[4], &n[5], &n[6], &n[7], &off) == 8) {
			int l = n[0] ? 1 : 0, i;
			unesc(p = line + 2 + off);
			if ((i = el_add(l, p, n[1], n[2])) >= 0) {
				Elem *e = &g_el[l][i];
				e->sel = n[3]; e->hid = n[4]; e->frz = n[5]; e->open = n[6]; e->cur = n[7];
			}
		} else if (line[0] == 'P' && sscanf(line + 2, "%d %d %d %n", &n[0], &n[1], &n[2], &off) == 3) {
			Prop *q = prop(n[0], n[1]);
			char *s = line + 2 + off;
			if (!q) continue;
			q->i = n[2];
			for (k = 0; k < 5; k++) {
				double v = parsed(s);
				if (k == 0) q->d = v; else q->v[k - 1] = v;
				s = strchr(s, ' '); if (!s) break; s++;
			}
			if (s) { unesc(s); cpy(q->s, s, sizeof q->s); }
		}
	}
	fclose(f);
	if (g_tmax <= 0) g_tmax = 10;
	if (g_sub < 1 || g_sub > 3) g_sub = 1;
	return 1;
}
/* CSV import: one element named from the import parameters (mode 3) with rows/columns counted */
static int import_csv(const char *path)
{
	FILE *f = fopen(path, "r");
	char line[4096], name[200], nm[128], a[32];
	int rows = 0, cols = 0, di = prop(3, 3)->i;
	char delim = di == 0 ? ',' : di == 2 ? '\t' : ';';
	if (!f) return 0;
	while (fgets(line, sizeof line, f)) {
		if (line[0] == '\n' || line[0] == '\r' || !line[0]) continue;
		if (!rows) { cols = 1; for (char *p = line; *p; p++) cols += *p == delim; }
		rows++;
	}
	fclose(f);
	if (prop(3, 4)->i && rows) rows--;
	stem(nm, sizeof nm, path);
	if (prop(3, 2)->s[0] && strcmp(prop(3, 1)->s, "") && ends_with(path, prop(3, 1)->s)) cpy(nm, prop(3, 2)->s, sizeof nm);
	snprintf(name, sizeof name, "%.120s (%d rows x %d cols, scale %s)", nm, rows, cols, fmtd(a, prop(3, 5)->d, 2));
	add_object(name, 1);
	status("status_imported::Imported {0}::%s", safe(name));
	return 1;
}
/* open one file: a .vc4 project replaces the state when replace != 0; .csv is imported; any other file (or a .vc4 with replace == 0) becomes an element named after it */
static int open_one(const char *path, int replace)
{
	char nm[128];
	if (!path || !*path) return 0;
	if (ends_with(path, ".csv")) return import_csv(path);
	if (ends_with(path, ".vc4")) {
		if (replace) {
			int r = read_project(path);
			if (r > 0) {
				cpy(g_path, path, sizeof g_path); g_modified = 0;
				raise_(0x40 | 0x8 | 0x20 | 0x4 | 0x200000 | 0x2000);
				status("status_loaded::Loaded project {0}::%s", safe(path));
				return 1;
			}
			status("status_error::Cannot read project {0}::%s", safe(path));
			return 0;
		}
	}
	stem(nm, sizeof nm, path);                        /* any other file becomes an element */
	add_object(nm, 1);
	status("status_added::Added {0}::%s", safe(nm));
	return 1;
}
static int open_list(const char *list, int replace)
{
	char buf[4096], *save = NULL;
	int ok = 0;
	cpy(buf, list, sizeof buf);
	for (char *p = strtok_r(buf, ";", &save); p; p = strtok_r(NULL, ";", &save)) ok |= open_one(p, replace);
	return ok;
}
static int export_csv(const char *path)
{
	FILE *f = fopen(path, "w");
	char a[32], b[32], c[32];
	double step = prop(2, 5)->d > 0 ? prop(2, 5)->d : 0.1, ts = stop_time();
	if (!f) return 0;
	fprintf(f, "time;velocity;distance\n");
	for (double t = 0; t <= g_tmax + 1e-9; t += step)
		fprintf(f, "%s;%s;%s\n", fmtd(a, t, 3), fmtd(b, (t < ts ? v0() - decel() * t : 0) * 3.6, 3), fmtd(c, distance_at(t), 3));
	fclose(f);
	return 1;
}
static int write_report(const char *path)
{
	FILE *f = fopen(path, "w");
	char a[32], b[32];
	if (!f) return 0;
	fprintf(f, "Report\nproject: %s\nelements: %d\nvelocity: %s km/h\nfriction: %d %%\nstopping distance: %s m\n",
		g_path[0] ? g_path : "untitled", g_nel[0], fmtd(a, prop(0, 3)->d, 1), prop(0, 4)->i, fmtd(b, distance_at(stop_time()), 3));
	for (int i = 0; i < g_nel[0]; i++) fprintf(f, "%*s%s\n", 2 * g_el[0][i].level, "", g_el[0][i].name);
	fclose(f);
	return 1;
}

/* ---------------------------------------------------------------- whole state */
static void reset_all(int tools)
{
	scene_default(0);
	for (int m = 0; m < 4; m++) { props_reset(m); g_pcur[m] = 0; }
	tview_default();
	g_t = 0; g_tmax = 10; g_modified = 0; g_path[0] = 0; g_added = 0;
	g_vp[0] = 0; g_vp[1] = -70; g_vp[2] = 10; g_vp[3] = 80;
	if (tools) { g_grid = 0; g_sub = 1; }
	g_job = 0; g_status[0] = g_tip[0] = 0; g_zoom = 1;
	g_flags |= 0x1 | 0x4 | 0x8 | 0x20 | 0x40 | 0x2000 | 0x200000 | 0x800000;
}
static int g_inited;
static void init(void) { if (!g_inited) { g_inited = 1; reset_all(1); g_flags = 0; } }

/* ================================================================ core */
EXPORT int core_Valid(void) { init(); return 1; }
EXPORT int core_GetApiID(void) { return 1; }
EXPORT int core_Init(int level, int iparam, str p1, str p2) { (void)level; (void)iparam; (void)p1; (void)p2; init(); return 1; }
EXPORT void core_Reset(int tools) { reset_all(tools); g_flags |= 0x10; /* factory reset */ }
EXPORT void core_Done(void) {}
EXPORT void core_Report(str f, str t, str d, int flags) { (void)t; (void)d; (void)flags; if (f) write_report(f); }
EXPORT void core_SetAppWnd(void *h) { (void)h; }
EXPORT void core_SetMathPrecision(void) {}
EXPORT int core_UpdateFlag(int clear) { int f = g_flags; if (clear) g_flags = 0; return f; }
EXPORT void core_SetUpdateFlag(int flag) { g_flags |= flag; }
EXPORT int core_GetProjectListMode(void) { return g_listmode; }
EXPORT void core_SetProjectListMode(int mode) { g_listmode = mode == 1; raise_(0x40 | 0x8); }
EXPORT int core_CtrlInfo(u64 cid, const char16_t **name, const char16_t **langID, const char16_t **icon)
{
	for (int k = 0; k < 3; k++)
		if (g_ctrls[k].cid == cid) {
			if (name) *name = u16(g_ctrls[k].name);
			if (langID) *langID = u16(g_ctrls[k].lang);
			if (icon) *icon = u16(g_ctrls[k].icon);
			return 1;
		}
	if (name) *name = NULL;
	if (langID) *langID = NULL;
	if (icon) *icon = NULL;
	return 0;
}
EXPORT int core_BkgWorkerState(int id, int *updateFlag, int *refreshTime, double *state)
{
	if (updateFlag) *updateFlag = 0;
	if (refreshTime) *refreshTime = 0;
	if (state) *state = 0;
	if (id != 0 || g_job == 0) return 0;
	if (g_job == 1) {
		char a[32];
		if (++g_poll >= JOB_POLLS) job_finish(0);
		else {
			snprintf(g_status, sizeof g_status, "sim_progress::Simulating... {0}::percent:%s", fmtd(a, 100.0 * g_poll / JOB_POLLS, 1));
			if (updateFlag) *updateFlag = 0x1 | 0x400 | 0x800000;
			if (refreshTime) *refreshTime = 100;
			if (state) *state = (double)g_poll / JOB_POLLS;
			return 1;
		}
	}
	/* finished: one last report whose flags the indicator hands back through SetUpdateFlag */
	g_job = 0;
	if (updateFlag) *updateFlag = 0x1 | 0x8 | 0x20 | 0x400 | 0x800 | 0x8000 | 0x800000;
	if (state) *state = 1.0;
	return 1;
}
EXPORT double core_BkgWorkerMinState(void) { return g_job == 1 ? (double)g_poll / JOB_POLLS : 0.0; }
EXPORT int core_BkgWorkerStopped(void) { return g_job != 1; }
EXPORT void core_BkgWorkerTerminate(void) { if (g_job == 1) job_finish(1); }
EXPORT int core_SupportClass(u64 cid, str name)
{
	(void)cid;
	return name && (!strcmp(name, "diagram_print") || !strcmp(name, "diagram_print_preview") || !strcmp(name, "diagram_print_page_setup"));
}
EXPORT int core_HoldProjectState(int r) { (void)r; return 0; }
EXPORT int core_FetchProjectState(int r) { (void)r; return 0; }
static int g_unit[3];
EXPORT int core_GetUnit(int unit) { return unit >= 0 && unit < 3 ? g_unit[unit] : 0; }
EXPORT void core_SetUnit(int unit, int type) { if (unit >= 0 && unit < 3) g_unit[unit] = type; raise_(0x20); }

/* ================================================================ hold (edits apply at once) */
EXPORT int hold_Holding(void) { return 0; }
EXPORT void hold_Begin(void) {}
EXPORT void hold_Accept(void) {}
EXPORT void hold_Cancel(void) {}

/* ================================================================ dim */
EXPORT const void *dim_Name(int type) { return g_dim[type >= 0 && type < 21 ? type : 0]; }
EXPORT double dim_Convert(int type, double value) { (void)type; return value; }
EXPORT double dim_UnConvert(int type, double value) { (void)type; return value; }

/* ================================================================ wnd */
static int g_colors[8];
static char g_renderer[64] = "Software";
static double g_wndval[32];
EXPORT void wnd_Create(void *h) { (void)h; }
EXPORT void wnd_Destroy(void *h) { (void)h; }
EXPORT void wnd_Resize(void *h) { (void)h; }
EXPORT void wnd_ResizeRef(int x, int y, int sx, int sy, int cy, int act) { (void)x; (void)y; (void)sx; (void)sy; (void)cy; (void)act; }
EXPORT void wnd_Invalidate(int now) { (void)now; }
EXPORT void wnd_SetColor(int id, int color) { if (id >= 0 && id < 8) g_colors[id] = color; }
EXPORT int wnd_GetColor(int id) { return id >= 0 && id < 8 ? g_colors[id] : 0; }

static const char *mods(int fl)
{
	static char b[32];
	snprintf(b, sizeof b, "%s%s%s", fl & 8 ? " +Ctrl" : "", fl & 0x10 ? " +Shift" : "", fl & 0x20 ? " +Alt" : "");
	return b;
}
static const char *btn_name(int fl) { return fl & 1 ? "Left" : fl & 2 ? "Right" : fl & 4 ? "Middle" : "No"; }
static void mouse_status(const char *key, const char *def, int x, int y, int fl)
{
	char a[32], b[32];
	snprintf(g_status, sizeof g_status, "%s::%s::%s::world:%s::world:%s::%s", key, def, btn_name(fl),
		fmtd(a, x * 0.01 / g_zoom, 2), fmtd(b, -y * 0.01 / g_zoom, 2), mods(fl));
	raise_(0x800000);
}
static void mouse_tip(int x)
{
	char t[512];
	const char *name = g_nel[0] ? g_el[0][(x < 0 ? 0 : x / 64) % g_nel[0]].name : "";
	snprintf(t, sizeof t, "tip_under_cursor::Under the cursor: {0}::%.127s", safe(name));
	if (strcmp(t, g_tip)) { cpy(g_tip, t, sizeof g_tip); raise_(0x40000000); }
}
EXPORT void wnd_MouseDown(int x, int y, int delta, int fl)
{
	(void)delta;
	g_px = g_mx = x; g_py = g_my = y; g_btn = fl & 7;
	mouse_status("status_mouse_down", "{0} button down at {1}, {2}{3}", x, y, fl);
	if (fl & 1) raise_(0x200);                        /* a left click closes the quick menu */
}
EXPORT void wnd_MouseUp(int x, int y, int delta, int fl)
{
	(void)delta;
	g_mx = x; g_my = y;
	mouse_status("status_mouse_up", "{0} button up at {1}, {2}{3}", x, y, fl ? fl : g_btn);
	if ((fl | g_btn) & 2) raise_(0x100);              /* right button up opens the quick menu */
	g_btn = 0;
}
EXPORT void wnd_MouseMove(int x, int y, int delta, int fl)
{
	(void)delta;
	g_mx = x; g_my = y;
	if (fl & 7) {
		char a[32], b[32];
		snprintf(g_status, sizeof g_status, "status_mouse_drag::{0} drag by {1}, {2}{3}::%s::world:%s::world:%s::%s", btn_name(fl),
			fmtd(a, (x - g_px) * 0.01 / g_zoom, 2), fmtd(b, (g_py - y) * 0.01 / g_zoom, 2), mods(fl));
		raise_(0x800000);
	} else mouse_status("status_mouse_pos", "Cursor at {1}, {2}{3}", x, y, fl);
	mouse_tip(x);
}
EXPORT void wnd_MouseMoveNA(int x, int y) { g_mx = x; g_my = y; }
EXPORT void wnd_MouseWheel(int x, int y, int delta, int fl)
{
	char a[32];
	(void)x; (void)y;
	for (int d = delta; d >= 120; d -= 120) g_zoom /= 1.1;
	for (int d = delta; d <= -120; d += 120) g_zoom *= 1.1;
	if (g_zoom < 0.01) g_zoom = 0.01;
	if (g_zoom > 100) g_zoom = 100;
	snprintf(g_status, sizeof g_status, "status_zoom::Zoom {0}{1}::percent:%s::%s", fmtd(a, g_zoom * 100, 1), mods(fl));
	raise_(0x800000);
}
EXPORT double wnd_GetTime(void) { return g_t; }
EXPORT void wnd_SetTime(double t) { g_t = t < 0 ? 0 : t > g_tmax ? g_tmax : t; raise_(0x20 | 0xC00); }
EXPORT double wnd_GetTimeMin(void) { return 0; }
EXPORT double wnd_GetTimeMax(void) { return g_tmax; }
EXPORT int wnd_QueryDragDrop(int x, int y, str path, str *text, str *langID)
{
	(void)x; (void)y;
	if (text) *text = NULL;
	if (langID) *langID = NULL;
	if (path && ends_with(path, ".vc4")) {          /* Yes = replace (flags 1), No = add as element */
		if (text) *text = "Replace the current project with the dropped one?";
		if (langID) *langID = "dd_replace_project";
		return 1;
	}
	return 0;
}
EXPORT void wnd_DragDrop(int x, int y, str path, int flags)
{
	char name[160], a[32], b[32];
	if (!path || !*path) { status("dd_refused::Nothing to drop"); return; }
	if (!strncmp(path, "vcrash.txtdata;", 15)) {
		const char *p = path + 15, *q = strchr(p, ';');
		if (q) snprintf(name, sizeof name, "%s", q + 1);          /* "<category>;<model>" */
		else snprintf(name, sizeof name, "Vehicle %s", p);         /* "<id>" */
		if (g_sub >= 1 && g_sub <= 3) { size_t n = strlen(name); snprintf(name + n, sizeof name - n, " [%s]", g_subtypes[g_sub].text); }
		add_object(name, 1);
	} else if (strchr(path, ';') || ends_with(path, ".csv") || ends_with(path, ".vc4")) {
		open_list(path, flags != 0);
		return;
	} else {
		stem(name, sizeof name, path);
		add_object(name, 1);
	}
	status("status_dropped::Added {0} at {1}, {2}::%s::world:%s::world:%s", safe(name), fmtd(a, x * 0.01 / g_zoom, 2), fmtd(b, -y * 0.01 / g_zoom, 2));
}
EXPORT int wnd_PickColor(int x, int y) { return (x & 255) | ((y & 255) << 8) | (((x + y) & 255) << 16); }
EXPORT int wnd_GetCursorPos(int *x, int *y) { if (x) *x = g_mx; if (y) *y = g_my; return 1; }
EXPORT str wnd_StatusBarText(void) { return g_status; }
EXPORT str wnd_ToolTipText(void) { return g_tip; }
EXPORT str wnd_GetRendererName(void) { return g_renderer; }
EXPORT void wnd_SetRendererByName(str name) { if (name && *name) cpy(g_renderer, name, sizeof g_renderer); }
EXPORT void wnd_Print(void *hdc, int x, int y, int w, int h) { (void)hdc; (void)x; (void)y; (void)w; (void)h; }
static double g_pscale = 1;
static int g_prm;
EXPORT int wnd_PrintScale(double ph) { (void)ph; return (int)(g_pscale * 100); }
EXPORT void wnd_SetPrintScale(double ph, double s) { (void)ph; g_pscale = s; }
EXPORT int wnd_PrintRenderMethod(void) { return g_prm; }
EXPORT void wnd_SetPrintRenderMethod(int m) { g_prm = m; }
EXPORT double wnd_GetValueReal(int i) { return i >= 0 && i < 32 ? g_wndval[i] : 0; }
EXPORT void wnd_SetValueReal(int i, double v) { if (i >= 0 && i < 32) g_wndval[i] = v; }
EXPORT int wnd_PrintTemplateMargins(int *l, int *t, int *r, int *b) { *l = *t = *r = *b = 0; return 0; }
EXPORT int wnd_PrintTemplatePaperSize(int *kind, int *land) { *kind = *land = 0; return 0; }
EXPORT int wnd_PrintTemplateEBounds(int id, int *l, int *t, int *r, int *b) { (void)id; *l = *t = *r = *b = 0; return 0; }
EXPORT int wnd_PrintTemplateEBorder(int id, int *l, int *t, int *r, int *b, int *bkg) { (void)id; *l = *t = *r = *b = *bkg = 0; return 0; }
EXPORT int wnd_PrintTemplateEPadding(int id, int *l, int *t, int *r, int *b) { (void)id; *l = *t = *r = *b = 0; return 0; }
EXPORT int wnd_PrintTemplateEText(str *text, int *size, int *bold, int *italic, str *font, int id)
{ (void)id; *text = NULL; *font = NULL; *size = *bold = *italic = 0; return 0; }
EXPORT int wnd_PrintTemplateEImg(int *x, int *y, int *w, int *h, double *angle, int *iw, int *ih, const void **img, int id)
{ (void)id; *x = *y = *w = *h = *iw = *ih = 0; *angle = 0; *img = NULL; return 0; }

/* ================================================================ tools */
static const Tool *tool(u64 cid)
{
	cid &= 0x00FFFFFFFFFFFFFFULL;
	for (int i = 0; i < NTOOLS; i++) if (g_tools[i].cid == cid) return &g_tools[i];
	return NULL;
}
EXPORT int tools_Count(void) { return NTOOLS; }
EXPORT u64 tools_ClassID(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].cid : 0; }
EXPORT u64 tools_GroupID(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].gid : 0; }
EXPORT str tools_IconPath(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].icon : NULL; }
EXPORT str tools_Shortcut(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].shortcut : NULL; }
EXPORT str tools_Text(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].text : NULL; }
EXPORT str tools_MenuPath(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].menu : NULL; }
EXPORT str tools_TextLangID(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].lang : NULL; }
EXPORT str tools_MenuPathLangID(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].menuLang : NULL; }
EXPORT int tools_Category(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].cat : 3; }
EXPORT int tools_Type(int i) { return i >= 0 && i < NTOOLS ? g_tools[i].type : 999; }
EXPORT int tools_Flags(u64 cid)
{
	const Tool *t = tool(cid);
	if (!t) return 0;
	return t->flags | (t->cid == T_GRID && g_grid ? 0x1 : 0);
}
static void set_grid(int on)
{
	g_grid = on != 0;
	prop(1, 3)->i = g_grid;
	status("status_grid::Grid {0}::%s", g_grid ? "on" : "off");
	raise_(0x4 | 0x20);
}
EXPORT void tools_Click(u64 cid)
{
	static int nbar, npole, ncam;
	char name[64];
	cid &= 0x00FFFFFFFFFFFFFFULL;
	if (cid == T_NEW) {
		scene_default(1);
		props_reset(0); props_reset(1);
		g_t = 0; g_tmax = 10; g_path[0] = 0; g_modified = 0;
		raise_(0x40 | 0x8 | 0x20 | 0x4 | 0x2000 | 0x200000);
		status("status_new::New project");
	} else if (cid == T_ADDGRP || cid == T_ADD2 || cid == T_ADD3) {
		if (cid == T_ADDGRP) snprintf(name, sizeof name, "Barrier %d", ++nbar);
		else if (cid == T_ADD2) snprintf(name, sizeof name, "Pole %d", ++npole);
		else snprintf(name, sizeof name, "Camera %d", ++ncam + 1);
		add_object(name, 1);
		status("status_added::Added {0}::%s", safe(name));
	} else if (cid == T_SUBT) {
		g_sub = g_sub % 3 + 1;
		raise_(0x8);
		status("status_subtype::Sub-type: {0}::%s", g_subtypes[g_sub].text);
	} else if (cid == T_DIAG) {
		raise_(0x10000 | 0x2000 | 0x200000 | 0x800);
	} else if (cid == T_GRID || cid == T_GRIDTG) {
		set_grid(!g_grid);
	} else if (cid == T_SIM) {
		if (g_job != 1) { g_job = 1; g_poll = 0; status("sim_start::Simulation started"); }
	} else if (cid == T_SIMSTP) {
		if (g_job == 1) { job_finish(1); raise_(0x800000); }
	} else if (cid == T_FIT) {
		double top = prop(0, 3)->d * 1.1 + 5;
		g_vp[0] = 0; g_vp[1] = -top; g_vp[2] = g_tmax; g_vp[3] = top + 5;
		raise_(0x400 | 0x800);
	} else if (cid == T_SHOWALL) {
		for (int i = 0; i < g_ntv[g_tvmode]; i++) g_tv[g_tvmode][i].show = 1;
		raise_(0x200000 | 0x400 | 0x800);
	} else if (cid == T_CLOSE) {
		raise_(0x20000);
	}
}
EXPORT str tools_GetProperty(u64 cid, int i)
{
	const Tool *t = tool(cid);
	return t && i == 0 ? t->filter : NULL;
}
EXPORT int tools_SetProperty(u64 cid, int i, str p)
{
	const Tool *t = tool(cid);
	if (!t) return 0;
	if (t->cid == T_OPEN) {
		if (i == 1) return p && atoi(p) == 2;        /* multiselect only for the CSV filter */
		return i == 0 && p ? open_list(p, 1) : 0;
	}
	if (t->cid == T_MAP) {                           /* whatever the map dialog hands over */
		char name[160];
		if (i != 0 || !p || !*p) return 0;
		snprintf(name, sizeof name, "Map %s", p);
		add_object(name, 1);
		status("status_added::Added {0}::%s", safe(name));
		return 1;
	}
	if (t->cid == T_SAVE || t->cid == T_EXPORT) {
		if (i != 0 || !p) return 0;                  /* NULL: let the dialog ask for a path */
		if (t->cid == T_EXPORT ? !export_csv(p) : !write_project(p)) { status("status_error::Cannot write {0}::%s", safe(p)); return 0; }
		if (t->cid == T_SAVE) { cpy(g_path, p, sizeof g_path); g_modified = 0; }
		status("status_saved::Saved {0}::%s", safe(p));
		return 1;
	}
	return 0;
}

/* ================================================================ props */
EXPORT int props_First(int mode) { if (mode < 0 || mode > 3) return 0; g_pcur[mode] = 0; return P_n[mode] > 0; }
EXPORT int props_Next(int mode) { if (mode < 0 || mode > 3) return 0; return ++g_pcur[mode] < P_n[mode]; }
EXPORT int props_Info(int mode, u64 *cid, int *id, int *tabIndex, int menu, const void **category, const void **name,
	const void **langID, int *type, int *dim, int *ctrltype)
{
	if (mode < 0 || mode > 3 || g_pcur[mode] < 0 || g_pcur[mode] >= P_n[mode]) return 0;
	Prop *p = &g_p[mode][g_pcur[mode]];
	*cid = P_cid[mode]; *id = p->id; *tabIndex = 0;
	*type = p->type; *dim = p->dim; *ctrltype = p->ctrl;
	if (menu) { *category = p->cat; *name = p->name; *langID = p->lang; }           /* UTF-8 */
	else { *category = u16(p->cat); *name = u16(p->name); *langID = u16(p->lang); } /* UTF-16 */
	return 1;
}
EXPORT int props_CtrlUpdate(int mode, u64 cid, int id) { (void)cid; return mode == 0 && id == 11 ? 0x20000000 : 0; }
EXPORT int props_FileTypes(int mode, u64 cid, int id, str *types)
{
	Prop *p = prop(mode, id);
	(void)cid;
	*types = p ? p->filter : NULL;
	return p && p->filter;
}
EXPORT int props_SliderRealParams(int mode, u64 cid, int id, double *mn, double *mx, double *st)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p || p->mx <= p->mn) return 0;
	*mn = p->mn; *mx = p->mx; *st = p->st;
	return 1;
}
EXPORT int props_SliderIntParams(int mode, u64 cid, int id, int *mn, int *mx, int *st)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p || p->mx <= p->mn) return 0;
	*mn = (int)p->mn; *mx = (int)p->mx; *st = p->st >= 1 ? (int)p->st : 1;
	return 1;
}
EXPORT int props_ChoiceCount(int mode, u64 cid, int id)
{
	Prop *p = prop(mode, id);
	int n = 0;
	(void)cid;
	if (p && p->ch) while (p->ch[n]) n++;
	return n;
}
static int choice(int mode, int id, int i, str *icon, str *name, str *lang, str *info)
{
	Prop *p = prop(mode, id);
	*icon = NULL; *lang = NULL; *info = NULL; *name = NULL;
	if (!p || !p->ch || i < 0 || i >= props_ChoiceCount(mode, 0, id)) return 0;  /* 0 past the last */
	*name = p->ch[i];
	return 1;
}
EXPORT int props_ChoiceIntParams(int mode, u64 cid, int id, int i, str *icon, str *name, str *lang, str *info, int *v)
{ (void)cid; *v = i; return choice(mode, id, i, icon, name, lang, info); }
EXPORT int props_ChoiceRealParams(int mode, u64 cid, int id, int i, str *icon, str *name, str *lang, str *info, double *v)
{
	Prop *p = prop(mode, id);
	(void)cid;
	*v = p && p->chv && i >= 0 && i < props_ChoiceCount(mode, 0, id) ? p->chv[i] : i;
	return choice(mode, id, i, icon, name, lang, info);
}
EXPORT int props_ChoiceStringParams(int mode, u64 cid, int id, int i, str *icon, str *name, str *lang, str *info, str *v)
{ (void)cid; int r = choice(mode, id, i, icon, name, lang, info); *v = *name; return r; }
EXPORT int props_ListCount(int mode, u64 cid, int id) { (void)cid; return mode == 0 && id == 16 ? 8 : 0; }
EXPORT void props_ListSelect(int mode, u64 cid, int id, int i, int sel)
{
	(void)cid;
	if (mode == 0 && id == 16 && i >= 0 && i < 8) { g_sensor_sel[i] = sel != 0; prop_changed(0); }
}
EXPORT int props_ListParams(int mode, u64 cid, int id, int i, str *icon, str *name, str *lang, int *postID, int *sel)
{
	(void)cid;
	*icon = NULL; *name = NULL; *lang = NULL; *postID = -1; *sel = 0;
	if (mode != 0 || id != 16 || i < 0 || i >= 8) return 0;
	*name = g_sensor[i]; *sel = g_sensor_sel[i];
	return 1;
}
EXPORT int props_GetValueInt(int mode, u64 cid, int id, int *v)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p) return 0;
	*v = p->type == 4 ? (int)p->d : p->i;
	return 1;
}
EXPORT int props_SetValueInt(int mode, u64 cid, int id, int v)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p || p->ctrl == 14) return 0;
	if (p->mx > p->mn) { if (v < p->mn) v = (int)p->mn; if (v > p->mx) v = (int)p->mx; }
	if (p->ch && (v < 0 || v >= props_ChoiceCount(mode, 0, id))) return 0;
	p->i = v;
	if (mode == 0 && id == 16) { raise_(0x1); return 1; }           /* list scroll position */
	return prop_changed(mode);
}
EXPORT int props_GetValueReal(int mode, u64 cid, int id, double *v)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p) return 0;
	if (mode == 0 && id == 9) *v = distance_at(g_t);                /* computed, read-only */
	else *v = p->type == 2 ? p->i : p->d;
	return 1;
}
EXPORT int props_SetValueReal(int mode, u64 cid, int id, double v)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p || p->ctrl == 14) return 0;
	if (p->mx > p->mn) { if (v < p->mn) v = p->mn; if (v > p->mx) v = p->mx; }
	p->d = v;
	return prop_changed(mode);
}
EXPORT int props_GetValueVector4(int mode, u64 cid, int id, double *x, double *y, double *z, double *w)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p) return 0;
	*x = p->v[0]; *y = p->v[1]; *z = p->v[2]; *w = p->v[3];
	return 1;
}
EXPORT int props_SetValueVector4(int mode, u64 cid, int id, double x, double y, double z, double w)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p) return 0;
	p->v[0] = x; p->v[1] = y; p->v[2] = z; p->v[3] = w;
	return prop_changed(mode);
}
EXPORT int props_GetValueBool(int mode, u64 cid, int id, int *v)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p) return 0;
	*v = mode == 1 && id == 3 ? g_grid : p->i != 0;
	return 1;
}
EXPORT int props_SetValueBool(int mode, u64 cid, int id, int v)
{
	Prop *p = prop(mode, id);
	char name[64];
	static int nmark;
	(void)cid;
	if (!p) return 0;
	if (mode == 1 && id == 3) { set_grid(v); return 1; }            /* linked to the Grid tool */
	if (p->ctrl == 5) {                                           /* tool buttons act, then pop up */
		p->i = 0;
		if (!v) return 1;
		if (mode == 0 && id == 7) { prop(0, 3)->d = 50; status("status_reset_velocity::Velocity reset to {0}::50 km/h"); }
		if (mode == 1 && id == 4) { snprintf(name, sizeof name, "Marker %d", ++nmark); add_object(name, 1); status("status_added::Added {0}::%s", safe(name)); }
		return prop_changed(mode);
	}
	p->i = v != 0;
	return prop_changed(mode);
}
EXPORT int props_GetValueString(int mode, u64 cid, int id, str *v)
{
	Prop *p = prop(mode, id);
	(void)cid;
	if (!p) return 0;
	*v = p->s;
	if (mode == 0 && id == 1) { Elem *e = target_elem(); *v = e ? e->name : ""; }
	if (mode == 2 && id == 6) {
		*v = "";
		for (int i = 0; i < g_ntv[g_tvmode]; i++) if (g_tv[g_tvmode][i].sel) *v = g_tv[g_tvmode][i].name;
	}
	return 1;
}
EXPORT int props_SetValueString(int mode, u64 cid, int id, str v)
{
	Prop *p = prop(mode, id);
	char nm[128];
	(void)cid;
	if (!p || p->ctrl == 14) return 0;
	if (mode == 0 && id == 1) {                                   /* renames the selected element */
		Elem *e = target_elem();
		if (!e || !v || !*v) return 0;
		cpy(e->name, v, sizeof e->name);
		g_modified = 1;
		raise_(0x40);
		return prop_changed(0);
	}
	if (mode == 0 && id == 11) {                                  /* file save button: write report */
		if (!v || !write_report(v)) { status("status_error::Cannot write {0}::%s", safe(v)); return 0; }
		status("status_saved::Saved {0}::%s", safe(v));
		return 1;
	}
	cpy(p->s, v, sizeof p->s);
	if (mode == 0 && id == 10) { stem(nm, sizeof nm, p->s); status("status_texture::Texture: {0}::%s", safe(nm)); }
	return prop_changed(mode);
}
EXPORT u64 props_GetController(int mode, u64 cid, int id) { (void)cid; return mode == 0 && id == 17 ? g_ctrl : 0; }
EXPORT int props_SetController(int mode, u64 cid, int id, u64 c)
{
	(void)cid;
	if (mode != 0 || id != 17) return 0;
	for (int k = 0; k < 3; k++) if (g_ctrls[k].cid == c) { g_ctrl = c; return prop_changed(0); }
	return 0;
}
EXPORT u64 props_NextController(int mode, u64 cid, int id, u64 prev)
{
	(void)cid;
	if (mode != 0 || id != 17) return 0;
	if (!prev) return g_ctrls[0].cid;
	for (int k = 0; k < 2; k++) if (g_ctrls[k].cid == prev) return g_ctrls[k + 1].cid;
	return 0;
}
EXPORT int props_EditController(int mode, u64 cid, int id)
{
	(void)cid;
	if (mode != 0 || id != 17) return 0;
	for (int k = 0; k < 3; k++) if (g_ctrls[k].cid == g_ctrl) status("status_edit_ctrl::Editing controller {0}::%s", g_ctrls[k].name);
	return 1;
}
EXPORT int props_EditableController(int mode, u64 cid, int id) { (void)cid; return mode == 0 && id == 17 && g_ctrl; }
EXPORT int props_GetImpParams(str file, int reset)   /* CSV files have import parameters */
{
	char first[1024], nm[128], *semi;
	cpy(first, file, sizeof first);
	if ((semi = strchr(first, ';'))) *semi = 0;      /* several files: the first one decides */
	if (!ends_with(first, ".csv")) return 0;
	if (reset) {
		const char *b = first;
		for (const char *p = first; *p; p++) if (*p == '/' || *p == '\\') b = p + 1;
		props_reset(3);
		cpy(prop(3, 1)->s, b, sizeof prop(3, 1)->s);
		stem(nm, sizeof nm, first);
		cpy(prop(3, 2)->s, nm, sizeof prop(3, 2)->s);
	}
	return 1;
}
EXPORT int props_GetExpParams(str file, int reset) { return props_GetImpParams(file, reset); }
EXPORT int props_SupportMultiselect(str file) { return file && ends_with(file, ".csv"); }

/* ================================================================ subtypes */
EXPORT int subtypes_First(void) { g_subcur = 1; return 1; }
EXPORT int subtypes_Next(void) { return ++g_subcur <= 3; }
EXPORT int subtypes_GetLevel(void) { return g_sub; }
EXPORT void subtypes_SetLevel(int level)
{
	if (level < 1 || level > 3) return;
	g_sub = level;
	raise_(0x8);
	status("status_subtype::Sub-type: {0}::%s", g_subtypes[g_sub].text);
}
EXPORT int subtypes_Info(str *icon, str *text, str *lang, str *shortcut, int *level)
{
	if (g_subcur < 1 || g_subcur > 3) return 0;
	*icon = g_subtypes[g_subcur].icon; *text = g_subtypes[g_subcur].text;
	*lang = g_subtypes[g_subcur].lang; *shortcut = g_subtypes[g_subcur].shortcut;
	*level = g_subcur;
	return 1;
}

/* ================================================================ project */
#define EL(i) (i >= 0 && i < g_nel[g_listmode] ? &g_el[g_listmode][i] : NULL)
EXPORT int project_ElementCount(void) { return g_nel[g_listmode]; }
EXPORT int project_ElementInfo(int i, str *name, int *sel, int *hid, int *frz, int *open, int *cur, int *type, int *level)
{
	Elem *e = EL(i);
	if (!e) return 0;
	*name = e->name; *sel = e->sel; *hid = e->hid; *frz = e->frz; *open = e->open; *cur = e->cur;
	*type = e->type; *level = e->level;
	return 1;
}
EXPORT int project_ElementSelect(int i, int s)
{
	Elem *e = EL(i);
	if (!e) return 0;
	if (e->sel != (s != 0)) { e->sel = s != 0; raise_(0x40 | 0x8); }
	return 1;
}
EXPORT int project_ElementFreeze(int i, int f)
{
	Elem *e = EL(i);
	if (!e) return 0;
	e->frz = f != 0; g_modified = 1;
	raise_(0x40 | 0x8);
	return 1;
}
EXPORT int project_ElementHide(int i, int h)
{
	Elem *e = EL(i);
	if (!e) return 0;
	e->hid = h != 0; g_modified = 1;
	raise_(0x40 | 0x8);
	return 1;
}
EXPORT int project_ElementOpen(int i, int o)
{
	Elem *e = EL(i);
	if (!e) return 0;
	e->open = o != 0;
	raise_(0x40 | 0x8);
	return 1;
}
EXPORT int project_ElementCurrent(int i)
{
	Elem *e = EL(i);
	if (!e) return 0;
	for (int k = 0; k < g_nel[g_listmode]; k++) g_el[g_listmode][k].cur = 0;
	e->cur = 1;
	raise_(0x40 | 0x8);
	status("status_current::Current: {0}::%s", safe(e->name));
	return 1;
}
EXPORT str project_GetString(int i)
{
	if (i == 0) return g_path;
	if (i == 1) return g_modified ? "*" : "";
	if (i == 2) return "student";                    /* licence: keeps the print watermark */
	return NULL;
}
static double g_projval[16];
EXPORT int project_GetValueInt(int i) { return i == 0 ? g_nel[0] : 0; }
EXPORT double project_GetValueReal(int i) { return i >= 0 && i < 16 ? g_projval[i] : 0; }
EXPORT void project_SetValueReal(int i, double v) { if (i >= 0 && i < 16) g_projval[i] = v; }
EXPORT int project_Save(str path)
{
	if (!path || !write_project(path)) return 0;
	cpy(g_path, path, sizeof g_path);
	g_modified = 0;
	status("status_saved::Saved {0}::%s", safe(path));
	return 1;
}
EXPORT int project_Load(str path, int recovery, int setAPI) { (void)recovery; (void)setAPI; return path && open_one(path, 1); }

/* ================================================================ tview (track view / diagram) */
EXPORT void tview_Resize(int x, int y, int sx, int sy) { (void)x; (void)y; if (sx > 0) g_tvw = sx; if (sy > 0) g_tvh = sy; }
EXPORT void tview_Paint(void *hdc, int x, int y, int bkg, int fore) { (void)hdc; (void)x; (void)y; (void)bkg; (void)fore; }
EXPORT void tview_MouseDown(void *h, int x, int y, int d, int fl) { (void)h; (void)d; g_tvdrag = fl & 1; g_tvx = x; g_tvy = y; }
EXPORT void tview_MouseUp(void *h, int x, int y, int d, int fl) { (void)h; (void)x; (void)y; (void)d; (void)fl; g_tvdrag = 0; }
EXPORT void tview_MouseMove(void *h, int x, int y, int d, int fl)
{
	(void)h; (void)d;
	if (g_tvdrag && (fl & 1)) {                      /* left drag pans the viewport */
		g_vp[0] -= (x - g_tvx) * g_vp[2] / g_tvw;
		g_vp[1] -= (y - g_tvy) * g_vp[3] / g_tvh;
		g_tvx = x; g_tvy = y;
		raise_(0x400);
	}
}
EXPORT void tview_MouseWheel(void *h, int x, int y, int d, int fl)
{
	(void)h; (void)x; (void)y;
	double k = d > 0 ? 1.1 : d < 0 ? 1 / 1.1 : 1;     /* wheel zooms, Ctrl: vertical axis only */
	if (!(fl & 8)) g_vp[2] *= k;
	g_vp[3] *= k;
	raise_(0x400);
}
EXPORT void tview_SetViewport(double x, double y, double sx, double sy)
{
	g_vp[0] = x; g_vp[1] = y;
	if (sx > 0) g_vp[2] = sx;
	if (sy > 0) g_vp[3] = sy;
}
EXPORT void tview_GetViewport(double *x, double *y, double *sx, double *sy) { *x = g_vp[0]; *y = g_vp[1]; *sx = g_vp[2]; *sy = g_vp[3]; }
EXPORT void tview_SetNullCtrl(void) { for (int i = 0; i < g_ntv[g_tvmode]; i++) g_tv[g_tvmode][i].sel = 0; raise_(0x8000); }
EXPORT int tview_IsNullCtrl(void)
{
	for (int i = 0; i < g_ntv[g_tvmode]; i++) if (g_tv[g_tvmode][i].sel) return 0;
	return 1;
}
EXPORT int tview_ElementCount(void) { return g_ntv[g_tvmode]; }
#define TV(i) (i >= 0 && i < g_ntv[g_tvmode] ? &g_tv[g_tvmode][i] : NULL)
EXPORT int tview_ElementInfo(int i, str *name, str *lang, int *postid, int *sel, int *show, int *type, int *level)
{
	TvElem *e = TV(i);
	if (!e) return 0;
	*name = e->name; *lang = e->lang; *postid = e->postid; *sel = e->sel; *show = e->show; *type = e->type; *level = e->level;
	return 1;
}
EXPORT int tview_ElementDimInfo(int i, int *dx, int *dy)
{
	TvElem *e = TV(i);
	if (!e || e->postid < 0) return 0;
	*dx = e->dimx; *dy = e->dimy;
	return 1;
}
EXPORT int tview_ElementColor(int i, int *color)
{
	TvElem *e = TV(i);
	if (!e || !e->color || !e->show) return 0;
	*color = e->color;
	return 1;
}
EXPORT void tview_ElementSelect(int i)
{
	if (i < 0 || i >= g_ntv[g_tvmode]) return;
	for (int k = 0; k < g_ntv[g_tvmode]; k++) g_tv[g_tvmode][k].sel = k == i;
	raise_(0x200000 | 0x400 | 0x800 | 0x8000);
}
EXPORT void tview_ElementShow(int i, int show)
{
	TvElem *e = TV(i);
	if (!e) return;
	e->show = show != 0;
	raise_(0x200000 | 0x400 | 0x800);
}
EXPORT int tview_GetCtrlListMode(void) { return g_tvmode; }
EXPORT void tview_SetCtrlListMode(int mode) { if ((mode == 1) != g_tvmode) { g_tvmode = mode == 1; raise_(0x200000 | 0x400 | 0x8000); } }
EXPORT void tview_ValidateSelectedCtrl(void) {}
EXPORT void tview_Print(void *hdc, int x, int y, int w, int h) { (void)hdc; (void)x; (void)y; (void)w; (void)h; }
