/*
 * Shows the image files of a folder, and optionally its subfolders, as a vertical scrolling strip
 * of thumbnails with file-name captions, and lets the user select items, scroll and drag them out
 * as file or text drops. FillList builds the ImageInfo list from path; thumbnails are loaded
 * lazily in OnPaint, and only for rows that reach the visible area. Optional IPathConverter,
 * IPathFilter and IPathInfo objects shape which files appear and what a drag carries. Mouse, key,
 * scroll and drag events are reported to Teacher.teacherGlobal in content coordinates. Perform
 * replays them, and while teacherGlobal.playerActive is set, real input is ignored in favour of
 * the replayed Teacher event types.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.ComponentModel;

namespace V.Forms
{
    public class VImageList : VScrollPanel, Teacher.VIPerformAction
    {
        /// <summary>
        /// Raised from OnDragDrop when files are dropped onto the control; the sender argument is
        /// the dropped file-path array, not the control.
        /// </summary>
        public event EventHandler DropFiles;
        public void OnDropFiles(object sender)
        {
            if (DropFiles != null) DropFiles(sender, EventArgs.Empty);
        }

        /// <summary>
        /// One row of the strip: the source file path, the path placed in drag data, the lazily
        /// loaded thumbnail and an optional badge image drawn at the row's top-right corner.
        /// Dispose releases the thumbnail so FillList can drop rows without holding image handles.
        /// </summary>
        public class ImageInfo : System.IDisposable
        {
            protected string m_path = string.Empty;
            protected string m_dragDropPath = string.Empty;
            protected Image m_img;
            protected Image m_imgInfo;

            public ImageInfo(string path, string dragDropPath, Image img, Image imgInfo)
            {
                m_path = path;
                m_dragDropPath = dragDropPath;
                m_img = img;
                m_imgInfo = imgInfo;
            }

            public void Dispose()
            {
                if (m_img != null) m_img.Dispose();
            }

            public string path { get { return m_path; } }
            public string dragDropPath { get { return m_dragDropPath; } }
            /// <summary>
            /// Starts null and is filled by LoadImage on first paint; while null, DrawItem draws a
            /// crossed box instead.
            /// </summary>
            public Image img { get { return m_img; } set { m_img = value; } }
            public Image imgInfo { get { return m_imgInfo; } }
        }
        /// <summary>
        /// The sender is the newly selected ImageInfo, or null when the selection moves outside the
        /// list; it is raised only in click-select mode.
        /// </summary>
        public event EventHandler SelectedItemChange;
        public void OnSelectedItemChange(ImageInfo ii)
        {
            if (SelectedItemChange != null) SelectedItemChange(ii, EventArgs.Empty);
        }

        /// <summary>
        /// Maps a file path to the path used for drag-and-drop; applied once per file when the list
        /// is filled and again when a recorded drag is replayed.
        /// </summary>
        public interface IPathConverter
        {
            string ConvertPath(string path);
        }

        /// <summary>
        /// Returning true hides the file from the list; it is consulted before the extension test.
        /// </summary>
        public interface IPathFilter
        {
            bool ExcludePath(string path);
        }

        /// <summary>
        /// Supplies per-file extras: a badge image, tooltip text for the badge, an alternative text
        /// drag payload used when the drag starts on the badge, and a last transform applied to any
        /// drag payload.
        /// </summary>
        public interface IPathInfo
        {
            Image PathInfoImage(string path);
            string PathInfoText(string path);
            string PathInfoDragDrop(string path);
            string PathInfoAddExtra(string path);
        }

        protected List<ImageInfo> m_imageList = new List<ImageInfo>();
        protected string m_path = string.Empty;
        /// <summary>
        /// Semicolon-terminated, lower-case list; a file matches when its lower-cased extension
        /// plus ';' occurs in this string.
        /// </summary>
        protected string m_extension = ".bmp;.jpg;.png;";
        protected bool m_useScrollBar = false;
        protected bool m_keyPress = false;
        protected bool m_subdirs = false;
        protected bool m_reversed = false;
        protected bool m_selectonclick = false;
        /// <summary>
        /// Index into m_imageList, or -1 for none; values out of range are treated as no selection.
        /// </summary>
        protected int m_selected = -1;
        protected ToolTip m_toolTip = new ToolTip();
        protected BackgroundWorker m_bkgWorker = null;
        protected bool m_capture = false;
        protected IPathConverter m_converter = null;
        protected IPathFilter m_filter = null;
        protected IPathInfo m_pathinfo = null;
        /// <summary>
        /// Lower-case substrings; a file whose lower-cased path contains any of them gets a
        /// converted thumbnail.
        /// </summary>
        protected string[] m_grayscaled = null;
        /// <summary>
        /// GetThumbnailImage requires an abort delegate, so one is created once here and reused for
        /// every thumbnail.
        /// </summary>
        protected Image.GetThumbnailImageAbort m_tcallback = null;

        public VImageList()
            : base()
        {
            AllowDrop = true;
            try
            {
                // Bound to ThumbnailCallback, which always returns false so thumbnail creation is
                // never aborted.
                m_tcallback = new Image.GetThumbnailImageAbort(ThumbnailCallback);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Cancels and disposes the background worker, if one was assigned, before the base
                // control is disposed.
                if (m_bkgWorker != null)
                {
                    m_bkgWorker.CancelAsync();
                    m_bkgWorker.Dispose();
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            base.Dispose(disposing);
        }

        public override bool capture
        {
            get
            {
                // While a recording plays back, the field set by replayed mouse down/up is used;
                // otherwise the real Control.Capture state is reported.
                return Teacher.teacherGlobal.playerActive ? m_capture : Capture;
            }
            set
            {
                m_capture = value;
            }
        }



        [Browsable(false)]
        public string path
        {
            get { return m_path; }
            // Setting a different path rebuilds the whole list at once; setting the same string
            // again does nothing.
            set
            {
                if (m_path == value) return;
                m_path = value;
                FillList();
            }
        }

        public string extension
        {
            get { return m_extension; }
            // Only stored; the new filter takes effect on the next FillList.
            set
            {
                if (m_extension == value) return;
                m_extension = value;
            }
        }

        public bool subdirs
        {
            get { return m_subdirs; }
            set
            {
                if (m_subdirs == value) return;
                m_subdirs = value;
            }
        }

        public bool reversed
        {
            get { return m_reversed; }
            set
            {
                if (m_reversed == value) return;
                m_reversed = value;
            }
        }

        public bool selectonclick
        {
            get { return m_selectonclick; }
            set
            {
                if (m_selectonclick == value) return;
                m_selectonclick = value;
            }
        }

        public override int scrollSize
        {
            get
            {
                // Total content height, one itemHeight per file, kept at least 1 so an empty list
                // still has a nonzero size.
                return Math.Max(itemHeight * m_imageList.Count, 1);
            }
        }

        public override int scrollPosition
        {
            get
            {
                return base.scrollPosition;
            }
            // Positions are zero or negative: 0 shows the first row and Height - scrollSize shows
            // the last. For example, Height 400 and scrollSize 1000 limit the value to -600..0,
            // and content shorter than the control clamps to 0. During playback the setter does
            // nothing; replayed scrolls arrive through Perform's FormScroll branch instead.
            set
            {
                try
                {
                    int sp = Math.Min(Math.Max(value, Height - scrollSize), 0);
                    if(!Teacher.teacherGlobal.playerActive && m_scrollPosition != sp)
                    {
                        m_scrollPosition = sp;
                        Refresh();
                        // Records the new position so Perform can restore it later.
                        Teacher.teacherGlobal.OnFormScroll(this, 0, m_scrollPosition);
                    }
                }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }
        }

        [Browsable(false)]
        public virtual int itemHeight
        {
            // Rows are two thirds of the control width, kept within 76..250 pixels: width 300
            // gives 200, width 90 gives 76 and width 600 gives 250.
            get
            {
                return Math.Min(Math.Max(Width * 2 / 3, 76), 250);
            }
        }

        [Browsable(false)]
        public virtual int textHeight
        {
            // Fixed height of the caption strip under each thumbnail; it is taken out of the image
            // area.
            get
            {
                return 19;
            }
        }

        [Browsable(false)]
        public virtual int selected
        {
            get
            {
                return m_selected;
            }
            // Repaints on every change. Only in click-select mode is SelectedItemChange raised; in
            // hover mode selection is just a highlight.
            set
            {
                if (m_selected == value) return;
                m_selected = value;
                Invalidate();
                try
                {
                    if (selectonclick)
                        OnSelectedItemChange(m_selected < 0 || m_selected >= m_imageList.Count ? null : m_imageList[m_selected]);
                }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }
        }

        [Browsable(false)]
        public virtual string selectedItemPath
        {
            // Returns the selected file's path only in click-select mode; in hover mode, or with
            // no valid selection, it returns null.
            get
            {
                try
                {
                    if (selectonclick)
                        return m_selected < 0 || m_selected >= m_imageList.Count ? null : m_imageList[m_selected].path;
                }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
                return null;
            }
        }

        [Browsable(false)]
        public IPathConverter pathConverter
        {
            get { return m_converter; }
            set { m_converter = value; }
        }

        [Browsable(false)]
        public IPathFilter pathFilter
        {
            get { return m_filter; }
            set { m_filter = value; }
        }

        [Browsable(false)]
        public IPathInfo pathInfo
        {
            get { return m_pathinfo; }
            set { m_pathinfo = value; }
        }

        [Browsable(false)]
        public string grayscaledPaths
        {
            // Null clears the list. Only thumbnails not yet loaded are affected, because LoadImage
            // skips rows that already have an image.
            set
            {
                try
                {
                    m_grayscaled = value == null ? null : value.ToLower().Split(';');
                }
                catch (Exception ex) { Console.Error.WriteLine(ex); }
            }
        }

        /// <summary>
        /// Paints one row. The image is fitted inside rcImg with its aspect ratio kept and centred
        /// along the spare axis. For example, a 200x100 image in a 100x60 box gives 12000 &lt;
        /// 10000 false, so it fills the width, scaledHeight is 50 and it is offset down by 5. A
        /// missing or empty image is drawn as a diagonal cross. A selected row gets outline
        /// rectangles in all modes and a filled background only in click-select mode.
        /// </summary>
        public virtual void DrawItem(Graphics g, Rectangle rcItem, Rectangle rcImg, Rectangle rcText, Image img, string text, bool selected)
        {
            if(selectonclick)
            {
                if (selected)
                    g.FillRectangle(VToolStripRenderer.toolStripRenderer.highlightBrush, rcItem);
            }

            if (img != null && img.Width > 0 && img.Height > 0)
            {
                // Both candidate sizes are computed up front, but only the one for the chosen
                // fitting axis is used.
                int scaledWidth = rcImg.Height * img.Width / img.Height;
                int scaledHeight = rcImg.Width * img.Height / img.Width;

                // Cross-multiplied aspect comparison: true when the image is relatively taller
                // than the box, so it fills the height and is centred horizontally.
                if (img.Width * rcImg.Height < img.Height * rcImg.Width)
                {
                    g.DrawImage(img, rcImg.X + (rcImg.Width - scaledWidth) / 2, rcImg.Y, scaledWidth, rcImg.Height);
                }
                else
                {
                    g.DrawImage(img, rcImg.X, (rcImg.Height - scaledHeight) / 2 + rcImg.Y, rcImg.Width, scaledHeight);
                }
            }
            else
            {
                g.DrawLine(VToolStripRenderer.toolStripRenderer.windowDarkPen, rcImg.Left, rcImg.Top, rcImg.Right - 1, rcImg.Bottom - 1);
                g.DrawLine(VToolStripRenderer.toolStripRenderer.windowDarkPen, rcImg.Left, rcImg.Bottom - 1, rcImg.Right - 1, rcImg.Top);
            }
            if (selected)
            {
                g.DrawRectangle(VToolStripRenderer.toolStripRenderer.highlightPen, rcImg.X + 1, rcImg.Y + 1, rcImg.Width - 3, rcImg.Height - 2);
                g.DrawRectangle(VToolStripRenderer.toolStripRenderer.highlightPen, rcText.X + 1, rcText.Y + 1, rcText.Width - 3, rcText.Height - 3);
            }
            // A zero-width caption strip suppresses the text, so subclasses can hide captions by
            // passing an empty rcText.
            if (rcText.Width > 0)
            {
                using (StringFormat sfText = new StringFormat(StringFormatFlags.NoWrap))
                {
                    sfText.Alignment = StringAlignment.Center;
                    sfText.LineAlignment = StringAlignment.Center;
                    sfText.Trimming = StringTrimming.EllipsisCharacter;
                    g.DrawString(text, Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rcText, sfText);
                }
            }
        }

        override protected void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            try
            {
                // Fills the display area with the window brush over whatever the base class
                // painted.
                e.Graphics.FillRectangle(VToolStripRenderer.toolStripRenderer.windowBrush, DisplayRectangle);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        override protected void OnPaint(PaintEventArgs e)
        {
            // Waits at most 100 ms for the lock on this control; if another thread holds it, this
            // paint is skipped.
            if (Monitor.TryEnter(this, 100))
            {
                base.OnPaint(e);
                try
                {
                    // The first row starts at the top of the display area shifted by the
                    // (negative) scroll position. Each row is then inset by 6 by 4 pixels so
                    // neighbouring items keep a gap, and the inset row is split into the image
                    // area above and the caption strip below.
                    Rectangle rcItem = new Rectangle(DisplayRectangle.X, DisplayRectangle.Y + scrollPosition, DisplayRectangle.Width, itemHeight);
                    rcItem.Inflate(-6, -4);

                    Rectangle rcImg = rcItem;
                    Rectangle rcText = rcItem;

                    rcImg.Height -= textHeight;
                    rcText.Height = textHeight;
                    rcText.Y += rcImg.Height;

                    int id = 0;
                    foreach (ImageInfo ii in m_imageList)
                    {
                        try
                        {
                            // Rows that end above the visible area are skipped without loading
                            // their thumbnails, so only rows that reach the view cost a file read.
                            if (rcItem.Bottom > DisplayRectangle.Top - 4)
                            {
                                // Thumbnails are read from disk on first paint of a row; a failed
                                // load leaves img null, so the cross is drawn and the load is
                                // tried again on the next paint.
                                LoadImage(ii);
                                DrawItem(e.Graphics, rcItem, rcImg, rcText, ii.img, Path.GetFileNameWithoutExtension(ii.path), selected == id);
                                // The badge is drawn at its natural size in the top-right corner
                                // of the row, where HitTestInfo expects it.
                                if (ii.imgInfo != null)
                                    e.Graphics.DrawImageUnscaled(ii.imgInfo, rcItem.Right - ii.imgInfo.Width, rcItem.Top);
                            }
                        }
                        catch (Exception ex) { Console.Error.WriteLine(ex); }
                        id++;

                        rcItem.Y += itemHeight;
                        rcImg.Y += itemHeight;
                        rcText.Y += itemHeight;

                        // Stops once the next row starts below the view, so painting cost depends
                        // on the visible rows and not on the list length.
                        if (rcItem.Y > DisplayRectangle.Bottom + 4)
                            break;
                    }
                    {
                        Rectangle r = DisplayRectangle;
                        e.Graphics.DrawRectangle(VToolStripRenderer.toolStripRenderer.groupBoxBorderPen, r.X, r.Y, r.Width - 1, r.Height - 1);
                    }
                }
                catch(Exception ex) { Console.Error.WriteLine(ex); }
                finally { Monitor.Exit(this); }
            }
        }
        /// <summary>
        /// Abort callback for GetThumbnailImage; false means continue.
        /// </summary>
        public bool ThumbnailCallback() { return false; }

        /// <summary>
        /// Creates the row thumbnail once, scaled to itemHeight tall with the width kept in
        /// proportion: an 800x600 file with itemHeight 200 becomes 266x200. The full-size image is
        /// disposed right after, so only the thumbnail stays in memory. Because the size follows
        /// itemHeight at load time, later width changes reuse the old thumbnail, which DrawItem
        /// scales.
        /// </summary>
        protected void LoadImage(ImageInfo ii)
        {
            try
            {
                if (ii != null && ii.img == null)
                {
                    using (Image img = Image.FromFile(ii.path))
                    {
                        if (img.Height > 0)
                        {
                            bool grayscale = false;
                            if(m_grayscaled != null)
                            {
                                string path = ii.path.ToLower();
                                // The first matching substring stops the scan; the assignment
                                // inside the condition leaves grayscale true when it breaks.
                                foreach (string p in m_grayscaled)
                                    if (grayscale = (path.IndexOf(p) >= 0))
                                        break;
                            }

                            if(grayscale)
                            {
                                // The intermediate thumbnail is disposed after it is copied into a
                                // new Bitmap and converted by ARGBtoAlpha.
                                using (Image timg = img.GetThumbnailImage(img.Width * itemHeight / img.Height, itemHeight, m_tcallback, IntPtr.Zero))
                                    ii.img = VToolStripRenderer.ARGBtoAlpha(new Bitmap(timg), Color.Black);
                            }
                            else
                                ii.img = img.GetThumbnailImage(img.Width * itemHeight / img.Height, itemHeight, m_tcallback, IntPtr.Zero);
                        }
                    }
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        /// <summary>
        /// The wrappers below call the optional interfaces and log any exception.
        /// PathToDragDropPath and PathInfoAddExtra fall back to the unchanged path; the others fall
        /// back to null.
        /// </summary>
        protected string PathToDragDropPath(string path)
        {
            try
            {
                if (pathConverter != null)
                    return pathConverter.ConvertPath(path);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            return path;
        }

        protected Image PathInfoImage(string path)
        {
            try
            {
                if (pathInfo != null)
                    return pathInfo.PathInfoImage(path);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            return null;
        }

        protected string PathInfoText(string path)
        {
            try
            {
                if (pathInfo != null)
                    return pathInfo.PathInfoText(path);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            return null;
        }

        protected string PathInfoDragDrop(string path)
        {
            try
            {
                if (pathInfo != null)
                    return pathInfo.PathInfoDragDrop(path);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            return null;
        }

        protected string PathInfoAddExtra(string path)
        {
            try
            {
                if (pathInfo != null)
                    return pathInfo.PathInfoAddExtra(path);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            return path;
        }

        /// <summary>
        /// Depth-first: the sorted subfolders are listed before the current folder's own files, and
        /// both lists are reversed when reversed is set. A missing folder adds nothing. A failure
        /// on one file is logged and skips only that file.
        /// </summary>
        protected void FillListRecursive(string dir)
        {
            try
            {
                if (!Directory.Exists(dir))
                    return;

                if (subdirs)
                {
                    string[] dirs = Directory.GetDirectories(dir);
                    Array.Sort(dirs);
                    if (reversed) Array.Reverse(dirs);
                    foreach (string d in dirs)
                        FillListRecursive(d);
                }

                string[] paths = Directory.GetFiles(dir);
                Array.Sort(paths);
                if (reversed) Array.Reverse(paths);

                foreach (string p in paths)
                {
                    try
                    {
                        if (pathFilter != null && pathFilter.ExcludePath(p)) continue;

                        // For example, "Photo.JPG" gives ".jpg;", which is found in the default
                        // ".bmp;.jpg;.png;". Drag path and badge are computed now; the thumbnail
                        // is left null for LoadImage.
                        if (extension.Contains(Path.GetExtension(p).Trim().ToLower() + ";"))
                            m_imageList.Add(new ImageInfo(p, PathToDragDropPath(p), null, PathInfoImage(p)));
                    }
                    catch (Exception ex) { Console.Error.WriteLine(ex); }
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        /// <summary>
        /// Disposes all old thumbnails, then rebuilds the list from path. It always resets
        /// selection and scroll, even when listing failed; with selectonclick set and an item
        /// previously selected, the reset raises SelectedItemChange with null.
        /// </summary>
        public void FillList()
        {
            try
            {
                foreach (ImageInfo ii in m_imageList)
                    ii.Dispose();
                m_imageList.Clear();
                FillListRecursive(path);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }

            selected = -1;
            scrollPosition = 0;
            Invalidate();
        }

        /// <summary>
        /// The row index comes from the content offset: with scrollPosition -300 and itemHeight
        /// 200, a click at y 150 gives (150+300)/200 = row 2. The point must also fall inside the
        /// inset row, so clicks in the gaps between items return -1.
        /// </summary>
        protected virtual int HitTest(Point pt)
        {
            try
            {
                int id = (pt.Y - scrollPosition) / itemHeight;
                if (id < 0 || id >= m_imageList.Count) return -1;
                Rectangle rcItem = new Rectangle(DisplayRectangle.X, itemHeight * id + DisplayRectangle.Y + scrollPosition, DisplayRectangle.Width, itemHeight);
                rcItem.Inflate(-6, -4);
                return rcItem.Contains(pt) ? id : -1;
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            return -1;
        }

        /// <summary>
        /// Like HitTest, but it succeeds only inside the badge area at the row's top-right corner,
        /// sized to the badge image; rows without a badge always give -1.
        /// </summary>
        protected virtual int HitTestInfo(Point pt)
        {
            try
            {
                int id = (pt.Y - scrollPosition) / itemHeight;
                if (id < 0 || id >= m_imageList.Count) return -1;

                ImageInfo ii = m_imageList[id];
                if (ii.imgInfo == null) return -1;
                Rectangle rcItem = new Rectangle(DisplayRectangle.X, itemHeight * id + DisplayRectangle.Y + scrollPosition, DisplayRectangle.Width, itemHeight);
                rcItem.Inflate(-6, -4);

                return rcItem.Contains(pt) && pt.X > rcItem.Right - ii.imgInfo.Width && pt.Y < rcItem.Top + ii.imgInfo.Height ? id : -1;
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            return -1;
        }

        /// <summary>
        /// oldScrollY is the positive offset (-scrollPosition) before the move. The offset is kept
        /// if the item is already in view, otherwise it moves just far enough. With itemHeight 200
        /// and Height 500: item 3 from offset 0 gives max(min(0,600), 800-500) = 300, so the item's
        /// bottom meets the view's bottom; item 0 from offset 300 gives max(0, -300) = 0, so it
        /// scrolls back to the top.
        /// </summary>
        public void ScrollTo(int item, int oldScrollY)
        {
            scrollPosition = -Math.Max(Math.Min(oldScrollY, item * itemHeight), (item + 1) * itemHeight - Height);
        }

        override protected void OnMouseEnter(EventArgs e)
        {
            base.OnMouseEnter(e);
            try
            {
                // In hover mode the item under the pointer becomes selected as soon as the mouse
                // enters.
                if(!selectonclick)
                    selected = HitTest(PointToClient(Cursor.Position));
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        override protected void OnMouseDown(MouseEventArgs e)
        {
            // During playback, real mouse events are dropped and only replayed Teacher events get
            // through; the same guard appears in the other input handlers.
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            // Recorded with Y converted to content coordinates so replay can undo the scroll
            // offset.
            Teacher.teacherGlobal.OnMouseDown(this, WrapMouseMsg(e));

            if (!Focused) Focus();

            capture = true;
            try
            {
                // Clicks that miss an item, land in the scrollbar strip or use the right button go
                // to the base class and mark the gesture as a scrollbar gesture, so the following
                // moves are passed to the base as well. Other clicks become a possible drag.
                if (m_useScrollBar = (HitTest(e.Location) < 0 || scrollBarRectangle.Left <= e.X || (e.Button & MouseButtons.Right) != 0))
                    base.OnMouseDown(e);
                else
                {
                    Cursor = Cursors.Default;
                    if (selectonclick)
                        selected = HitTest(PointToClient(Cursor.Position));
                }
             
                m_toolTip.SetToolTip(this, null);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        /// <summary>
        /// Recorded even during scrollbar gestures; ends both the scrollbar gesture and the capture
        /// so the next move goes back to hover or tooltip handling.
        /// </summary>
        override protected void OnMouseUp(MouseEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            Teacher.teacherGlobal.OnMouseUp(this, WrapMouseMsg(e));
            base.OnMouseUp(e);
            m_useScrollBar = false;
            capture = false;
        }

        override protected void OnMouseMove(MouseEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            Teacher.teacherGlobal.OnMouseMove(this, WrapMouseMsg(e));

            try
            {
                // Hover selection follows the pointer unless a button is held, click-select mode
                // is on, or a key has just moved the selection. m_keyPress lets the keyboard's
                // choice survive exactly one mouse move.
                if (!capture && !m_keyPress && !selectonclick)
                    selected = HitTest(e.Location);

                m_keyPress = false;
                if (m_useScrollBar)
                    base.OnMouseMove(e);
                else if (capture)
                {
                    // Drags are started only by live input; during playback the drag is rebuilt
                    // from the recorded DragStart parameters in Perform.
                    if (!Teacher.teacherGlobal.playerActive)
                    {
                        int id = HitTest(e.Location);
                        if (id >= 0 && id < m_imageList.Count)
                        {
                            // Starting on the badge, and only if IPathInfo supplies a text
                            // payload, makes a text drag; otherwise the row's drag path is offered
                            // as a one-file drop. Either payload passes through PathInfoAddExtra.
                            string path = id == HitTestInfo(e.Location) ? PathInfoDragDrop(m_imageList[id].dragDropPath) : null;
                            DataObject data = path != null ? new DataObject(DataFormats.Text, PathInfoAddExtra(path)) : new DataObject(DataFormats.FileDrop, new String[] { PathInfoAddExtra(m_imageList[id].dragDropPath) });

                            DragEventArgs deArgs = new DragEventArgs(data, 0, e.X, e.Y - scrollPosition, DragDropEffects.Copy, DragDropEffects.Copy);
                            // The recorded parameter is the lower-cased file path with the
                            // executable's folder prefix removed, followed by ";1" for a badge
                            // text drag or ";0" for a file drag. Perform's DragStart branch parses
                            // this same layout.
                            Teacher.teacherGlobal.OnDragStart(this, deArgs, m_imageList[id].path.ToLower().Replace(Path.GetDirectoryName(Application.ExecutablePath).ToLower() + Path.DirectorySeparatorChar, "") + ";" +  (path == null ? 0 : 1));
                            // DoDragDrop blocks until the drop completes or is cancelled, so
                            // OnDragEnd is recorded after the outcome is known.
                            DoDragDrop(data, DragDropEffects.Copy);
                            Teacher.teacherGlobal.OnDragEnd(this, deArgs);
                        }
                    }
                }
                else
                {
                    // Shows a hand cursor over empty space only when the content is taller than
                    // the control and the pointer is left of the scrollbar strip.
                    Cursor = scrollBarRectangle.Left > e.X && scrollSize > Height && HitTest(e.Location) <= -1 ? Cursors.Hand : Cursors.Default;
                    int id;
                    if (0 <= (id = HitTestInfo(e.Location)) && id < m_imageList.Count)
                    {
                        string text = PathInfoText(m_imageList[id].path);

                        m_toolTip.InitialDelay = 0;
                        // The tooltip is reset only when its text changes, so moving within one
                        // badge does not restart it.
                        if (m_toolTip.GetToolTip(this) != text)
                        {
                            m_toolTip.ToolTipIcon = ToolTipIcon.Info;
                            m_toolTip.BackColor = VToolStripRenderer.toolStripRenderer.infoBackColor;
                            m_toolTip.ForeColor = VToolStripRenderer.toolStripRenderer.infoForeColor;
                            m_toolTip.SetToolTip(this, text);
                        }
                    }
                    else
                        m_toolTip.SetToolTip(this, null);
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        override protected void OnMouseWheel(MouseEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            Teacher.teacherGlobal.OnMouseWheel(this, WrapMouseMsg(e));
            
            // Each wheel notch scrolls one row; a positive delta moves toward the top
            // (scrollPosition toward 0), and the setter clamps the result.
            scrollPosition += e.Delta > 0 ? itemHeight : -itemHeight;
        }

        override protected void OnDragEnter(DragEventArgs e)
        {
            try
            {
                // Only file-list data is accepted; anything else shows the no-drop cursor.
                e.Effect = e.Data.GetDataPresent(DataFormats.FileDrop) ? DragDropEffects.Copy : DragDropEffects.None;
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        override protected void OnDragOver(DragEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.DragEventArgs)) return;
            try
            {
                Point location = PointToClient(new Point(e.X, e.Y));
                // The screen point is converted to client and then to content coordinates before
                // recording; the base drag-over handling is not called.
                Teacher.teacherGlobal.OnDragOver(this, new DragEventArgs(e.Data, e.KeyState, location.X, location.Y - scrollPosition, e.AllowedEffect, e.Effect));
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        override protected void OnDragDrop(DragEventArgs e)
        {
            try
            {
                // Dropped file paths are handed to DropFiles subscribers; the list itself is not
                // changed here.
                if (e.Data.GetDataPresent(DataFormats.FileDrop))
                    OnDropFiles(e.Data.GetData(DataFormats.FileDrop));
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }


        protected override bool IsInputKey(Keys keyData)
        {
            // Claims every key, so arrows, Home, End and paging keys reach OnKeyDown instead of
            // moving focus.
            return true;
        }

        override protected void OnKeyDown(KeyEventArgs e)
        {
            if (Teacher.teacherGlobal.playerActive && !(e is Teacher.KeyEventArgs)) return;
            Teacher.teacherGlobal.OnKeyDown(this, e.KeyCode);

            try
            {
                // ssp holds the positive offset before navigation so ScrollTo can keep the view
                // still when the new item is already visible.
                if (m_imageList.Count == 0) return;
                int id = selected;
                int ssp = -scrollPosition;

                if (e.KeyCode == Keys.Down || e.KeyCode == Keys.Right)
                {
                    // Clamped to the list: with nothing selected (-1), Down selects row 0, and
                    // Down on the last row stays there.
                    id = Math.Min(Math.Max(id + 1, 0), m_imageList.Count - 1);
                    m_keyPress = true;
                }
                if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Left)
                {
                    id = Math.Min(Math.Max(id - 1, 0), m_imageList.Count - 1);
                    m_keyPress = true;
                }
                if (e.KeyCode == Keys.Home)
                {
                    id = 0;
                    m_keyPress = true;
                }
                if (e.KeyCode == Keys.End)
                {
                    id = m_imageList.Count - 1;
                    m_keyPress = true;
                }
                // Page keys jump by the number of whole rows that fit in the control; with Height
                // 500 and itemHeight 200 that is 2 rows.
                if (itemHeight > 0)
                {
                    if (e.KeyCode == Keys.Next)
                    {
                        id = Math.Min(Math.Max(id + Height / itemHeight, 0), m_imageList.Count - 1);
                        m_keyPress = true;
                    }
                    if (e.KeyCode == Keys.Prior)
                    {
                        id = Math.Min(Math.Max(id - Height / itemHeight, 0), m_imageList.Count - 1);
                        m_keyPress = true;
                    }
                }
                // Only navigation keys set m_keyPress. The assignment selects the row (raising
                // SelectedItemChange in click mode) and then scrolls it into view.
                if (m_keyPress)
                    ScrollTo(selected = id, ssp);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        /// <summary>
        /// Shifts Y from client to content coordinates for recording: with scrollPosition -300, a
        /// client Y of 100 is recorded as 400. UnWrapMouseMsg adds the current position back, so
        /// replay lands on the same row even if the view scrolled differently.
        /// </summary>
        protected MouseEventArgs WrapMouseMsg(MouseEventArgs e)
        {
            try
            {
                return new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y - scrollPosition, e.Delta);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            return e;
        }

        protected Teacher.MouseEventArgs UnWrapMouseMsg(Teacher.MouseEventArgs e)
        {
            try
            {
                if (e != null)
                    return new Teacher.MouseEventArgs(e.Button, e.Clicks, e.X, e.Y + scrollPosition, e.Delta, e.ctrl, e.alt, e.shift, e.param);
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
            return e;
        }

        /// <summary>
        /// path must already be lower-case, because only the stored path is lower-cased before the
        /// exact comparison. The first match is selected and scrolled into view.
        /// </summary>
        protected void SelectFile(string path)
        {
            try
            {
                int id = 0;
                foreach (ImageInfo ii in m_imageList)
                {
                    if ( ii.path.ToLower() == path)
                    {
                        ScrollTo(selected = id, -scrollPosition);
                        break;
                    }
                    id++;
                }
            }
            catch (Exception ex) { Console.Error.WriteLine(ex); }
        }

        /// <summary>
        /// Replays one recorded action. Reset returns hover, capture, selection and cursor to idle.
        /// Form args restore a recorded scroll position, mouse args are converted back to client
        /// coordinates and routed to the normal handlers, and key args go to OnKeyDown.
        /// </summary>
        public void Perform(Teacher.ActionType actionType, EventArgs e)
        {
            if(actionType == Teacher.ActionType.Reset)
            {
                m_keyPress = false;
                capture = false;
                selected = -1;
                Cursor = Cursors.Default;
            }
            else
            {
                if (e is Teacher.FormEventArgs)
                {
                    Teacher.FormEventArgs fea = e as Teacher.FormEventArgs;
                    switch(actionType)
                    {
                        case Teacher.ActionType.FormScroll:
                            {
                                // The recorded parameter is split on ';' and its second field is
                                // the scroll position. It is clamped like the setter but written
                                // directly, because the setter does nothing during playback.
                                int sp = Math.Min(Math.Max(int.Parse(fea.param.Split(new char[] { ';' })[1]), Height - scrollSize), 0);
                                if(m_scrollPosition != sp)
                                {
                                    m_scrollPosition = sp;
                                    Refresh();
                                }
                            }
                            break;
                    }
                }

                if(e is Teacher.MouseEventArgs)
                {
                    Teacher.MouseEventArgs ev = UnWrapMouseMsg(e as Teacher.MouseEventArgs);
                    if (ev != null) 
                        Cursor.Position = PointToScreen(new Point(ev.X, ev.Y));
                    switch (actionType)
                    {
                        case Teacher.ActionType.MouseDown:
                            OnMouseDown(ev);
                            break;
                        case Teacher.ActionType.MouseUp:
                            OnMouseUp(ev);
                            break;
                        case Teacher.ActionType.MouseMove:
                            OnMouseMove(ev);
                            break;
                        case Teacher.ActionType.MouseWheel:
                            OnMouseWheel(ev);
                            break;
                        case Teacher.ActionType.DragStart:
                            if (ev != null && ev.param != null)
                            {
                                string[] s = ev.param.Split(new char[] { ';' });
                                if (s.Length > 0)
                                {
                                    // Rebuilds the drag payload from the parameter written in
                                    // OnMouseMove: a path that does not exist as given is taken as
                                    // relative to the executable's folder. It is lower-cased so
                                    // SelectFile can match it, and ";1" chooses the badge text
                                    // payload.
                                    string path = (File.Exists(s[0]) ? s[0] : Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), s[0])).ToLower();
                                    SelectFile(path);
                                    path = PathToDragDropPath(path);
                                    string x = s.Length > 1 && s[1].Trim() == "1" ? PathInfoDragDrop(path) : null;
                                    Teacher.teacherGlobal.dragedObject = x != null ? new DataObject(DataFormats.Text, PathInfoAddExtra(x)) : new DataObject(DataFormats.FileDrop, new String[] { PathInfoAddExtra(path) });
                                }
                            }
                            break;
                        case Teacher.ActionType.DragOver:
                            // No real drag runs during playback, so the copy cursor is shown
                            // directly.
                            Cursor = VCoreWnd.cursorDragCopy;
                            break;
                        case Teacher.ActionType.DragEnd:
                            // Clears the payload kept for the replayed drag and ends the replayed
                            // capture.
                            Teacher.teacherGlobal.dragedObject = null;
                            capture = false;
                            break;
                    }
                }
                if (e is KeyEventArgs)
                {
                    switch (actionType)
                    {
                        case Teacher.ActionType.KeyDown:
                             OnKeyDown(e as KeyEventArgs);
                            break;
                    }
                }
            }
        }
    }
}
