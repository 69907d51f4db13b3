/*
 * Hosts a native view inside a WinForms control. The constructor registers the window handle with
 * VCoreAPI, and each mouse, resize, key and drag-drop event is first reported to
 * Teacher.teacherGlobal and then forwarded to VCoreAPI. While teacherGlobal.playerActive is set,
 * live mouse and key input is dropped and only Teacher event args get through. Perform feeds those
 * back through the same handlers, so recorded and replayed input take one path. Drop choices
 * travel as a ';'-joined parameter string, and _updateUI, subscribed to
 * VToolStripRenderer.UpdateUI, reads core flags to decide how much of the native view to
 * invalidate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Runtime.InteropServices;

namespace V.Forms
{
    public class VCoreWnd : Control, Teacher.VIPerformAction
    {
        /// <summary>
        /// Shared by every instance and loaded once by the static constructor; either stays null if
        /// its file could not be loaded.
        /// </summary>
        public static Cursor cursorDragCopy = null,
            cursorPan = null;

        static VCoreWnd()
        {
            try
            {
                // Paths are resolved against the executable's directory, not the working
                // directory, so launching from elsewhere still finds the ui\cursors files.
                cursorDragCopy = new Cursor(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ui\\cursors\\dragcopy.cur"));
                cursorPan = new Cursor(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "ui\\cursors\\pan.cur"));
            } catch (Exception exc)
            {
                // A missing or bad cursor file is only logged, so type initialization never fails
                // because of it.
                Console.Error.WriteLine(exc);
            }
        }

		public VCoreWnd()
		{
            try
            {
                // The subscription is to a static event, which keeps this control reachable until
                // Dispose removes the handler.
                VToolStripRenderer.UpdateUI += _updateUI;
                // Reading Handle forces the native window to be created here, so VCoreAPI receives
                // a valid handle before any event can arrive.
                VCoreAPI.wnd_Create.Invoke(Handle);
                AllowDrop = true;
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
		}

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // The native side is told the handle is going away before the handler is
                    // removed and before base.Dispose destroys the window.
                    VCoreAPI.wnd_Destroy.Invoke(Handle);
                    VToolStripRenderer.UpdateUI -= _updateUI;
                }
                catch (Exception exc)
                {
                    Console.Error.WriteLine(exc);
                }
            }

            base.Dispose(disposing);
        }

		protected override void WndProc(ref Message m)
		{
            try
            {
                switch (m.Msg)
                {
                    // A device arrival or removal only triggers a UI refresh; the message itself
                    // still reaches base.WndProc below.
                    case 0x0219:	// WM_DEVICECHANGE
                        VToolStripRenderer.OnUpdateUI();
                        break;
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
			base.WndProc (ref m);
		}

		protected override void OnResize(EventArgs e)
		{
			// The base call runs first so Width and Height already hold the new size when they are
			// passed on below.
			base.OnResize(e);
            try
            {
                VCoreAPI.wnd_Resize(Handle);
                VToolStripRenderer.OnUpdateUI();
                // Reports the whole client area with origin 0,0; during replay Perform hands the
                // recorded values to wnd_ResizeRef instead.
                Teacher.teacherGlobal.OnFormSize(this, 0, 0, Width, Height);
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
		}

        /// <summary>
        /// Builds the modifier bits for the native mouse calls. Teacher args carry their recorded
        /// modifier state; otherwise GetAsyncKeyState is polled and its high bit 0x8000 means the
        /// key is down. Example: Ctrl and Shift held gives 0x08 | 0x10 = 0x18.
        /// </summary>
        protected VCoreAPI.MouseFlag MouseKeyState(MouseEventArgs e)
        {
            bool
                ctrl = (e is Teacher.MouseEventArgs ? (e as Teacher.MouseEventArgs).ctrl : (VCoreAPI.Win32.GetAsyncKeyState(17/*VK_CONTROL*/) & (0x8000/*KEY_PRESNING*/)) != 0),
                alt = (e is Teacher.MouseEventArgs ? (e as Teacher.MouseEventArgs).alt : (VCoreAPI.Win32.GetAsyncKeyState(18/*VK_MENU(ALT)*/) & (0x8000/*KEY_PRESNING*/)) != 0),
                shift = (e is Teacher.MouseEventArgs ? (e as Teacher.MouseEventArgs).shift : (VCoreAPI.Win32.GetAsyncKeyState(16/*VK_SHIFT*/) & (0x8000/*KEY_PRESNING*/)) != 0);

            return (VCoreAPI.MouseFlag)(
                (ctrl ? 0x08/*MK_CONTROL*/ : 0) |
                (alt ? 0x20/*MK_ALT*/ : 0) |
                (shift ? 0x10/*MK_SHIFT*/ : 0));
        }

	    protected override void OnMouseDown(MouseEventArgs e)
	    {
            // While a recording is being played, real mouse input is ignored so it cannot
            // interfere with the replayed Teacher events.
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
                return;
            Teacher.teacherGlobal.OnMouseDown(this, e);
            try
			{
                // The control takes focus on click so the key handlers below receive keyboard
                // input.
                if (!this.Focused)
                    this.Focus();

                // Button bits are OR-ed with the modifier bits. Example: left button with Ctrl
                // gives 0x001 | 0x08 = 0x09.
                VCoreAPI.wnd_MouseDown(e.X, e.Y, e.Delta,
                    ((e.Button & MouseButtons.Left) != 0 ? 0x001/*MK_LBUTTON*/ : 0) |
                    ((e.Button & MouseButtons.Middle) != 0 ? 0x004/*MK_MBUTTON*/ : 0) |
                    ((e.Button & MouseButtons.Right) != 0 ? 0x002/*MK_RBUTTON*/ : 0) |
                    (int)MouseKeyState(e));
                VToolStripRenderer.OnUpdateUI();
			}
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
	    }

		protected override void OnMouseUp(MouseEventArgs e)
		{
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
                return;
            Teacher.teacherGlobal.OnMouseUp(this, e);
			try
			{
                VCoreAPI.wnd_MouseUp(e.X, e.Y, e.Delta,
                    ((e.Button & MouseButtons.Left) != 0 ? 0x001/*MK_LBUTTON*/ : 0) |
                    ((e.Button & MouseButtons.Middle) != 0 ? 0x004/*MK_MBUTTON*/ : 0) |
                    ((e.Button & MouseButtons.Right) != 0 ? 0x002/*MK_RBUTTON*/ : 0) |
                    (int)MouseKeyState(e));
                VToolStripRenderer.OnUpdateUI();
			}
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
                return;
            Teacher.teacherGlobal.OnMouseMove(this, e);
			try
			{
                VCoreAPI.wnd_MouseMove(e.X, e.Y, e.Delta,
                    ((e.Button & MouseButtons.Left) != 0 ? 0x001/*MK_LBUTTON*/ : 0) |
                    ((e.Button & MouseButtons.Middle) != 0 ? 0x004/*MK_MBUTTON*/ : 0) |
                    ((e.Button & MouseButtons.Right) != 0 ? 0x002/*MK_RBUTTON*/ : 0) |
                    (int)MouseKeyState(e));
                VToolStripRenderer.OnUpdateUI();
			}
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
		}

        /// <summary>
        /// Forwards a cursor position without button or modifier data. It has no playerActive guard
        /// because it is reached only through code paths such as Perform.
        /// </summary>
        internal void OnMouseMoveNA(Point pt)
        {
            Teacher.teacherGlobal.OnMouseMoveNA(this, pt);
            try
            {
                VCoreAPI.wnd_MouseMoveNA(pt.X, pt.Y);
                VToolStripRenderer.OnUpdateUI();
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
        }

		protected override void OnMouseWheel(MouseEventArgs e)
		{
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
                return;
            Teacher.teacherGlobal.OnMouseWheel(this, e);
			try
			{
                // The wheel delta is sent with its sign inverted, so one notch up (+120) reaches
                // the core as -120; zero stays zero.
                VCoreAPI.wnd_MouseWheel(e.X, e.Y, e.Delta != 0 ? -e.Delta : e.Delta,
                    ((e.Button & MouseButtons.Left) != 0 ? 0x001/*MK_LBUTTON*/ : 0) |
                    ((e.Button & MouseButtons.Middle) != 0 ? 0x004/*MK_MBUTTON*/ : 0) |
                    ((e.Button & MouseButtons.Right) != 0 ? 0x002/*MK_RBUTTON*/ : 0) |
                    (int)MouseKeyState(e));
                VToolStripRenderer.OnUpdateUI();
			}
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
		}

		protected override void OnDragOver(DragEventArgs e)
		{
			try
			{
				// Drag coordinates arrive in screen space, so a client-space copy of the args is
				// what gets recorded.
				Point pt = PointToClient(new Point(e.X, e.Y));
                Teacher.teacherGlobal.OnDragOver(this, new DragEventArgs(e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect));
			}
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
			base.OnDragOver(e);
		}

		protected override void OnDragEnter(DragEventArgs e)
		{
			try
			{
				// Only file lists and text are accepted; any other payload shows the no-drop
				// cursor.
				e.Effect = (e.Data.GetDataPresent(DataFormats.FileDrop) || e.Data.GetDataPresent(DataFormats.Text))
					? DragDropEffects.Copy : DragDropEffects.None;
			}
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
			base.OnDragEnter(e);
		}

		protected override void OnDragDrop(DragEventArgs e)
		{
			try
			{
				// A drop carrying both files and text is handled by both branches below, one after
				// the other.
				if (e.Data.GetDataPresent(DataFormats.FileDrop))
				{
					VCoreAPI.d_wnd_QueryDragDrop f_wnd_QueryDragDrop = VCoreAPI.wnd_QueryDragDrop;
					string[] arrStr = e.Data.GetData(DataFormats.FileDrop) as string[];

                    // Check multi-select.
                    try
                    {
                        // With several files, names are grouped by extension. Example: a.x, b.x
                        // and c.y, where the core supports multi-select for .x, become "a.x;b.x"
                        // and "c.y". Without that support each file stays a separate entry.
                        if (arrStr.Length > 1)
                        {
                            Dictionary<string, List<string>> map =
                                new Dictionary<string, List<string>>();
                            foreach (string strSel in arrStr)
                            {
                                string ext = Path.GetExtension(strSel);
                                if (null == ext)
                                    continue;
                                if (!map.ContainsKey(ext))
                                    map[ext] = new List<string>();
                                map[ext].Add(strSel);
                            }
                            List<string> lSel = new List<string>();
                            foreach (string ext in map.Keys)
                            {
                                // The first file of each group stands in for the whole group when
                                // multi-select support is checked.
                                if (VCoreAPI.props_SupportMultiselect(map[ext][0]) != 0)
                                    lSel.Add(string.Join(";", map[ext].ToArray()));
                                else
                                    lSel.AddRange(map[ext]);
                            }

                            arrStr = lSel.ToArray();
                        }
                    }
                    catch (Exception xc)
                    {
                        Console.Error.WriteLine(xc);
                    }

					if (null != arrStr)
					{
						Point pt = new Point(e.X, e.Y);
						// Replayed drops already carry client coordinates, so only live drops are
						// converted.
						if (!(e is Teacher.DragEventArgs))
							pt = PointToClient(pt);
                        string strParams = e is Teacher.DragEventArgs ? (e as Teacher.DragEventArgs).param : string.Empty;
                        // Index into the recorded parameter list. The file at position i consumes
                        // the i-th ';'-separated value.
                        int iParam = 0;
                        foreach (string strSel in arrStr)
						{
							IntPtr ptrPrompt = IntPtr.Zero,
								ptrTitle = IntPtr.Zero;
							int iValue = 0;
                            // During replay each file's answer comes from the recording instead of
                            // a prompt. A missing, short or non-numeric parameter list stops the
                            // loop, and no further files are dropped.
                            if (e is Teacher.DragEventArgs)
                            {
                                if (null == strParams)
                                    break;
                                string[] a = strParams.Split(new char[] { ';' });
                                if (a.Length <= iParam)
                                    break;
                                try
                                {
                                    iValue = int.Parse(a[iParam++]);
                                }
                                catch (Exception)
                                {
                                    break;
                                }
                            }
                            else
                            {
                                // A nonzero result together with a prompt means the core wants
                                // confirmation. Cancel stops the loop without recording this file,
                                // and any answer other than Yes sends 0.
                                if ((iValue = f_wnd_QueryDragDrop(pt.X, pt.Y, strSel, out ptrPrompt, out ptrTitle)) != 0 && ptrPrompt != IntPtr.Zero)
							    {
								    DialogResult ret = MessageBox.Show(Language.languageGlobal.GetExpresion(Marshal.PtrToStringAuto(ptrTitle), Marshal.PtrToStringAuto(ptrPrompt)), Application.ProductName,
									    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                                    if (ret == DialogResult.Cancel)
									    break;
								    if (ret != DialogResult.Yes)
									    iValue = 0;
							    }
                                // Records the answer actually used. Example: Yes on the first file
                                // and No on the second build "v;0", where v is the value the core
                                // returned for the first file.
                                strParams = strParams + (strParams.Length > 0 ? ";" : string.Empty) + iValue.ToString();
                            }
                            // Short-circuit order matters: the import dialog appears only when the
                            // file has import parameters and no Teacher session is active, and the
                            // file is dropped only if that dialog returns OK.
                            if (VCoreAPI.props_GetImpParams.Invoke(strSel, 1) == 0 || Teacher.teacherGlobal.active ||
                                new ImpExpForm(true, strSel).ShowDialog() == DialogResult.OK)
                                VCoreAPI.wnd_DragDrop.Invoke(pt.X, pt.Y, strSel, iValue);
                            VToolStripRenderer.OnUpdateUI();
                        }
                        // Sent once after the loop, with the combined parameter string so a replay
                        // can reproduce the same answers.
                        Teacher.teacherGlobal.OnDragDrop(this, new DragEventArgs(e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect), strParams);
                    }
                }
                if (e.Data.GetDataPresent(DataFormats.Text))
                {
                    VCoreAPI.d_wnd_QueryDragDrop f_wnd_QueryDragDrop = VCoreAPI.wnd_QueryDragDrop;
                    string strSel = e.Data.GetData(DataFormats.Text) as string;
                    if (null != strSel)
                    {
                        Point pt = new Point(e.X, e.Y);
                        if (!(e is Teacher.DragEventArgs))
                            pt = PointToClient(pt);
                        // For text, the whole recorded parameter is a single integer rather than a
                        // ';'-separated list.
                        string strParam = e is Teacher.DragEventArgs ? (e as Teacher.DragEventArgs).param : string.Empty;
                        IntPtr ptrPrompt = IntPtr.Zero,
                            ptrTitle = IntPtr.Zero;
                        int iValue = 0;
                        if (e is Teacher.DragEventArgs)
                        {
                            if (null != strParam)
                            {
                                try
                                {
                                    // A parameter that fails to parse skips the drop silently,
                                    // because the exception is swallowed.
                                    iValue = int.Parse(strParam);
                                    VCoreAPI.wnd_DragDrop.Invoke(pt.X, pt.Y, strSel, iValue);
                                    VToolStripRenderer.OnUpdateUI();
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                        else
                        {
                            if ((iValue = f_wnd_QueryDragDrop(pt.X, pt.Y, strSel, out ptrPrompt, out ptrTitle)) != 0 && ptrPrompt != IntPtr.Zero)
                            {
                                DialogResult ret = MessageBox.Show(Language.languageGlobal.GetExpresion(Marshal.PtrToStringAuto(ptrTitle), Marshal.PtrToStringAuto(ptrPrompt)), Application.ProductName,
                                    MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                                if (ret == DialogResult.Cancel)
                                {
                                    // A cancelled text drop is still recorded with the original
                                    // parameter. The early return keeps base.OnDragDrop from
                                    // running twice.
                                    Teacher.teacherGlobal.OnDragDrop(this, new DragEventArgs(e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect), strParam);

                                    base.OnDragDrop(e);
                                    return;
                                }
                                if (ret != DialogResult.Yes)
                                    iValue = 0;
                            }
                            // The answer actually used, including 0 for No, becomes the recorded
                            // parameter.
                            strParam = iValue.ToString();
                            VCoreAPI.wnd_DragDrop.Invoke(pt.X, pt.Y, strSel, iValue);
                            VToolStripRenderer.OnUpdateUI();
                        }
                        Teacher.teacherGlobal.OnDragDrop(this, new DragEventArgs(e.Data, e.KeyState, pt.X, pt.Y, e.AllowedEffect, e.Effect), strParam);
                    }
                }
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
            base.OnDragDrop(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The key handlers use the same playerActive guard as the mouse handlers and report
            // only the key code or character to Teacher.
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs))
                return;
            Teacher.teacherGlobal.OnKeyDown(this, e.KeyCode);
            base.OnKeyDown(e);
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs))
                return;
            Teacher.teacherGlobal.OnKeyUp(this, e.KeyCode);
            base.OnKeyUp(e);
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.KeyPressEventArgs))
                return;
            Teacher.teacherGlobal.OnKeyPress(this, e.KeyChar);
            base.OnKeyPress(e);
        }

        /// <summary>
        /// During replay the supplied coordinates are replaced by the core's cursor position before
        /// conversion. Otherwise x and y are converted as given.
        /// </summary>
        public Point PointToScreen(int x, int y)
        {
            try
            {
                if (Teacher.teacherGlobal.playerActive)
                    VCoreAPI.wnd_GetCursorPos(out x, out y);
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
            return base.PointToScreen(new Point(x, y));
        }

        private void _updateUI(object sender, EventArgs e)
        {
            try
            {
                // Bit 0x02 takes precedence over 0x01. Example: iUpdate = 3 leads to
                // wnd_Invalidate(1) only.
                int iUpdate = VCoreAPI.core_UpdateFlag(0);
                if ((iUpdate & 0x02) != 0)
                    // update layout & action
                    VCoreAPI.wnd_Invalidate(1);
                else if ((iUpdate & 0x01) != 0)
                    // update action
                    VCoreAPI.wnd_Invalidate(0);
            }
            catch (Exception exc)
            {
                Console.Error.WriteLine(exc);
            }
        }

		#region VIPerformAction Members

		/// <summary>
		/// Replays a recorded action by routing its args through the normal handlers, which the
		/// playerActive guards let through because they are Teacher types.
		/// </summary>
		public void Perform(Teacher.ActionType actionType, EventArgs e)
		{
			if (e is Teacher.MouseEventArgs)
			{
				Teacher.MouseEventArgs mea = e as Teacher.MouseEventArgs;
                // The system cursor is moved first so the on-screen pointer follows the replayed
                // position.
                if (null != mea)
                    Cursor.Position = PointToScreen(mea.X, mea.Y);
				switch (actionType)
				{
				case Teacher.ActionType.MouseDown:
					this.OnMouseDown(mea);
					break;
				case Teacher.ActionType.MouseUp:
					this.OnMouseUp(mea);
					break;
				case Teacher.ActionType.MouseMove:
					this.OnMouseMove(mea);
					break;
                case Teacher.ActionType.MouseMoveNA:
                    if (null != mea)
                        this.OnMouseMoveNA(mea.Location);
                    break;
				case Teacher.ActionType.MouseWheel:
					this.OnMouseWheel(mea);
					break;
                case Teacher.ActionType.DragOver:
                    // During replay a drag-over only changes the cursor, which is null if its file
                    // failed to load.
                    Cursor = cursorDragCopy;
                    break;
                case Teacher.ActionType.DragDrop:
                    // The recorded drop goes through OnDragDrop as a Teacher.DragEventArgs, so
                    // that method reads mea.param instead of prompting.
                    if (null != Teacher.teacherGlobal.dragedObject)
                        this.OnDragDrop(new Teacher.DragEventArgs(Teacher.teacherGlobal.dragedObject, 0, mea.X, mea.Y, DragDropEffects.Copy, DragDropEffects.Copy, mea.param));
                    break;
				}
			}
			if (e is Teacher.FormEventArgs)
			{
				Teacher.FormEventArgs fea = e as Teacher.FormEventArgs;
				switch (actionType)
				{
				case Teacher.ActionType.FormSize:
					// The recorded size is a ';'-separated list indexed by Teacher.FormSizeIndex.
					// It is applied only when enough fields exist to reach the FSI_SENDER index,
					// and each field goes through int.Parse.
					string[] strs = (null != fea.param) ? fea.param.Split(new char[] { ';' }) : null;
                    if (null != strs && strs.Length > (int)Teacher.FormSizeIndex.FSI_SENDER)
					{
                        VCoreAPI.wnd_ResizeRef(
                            int.Parse(strs[(int)Teacher.FormSizeIndex.FSI_X]),
                            int.Parse(strs[(int)Teacher.FormSizeIndex.FSI_Y]),
                            int.Parse(strs[(int)Teacher.FormSizeIndex.FSI_WIDTH]),
                            int.Parse(strs[(int)Teacher.FormSizeIndex.FSI_HEIGHT]),
                            int.Parse(strs[(int)Teacher.FormSizeIndex.FSI_SENDER]),
                            1);
					}
					break;
				}
			}
			// Only KeyDown and KeyPress are replayed here; the KeyUp action type has no case.
			if (e is KeyEventArgs)
			{
				switch (actionType)
				{
				case Teacher.ActionType.KeyDown:
                    OnKeyDown(e as KeyEventArgs);
					break;
				}
			}
			if (e is KeyPressEventArgs)
			{
                switch (actionType)
                {
                case Teacher.ActionType.KeyPress:
                    OnKeyPress(e as KeyPressEventArgs);
                    break;
                }
            }
		}

		#endregion
	}
}
