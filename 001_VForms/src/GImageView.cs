/*
 * Shows a folder tree above an owner-drawn list of image thumbnails. FillTreeView builds a node
 * for every subdirectory below a root, with each node's Tag holding its full path. Selecting a
 * node reports that path to teacherGlobal relative to Application.StartupPath and loads the
 * folder's .bmp, .jpg and .png files as 75-pixel-high thumbnails wrapped in ImageInfo. Mouse and
 * drag events from both child controls go to teacherGlobal, with list coordinates shifted down by
 * the tree's height, and left-pressing a list item starts a copy drag of its ImageInfo. Perform
 * handles an ActionType by moving the cursor, setting or clearing teacherGlobal.dragedObject, or
 * reselecting a folder and file from a relative path.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Windows.Forms;
using System.IO;
using Teacher;

namespace V.Forms
{
    public class GImageView : System.Windows.Forms.UserControl, IPerformAction
    {
        #region fields
        /// <summary>
        /// Every list row is measured at this height, and FillListBox scales each thumbnail to the
        /// same height.
        /// </summary>
        protected const int c_itemHeight = 75;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.TreeView m_treeView;
        private System.Windows.Forms.Splitter m_splitter;
        private System.Windows.Forms.ListBox m_listBox;
        /// <summary>
        /// Loaded from the resource stream in InitializeComponent, it supplies the tree's 16x16
        /// node icons.
        /// </summary>
        private ImageList m_imageList;
        #endregion
        #region Constructors, Destructors
        public GImageView()
        {
            //// This call is required by the Windows.Forms Designer.
            InitializeComponent();
        }
		
        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if (components != null) 
                {
                    components.Dispose();
                }
            }
            base.Dispose( disposing );
        }
        #endregion
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(GImageView));
            this.m_treeView = new System.Windows.Forms.TreeView();
            this.m_imageList = new System.Windows.Forms.ImageList(this.components);
            this.m_splitter = new System.Windows.Forms.Splitter();
            this.m_listBox = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // m_treeView
            // 
            this.m_treeView.AllowDrop = true;
            this.m_treeView.BackColor = System.Drawing.SystemColors.Control;
            this.m_treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_treeView.Cursor = System.Windows.Forms.Cursors.Hand;
            this.m_treeView.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_treeView.HotTracking = true;
            this.m_treeView.ImageList = this.m_imageList;
            this.m_treeView.Location = new System.Drawing.Point(0, 0);
            this.m_treeView.Name = "m_treeView";
            this.m_treeView.Size = new System.Drawing.Size(150, 97);
            this.m_treeView.Sorted = true;
            this.m_treeView.TabIndex = 2;
            this.m_treeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this._treeView_MouseDown);
            this.m_treeView.MouseUp += new System.Windows.Forms.MouseEventHandler(this._treeView_MouseUp);
            this.m_treeView.DragOver += new System.Windows.Forms.DragEventHandler(this._treeView_DragOver);
            this.m_treeView.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this._treeView_AfterSelect);
            this.m_treeView.MouseMove += new System.Windows.Forms.MouseEventHandler(this._treeView_MouseMove);
            // 
            // m_imageList
            // 
            this.m_imageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.m_imageList.ImageSize = new System.Drawing.Size(16, 16);
            this.m_imageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_imageList.ImageStream")));
            this.m_imageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // m_splitter
            // 
            this.m_splitter.Dock = System.Windows.Forms.DockStyle.Top;
            this.m_splitter.Enabled = false;
            this.m_splitter.Location = new System.Drawing.Point(0, 97);
            this.m_splitter.Name = "m_splitter";
            this.m_splitter.Size = new System.Drawing.Size(150, 3);
            this.m_splitter.TabIndex = 1;
            this.m_splitter.TabStop = false;
            // 
            // m_listBox
            // 
            this.m_listBox.AllowDrop = true;
            this.m_listBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_listBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_listBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawVariable;
            this.m_listBox.IntegralHeight = false;
            this.m_listBox.Location = new System.Drawing.Point(0, 100);
            this.m_listBox.Name = "m_listBox";
            this.m_listBox.Size = new System.Drawing.Size(150, 244);
            this.m_listBox.TabIndex = 0;
            this.m_listBox.Resize += new System.EventHandler(this._listBox_Resize);
            this.m_listBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this._listBox_MouseDown);
            this.m_listBox.DragOver += new System.Windows.Forms.DragEventHandler(this._listBox_DragOver);
            this.m_listBox.MeasureItem += new System.Windows.Forms.MeasureItemEventHandler(this._listBox_MeasureItem);
            this.m_listBox.MouseUp += new System.Windows.Forms.MouseEventHandler(this._listBox_MouseUp);
            this.m_listBox.MouseMove += new System.Windows.Forms.MouseEventHandler(this._listBox_MouseMove);
            this.m_listBox.DragEnter += new System.Windows.Forms.DragEventHandler(this._listBox_DragEnter);
            this.m_listBox.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this._listBox_DrawItem);
            this.m_listBox.SelectedIndexChanged += new System.EventHandler(this._listBox_SelectedIndexChanged);
            // 
            // GImageView
            // 
            this.Controls.Add(this.m_listBox);
            this.Controls.Add(this.m_splitter);
            this.Controls.Add(this.m_treeView);
            this.Name = "GImageView";
            this.Size = new System.Drawing.Size(150, 344);
            this.ResumeLayout(false);
        }
        #endregion
        #region Utility methods
        /// <summary>
        /// Walks depth first: each subdirectory gets a node named by its last path segment, with
        /// its full path in Tag, and then its own subdirectories are added under that node. The
        /// root directory itself gets no node. A directory that cannot be listed throws out to
        /// FillTreeView.
        /// </summary>
        protected void FillTreeViewRecursive(string path, TreeNodeCollection nodes)
        {
            TreeNode treeNode;
            foreach (string subdirectory in Directory.GetDirectories(path))
            {
                treeNode = new TreeNode(Path.GetFileName(subdirectory));
                treeNode.Tag = subdirectory;
                nodes.Add(treeNode);
                FillTreeViewRecursive(subdirectory, treeNode.Nodes);
            }
        }
        /// <summary>
        /// Clears the tree, rebuilds it under path and selects the first top-level node. If an
        /// exception occurs, it is logged, the nodes added so far remain and no new node is
        /// selected. The wait cursor is restored in every case.
        /// </summary>
        public void FillTreeView(string path)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    m_treeView.SuspendLayout();
                    m_treeView.Nodes.Clear();
                    FillTreeViewRecursive(path, m_treeView.Nodes);
                }
                finally 
                {
                    m_treeView.ResumeLayout();
                }
                // Assigning SelectedNode raises AfterSelect, which loads that folder's images into
                // the list. When the root has no subdirectories, the selection is null and the
                // list is left as it was.
                m_treeView.SelectedNode = m_treeView.Nodes.Count > 0 ? m_treeView.Nodes[0] : null;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        /// <summary>
        /// Pairs an image file's full path with its thumbnail and owns that thumbnail. FillListBox
        /// disposes every entry before clearing the list, because clearing alone would not release
        /// the images.
        /// </summary>
        public class ImageInfo : IDisposable
        {
            private string m_path;
            private Image m_img;
            public ImageInfo(string path, Image img)
            {
                m_path = path;
                m_img = img;
            }
            public void Dispose()
            {
                if (m_img != null)
                    m_img.Dispose();
            }
            public string path
            {
                get
                {
                    return m_path;
                }
            }
            public Image img
            {
                get
                {
                    return m_img;
                }
            }
        }
        /// <summary>
        /// Passed to GetThumbnailImage as its abort callback; it always returns false.
        /// </summary>
        public bool ThumbnailCallback()
        {
            return false;
        }
        protected void FillListBox(string path)
        {
            try
            {
                Cursor.Current = Cursors.WaitCursor;
                try
                {
                    m_listBox.SuspendLayout();
                    // The cast assumes every list item is an ImageInfo; any other item type would
                    // throw here.
                    foreach (ImageInfo imgInfo in m_listBox.Items)
                        imgInfo.Dispose();
                    m_listBox.Items.Clear();
                }
                finally 
                {
                    m_listBox.ResumeLayout();
                }
                string extension;
                GImageView.ImageInfo imgInfo2;
                Image.GetThumbnailImageAbort myCallback = 
                    new Image.GetThumbnailImageAbort(ThumbnailCallback);
                Image img;
                foreach (string file in Directory.GetFiles(path))
                {
                    try
                    {
                        // The extension is trimmed and lowercased, so ".JPG" is accepted. Every
                        // other extension, including ".jpeg" and ".gif", is skipped.
                        extension = Path.GetExtension(file).Trim().ToLower();
                        if (extension != ".bmp" && extension != ".jpg" && extension != ".png") continue;
                        img = Image.FromFile(file);
                        // The width keeps the aspect ratio at the fixed height. For example, an
                        // 800x600 image gives 800*75/600 = 100, so the thumbnail is 100x75.
                        // Multiplying before dividing keeps the integer result from truncating
                        // early.
                        imgInfo2 = new ImageInfo(file, img.GetThumbnailImage(img.Width * c_itemHeight / img.Height, c_itemHeight, myCallback, System.IntPtr.Zero));
                        m_listBox.Items.Add(imgInfo2);
                        // Repaints after each add so thumbnails appear one by one while loading
                        // continues.
                        m_listBox.Update();
                        // Only the thumbnail is kept, so the full-size image is released once the
                        // thumbnail exists.
                        img.Dispose();
                    }
                    catch (Exception exception)
                    {
                        // A file that fails to load is logged and skipped, and the loop goes on to
                        // the next file.
                        Console.Error.WriteLine(exception);
                    }
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }
        #endregion 
        #region Event handlers
        private void _treeView_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            teacherGlobal.OnMouseDown(this, e);
        }

        private void _treeView_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            teacherGlobal.OnMouseUp(this, e);
        }

        private void _treeView_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            teacherGlobal.OnMouseMove(this, e);
            // Copies the tree's hand cursor onto the whole control while the pointer is over the
            // tree.
            this.Cursor = m_treeView.Cursor;
        }

        private void _treeView_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            teacherGlobal.OnDragOver(this, e);
        }

        private void _treeView_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            // Repaints the tree before the list fill, which may be slow.
            m_treeView.Update();
            if (e.Node != null)
            {
                try
                {
                    // The lowercased Tag has every occurrence of the lowercased startup path plus
                    // a separator removed. For example, with StartupPath C:\App and Tag
                    // C:\App\Images\Cats, the reported string is images\cats. Folders outside the
                    // startup path are reported as full lowercase paths.
                    teacherGlobal.OnFormPathSelect(this, (e.Node.Tag as string).ToLower()
                                .Replace(Application.StartupPath.ToLower() + Path.DirectorySeparatorChar, ""));
                }
                catch(Exception exception)
                {
                    Console.Error.WriteLine(exception);
                }
                // The list is filled after the path is reported, even if reporting threw.
                FillListBox(e.Node.Tag as string);
            }
        }

        private void _listBox_SelectedIndexChanged(object sender, System.EventArgs e)
        {
            if (m_listBox.SelectedItem != null)
            { 
                try
                {
                    // Reports the selected file the same way as the folder in
                    // _treeView_AfterSelect, relative to the startup path and lowercased.
                    teacherGlobal.OnFormPathSelect(this, (m_listBox.SelectedItem as GImageView.ImageInfo).path.ToLower()
                                .Replace(Application.StartupPath.ToLower() + Path.DirectorySeparatorChar, ""));
                }
                catch(Exception exception)
                {
                    Console.Error.WriteLine(exception);
                }
            }
        }

        private void _listBox_Resize(object sender, System.EventArgs e)
        {
            // Item drawing depends on the row width, so a resize repaints every row rather than
            // leaving stale thumbnails.
            m_listBox.Invalidate();
        }

        private void _listBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // While teacherGlobal.playerActive is true, only events of type Teacher.MouseEventArgs
            // are handled, and other mouse presses are ignored.
            if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            // Y is shifted by the tree's height, since the list sits below the tree within this
            // control.
            teacherGlobal.OnMouseDown(this, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, e.X, 
                    e.Y + m_treeView.Height, e.Delta));
            try
            {
                // A drag starts only on a left-button press outside the playerActive state, and
                // only over an existing item.
                if (!teacherGlobal.playerActive && (e.Button & MouseButtons.Left) != 0)
                {
                    int index = m_listBox.IndexFromPoint(e.X, e.Y);
                    if (index > -1 && index < m_listBox.Items.Count)
                    {
                        Point pt = this.PointToScreen(new Point(e.X, e.Y));
                        // The DragEventArgs carries screen coordinates and is passed to both
                        // OnDragStart and OnDragEnd. DoDragDrop returns only when the drag has
                        // finished, so OnDragEnd follows the drop.
                        DragEventArgs dargEvent = new DragEventArgs(new System.Windows.Forms.DataObject(m_listBox.Items[index]),
                            0, pt.X, pt.Y, DragDropEffects.Copy, DragDropEffects.Copy);
                        teacherGlobal.OnDragStart(this, dargEvent);
                        this.DoDragDrop(m_listBox.Items[index], DragDropEffects.Copy);
                        teacherGlobal.OnDragEnd(this, dargEvent);
                    }
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
            }
        }

        private void _listBox_MouseUp(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            teacherGlobal.OnMouseUp(this, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, e.X, e.Y + m_treeView.Height, e.Delta));
        }

        private void _listBox_MouseMove(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs)) return;
            teacherGlobal.OnMouseMove(this, new System.Windows.Forms.MouseEventArgs(e.Button, e.Clicks, e.X, e.Y + m_treeView.Height, e.Delta));
            // The cursor is reset to the default cursor while over the list.
            this.Cursor = System.Windows.Forms.Cursors.Default;
            try
            {
                // Hovering selects the item under the pointer, which raises SelectedIndexChanged
                // and reports its path. Moving off all items clears the selection.
                int index = m_listBox.IndexFromPoint(e.X, e.Y);
                if (index > -1 && index < m_listBox.Items.Count)
                    m_listBox.SelectedIndex = index;
                else
                    m_listBox.SelectedItem = null;
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
            }
        }

        private void _listBox_DragEnter(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Only ImageInfo data is accepted as a copy; any other data shows no drop effect.
            e.Effect = e.Data.GetDataPresent(typeof(V.Forms.GImageView.ImageInfo)) ?
                DragDropEffects.Copy : DragDropEffects.None;
        }

        private void _listBox_DragOver(object sender, System.Windows.Forms.DragEventArgs e)
        {
            // Passed on with Y shifted by the tree's height, in the same way as the list's mouse
            // events.
            teacherGlobal.OnDragOver(this, new System.Windows.Forms.DragEventArgs(e.Data, e.KeyState, e.X, e.Y + m_treeView.Height, e.AllowedEffect, e.Effect));
        }

        private void _listBox_MeasureItem(object sender, System.Windows.Forms.MeasureItemEventArgs e)
        {
            e.ItemHeight = c_itemHeight;
        }

        private void _listBox_DrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            try
            {
                // Each row is inset 3 pixels, with an image area above a 19-pixel label strip. For
                // example, bounds of 150x75 at (0,0) give rcImg (3,3,143,49) and rcLab
                // (3,52,143,19).
                int labHeight = 19;
                Rectangle rcImg = new Rectangle(e.Bounds.Left + 3, e.Bounds.Top + 3, e.Bounds.Width - 7, e.Bounds.Height - 7 - labHeight);
                Rectangle rcLab = new Rectangle(e.Bounds.Left + 3, e.Bounds.Bottom - 4 - labHeight, e.Bounds.Width - 7, labHeight);
                // The index is range-checked because DrawItem can be raised with an index outside
                // the items, and in that case nothing is drawn.
                GImageView.ImageInfo imgInfo = (e.Index > -1 && e.Index < m_listBox.Items.Count) ?
                    m_listBox.Items[e.Index] as GImageView.ImageInfo : null;
                if (imgInfo != null)
                {
                    int w = rcImg.Height * imgInfo.img.Width / imgInfo.img.Height;
                    int h = rcImg.Width * imgInfo.img.Height / imgInfo.img.Width;
                    // Compares aspect ratios by cross-multiplying to fit the image inside rcImg.
                    // For example, a 100x75 thumbnail in a 143x49 area gives 100*49=4900, which is
                    // less than 75*143=10725. The image is therefore drawn 49*100/75=65 wide at
                    // full height and centred with an offset of (143-65)/2=39.
                    if (imgInfo.img.Width * rcImg.Height < imgInfo.img.Height * rcImg.Width)
                        e.Graphics.DrawImage(imgInfo.img, rcImg.Left + (rcImg.Width - w) / 2,
                                rcImg.Top, w, rcImg.Height);
                    else
                        e.Graphics.DrawImage(imgInfo.img, rcImg.Left,
                                rcImg.Top + (rcImg.Height - h) / 2, rcImg.Width, h);
    
                    // Selected rows use the hotLight colours and all other rows use the selected
                    // colours, for both fill and outline.
                    Brush brush = new SolidBrush((e.State & DrawItemState.Selected
                        ) != 0 ? ControlColors.hotLightFill : ControlColors.selectedFill);
                    try { e.Graphics.FillRectangle(brush, rcLab); }
                    finally { if (brush != null) ((IDisposable)brush).Dispose(); }

                    Pen pen = new Pen((e.State & DrawItemState.Selected
                        ) != 0 ? ControlColors.hotLightDraw : ControlColors.selectedDraw);
                    try { e.Graphics.DrawRectangle(pen, rcImg); 
                          e.Graphics.DrawRectangle(pen, rcLab); }
                    finally { if (pen != null) ((IDisposable)pen).Dispose(); }

                    StringFormat format = new StringFormat();
                    try
                    {
                        format.Alignment = StringAlignment.Center;
                        format.LineAlignment = StringAlignment.Center;
                        Brush brushText = new SolidBrush(this.ForeColor);
                        // Only the file name, without its folder, is drawn centred in the label
                        // strip.
                        try { e.Graphics.DrawString(Path.GetFileName(imgInfo.path), this.Font,
                            brushText, rcLab, format); }
                        finally { if (brushText != null) ((IDisposable)brushText).Dispose(); }
                    }
                    finally { if (format != null) ((IDisposable)format).Dispose(); }
                }
            }
            catch (Exception exception)
            {
                Console.Error.WriteLine(exception);
            }
        }
        #endregion
        #region public methods
        /// <summary>
        /// Searches depth first and compares each lowercased Tag with path, so path must already be
        /// lowercase. The first match is selected, which raises AfterSelect and reloads the list.
        /// Returning true stops the search at every level.
        /// </summary>
        protected bool SelectPath(string path, TreeNodeCollection nodes)
        {
            foreach (TreeNode treeNode in nodes)
            {
                if ((treeNode.Tag as string).ToLower() == path)
                {
                    m_treeView.SelectedNode = treeNode;
                    return true;
                }
                if (SelectPath(path, treeNode.Nodes)) return true;
            }
            return false;
        }
        /// <summary>
        /// Works only on the currently loaded folder's items, so it must run after SelectPath has
        /// reloaded the list. path must be lowercase, and a match raises SelectedIndexChanged.
        /// </summary>
        protected void SelectFile(string path)
        {
            foreach (GImageView.ImageInfo imgi in m_listBox.Items)
            {
                if (imgi.path.ToLower() == path)
                {
                    m_listBox.SelectedItem = imgi;
                    break;
                }
            }
        }
        #endregion
        #region IPerformAction methods
        public void Perform(ActionType actionType, EventArgs e)
        {
            if (e is System.Windows.Forms.MouseEventArgs)
            {
                System.Windows.Forms.MouseEventArgs mouseE = e as System.Windows.Forms.MouseEventArgs;
                switch (actionType)
                {
                    case ActionType.MouseMove:
                        // MouseMove only resets the cursor and then falls through to the cursor
                        // move below.
                        this.Cursor = System.Windows.Forms.Cursors.Default;
                        break;
                    case ActionType.DragStart:
                        if (m_listBox.SelectedItem != null)
                        {
                            // Stores the current list selection as the dragged object; with no
                            // selection, nothing is stored.
                            teacherGlobal.dragedObject =
                                new System.Windows.Forms.DataObject(m_listBox.SelectedItem);
                        }
                        break;
                    case ActionType.DragOver:
                        this.Cursor = DiagramControl.cursorDragCopy;
                        break;
                    case ActionType.DragEnd:
                        // DragEnd clears the dragged object and returns before the cursor is
                        // moved.
                        teacherGlobal.dragedObject = null;
                        return;
                }
                if (mouseE != null)
                    System.Windows.Forms.Cursor.Position = this.PointToScreen(new Point(mouseE.X, mouseE.Y));
            }
            if (e is FormEventArgs)
            {
                FormEventArgs formE = e as FormEventArgs;
                switch (actionType)
                {
                    case ActionType.FormPathSelect:
                        // param is taken as relative to the startup path and lowercased for the
                        // later comparisons. A path with an extension counts as a file: its folder
                        // is selected first, then the file. For example, images\cats\tom.jpg
                        // selects the folder ...\images\cats and then tom.jpg within it.
                        string path = Path.Combine(Application.StartupPath, formE.param).ToLower();
                        bool isFilesPath = Path.HasExtension(path);
                        SelectPath(isFilesPath ? Path.GetDirectoryName(path) : path, m_treeView.Nodes);
                        if (isFilesPath)
                            SelectFile(path);
                        break;
                }
            }
        }
        #endregion
    }
}
