/*
 * Wraps the native VCoreAPI property calls for one property mode: each method passes the stored
 * mode, a control id (cid) and a property id to the matching props_ function. A nonzero native int
 * counts as success and becomes a bool. String results arrive as native pointers and are read with
 * Marshal.PtrToStringAuto only after success, so failed calls leave the preset defaults in every
 * out string. ChoiceCount and ListCount give item counts next to the per-item Choice*Params and
 * ListParams queries. SetValueBool is the one setter here that raises ChangeValueBool, and only
 * after the native set succeeds.
 */
using System;
using System.Runtime.InteropServices;

namespace V.Forms
{
	public class StandardPropWraper : VIPropertyWraper
	{
		/// <summary>
		/// The first argument to every native call; it is set once in the constructor and the mode
		/// property only reads it.
		/// </summary>
		protected int m_mode;

		public event ChangeValueBoolEventHandler ChangeValueBool;

		/// <summary>
		/// The sender is this wrapper, cid and id name the property that changed, and value is the
		/// bool that was just written.
		/// </summary>
		public delegate void ChangeValueBoolEventHandler(object sender, ulong cid, int id, bool value);

		/// <summary>
		/// The null check means raising the event with no subscribers does nothing instead of
		/// throwing; being public, callers can also raise it without a native set.
		/// </summary>
		public void OnChangeValueBool(ulong cid, int id, bool value)
		{
			if (ChangeValueBool != null)
			{
				this.ChangeValueBool(this, cid, id, value);
			}
		}

		/// <summary>
		/// The enum is stored as an int because every props_ call takes the mode as int.
		/// </summary>
		public StandardPropWraper(VCoreAPI.PropsMode mode)
		{
			this.m_mode = (int)mode;
		}

		public int mode
		{
			get
			{
				return this.m_mode;
			}
		}

		public int CtrlUpdate(ulong cid, int id)
		{
			return VCoreAPI.props_CtrlUpdate(this.m_mode, cid, id);
		}

		/// <summary>
		/// On failure types stays empty and the pointer is never read; on success the native string
		/// is copied into a managed string, and the pointer is not released here.
		/// </summary>
		public bool FileTypes(ulong cid, int id, out string types)
		{
			types = string.Empty;
			IntPtr typesPtr = IntPtr.Zero;
			if (VCoreAPI.props_FileTypes(this.m_mode, cid, id, out typesPtr) != 0)
			{
				types = Marshal.PtrToStringAuto(typesPtr);
				return true;
			}
			return false;
		}

		/// <summary>
		/// min, max and step come straight from the native call and are meaningful only when the
		/// result is true.
		/// </summary>
		public bool SliderRealParams(ulong cid, int id, out double min, out double max, out double step)
		{
			return 0 != VCoreAPI.props_SliderRealParams(this.m_mode, cid, id, out min, out max, out step);
		}

		public bool SliderIntParams(ulong cid, int id, out int min, out int max, out int step)
		{
			return 0 != VCoreAPI.props_SliderIntParams(this.m_mode, cid, id, out min, out max, out step);
		}

		public int ChoiceCount(ulong cid, int id)
		{
			return VCoreAPI.props_ChoiceCount(this.m_mode, cid, id);
		}

		/// <summary>
		/// The outputs are preset to empty strings and 0 so callers see defined values on failure;
		/// the four strings are converted from native pointers only when the call returns nonzero.
		/// </summary>
		public bool ChoiceIntParams(ulong cid, int id, int i, out string icon, out string name, out string langID, out string addInfo, out int v)
		{
			icon = (name = (langID = (addInfo = string.Empty)));
			v = 0;
			IntPtr iconPtr = IntPtr.Zero;
			IntPtr namePtr = IntPtr.Zero;
			IntPtr langPtr = IntPtr.Zero;
			IntPtr infoPtr = IntPtr.Zero;
			if (VCoreAPI.props_ChoiceIntParams(this.m_mode, cid, id, i, out iconPtr, out namePtr, out langPtr, out infoPtr, out v) != 0)
			{
				icon = Marshal.PtrToStringAuto(iconPtr);
				name = Marshal.PtrToStringAuto(namePtr);
				langID = Marshal.PtrToStringAuto(langPtr);
				addInfo = Marshal.PtrToStringAuto(infoPtr);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Same shape as ChoiceIntParams, but the entry's value is a double.
		/// </summary>
		public bool ChoiceRealParams(ulong cid, int id, int i, out string icon, out string name, out string langID, out string addInfo, out double v)
		{
			icon = (name = (langID = (addInfo = string.Empty)));
			v = 0.0;
			IntPtr iconPtr = IntPtr.Zero;
			IntPtr namePtr = IntPtr.Zero;
			IntPtr langPtr = IntPtr.Zero;
			IntPtr infoPtr = IntPtr.Zero;
			if (VCoreAPI.props_ChoiceRealParams(this.m_mode, cid, id, i, out iconPtr, out namePtr, out langPtr, out infoPtr, out v) != 0)
			{
				icon = Marshal.PtrToStringAuto(iconPtr);
				name = Marshal.PtrToStringAuto(namePtr);
				langID = Marshal.PtrToStringAuto(langPtr);
				addInfo = Marshal.PtrToStringAuto(infoPtr);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Here the entry's value is itself a native string, so v is converted from its own pointer
		/// like the four text fields.
		/// </summary>
		public bool ChoiceStringParams(ulong cid, int id, int i, out string icon, out string name, out string langID, out string addInfo, out string v)
		{
			icon = (name = (langID = (addInfo = (v = string.Empty))));
			IntPtr iconPtr = IntPtr.Zero;
			IntPtr namePtr = IntPtr.Zero;
			IntPtr langPtr = IntPtr.Zero;
			IntPtr infoPtr = IntPtr.Zero;
			IntPtr valuePtr = IntPtr.Zero;
			if (VCoreAPI.props_ChoiceStringParams(this.m_mode, cid, id, i, out iconPtr, out namePtr, out langPtr, out infoPtr, out valuePtr) != 0)
			{
				icon = Marshal.PtrToStringAuto(iconPtr);
				name = Marshal.PtrToStringAuto(namePtr);
				langID = Marshal.PtrToStringAuto(langPtr);
				addInfo = Marshal.PtrToStringAuto(infoPtr);
				v = Marshal.PtrToStringAuto(valuePtr);
				return true;
			}
			return false;
		}

		public int ListCount(ulong cid, int id)
		{
			return VCoreAPI.props_ListCount(this.m_mode, cid, id);
		}

		/// <summary>
		/// On failure postID stays -1 and selected stays false; on success any nonzero native flag
		/// counts as selected, e.g. 2 gives true.
		/// </summary>
		public bool ListParams(ulong cid, int id, int i, out string icon, out string name, out string langID, out int postID, out bool selected)
		{
			icon = (name = (langID = string.Empty));
			postID = -1;
			selected = false;
			IntPtr iconPtr = IntPtr.Zero;
			IntPtr namePtr = IntPtr.Zero;
			IntPtr langPtr = IntPtr.Zero;
			int selectedInt = 0;
			if (VCoreAPI.props_ListParams(this.m_mode, cid, id, i, out iconPtr, out namePtr, out langPtr, out postID, out selectedInt) != 0)
			{
				icon = Marshal.PtrToStringAuto(iconPtr);
				name = Marshal.PtrToStringAuto(namePtr);
				langID = Marshal.PtrToStringAuto(langPtr);
				selected = (selectedInt != 0);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The bool is sent as 1 or 0, and the native result is discarded.
		/// </summary>
		public void ListSelect(ulong cid, int id, int i, bool selected)
		{
			VCoreAPI.props_ListSelect(this.m_mode, cid, id, i, selected ? 1 : 0);
		}

		public bool GetValueInt(ulong cid, int id, out int value)
		{
			return 0 != VCoreAPI.props_GetValueInt(this.m_mode, cid, id, out value);
		}

		public bool SetValueInt(ulong cid, int id, int value)
		{
			return 0 != VCoreAPI.props_SetValueInt(this.m_mode, cid, id, value);
		}

		public bool GetValueReal(ulong cid, int id, out double value)
		{
			return 0 != VCoreAPI.props_GetValueReal(this.m_mode, cid, id, out value);
		}

		public bool SetValueReal(ulong cid, int id, double value)
		{
			return 0 != VCoreAPI.props_SetValueReal(this.m_mode, cid, id, value);
		}

		public bool GetValueVector4(ulong cid, int id, out double x, out double y, out double z, out double w)
		{
			return 0 != VCoreAPI.props_GetValueVector4(this.m_mode, cid, id, out x, out y, out z, out w);
		}

		public bool SetValueVector4(ulong cid, int id, double x, double y, double z, double w)
		{
			return 0 != VCoreAPI.props_SetValueVector4(this.m_mode, cid, id, x, y, z, w);
		}

		/// <summary>
		/// The native side reports the flag as an int, so, for example, 5 reads as true and 0 as
		/// false.
		/// </summary>
		public bool GetValueBool(ulong cid, int id, out bool value)
		{
			value = false;
			int intValue = 0;
			if (VCoreAPI.props_GetValueBool(this.m_mode, cid, id, out intValue) != 0)
			{
				value = (intValue != 0);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The event fires only after the native set reports success. Handler exceptions are
		/// written to stderr and do not change the true result, so a failing subscriber cannot make
		/// the caller think the set failed.
		/// </summary>
		public bool SetValueBool(ulong cid, int id, bool value)
		{
			if (VCoreAPI.props_SetValueBool(this.m_mode, cid, id, value ? 1 : 0) != 0)
			{
				try
				{
					this.OnChangeValueBool(cid, id, value);
				}
				catch (Exception ex)
				{
					Console.Error.WriteLine(ex);
				}
				return true;
			}
			return false;
		}

		public bool GetValueString(ulong cid, int id, out string value)
		{
			value = string.Empty;
			IntPtr valuePtr = IntPtr.Zero;
			if (VCoreAPI.props_GetValueString(this.m_mode, cid, id, out valuePtr) != 0)
			{
				value = Marshal.PtrToStringAuto(valuePtr);
				return true;
			}
			return false;
		}

		/// <summary>
		/// The managed string is passed as is; how it is marshaled depends on the
		/// props_SetValueString declaration.
		/// </summary>
		public bool SetValueString(ulong cid, int id, string value)
		{
			return 0 != VCoreAPI.props_SetValueString(this.m_mode, cid, id, value);
		}

		public ulong GetController(ulong cid, int id)
		{
			return VCoreAPI.props_GetController(this.m_mode, cid, id);
		}

		public bool SetController(ulong cid, int id, ulong cidCtrl)
		{
			return 0 != VCoreAPI.props_SetController(this.m_mode, cid, id, cidCtrl);
		}

		/// <summary>
		/// Takes the previous controller id and returns the native result unchanged; what the
		/// returned ulong means, including any end value, is up to props_NextController.
		/// </summary>
		public ulong NextController(ulong cid, int id, ulong cidPrevCtrl)
		{
			return VCoreAPI.props_NextController(this.m_mode, cid, id, cidPrevCtrl);
		}

		public bool EditController(ulong cid, int id)
		{
			return 0 != VCoreAPI.props_EditController(this.m_mode, cid, id);
		}

		public bool EditableController(ulong cid, int id)
		{
			return 0 != VCoreAPI.props_EditableController(this.m_mode, cid, id);
		}
	}
}
