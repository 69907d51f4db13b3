/*
 * Loads a native core library at run time and exposes its exported functions to the Windows Forms
 * front end as static delegate fields, plus a few UI helpers built on them. Setting the api
 * property frees any library already loaded, loads the new one from a path relative to the
 * executable, calls core_Valid, and then resolves each export by name through LoadProc, which
 * throws if a name is missing. Until a library has loaded, every delegate field is null, so
 * calling one throws NullReferenceException. The nested enums name the integer and ulong flags and
 * ids that cross that boundary. Static fields hold shared UI objects (main form, status bar label,
 * tooltip, quick menu, diagram form), which the helpers at the end combine with native calls and
 * the language and teacher globals.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Collections;

using V.Forms;
using static V.Forms.Teacher;
using static V.Forms.Language;

/// <summary>
/// Every member is static, so the whole application shares one loaded library and one set of
/// delegates and UI references; there is no instance state.
/// </summary>
public class VCoreAPI
{
	/// <summary>
	/// Each native export gets a delegate type and a static field of that type. StdCall and
	/// CharSet.Auto must match how the library exports the function, and CharSet.Auto marshals
	/// strings as UTF-16 on current Windows. That is why returned IntPtr strings elsewhere are read
	/// with Marshal.PtrToStringAuto. The parameter order and types of each delegate must match the
	/// native signature exactly, because stdcall passes arguments by position.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_Valid();
	/// <summary>
	/// core_Valid is the first export resolved and called when a library loads; a zero result makes
	/// the api setter throw before any other export is looked up.
	/// </summary>
	public static d_core_Valid core_Valid = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_GetApiID();
	/// <summary>
	/// The integer result can be compared against the ApiID enum values declared below.
	/// </summary>
	public static d_core_GetApiID core_GetApiID = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_Init(int level, int iparam, string param1, string param2);
	public static d_core_Init core_Init = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_core_Reset(int tools);
	public static d_core_Reset core_Reset = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_core_Done();
	public static d_core_Done core_Done = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_core_Report(string szFileName, string szTemplateName, string szDictionaryPath, int flags);
	/// <summary>
	/// The flags argument is an int, and the Report enum below defines bit values that can be ORed
	/// into it.
	/// </summary>
	public static d_core_Report core_Report = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_core_SetAppWnd(IntPtr hWnd);
	public static d_core_SetAppWnd core_SetAppWnd = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_core_SetMathPrecision();
	public static d_core_SetMathPrecision core_SetMathPrecision = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_UpdateFlag(int clear);
	/// <summary>
	/// core_UpdateFlag returns an int word; the UpdateFlag enum gives each bit a name, so callers
	/// test the result with a bitwise AND rather than with equality.
	/// </summary>
	public static d_core_UpdateFlag core_UpdateFlag = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_core_SetUpdateFlag(int flag);
	public static d_core_SetUpdateFlag core_SetUpdateFlag = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_GetProjectListMode();
	public static d_core_GetProjectListMode core_GetProjectListMode = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_core_SetProjectListMode(int mode);
	public static d_core_SetProjectListMode core_SetProjectListMode = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_CtrlInfo(ulong cid, out IntPtr name, out IntPtr langID, out IntPtr icon);
	public static d_core_CtrlInfo core_CtrlInfo = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_BkgWorkerState(int id, out int updateFlag, out int refreshTime, out double state);
	public static d_core_BkgWorkerState core_BkgWorkerState = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate double d_core_BkgWorkerMinState();
	public static d_core_BkgWorkerMinState core_BkgWorkerMinState = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_BkgWorkerStopped();
	public static d_core_BkgWorkerStopped core_BkgWorkerStopped = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_core_BkgWorkerTerminate();
	public static d_core_BkgWorkerTerminate core_BkgWorkerTerminate = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_SupportClass(ulong cid, string szName);
	public static d_core_SupportClass core_SupportClass = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_HoldProjectState(int r);
	public static d_core_HoldProjectState core_HoldProjectState = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_FetchProjectState(int r);
	public static d_core_FetchProjectState core_FetchProjectState = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_hold_Holding();
	/// <summary>
	/// The hold_ exports take and return only plain values, and none of them passes or returns a
	/// pointer.
	/// </summary>
	public static d_hold_Holding hold_Holding = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_hold_Begin();
	public static d_hold_Begin hold_Begin = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_hold_Accept();
	public static d_hold_Accept hold_Accept = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_hold_Cancel();
	public static d_hold_Cancel hold_Cancel = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_dim_Name(int type);
	/// <summary>
	/// dim_Name returns a pointer to a native string and dim_Convert maps a value for a dimension
	/// type. EvalParamsString calls both with an int taken from DimensionType to build
	/// unit-suffixed text.
	/// </summary>
	public static d_dim_Name dim_Name = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate double d_dim_Convert(int type, double value);
	public static d_dim_Convert dim_Convert = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate double d_dim_UnConvert(int type, double value);
	public static d_dim_UnConvert dim_UnConvert = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_core_GetUnit(int unit);
	public static d_core_GetUnit core_GetUnit = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_core_SetUnit(int unit, int type);
	public static d_core_SetUnit core_SetUnit = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_Create(IntPtr hWnd);
	/// <summary>
	/// The wnd_ exports that take an IntPtr receive a raw Win32 window handle, such as
	/// Control.Handle, rather than a managed control.
	/// </summary>
	public static d_wnd_Create wnd_Create = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_Destroy(IntPtr hWnd);
	public static d_wnd_Destroy wnd_Destroy = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_Resize(IntPtr hWnd);
	public static d_wnd_Resize wnd_Resize = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_ResizeRef(int x, int y, int sx, int sy, int cyScreen, int activate);
	public static d_wnd_ResizeRef wnd_ResizeRef = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_Invalidate(int updateNow);
	public static d_wnd_Invalidate wnd_Invalidate = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_SetColor(int clrID, int color);
	public static d_wnd_SetColor wnd_SetColor = null;
	/// <summary>
	/// Sends the window colours in one call, under the indices SetTheme uses (frame 0, splitter 2,
	/// back 4) and WndColor.selection.
	/// </summary>
	public static void wnd_SetColors(int frame, int splitterBkg, int selection, int back)
	{
		// Each of these calls goes through the wnd_SetColor delegate, so this helper throws
		// NullReferenceException until api has loaded a library.
		wnd_SetColor(0, frame);
		wnd_SetColor(2, splitterBkg);
		wnd_SetColor((int)WndColor.selection, selection);
		wnd_SetColor(4, back);
	}
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_GetColor(int clrID);
	public static d_wnd_GetColor wnd_GetColor = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_MouseDown(int x, int y, int delta, int mouseFlag);
	/// <summary>
	/// x and y are pixel positions, and mouseFlag carries the MouseFlag bits declared below
	/// combined with OR.
	/// </summary>
	public static d_wnd_MouseDown wnd_MouseDown = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_MouseUp(int x, int y, int delta, int mouseFlag);
	public static d_wnd_MouseUp wnd_MouseUp = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_MouseMove(int x, int y, int delta, int mouseFlag);
	public static d_wnd_MouseMove wnd_MouseMove = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_MouseMoveNA(int x, int y);
	public static d_wnd_MouseMoveNA wnd_MouseMoveNA = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_MouseWheel(int x, int y, int delta, int mouseFlag);
	public static d_wnd_MouseWheel wnd_MouseWheel = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate double d_wnd_GetTime();
	public static d_wnd_GetTime wnd_GetTime = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_SetTime(double time);
	public static d_wnd_SetTime wnd_SetTime = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate double d_wnd_GetTimeMin();
	public static d_wnd_GetTimeMin wnd_GetTimeMin = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate double d_wnd_GetTimeMax();
	public static d_wnd_GetTimeMax wnd_GetTimeMax = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_QueryDragDrop(int x, int y, string path, out IntPtr text, out IntPtr langID);
	public static d_wnd_QueryDragDrop wnd_QueryDragDrop = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_DragDrop(int x, int y, string path, int flags);
	public static d_wnd_DragDrop wnd_DragDrop = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PickColor(int x, int y);
	public static d_wnd_PickColor wnd_PickColor = null;
	/// <summary>
	/// The position comes back through out parameters, and the int result is a separate status
	/// value.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_GetCursorPos(out int x, out int y);
	public static d_wnd_GetCursorPos wnd_GetCursorPos = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_wnd_StatusBarText();
	/// <summary>
	/// The status bar and tooltip texts come back as native pointers. The statusBarText and
	/// SetToolTipText helpers below only work with managed strings, so the caller converts between
	/// them.
	/// </summary>
	public static d_wnd_StatusBarText wnd_StatusBarText = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_wnd_ToolTipText();
	public static d_wnd_ToolTipText wnd_ToolTipText = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_wnd_GetRendererName();
	public static d_wnd_GetRendererName wnd_GetRendererName = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_SetRendererByName(string name);
	public static d_wnd_SetRendererByName wnd_SetRendererByName = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_Print(IntPtr hDC, int x, int y, int w, int h);
	/// <summary>
	/// hDC is a GDI device context handle, such as one from Graphics.GetHdc, and w and h give the
	/// area to render into.
	/// </summary>
	public static d_wnd_Print wnd_Print = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PrintScale(double pageHeight);
	public static d_wnd_PrintScale wnd_PrintScale = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_SetPrintScale(double pageHeight, double scale);
	public static d_wnd_SetPrintScale wnd_SetPrintScale = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PrintRenderMethod();
	public static d_wnd_PrintRenderMethod wnd_PrintRenderMethod = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_SetPrintRenderMethod(int method);
	public static d_wnd_SetPrintRenderMethod wnd_SetPrintRenderMethod = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate double d_wnd_GetValueReal(int i);
	public static d_wnd_GetValueReal wnd_GetValueReal = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_wnd_SetValueReal(int i, double v);
	public static d_wnd_SetValueReal wnd_SetValueReal = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PrintTemplateMargins(out int left, out int top, out int right, out int bottom);
	public static d_wnd_PrintTemplateMargins wnd_PrintTemplateMargins = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PrintTemplatePaperSize(out int paperKind, out int landscape);
	public static d_wnd_PrintTemplatePaperSize wnd_PrintTemplatePaperSize = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PrintTemplateEBounds(int id, out int left, out int top, out int right, out int bottom);
	public static d_wnd_PrintTemplateEBounds wnd_PrintTemplateEBounds = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PrintTemplateEBorder(int id, out int left, out int top, out int right, out int bottom, out int bkg);
	public static d_wnd_PrintTemplateEBorder  wnd_PrintTemplateEBorder = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PrintTemplateEPadding(int id, out int left, out int top, out int right, out int bottom);
	public static d_wnd_PrintTemplateEPadding  wnd_PrintTemplateEPadding = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PrintTemplateEText(out IntPtr text, out int size, out int bold, out int italic, out IntPtr font, int id);
	public static d_wnd_PrintTemplateEText  wnd_PrintTemplateEText = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_wnd_PrintTemplateEImg(out int x, out int y, out int width, out int height, out double angle, out int imgWidth,
												out int imgHeight, out IntPtr imgData, int id);
	public static d_wnd_PrintTemplateEImg  wnd_PrintTemplateEImg = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tools_Count();
	public static d_tools_Count tools_Count = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate ulong d_tools_ClassID(int i);
	public static d_tools_ClassID tools_ClassID = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate ulong d_tools_GroupID(int i);
	public static d_tools_GroupID tools_GroupID = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_tools_IconPath(int i);
	public static d_tools_IconPath tools_IconPath = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_tools_Shortcut(int i);
	public static d_tools_Shortcut tools_Shortcut = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_tools_Text(int i);
	public static d_tools_Text tools_Text = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_tools_MenuPath(int i);
	public static d_tools_MenuPath tools_MenuPath = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_tools_TextLangID(int i);
	public static d_tools_TextLangID tools_TextLangID = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_tools_MenuPathLangID(int i);
	public static d_tools_MenuPathLangID tools_MenuPathLangID = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tools_Category(int i);
	public static d_tools_Category tools_Category = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tools_Type(int i);
	public static d_tools_Type tools_Type = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tools_Flags(ulong cid);
	/// <summary>
	/// The result is an int of ToolFlag bits.
	/// </summary>
	public static d_tools_Flags tools_Flags = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tools_Click(ulong cid);
	public static d_tools_Click tools_Click = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_tools_GetProperty(ulong cid, int i);
	public static d_tools_GetProperty tools_GetProperty = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tools_SetProperty(ulong cid, int i, string prop);
	public static d_tools_SetProperty tools_SetProperty = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_First(int mode);
	public static d_props_First props_First = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_Next(int mode);
	public static d_props_Next props_Next = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_Info(int mode, out ulong cid, out int id, out int tabIndex, int menu, out IntPtr category, out IntPtr name, out IntPtr langID, out int type, out int dim, out int ctrltype);
	public static d_props_Info props_Info = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_CtrlUpdate(int mode, ulong cid, int id);
	public static d_props_CtrlUpdate props_CtrlUpdate = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_FileTypes(int mode, ulong cid, int id, out IntPtr types);
	public static d_props_FileTypes props_FileTypes = null;
	/// <summary>
	/// The slider range and step come back through out parameters; the real and int variants differ
	/// only in the type of those values.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_SliderRealParams(int mode, ulong cid, int id, out double min, out double max, out double step);
	public static d_props_SliderRealParams props_SliderRealParams = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_SliderIntParams(int mode, ulong cid, int id, out int min, out int max, out int step);
	public static d_props_SliderIntParams props_SliderIntParams = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_ChoiceCount(int mode, ulong cid, int id);
	public static d_props_ChoiceCount props_ChoiceCount = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_ChoiceIntParams(int mode, ulong cid, int id, int i, out IntPtr icon, out IntPtr name, out IntPtr langID, out IntPtr addInfo, out int v);
	public static d_props_ChoiceIntParams props_ChoiceIntParams = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_ChoiceRealParams(int mode, ulong cid, int id, int i, out IntPtr icon, out IntPtr name, out IntPtr langID, out IntPtr addInfo, out double v);
	public static d_props_ChoiceRealParams props_ChoiceRealParams = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_ChoiceStringParams(int mode, ulong cid, int id, int i, out IntPtr icon, out IntPtr name, out IntPtr langID, out IntPtr addInfo, out IntPtr v);
	public static d_props_ChoiceStringParams props_ChoiceStringParams = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_ListCount(int mode, ulong cid, int id);
	public static d_props_ListCount props_ListCount = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_ListParams(int mode, ulong cid, int id, int i, out IntPtr icon, out IntPtr name, out IntPtr langID, out int postID, out int selected);
	public static d_props_ListParams props_ListParams = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_props_ListSelect(int mode, ulong cid, int id, int i, int selected);
	public static d_props_ListSelect props_ListSelect = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_GetValueInt(int mode, ulong cid, int id, out int v);
	public static d_props_GetValueInt props_GetValueInt = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_SetValueInt(int mode, ulong cid, int id, int v);
	public static d_props_SetValueInt props_SetValueInt = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_GetValueReal(int mode, ulong cid, int id, out double v);
	public static d_props_GetValueReal props_GetValueReal = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_SetValueReal(int mode, ulong cid, int id, double v);
	public static d_props_SetValueReal props_SetValueReal = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_GetValueVector4(int mode, ulong cid, int id, out double x, out double y, out double z, out double w);
	public static d_props_GetValueVector4 props_GetValueVector4 = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_SetValueVector4(int mode, ulong cid, int id, double x, double y, double z, double w);
	public static d_props_SetValueVector4 props_SetValueVector4 = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_GetValueBool(int mode, ulong cid, int id, out int v);
	public static d_props_GetValueBool props_GetValueBool = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_SetValueBool(int mode, ulong cid, int id, int v);
	public static d_props_SetValueBool props_SetValueBool = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_GetValueString(int mode, ulong cid, int id, out IntPtr v);
	public static d_props_GetValueString props_GetValueString = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_SetValueString(int mode, ulong cid, int id, string v);
	public static d_props_SetValueString props_SetValueString = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate ulong d_props_GetController(int mode, ulong cid, int id);
	public static d_props_GetController props_GetController = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_SetController(int mode, ulong cid, int id, ulong cidCtrl);
	public static d_props_SetController props_SetController = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate ulong d_props_NextController(int mode, ulong cid, int id, ulong cidPrevCtrl);
	public static d_props_NextController props_NextController = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_EditController(int mode, ulong cid, int id);
	public static d_props_EditController props_EditController = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_EditableController(int mode, ulong cid, int id);
	public static d_props_EditableController props_EditableController = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_GetImpParams(string szFileName, int reset);
	public static d_props_GetImpParams props_GetImpParams = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_GetExpParams(string szFileName, int reset);
	public static d_props_GetExpParams props_GetExpParams = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_props_SupportMultiselect(string szFileName);
	public static d_props_SupportMultiselect props_SupportMultiselect = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_subtypes_First();
	public static d_subtypes_First subtypes_First = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_subtypes_Next();
	public static d_subtypes_Next subtypes_Next = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_subtypes_Info(out IntPtr icon, out IntPtr text, out IntPtr textLangID, out IntPtr shortcut, out int level);
	public static d_subtypes_Info subtypes_Info = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_subtypes_GetLevel();
	public static d_subtypes_GetLevel subtypes_GetLevel = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_subtypes_SetLevel(int level);
	public static d_subtypes_SetLevel subtypes_SetLevel = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_ElementCount();
	public static d_project_ElementCount project_ElementCount = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_ElementInfo(int i, out IntPtr name, out int selected, out int hidden, out int frozen, out int open, out int current, out int type, out int level);
	public static d_project_ElementInfo project_ElementInfo = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_ElementSelect(int i, int selected);
	public static d_project_ElementSelect project_ElementSelect = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_ElementFreeze(int i, int freeze);
	public static d_project_ElementFreeze project_ElementFreeze = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_ElementHide(int i, int hide);
	public static d_project_ElementHide project_ElementHide = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_ElementOpen(int i, int open);
	public static d_project_ElementOpen project_ElementOpen = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_ElementCurrent(int i);
	public static d_project_ElementCurrent project_ElementCurrent = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate IntPtr d_project_GetString(int i);
	/// <summary>
	/// CheckForSave reads index 0 of this call as the project path and compares index 1 with "*".
	/// </summary>
	public static d_project_GetString project_GetString = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_GetValueInt(int i);
	public static d_project_GetValueInt project_GetValueInt = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate double d_project_GetValueReal(int i);
	public static d_project_GetValueReal project_GetValueReal = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_project_SetValueReal(int i, double v);
	public static d_project_SetValueReal project_SetValueReal = null;
	/// <summary>
	/// Both calls return int, and CheckForSave treats a nonzero result from project_Save as
	/// success.
	/// </summary>
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_Save(string szFileName);
	public static d_project_Save project_Save = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_project_Load(string szFileName, int recovery, int setAPI);
	public static d_project_Load project_Load = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_Resize(int x, int y, int sx, int sy);
	public static d_tview_Resize tview_Resize = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_Paint(IntPtr hDC, int x, int y, int bkgColor, int foreColor);
	public static d_tview_Paint tview_Paint = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_MouseDown(IntPtr hWnd, int x, int y, int delta, int mouseFlag);
	public static d_tview_MouseDown tview_MouseDown = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_MouseUp(IntPtr hWnd, int x, int y, int delta, int mouseFlag);
	public static d_tview_MouseUp tview_MouseUp = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_MouseMove(IntPtr hWnd, int x, int y, int delta, int mouseFlag);
	public static d_tview_MouseMove tview_MouseMove = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_MouseWheel(IntPtr hWnd, int x, int y, int delta, int mouseFlag);
	public static d_tview_MouseWheel tview_MouseWheel = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_SetViewport(double x, double y, double sx, double sy);
	public static d_tview_SetViewport tview_SetViewport = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_GetViewport(out double x, out double y, out double sx, out double sy);
	public static d_tview_GetViewport tview_GetViewport = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_SetNullCtrl();
	public static d_tview_SetNullCtrl tview_SetNullCtrl = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tview_IsNullCtrl();
	public static d_tview_IsNullCtrl tview_IsNullCtrl = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tview_ElementCount();
	public static d_tview_ElementCount tview_ElementCount = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tview_ElementInfo(int i, out IntPtr name, out IntPtr langID, out int postid, out int selected, out int show, out int type, out int level);
	public static d_tview_ElementInfo tview_ElementInfo = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tview_ElementDimInfo(int i, out int dimx, out int dimy);
	public static d_tview_ElementDimInfo tview_ElementDimInfo = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tview_ElementColor(int i, out int color);
	public static d_tview_ElementColor tview_ElementColor = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_ElementSelect(int i);
	public static d_tview_ElementSelect tview_ElementSelect = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_ElementShow(int i, int show);
	public static d_tview_ElementShow tview_ElementShow = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate int d_tview_GetCtrlListMode();
	public static d_tview_GetCtrlListMode tview_GetCtrlListMode = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_SetCtrlListMode(int mode);
	public static d_tview_SetCtrlListMode tview_SetCtrlListMode = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_ValidateSelectedCtrl();
	public static d_tview_ValidateSelectedCtrl tview_ValidateSelectedCtrl = null;
	[UnmanagedFunctionPointer(CallingConvention.StdCall, CharSet = CharSet.Auto)]
	public delegate void d_tview_Print(IntPtr hDC, int x, int y, int w, int h);
	public static d_tview_Print tview_Print = null;

	/// <summary>
	/// Each value is a separate bit, so values can be ORed together; for example xml | selection
	/// gives 65.
	/// </summary>
	public enum Report
	{
		xml = 1,
		dynamics = 4,
		selection = 64
	}
	/// <summary>
	/// Compare these values with the int returned by core_GetApiID.
	/// </summary>
	public enum ApiID
	{
		ultimate_obsolete = 0,
		ultimate_sse2 = 1
	}
	/// <summary>
	/// Each member is a single bit, so one int word can carry several requests at once; for example
	/// invalidate | tools gives 0x5. The value 0x80000000 is greater than int.MaxValue, so
	/// changeAPI needs the unchecked cast and holds int.MinValue (-2147483648). Test that bit with
	/// a bitwise AND, not with a sign check alone.
	/// </summary>
	public enum UpdateFlag
	{
		none                = 0x00000000,
		invalidate          = 0x00000001,
		refresh             = 0x00000002,
		tools               = 0x00000004,
		propsBuild          = 0x00000008,
		factoryReset        = 0x00000010,
		propsUpdate         = 0x00000020,
		projectListBuild    = 0x00000040,
		quickMenu           = 0x00000100,
		quickMenuClose      = 0x00000200,
		tviewInvalidate     = 0x00000400,
		tviewRefresh        = 0x00000800,
		tviewTools          = 0x00001000,
		tviewPropsBuild     = 0x00002000,
		tviewPropsUpdate    = 0x00008000,
		tviewOpen           = 0x00010000,
		tviewClose          = 0x00020000,
		animStart           = 0x00040000,
		animStop            = 0x00080000,
		ctrlListBuild       = 0x00200000,
		statusBarText       = 0x00800000,
		timeRangeBuild      = 0x01000000,
		again               = 0x10000000,
		waitThreads         = 0x20000000,
		toolTipText         = 0x40000000,
		changeAPI           = unchecked((int)0x80000000)
	}

	/// <summary>
	/// Button and modifier bits are combined into the mouseFlag argument; for example, a left click
	/// with Ctrl held gives 0x0009.
	/// </summary>
	public enum MouseFlag
	{
		left  = 0x0001,
		right = 0x0002,
		middle= 0x0004,
		ctrl  = 0x0008,
		shift = 0x0010,
		alt   = 0x0020
	}
	/// <summary>
	/// The values are ulong to match the cid parameters. Built-in UI parts from main through
	/// sidetools share the top bit and take consecutive low indices from 0 to 0x1E, while diagram,
	/// menu_item and cmenu_item set different high bits.
	/// </summary>
	public enum ControlID : ulong
	{
		mask_cid = 0x0FFFFFFFFFFFFFF,
		main = 0x8000000000000000,
		time = 0x8000000000000001,
		view = 0x8000000000000002,
		gallery = 0x8000000000000003,
		toptools = 0x8000000000000004,
		bottomtools = 0x8000000000000005,
		menu = 0x8000000000000006,
		scontainer1 = 0x8000000000000007,
		scontainer2 = 0x8000000000000008,
		scontainer3 = 0x8000000000000009,
		gallery_page = 0x800000000000000A,
		vehicles_page = 0x800000000000000B,
		edit_page = 0x800000000000000C,
		gallery_tree = 0x800000000000000D,
		vehicles_list = 0x800000000000000E,
		vehicles_header = 0x800000000000000F,
		vehicles_group = 0x8000000000000010,
		vehicles_clist = 0x8000000000000011,
		quickmenu = 0x8000000000000012,
		project_group = 0x8000000000000013,
		props_group = 0x8000000000000014,
		tools_group = 0x8000000000000015,
		project_tree = 0x8000000000000016,
		props_panel = 0x8000000000000017,
		tools_panel = 0x8000000000000018,
		bkgworker = 0x8000000000000019,
		help_page = 0x800000000000001A,
		help_tree = 0x800000000000001B,
		help_playctrl = 0x800000000000001C,
		gallery_filter = 0x800000000000001D,
		sidetools = 0x800000000000001E,
		diagram   = 0x8100000000000000,
		menu_item = 0x9000000000000000,
		cmenu_item = 0xA000000000000000
	}
	/// <summary>
	/// The values are numbered implicitly from colorswatch = 0 up to label = 16. Inserting or
	/// reordering a member shifts every later number, so the order has to match the integers the
	/// library uses.
	/// </summary>
	public enum ControlType
	{
		colorswatch = 0,
		sliderabs,
		sliderrel,
		check,
		checkbutton,
		toolbutton,
		fileopenbutton,
		filesavebutton,
		choice,
		text,
		textbox,
		font,
		textcombobox,
		listbox,
		valreadonly,
		ctrlval,
		label
	}
	/// <summary>
	/// The explicit values 0, 1 and 2 stay fixed even if the members are reordered.
	/// </summary>
	public enum RenderMethod
	{
		current = 0,
		directlight = 1,
		skylight = 2
	}
	public enum CtrlListMode
	{
		clm_default = 0,
		clm_diagrams = 1
	}
	/// <summary>
	/// Numbered implicitly from bkg = 0 to frozen = 5. wnd_SetColors casts selection, so it sends
	/// 3.
	/// </summary>
	public enum WndColor
	{
		bkg = 0,
		foreground,
		border,
		selection,
		range,
		frozen
	}
	public enum PropsMode
	{
		property = 0,
		modifier = 1,
		trackview = 2,
		impexp = 3
	}
	/// <summary>
	/// Numbered implicitly from 0 to 4; the trailing comma adds no member.
	/// </summary>
	public enum ToolCategory
	{
		maintop		= 0,
		mainbottom,
		trackview,
		maintopright, 
		mainbottomright,
	}
	/// <summary>
	/// These are bit flags, so a tool that is both checked and enabled reports 0x0003. Test each
	/// flag with a bitwise AND on the tools_Flags result.
	/// </summary>
	public enum ToolFlag
	{
		tf_checked			= 0x0001,
		tf_enabled			= 0x0002,
		tf_checkgroup		= 0x0004,
		tf_checkedtotop		= 0x0008,
		tf_preseparator		= 0x0010,
		tf_postseparator	= 0x0020,
		tf_menupreseparator	= 0x0040,
		tf_menupostseparator= 0x0080,
		tf_option			= 0x0100,
		tf_checkforsave		= 0x0200,
	}

	/// <summary>
	/// defbutton through filesavebutton take 0, 1 and 2. stdbutton and userbutton are fixed at 999
	/// and 1000, so adding members after filesavebutton does not change them as long as the
	/// implicit numbers stay below 999.
	/// </summary>
	public enum ToolType
	{
		defbutton			= 0,
		fileopenbutton,
		filesavebutton,

		stdbutton			= 999,
		userbutton			= 1000
	}

	public enum ProjectListMode
	{
		plm_default = 0,
		plm_layers
	}
	/// <summary>
	/// The values are explicit and sparse, grouped into ranges by hundreds, so a new member needs a
	/// value that does not collide with an existing one.
	/// </summary>
	public enum UserControls
	{
		time = 1,
		print_scale = 2,
		dpi_print = 20,
		dpi_preview = 21,
		gfilter_category = 100,
		gfilter_subcat = 101,
		gfilter_keyword = 102,
		propedit_radius = 200,
		propedit_increment = 201
	}

	/// <summary>
	/// Each group sits in the upper 32 bits of a ulong with the lower 32 bits zero. The exception
	/// is propedit, which also sets low bits.
	/// </summary>
	public enum UserMenuGroupID : ulong
	{
		help         = 0x000001F400000000,
		theme        = 0x0000022600000000,
		window       = 0x0000023F00000000,
		subtype      = 0x0000025800000000,
		contextmenu  = 0x000002BC00000000,
		animation    = 0x0000032000000000,
		report       = 0x0000035200000000,
		print        = 0x0000036200000000,
		tprint       = 0x0000037200000000,
		propedit     = 0x000013890000003C
	}

	/// <summary>
	/// Numbered implicitly from none = 0 to tstring = 9.
	/// </summary>
	public enum ParamType
	{
		none		= 0,
		tbool		,
		tint		,
		ttime		,
		tdouble		,
		tvector2	,
		tvector3	,
		tvector4	,
		tmatrix4	,
		tstring		,
	}

	/// <summary>
	/// EvalParamsString turns these member names into values with Enum.Parse. Renaming a member
	/// changes the text it accepts, and reordering changes the int sent to dim_Convert and
	/// dim_Name. The values run from none = 0 to print = 19, and last equals 20.
	/// </summary>
	public enum DimensionType
	{
		none 		= 0,
		world		,
		angle		,
		percent		,
		color		,
		time		,
		mass		,
		inertia		,
		lvelocity	,
		avelocity	,
		spring		,
		damping		,
		torque		,
		force		,
		acceleration,
		impulse		,
		energy		,
		a2velocity	,
		dpi			,
		print		,
		last
	}

	public enum UnitVelocity
	{
		kmh = 0,
		mph
	}
	public enum UnitMetric
	{
		metre = 0,
		feet,
		inches
	}
	public enum UnitMass
	{
		kg = 0,
		lb
	}
	/// <summary>
	/// Numbered 0 to 2. The unit enums above also count from 0.
	/// </summary>
	public enum GlobalUnit
	{
		velocity = 0,
		metric = 1,
		mass = 2
	}

	/// <summary>
	/// Holds the path exactly as last assigned to api, before any combining with the executable
	/// directory. The setter compares against it to skip a reload.
	/// </summary>
	private static string libPath = null;
	/// <summary>
	/// The module handle returned by LoadLibrary. It is IntPtr.Zero whenever no library has been
	/// loaded through api.
	/// </summary>
	private static IntPtr libHandle = IntPtr.Zero;
	/// <summary>
	/// Shared UI references that other code assigns. The status bar label feeds statusBarText and
	/// the tooltip feeds SetToolTipText; when either is null those helpers do nothing.
	/// </summary>
	public static System.Windows.Forms.Form topControl = null;
	public static System.Windows.Forms.Label statusBar = null;
	public static System.Windows.Forms.ToolTip toolTip = null;
	/// <summary>
	/// Backing fields for the quickMenu and diagramForm properties, which close the old object
	/// whenever a new one is assigned.
	/// </summary>
	protected static VContextMenuStrip m_quickMenu = null;
	protected static DiagramForm m_diagramForm = null;

	/// <summary>
	/// P/Invoke declarations and constants for user32, gdi32, kernel32 and winmm, used for loading
	/// the library and for drawing layered windows.
	/// </summary>
	public class Win32
	{
		//UpdateLayeredWindow
		public const byte AC_SRC_OVER = 0x00;
		/// <summary>
		/// With AC_SRC_ALPHA, UpdateLayeredWindow uses each pixel's alpha channel, and it expects
		/// the colour channels to be premultiplied by that alpha.
		/// </summary>
		public const byte AC_SRC_ALPHA = 0x01;
		/// <summary>
		/// Tells UpdateLayeredWindow to apply the BLENDFUNCTION passed with the call.
		/// </summary>
		public const Int32 ULW_ALPHA = 0x00000002;

	/// <summary>
	/// Standard Win32 message numbers, kept here for use with SendMessage, PostMessage and message
	/// filtering.
	/// </summary>
	public enum Messages : int
	{
		WM_SETCURSOR = 0x00000020,
		WM_NCHITTEST = 0x00000084,
		WM_NCMOUSEMOVE = 0x000000A0,
		WM_CLOSE = 0x00000010,
		WM_DEVICECHANGE = 0x00000219
	}
	public enum NCHITTEST : int
	{
		/// <summary>
		/// Returning HTCAPTION for WM_NCHITTEST makes Windows treat the point as the title bar, so
		/// a drag there moves the window.
		/// </summary>
		HTCAPTION = 2
	}
	/// <summary>
	/// The four bytes must keep this order and sequential layout, because the struct is passed by
	/// reference to native code that reads it by position.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	public struct BLENDFUNCTION
	{
		public byte BlendOp;
		public byte BlendFlags;
		public byte SourceConstantAlpha;
		public byte AlphaFormat;
	}


		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool UpdateLayeredWindow(IntPtr hwnd,
													  IntPtr hdcDst,
													  ref Point pptDst,
													  ref Size psize,
													  IntPtr hdcSrc,
													  ref Point pprSrc,
													  Int32 crKey,
													  ref BLENDFUNCTION pblend,
													  Int32 dwFlags);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetDC(IntPtr hWnd);

		[DllImport("gdi32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr CreateCompatibleDC(IntPtr hDC);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern Int32 ReleaseDC(IntPtr hWnd, IntPtr hDC);

		[DllImport("gdi32.dll", CharSet = CharSet.Auto)]
		public static extern Boolean DeleteDC(IntPtr hdc);

		[DllImport("gdi32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr SelectObject(IntPtr hDC, IntPtr hObject);

		[DllImport("gdi32.dll", CharSet = CharSet.Auto)]
		public static extern Boolean DeleteObject(IntPtr hObject);

		/// <summary>
		/// A set high bit in the result, which makes the short negative, means the key is currently
		/// down.
		/// </summary>
		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern short GetAsyncKeyState(int vKey);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern int SendMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool PostMessage(IntPtr hwnd, int wMsg, IntPtr wParam, IntPtr lParam);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool PeekMessage(ref Message rMsg, IntPtr hwnd, int wMsgFilterMin, int wMsgFilterMax, int wRemoveMsg);

		[DllImport("user32.dll", CharSet = CharSet.Auto)]
		public static extern bool SetForegroundWindow(IntPtr hwnd);

		[DllImport("winmm.dll", CharSet = CharSet.Auto)]
		public static extern bool PlaySound(string file, IntPtr hmod, uint fdwSound);

		/// <summary>
		/// LoadLibrary returns IntPtr.Zero if the module cannot be loaded.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern IntPtr LoadLibrary(String path);

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetProcAddress(IntPtr hlib, String procName);

		[DllImport("kernel32.dll")]
		public static extern bool FreeLibrary(IntPtr hlib);

		/// <summary>
		/// Adds a directory to the DLL search path used by later loads. Passing null restores the
		/// default search order.
		/// </summary>
		[DllImport("kernel32.dll")]
		public static extern bool SetDllDirectory(String path);
	}

	/// <summary>
	/// Assigning a relative library path loads that library and rebinds every delegate field, and
	/// assigning null unloads the current one. The getter returns the last assigned path, not the
	/// combined full path.
	/// </summary>
	public static string api
	{
		get
		{
			return libPath;
		}
		set
		{
			// Assigning the same path again, including null when nothing is loaded, returns
			// without unloading or reloading.
			if (libPath == value)
				return;
			try
			{
				// The previous module is freed before the new one loads, and any exception from
				// FreeLibrary is only logged.
				if (libHandle != IntPtr.Zero)
					Win32.FreeLibrary(libHandle);	
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			// The handle is cleared even if freeing failed, so a failed unload never leaves a
			// stale handle for the next assignment.
			libHandle = System.IntPtr.Zero;

			// The new value is stored before the null test, so assigning null records null and
			// leaves no library loaded.
			if ((libPath = value) == null)
				return;

			// The path is resolved against the executable's folder. If libPath is already
			// absolute, Path.Combine returns it unchanged.
			string fullPath = System.IO.Path.Combine(System.IO.Path.GetDirectoryName(Application.ExecutablePath), libPath);
			// Points the DLL search path at the library's own folder, so libraries it depends on
			// are found there while LoadLibrary runs.
			Win32.SetDllDirectory(System.IO.Path.GetDirectoryName(fullPath));
			libHandle = Win32.LoadLibrary(fullPath);

			// core_Valid is bound and called before anything else. A zero result throws here,
			// after libPath has already taken the new value, so assigning the same path again
			// returns at the equality check without retrying.
			core_Valid = (d_core_Valid)(object)LoadProc(libHandle, "core_Valid", typeof(d_core_Valid));
			if (core_Valid() == 0)
				throw new Exception("LoadProc::core_Valid failed");
			// Every remaining export is looked up by its exact name. The first missing name throws
			// from LoadProc and stops the loads that follow, so the name strings must match the
			// library's exports character for character.
			core_GetApiID = (d_core_GetApiID)(object)LoadProc(libHandle, "core_GetApiID", typeof(d_core_GetApiID));
			core_Init = (d_core_Init)(object)LoadProc(libHandle, "core_Init", typeof(d_core_Init));
			core_Reset = (d_core_Reset)(object)LoadProc(libHandle, "core_Reset", typeof(d_core_Reset));
			core_Done = (d_core_Done)(object)LoadProc(libHandle, "core_Done", typeof(d_core_Done));
			core_Report = (d_core_Report)(object)LoadProc(libHandle, "core_Report", typeof(d_core_Report));
			core_SetAppWnd = (d_core_SetAppWnd)(object)LoadProc(libHandle, "core_SetAppWnd", typeof(d_core_SetAppWnd));
			core_SetMathPrecision = (d_core_SetMathPrecision)(object)LoadProc(libHandle, "core_SetMathPrecision", typeof(d_core_SetMathPrecision));
			core_UpdateFlag = (d_core_UpdateFlag)(object)LoadProc(libHandle, "core_UpdateFlag", typeof(d_core_UpdateFlag));
			core_SetUpdateFlag = (d_core_SetUpdateFlag)(object)LoadProc(libHandle, "core_SetUpdateFlag", typeof(d_core_SetUpdateFlag));
			core_GetProjectListMode = (d_core_GetProjectListMode)(object)LoadProc(libHandle, "core_GetProjectListMode", typeof(d_core_GetProjectListMode));
			core_SetProjectListMode = (d_core_SetProjectListMode)(object)LoadProc(libHandle, "core_SetProjectListMode", typeof(d_core_SetProjectListMode));
			core_CtrlInfo = (d_core_CtrlInfo)(object)LoadProc(libHandle, "core_CtrlInfo", typeof(d_core_CtrlInfo));
			core_BkgWorkerState = (d_core_BkgWorkerState)(object)LoadProc(libHandle, "core_BkgWorkerState", typeof(d_core_BkgWorkerState));
			core_BkgWorkerMinState = (d_core_BkgWorkerMinState)(object)LoadProc(libHandle, "core_BkgWorkerMinState", typeof(d_core_BkgWorkerMinState));
			core_BkgWorkerStopped = (d_core_BkgWorkerStopped)(object)LoadProc(libHandle, "core_BkgWorkerStopped", typeof(d_core_BkgWorkerStopped));
			core_BkgWorkerTerminate = (d_core_BkgWorkerTerminate)(object)LoadProc(libHandle, "core_BkgWorkerTerminate", typeof(d_core_BkgWorkerTerminate));
			core_SupportClass = (d_core_SupportClass)(object)LoadProc(libHandle, "core_SupportClass", typeof(d_core_SupportClass));
			core_HoldProjectState = (d_core_HoldProjectState)(object)LoadProc(libHandle, "core_HoldProjectState", typeof(d_core_HoldProjectState));
			core_FetchProjectState = (d_core_FetchProjectState)(object)LoadProc(libHandle, "core_FetchProjectState", typeof(d_core_FetchProjectState));
			hold_Holding = (d_hold_Holding)(object)LoadProc(libHandle, "hold_Holding", typeof(d_hold_Holding));
			hold_Begin = (d_hold_Begin)(object)LoadProc(libHandle, "hold_Begin", typeof(d_hold_Begin));
			hold_Accept = (d_hold_Accept)(object)LoadProc(libHandle, "hold_Accept", typeof(d_hold_Accept));
			hold_Cancel = (d_hold_Cancel)(object)LoadProc(libHandle, "hold_Cancel", typeof(d_hold_Cancel));
			dim_Name = (d_dim_Name)(object)LoadProc(libHandle, "dim_Name", typeof(d_dim_Name));
			dim_Convert = (d_dim_Convert)(object)LoadProc(libHandle, "dim_Convert", typeof(d_dim_Convert));
			dim_UnConvert = (d_dim_UnConvert)(object)LoadProc(libHandle, "dim_UnConvert", typeof(d_dim_UnConvert));
			core_GetUnit = (d_core_GetUnit)(object)LoadProc(libHandle, "core_GetUnit", typeof(d_core_GetUnit));
			core_SetUnit = (d_core_SetUnit)(object)LoadProc(libHandle, "core_SetUnit", typeof(d_core_SetUnit));
			wnd_Create = (d_wnd_Create)(object)LoadProc(libHandle, "wnd_Create", typeof(d_wnd_Create));
			wnd_Destroy = (d_wnd_Destroy)(object)LoadProc(libHandle, "wnd_Destroy", typeof(d_wnd_Destroy));
			wnd_Resize = (d_wnd_Resize)(object)LoadProc(libHandle, "wnd_Resize", typeof(d_wnd_Resize));
			wnd_ResizeRef = (d_wnd_ResizeRef)(object)LoadProc(libHandle, "wnd_ResizeRef", typeof(d_wnd_ResizeRef));
			wnd_Invalidate = (d_wnd_Invalidate)(object)LoadProc(libHandle, "wnd_Invalidate", typeof(d_wnd_Invalidate));
			wnd_SetColor = (d_wnd_SetColor)(object)LoadProc(libHandle, "wnd_SetColor", typeof(d_wnd_SetColor));
			wnd_GetColor = (d_wnd_GetColor)(object)LoadProc(libHandle, "wnd_GetColor", typeof(d_wnd_GetColor));
			wnd_MouseDown = (d_wnd_MouseDown)(object)LoadProc(libHandle, "wnd_MouseDown", typeof(d_wnd_MouseDown));
			wnd_MouseUp = (d_wnd_MouseUp)(object)LoadProc(libHandle, "wnd_MouseUp", typeof(d_wnd_MouseUp));
			wnd_MouseMove = (d_wnd_MouseMove)(object)LoadProc(libHandle, "wnd_MouseMove", typeof(d_wnd_MouseMove));
			wnd_MouseMoveNA = (d_wnd_MouseMoveNA)(object)LoadProc(libHandle, "wnd_MouseMoveNA", typeof(d_wnd_MouseMoveNA));
			wnd_MouseWheel = (d_wnd_MouseWheel)(object)LoadProc(libHandle, "wnd_MouseWheel", typeof(d_wnd_MouseWheel));
			wnd_GetTime = (d_wnd_GetTime)(object)LoadProc(libHandle, "wnd_GetTime", typeof(d_wnd_GetTime));
			wnd_SetTime = (d_wnd_SetTime)(object)LoadProc(libHandle, "wnd_SetTime", typeof(d_wnd_SetTime));
			wnd_GetTimeMin = (d_wnd_GetTimeMin)(object)LoadProc(libHandle, "wnd_GetTimeMin", typeof(d_wnd_GetTimeMin));
			wnd_GetTimeMax = (d_wnd_GetTimeMax)(object)LoadProc(libHandle, "wnd_GetTimeMax", typeof(d_wnd_GetTimeMax));
			wnd_QueryDragDrop = (d_wnd_QueryDragDrop)(object)LoadProc(libHandle, "wnd_QueryDragDrop", typeof(d_wnd_QueryDragDrop));
			wnd_DragDrop = (d_wnd_DragDrop)(object)LoadProc(libHandle, "wnd_DragDrop", typeof(d_wnd_DragDrop));
			wnd_PickColor = (d_wnd_PickColor)(object)LoadProc(libHandle, "wnd_PickColor", typeof(d_wnd_PickColor));
			wnd_GetCursorPos = (d_wnd_GetCursorPos)(object)LoadProc(libHandle, "wnd_GetCursorPos", typeof(d_wnd_GetCursorPos));
			wnd_StatusBarText = (d_wnd_StatusBarText)(object)LoadProc(libHandle, "wnd_StatusBarText", typeof(d_wnd_StatusBarText));
			wnd_ToolTipText = (d_wnd_ToolTipText)(object)LoadProc(libHandle, "wnd_ToolTipText", typeof(d_wnd_ToolTipText));
			wnd_GetRendererName = (d_wnd_GetRendererName)(object)LoadProc(libHandle, "wnd_GetRendererName", typeof(d_wnd_GetRendererName));
			wnd_SetRendererByName = (d_wnd_SetRendererByName)(object)LoadProc(libHandle, "wnd_SetRendererByName", typeof(d_wnd_SetRendererByName));
			wnd_Print = (d_wnd_Print)(object)LoadProc(libHandle, "wnd_Print", typeof(d_wnd_Print));
			wnd_PrintScale = (d_wnd_PrintScale)(object)LoadProc(libHandle, "wnd_PrintScale", typeof(d_wnd_PrintScale));
			wnd_SetPrintScale = (d_wnd_SetPrintScale)(object)LoadProc(libHandle, "wnd_SetPrintScale", typeof(d_wnd_SetPrintScale));
			wnd_PrintRenderMethod = (d_wnd_PrintRenderMethod)(object)LoadProc(libHandle, "wnd_PrintRenderMethod", typeof(d_wnd_PrintRenderMethod));
			wnd_SetPrintRenderMethod = (d_wnd_SetPrintRenderMethod)(object)LoadProc(libHandle, "wnd_SetPrintRenderMethod", typeof(d_wnd_SetPrintRenderMethod));
			wnd_GetValueReal = (d_wnd_GetValueReal)(object)LoadProc(libHandle, "wnd_GetValueReal", typeof(d_wnd_GetValueReal));
			wnd_SetValueReal = (d_wnd_SetValueReal)(object)LoadProc(libHandle, "wnd_SetValueReal", typeof(d_wnd_SetValueReal));
			wnd_PrintTemplateMargins = (d_wnd_PrintTemplateMargins)(object)LoadProc(libHandle, "wnd_PrintTemplateMargins", typeof(d_wnd_PrintTemplateMargins));
			wnd_PrintTemplatePaperSize = (d_wnd_PrintTemplatePaperSize)(object)LoadProc(libHandle, "wnd_PrintTemplatePaperSize", typeof(d_wnd_PrintTemplatePaperSize));
			wnd_PrintTemplateEBounds = (d_wnd_PrintTemplateEBounds)(object)LoadProc(libHandle, "wnd_PrintTemplateEBounds", typeof(d_wnd_PrintTemplateEBounds));
			wnd_PrintTemplateEBorder = (d_wnd_PrintTemplateEBorder)(object)LoadProc(libHandle, "wnd_PrintTemplateEBorder", typeof(d_wnd_PrintTemplateEBorder));
			wnd_PrintTemplateEPadding = (d_wnd_PrintTemplateEPadding)(object)LoadProc(libHandle, "wnd_PrintTemplateEPadding", typeof(d_wnd_PrintTemplateEPadding));
			wnd_PrintTemplateEText = (d_wnd_PrintTemplateEText)(object)LoadProc(libHandle, "wnd_PrintTemplateEText", typeof(d_wnd_PrintTemplateEText));
			wnd_PrintTemplateEImg = (d_wnd_PrintTemplateEImg)(object)LoadProc(libHandle, "wnd_PrintTemplateEImg", typeof(d_wnd_PrintTemplateEImg));
			tools_Count = (d_tools_Count)(object)LoadProc(libHandle, "tools_Count", typeof(d_tools_Count));
			tools_ClassID = (d_tools_ClassID)(object)LoadProc(libHandle, "tools_ClassID", typeof(d_tools_ClassID));
			tools_GroupID = (d_tools_GroupID)(object)LoadProc(libHandle, "tools_GroupID", typeof(d_tools_GroupID));
			tools_IconPath = (d_tools_IconPath)(object)LoadProc(libHandle, "tools_IconPath", typeof(d_tools_IconPath));
			tools_Shortcut = (d_tools_Shortcut)(object)LoadProc(libHandle, "tools_Shortcut", typeof(d_tools_Shortcut));
			tools_Text = (d_tools_Text)(object)LoadProc(libHandle, "tools_Text", typeof(d_tools_Text));
			tools_MenuPath = (d_tools_MenuPath)(object)LoadProc(libHandle, "tools_MenuPath", typeof(d_tools_MenuPath));
			tools_TextLangID = (d_tools_TextLangID)(object)LoadProc(libHandle, "tools_TextLangID", typeof(d_tools_TextLangID));
			tools_MenuPathLangID = (d_tools_MenuPathLangID)(object)LoadProc(libHandle, "tools_MenuPathLangID", typeof(d_tools_MenuPathLangID));
			tools_Category = (d_tools_Category)(object)LoadProc(libHandle, "tools_Category", typeof(d_tools_Category));
			tools_Type = (d_tools_Type)(object)LoadProc(libHandle, "tools_Type", typeof(d_tools_Type));
			tools_Flags = (d_tools_Flags)(object)LoadProc(libHandle, "tools_Flags", typeof(d_tools_Flags));
			tools_Click = (d_tools_Click)(object)LoadProc(libHandle, "tools_Click", typeof(d_tools_Click));
			tools_GetProperty = (d_tools_GetProperty)(object)LoadProc(libHandle, "tools_GetProperty", typeof(d_tools_GetProperty));
			tools_SetProperty = (d_tools_SetProperty)(object)LoadProc(libHandle, "tools_SetProperty", typeof(d_tools_SetProperty));
			props_First = (d_props_First)(object)LoadProc(libHandle, "props_First", typeof(d_props_First));
			props_Next = (d_props_Next)(object)LoadProc(libHandle, "props_Next", typeof(d_props_Next));
			props_Info = (d_props_Info)(object)LoadProc(libHandle, "props_Info", typeof(d_props_Info));
			props_CtrlUpdate = (d_props_CtrlUpdate)(object)LoadProc(libHandle, "props_CtrlUpdate", typeof(d_props_CtrlUpdate));
			props_FileTypes = (d_props_FileTypes)(object)LoadProc(libHandle, "props_FileTypes", typeof(d_props_FileTypes));
			props_SliderRealParams = (d_props_SliderRealParams)(object)LoadProc(libHandle, "props_SliderRealParams", typeof(d_props_SliderRealParams));
			props_SliderIntParams = (d_props_SliderIntParams)(object)LoadProc(libHandle, "props_SliderIntParams", typeof(d_props_SliderIntParams));
			props_ChoiceCount = (d_props_ChoiceCount)(object)LoadProc(libHandle, "props_ChoiceCount", typeof(d_props_ChoiceCount));
			props_ChoiceIntParams = (d_props_ChoiceIntParams)(object)LoadProc(libHandle, "props_ChoiceIntParams", typeof(d_props_ChoiceIntParams));
			props_ChoiceRealParams = (d_props_ChoiceRealParams)(object)LoadProc(libHandle, "props_ChoiceRealParams", typeof(d_props_ChoiceRealParams));
			props_ChoiceStringParams = (d_props_ChoiceStringParams)(object)LoadProc(libHandle, "props_ChoiceStringParams", typeof(d_props_ChoiceStringParams));
			props_ListCount = (d_props_ListCount)(object)LoadProc(libHandle, "props_ListCount", typeof(d_props_ListCount));
			props_ListParams = (d_props_ListParams)(object)LoadProc(libHandle, "props_ListParams", typeof(d_props_ListParams));
			props_ListSelect = (d_props_ListSelect)(object)LoadProc(libHandle, "props_ListSelect", typeof(d_props_ListSelect));
			props_GetValueInt = (d_props_GetValueInt)(object)LoadProc(libHandle, "props_GetValueInt", typeof(d_props_GetValueInt));
			props_SetValueInt = (d_props_SetValueInt)(object)LoadProc(libHandle, "props_SetValueInt", typeof(d_props_SetValueInt));
			props_GetValueReal = (d_props_GetValueReal)(object)LoadProc(libHandle, "props_GetValueReal", typeof(d_props_GetValueReal));
			props_SetValueReal = (d_props_SetValueReal)(object)LoadProc(libHandle, "props_SetValueReal", typeof(d_props_SetValueReal));
			props_GetValueVector4 = (d_props_GetValueVector4)(object)LoadProc(libHandle, "props_GetValueVector4", typeof(d_props_GetValueVector4));
			props_SetValueVector4 = (d_props_SetValueVector4)(object)LoadProc(libHandle, "props_SetValueVector4", typeof(d_props_SetValueVector4));
			props_GetValueBool = (d_props_GetValueBool)(object)LoadProc(libHandle, "props_GetValueBool", typeof(d_props_GetValueBool));
			props_SetValueBool = (d_props_SetValueBool)(object)LoadProc(libHandle, "props_SetValueBool", typeof(d_props_SetValueBool));
			props_GetValueString = (d_props_GetValueString)(object)LoadProc(libHandle, "props_GetValueString", typeof(d_props_GetValueString));
			props_SetValueString = (d_props_SetValueString)(object)LoadProc(libHandle, "props_SetValueString", typeof(d_props_SetValueString));
			props_GetController = (d_props_GetController)(object)LoadProc(libHandle, "props_GetController", typeof(d_props_GetController));
			props_SetController = (d_props_SetController)(object)LoadProc(libHandle, "props_SetController", typeof(d_props_SetController));
			props_NextController = (d_props_NextController)(object)LoadProc(libHandle, "props_NextController", typeof(d_props_NextController));
			props_EditController = (d_props_EditController)(object)LoadProc(libHandle, "props_EditController", typeof(d_props_EditController));
			props_EditableController = (d_props_EditableController)(object)LoadProc(libHandle, "props_EditableController", typeof(d_props_EditableController));
			props_GetImpParams = (d_props_GetImpParams)(object)LoadProc(libHandle, "props_GetImpParams", typeof(d_props_GetImpParams));
			props_GetExpParams = (d_props_GetExpParams)(object)LoadProc(libHandle, "props_GetExpParams", typeof(d_props_GetExpParams));
			props_SupportMultiselect = (d_props_SupportMultiselect)(object)LoadProc(libHandle, "props_SupportMultiselect", typeof(d_props_SupportMultiselect));
			subtypes_First = (d_subtypes_First)(object)LoadProc(libHandle, "subtypes_First", typeof(d_subtypes_First));
			subtypes_Next = (d_subtypes_Next)(object)LoadProc(libHandle, "subtypes_Next", typeof(d_subtypes_Next));
			subtypes_Info = (d_subtypes_Info)(object)LoadProc(libHandle, "subtypes_Info", typeof(d_subtypes_Info));
			subtypes_GetLevel = (d_subtypes_GetLevel)(object)LoadProc(libHandle, "subtypes_GetLevel", typeof(d_subtypes_GetLevel));
			subtypes_SetLevel = (d_subtypes_SetLevel)(object)LoadProc(libHandle, "subtypes_SetLevel", typeof(d_subtypes_SetLevel));
			project_ElementCount = (d_project_ElementCount)(object)LoadProc(libHandle, "project_ElementCount", typeof(d_project_ElementCount));
			project_ElementInfo = (d_project_ElementInfo)(object)LoadProc(libHandle, "project_ElementInfo", typeof(d_project_ElementInfo));
			project_ElementSelect = (d_project_ElementSelect)(object)LoadProc(libHandle, "project_ElementSelect", typeof(d_project_ElementSelect));
			project_ElementFreeze = (d_project_ElementFreeze)(object)LoadProc(libHandle, "project_ElementFreeze", typeof(d_project_ElementFreeze));
			project_ElementHide = (d_project_ElementHide)(object)LoadProc(libHandle, "project_ElementHide", typeof(d_project_ElementHide));
			project_ElementOpen = (d_project_ElementOpen)(object)LoadProc(libHandle, "project_ElementOpen", typeof(d_project_ElementOpen));
			project_ElementCurrent = (d_project_ElementCurrent)(object)LoadProc(libHandle, "project_ElementCurrent", typeof(d_project_ElementCurrent));
			project_GetString = (d_project_GetString)(object)LoadProc(libHandle, "project_GetString", typeof(d_project_GetString));
			project_GetValueInt = (d_project_GetValueInt)(object)LoadProc(libHandle, "project_GetValueInt", typeof(d_project_GetValueInt));
			project_GetValueReal = (d_project_GetValueReal)(object)LoadProc(libHandle, "project_GetValueReal", typeof(d_project_GetValueReal));
			project_SetValueReal = (d_project_SetValueReal)(object)LoadProc(libHandle, "project_SetValueReal", typeof(d_project_SetValueReal));
			project_Save = (d_project_Save )(object)LoadProc(libHandle, "project_Save", typeof(d_project_Save));
			project_Load = (d_project_Load )(object)LoadProc(libHandle, "project_Load", typeof(d_project_Load));
			tview_Resize = (d_tview_Resize)(object)LoadProc(libHandle, "tview_Resize", typeof(d_tview_Resize));
			tview_Paint = (d_tview_Paint)(object)LoadProc(libHandle, "tview_Paint", typeof(d_tview_Paint));
			tview_MouseDown = (d_tview_MouseDown)(object)LoadProc(libHandle, "tview_MouseDown", typeof(d_tview_MouseDown));
			tview_MouseUp = (d_tview_MouseUp)(object)LoadProc(libHandle, "tview_MouseUp", typeof(d_tview_MouseUp));
			tview_MouseMove = (d_tview_MouseMove)(object)LoadProc(libHandle, "tview_MouseMove", typeof(d_tview_MouseMove));
			tview_MouseWheel = (d_tview_MouseWheel)(object)LoadProc(libHandle, "tview_MouseWheel", typeof(d_tview_MouseWheel));
			tview_SetViewport = (d_tview_SetViewport)(object)LoadProc(libHandle, "tview_SetViewport", typeof(d_tview_SetViewport));
			tview_GetViewport = (d_tview_GetViewport)(object)LoadProc(libHandle, "tview_GetViewport", typeof(d_tview_GetViewport));
			tview_SetNullCtrl = (d_tview_SetNullCtrl)(object)LoadProc(libHandle, "tview_SetNullCtrl", typeof(d_tview_SetNullCtrl));
			tview_IsNullCtrl = (d_tview_IsNullCtrl)(object)LoadProc(libHandle, "tview_IsNullCtrl", typeof(d_tview_IsNullCtrl));
			tview_ElementCount = (d_tview_ElementCount)(object)LoadProc(libHandle, "tview_ElementCount", typeof(d_tview_ElementCount));
			tview_ElementInfo = (d_tview_ElementInfo)(object)LoadProc(libHandle, "tview_ElementInfo", typeof(d_tview_ElementInfo));
			tview_ElementDimInfo = (d_tview_ElementDimInfo)(object)LoadProc(libHandle, "tview_ElementDimInfo", typeof(d_tview_ElementDimInfo));
			tview_ElementColor = (d_tview_ElementColor)(object)LoadProc(libHandle, "tview_ElementColor", typeof(d_tview_ElementColor));
			tview_ElementSelect = (d_tview_ElementSelect)(object)LoadProc(libHandle, "tview_ElementSelect", typeof(d_tview_ElementSelect));
			tview_ElementShow = (d_tview_ElementShow)(object)LoadProc(libHandle, "tview_ElementShow", typeof(d_tview_ElementShow));
			tview_GetCtrlListMode = (d_tview_GetCtrlListMode)(object)LoadProc(libHandle, "tview_GetCtrlListMode", typeof(d_tview_GetCtrlListMode));
			tview_SetCtrlListMode = (d_tview_SetCtrlListMode)(object)LoadProc(libHandle, "tview_SetCtrlListMode", typeof(d_tview_SetCtrlListMode));
			tview_ValidateSelectedCtrl = (d_tview_ValidateSelectedCtrl)(object)LoadProc(libHandle, "tview_ValidateSelectedCtrl", typeof(d_tview_ValidateSelectedCtrl));
			tview_Print = (d_tview_Print)(object)LoadProc(libHandle, "tview_Print", typeof(d_tview_Print));
			// Restores the default DLL search order once all exports are bound.
			Win32.SetDllDirectory(null);
		}
	}

	/// <summary>
	/// Looks up procName with GetProcAddress and wraps the address in a delegate of the given type
	/// with Marshal.GetDelegateForFunctionPointer. A missing export throws an Exception that names
	/// the procedure. type must be a non-generic delegate type, and callers cast the returned
	/// Delegate to it through object.
	/// </summary>
	public static Delegate LoadProc(IntPtr hlib, string procName, Type type)
	{
		IntPtr procHandle = Win32.GetProcAddress(hlib, procName);
		if (procHandle != System.IntPtr.Zero)
			return Marshal.GetDelegateForFunctionPointer(procHandle, type);
		throw new System.Exception("LoadProc::" + procName + " failed");
	}

	/// <summary>
	/// Draws a 32-bit ARGB bitmap onto a layered window at the control's location, scaled overall
	/// by alpha. Any other pixel format returns silently, and UpdateLayeredWindow only works on a
	/// window with the layered extended style; its bool result is not checked.
	/// </summary>
	public static void SetBackground(Control control, Bitmap bitmap, byte alpha)
	{
		if (bitmap.PixelFormat != PixelFormat.Format32bppArgb)
			return;
		IntPtr hBitmap = IntPtr.Zero;
		IntPtr oldBitmap = IntPtr.Zero;
		// GetDC with a zero handle returns the screen DC, and the memory DC created to match it
		// holds the source bitmap.
		IntPtr hDC = Win32.GetDC(IntPtr.Zero);
		IntPtr memDC = Win32.CreateCompatibleDC(hDC);
		try
		{
			// GetHbitmap creates a separate GDI bitmap, using transparent black as the background,
			// and that bitmap must be freed with DeleteObject, which the finally block does.
			hBitmap = bitmap.GetHbitmap(Color.FromArgb(0));
			oldBitmap = Win32.SelectObject(memDC, hBitmap);
			Size size = bitmap.Size;
			Point pointSource = new Point(0, 0);
			// Location is the destination position, which is in screen coordinates for a top-level
			// form.
			Point topPos = control.Location;
			Win32.BLENDFUNCTION blend = new Win32.BLENDFUNCTION();
			blend.BlendOp = Win32.AC_SRC_OVER;
			blend.BlendFlags = 0;
			// SourceConstantAlpha multiplies the per-pixel alpha: 255 keeps the bitmap as it is,
			// and 128 makes it roughly half as opaque.
			blend.SourceConstantAlpha = alpha;
			blend.AlphaFormat = Win32.AC_SRC_ALPHA;
			Win32.UpdateLayeredWindow(control.Handle, hDC, ref topPos, ref size, memDC, ref pointSource, 0, ref blend, Win32.ULW_ALPHA);
		}
		catch (System.Exception ex)
		{
			Console.Error.WriteLine(ex);
		}
		finally
		{
			// Cleanup runs even after an exception. The screen DC is released, the old bitmap is
			// selected back before hBitmap is deleted because a GDI object selected into a DC
			// should not be deleted, and the memory DC is deleted last.
			Win32.ReleaseDC(IntPtr.Zero, hDC);
			if (hBitmap != IntPtr.Zero)
			{
				Win32.SelectObject(memDC, oldBitmap);
				Win32.DeleteObject(hBitmap);
			}
			Win32.DeleteDC(memDC);
		}
	}

	// Quick menu
	public static VContextMenuStrip quickMenu
	{
		// Assigning a different menu closes and disposes the previous one, but only if its window
		// handle exists; a menu without a handle is simply replaced. Any exception while closing
		// is logged, and the new value is stored either way.
		set
		{
			if (m_quickMenu == value)
				return;
			try
			{
				if (m_quickMenu != null && m_quickMenu.IsHandleCreated)
				{
					m_quickMenu.Close();
					m_quickMenu.Dispose();
					m_quickMenu = null;
					// Forces a full collection and blocks until finalizers finish, so assigning a
					// new menu can pause the calling thread.
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			m_quickMenu = value;
		}

		get
		{
			return m_quickMenu;
		}
	}

	// Diagram
	public static DiagramForm diagramForm
	{
		// Closes the previous form when its handle exists and then stores the new one. Close on a
		// modeless form also disposes it.
		set
		{
			if (m_diagramForm == value)
				return;
			try
			{
				if (m_diagramForm != null && m_diagramForm.IsHandleCreated)
					m_diagramForm.Close();
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			m_diagramForm = value;
		}

		// Returns null unless the form's handle is currently created. After the form is closed the
		// getter yields null even though the field may still reference it.
		get
		{
			try
			{
				if (m_diagramForm != null && m_diagramForm.IsHandleCreated)
					return m_diagramForm;
			}
			catch (System.Exception ex)
			{
				Console.Error.WriteLine(ex);
			}
			return null;
		}
	}

	public static string statusBarText
	{
		// Writes only when the label exists and the text actually changes. Update repaints the
		// label at once, so the text shows even while the UI thread is busy. Exceptions are
		// swallowed without logging.
		set
		{
			try
			{
				if (statusBar != null && statusBar.Text != value)
				{
					statusBar.Text = value;
					statusBar.Update();
				}
			}
			catch (System.Exception) 
			{
			}
		}
		// Returns string.Empty when no label is assigned or reading it throws, never null.
		get
		{
			try 
			{ 
				if (statusBar != null) 
					return statusBar.Text;
			}
			catch (System.Exception) 
			{
			} 
			return string.Empty;
		}
	}

	/// <summary>
	/// Expands text of the form key::defaultFormat::p1::p2 and so on. The key and default format
	/// are looked up through languageGlobal.GetFormat, and parameters from index 2 on fill {0}, {1}
	/// and so on. Null text, text without "::", or any failure returns string.Empty.
	/// </summary>
	static public string EvalParamsString(string text)
	{
		try
		{
			if (text != null)
			{
				string[] symbols = { "::" };
				// Splitting on "::" gives a text with one separator two parts, the key and the
				// default format, with no parameters.
				string[] parts = text.Split(symbols, StringSplitOptions.None);
				if (parts.Length > 1)
				{
					System.Collections.ArrayList lparams = new ArrayList();
					// Parameters start at index 2, after the key and the format.
					for (int i = 2; i < parts.Length; ++i)
					{
						try
						{
							// A parameter written as dimension:value, for example "angle:1.5",
							// splits into two subparts. A parameter with no colon gives one
							// subpart and is inserted as written. Only the first two subparts are
							// used.
							string[] subparts = parts[i].Split(new Char[] { ':' });
							if (subparts.Length > 1)
							{
								// Enum.Parse matches member names case-sensitively and also
								// accepts numeric text such as "2". An unknown name or a bad
								// number throws and is caught below.
								int itype = (int)Enum.Parse(typeof(VCoreAPI.DimensionType), subparts[0]);
								// dim_Convert's result is formatted with three decimals in the
								// current culture and followed by the native unit name. For
								// example, a converted value of 1.5 gives "1.500" plus the unit
								// text.
								lparams.Add(dim_Convert(itype, double.Parse(subparts[1])).ToString("f3") + Marshal.PtrToStringAuto(dim_Name(itype)));
							}
							else
							if (subparts.Length > 0)
								lparams.Add(subparts[0]);
							else
								lparams.Add(String.Empty);
						}
						catch (System.Exception)
						{
							// A parameter that fails to parse or convert still adds an empty
							// entry, so later parameters keep their {n} positions.
							lparams.Add(String.Empty);
						}
					}
					// With no parameters, the format is returned without String.Format, so literal
					// braces in it stay as they are. If the format refers to an index beyond the
					// parameters supplied, String.Format throws and the outer catch returns
					// string.Empty.
					return lparams.Count > 0 ? String.Format(V.Forms.Language.languageGlobal.GetFormat(parts[0], parts[1]), lparams.ToArray()) :
												V.Forms.Language.languageGlobal.GetFormat(parts[0], parts[1]);
				}
			}
		}
		catch (System.Exception ex)
		{
			Console.Error.WriteLine(ex);
		}
		return string.Empty;
	}

	/// <summary>
	/// Shows text as a warning-style balloon near the cursor over ctrl, or hides the tip when text
	/// is null or empty or the control is not visible. Nothing happens if the tooltip or control is
	/// missing or the control has no handle yet.
	/// </summary>
	public static void SetToolTipText(Control ctrl, string text)
	{
		try
		{
			if (toolTip != null && ctrl != null && ctrl.IsHandleCreated)
			{
				if (ctrl.Visible)
				{
					// Show takes coordinates relative to the control, so the cursor's screen
					// position is converted first. The tip then appears 50 pixels to the right of
					// the cursor for 2000 ms.
					Point pt = ctrl.PointToClient(System.Windows.Forms.Cursor.Position);
					toolTip.ToolTipTitle = Application.ProductName;
					toolTip.ToolTipIcon = ToolTipIcon.Warning;
					toolTip.ShowAlways = true;
					// Colours are read from the renderer on every call, so a theme change takes
					// effect at the next tooltip.
					toolTip.BackColor = VToolStripRenderer.toolStripRenderer.infoBackColor;
					toolTip.ForeColor = VToolStripRenderer.toolStripRenderer.infoForeColor;
					if (text != null && text.Length > 0)
					{
						// Calling Show again is skipped while the tooltip is active and already
						// holds the same text, which avoids restarting the balloon on every call.
						if (!toolTip.Active || toolTip.GetToolTip(ctrl) != text)
							toolTip.Show(text, ctrl, pt.X + 50, pt.Y, 2000);
						return;
					}
				}
				if (toolTip.Active)
					toolTip.Hide(ctrl);
			}
		}
		catch (System.Exception ex)
		{
			Console.Error.WriteLine(ex);
		}
	}

	/// <summary>
	/// Returns true when the caller may go on, meaning nothing is unsaved, the user answered No, a
	/// save succeeded, or an exception occurred. It returns false on Cancel or when the user
	/// dismisses the save dialog. When teacherGlobal.active is set it skips the prompt and returns
	/// true.
	/// </summary>
	public static bool CheckForSave()
	{
		try
		{
			// The project counts as modified only when string index 1 equals "*" exactly. Index 0
			// gives the path shown in the prompt, and "untitled" is used when the path is empty.
			if (!teacherGlobal.active && Marshal.PtrToStringAuto(project_GetString(1)) == "*")
			{
				string path = Marshal.PtrToStringAuto(project_GetString(0));
				DialogResult dialogResult = MessageBox.Show(
					String.Format(languageGlobal.GetFormat("savechanges", "Save changes to [{0}]?"), path != null && path.Length > 0 ? path : "untitled"), Application.ProductName, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
				if (dialogResult == DialogResult.Cancel)
					return false;
				if (dialogResult == DialogResult.Yes)
				{
					// An existing file is saved in place first. If that save fails, an error is
					// shown and the Save As dialog follows. A path that does not exist goes
					// straight to the dialog.
					if (path != null && System.IO.File.Exists(path))
					{
						// A nonzero result from project_Save counts as success.
						if (project_Save(path) != 0)
							return true;
						MessageBox.Show(languageGlobal.GetExpresion("error_save", "An error occured during save!"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					SaveFileDialog sfd = new SaveFileDialog();
					sfd.Title = languageGlobal.GetExpresion("dlg_save", "Save...");
					sfd.Filter = "vc4 files (*.vc4)|*.vc4";
					if (sfd.ShowDialog() == DialogResult.OK)
					{
						if (project_Save(sfd.FileName) != 0)
							return true;
						MessageBox.Show(languageGlobal.GetExpresion("error_save", "An error occured during save!"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					// Reached when the dialog is cancelled or the Save As attempt fails, so the
					// caller's pending action is stopped.
					return false;
				}
			}
		}
		catch (System.Exception ex)
		{
			Console.Error.WriteLine(ex);
		}
		// Also reached after a caught exception, so a failure while checking lets the caller's
		// action go ahead.
		return true;
	}

	/// <summary>
	/// Tries three places in order: the path as given, resolved against the current directory; the
	/// path under the executable's folder; and only the file name inside teacherGlobal.sampleDir.
	/// If none exists it returns the original path, and null gives string.Empty. For example,
	/// "scenes\a.vc4" found only in the samples folder resolves to sampleDir\a.vc4.
	/// </summary>
	public static string CheckPath(string path)
	{
		string fpath;
		if (path != null)
		{
			fpath = path;
			if (File.Exists(fpath))
				return fpath;
			// If path is absolute, Path.Combine returns it unchanged, so this repeats the first
			// check.
			fpath = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), path);
			if (File.Exists(fpath))
				return fpath;
			fpath = Path.Combine(teacherGlobal.sampleDir, Path.GetFileName(path));
			if (File.Exists(fpath))
				return fpath;
			return path;
		}
		return string.Empty;
	}

}
