/*
 * Browses a folder tree in the upper pane and shows thumbnails of the selected folder's .bmp, .jpg
 * and .png files in an owner-drawn list below a splitter. setFormPath fills the tree recursively.
 * Selecting a node reports its path to vc22_w.instance, lowercased and with the executable's
 * directory removed, and then rebuilds the list through saveImageList. Mouse and drag events from
 * both child controls are forwarded to vc22_w.instance, with list Y values raised by the tree
 * height. valueChange receives actions back: it moves the cursor, sets drag data, or selects the
 * tree node and list item named by a relative path.
 */
namespace V.Forms {

  using System;
  using System.IO;
  using System.Drawing;
  using System.Windows.Forms;
  using System.ComponentModel;
  using System.Resources;

  public class vc22_t: UserControl, vc22_w.ae {

    /// <summary>
    /// Pixel height of every generated thumbnail and of every list row; each thumbnail's width is
    /// scaled from its image's aspect ratio.
    /// </summary>
    protected const int thumbnailSize = 75;

    private EventHandler m_eventViewFocused;
    public event EventHandler ViewFocused {
      add    { m_eventViewFocused += value; }
      remove { m_eventViewFocused -= value; }
    }

    /// <summary>
    /// m_listBox_DragDrop passes the dropped file list here, so handlers receive that list as
    /// sender, not this control.
    /// </summary>
    public void raiseViewFocused(object sender) {
      if (m_eventViewFocused != null) {
        m_eventViewFocused(sender, EventArgs.Empty);
      }
    }
    private IContainer m_components = null;
    private TreeView m_treeView = null;
    private Splitter m_splitter = null;
    private ListBox m_listBox = null;
    private ImageList m_imageList = null;

    private string m_currentFolder = null;

    /// <summary>
    /// Holds the tree height to restore on re-enabling the splitter; SplitterEnabled saves the live
    /// height here when disabling.
    /// </summary>
    private int m_treeViewHeight = 97;
    

    public vc22_t() {
      #region Visual form component initialization
      InitializeComponent();
      #endregion
    }

    protected override void Dispose( bool disposing ) {
      if( disposing && ( m_components != null ) ) {
        m_components.Dispose();
      }
      base.Dispose( disposing );
    }

    /// <summary>
    /// Controls are added in reverse docking order, so the tree docks first at the top, the 3-pixel
    /// splitter sits below it and the list fills the rest.
    /// </summary>
    private void InitializeComponent() {
      #region Visual form component declarations
      this.m_components = new Container();
      ResourceManager resources = new ResourceManager(typeof(vc22_t));
      this.m_treeView = new System.Windows.Forms.TreeView();
      this.m_imageList = new System.Windows.Forms.ImageList(this.m_components);
      this.m_splitter = new System.Windows.Forms.Splitter();
      this.m_listBox = new System.Windows.Forms.ListBox();
      this.SuspendLayout();
      // 
      // m_treeView
      // 
      this.m_treeView.AllowDrop = true;
      this.m_treeView.BackColor = System.Drawing.SystemColors.Window;
      this.m_treeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
      this.m_treeView.Cursor = System.Windows.Forms.Cursors.Hand;
      this.m_treeView.Dock = System.Windows.Forms.DockStyle.Top;
      this.m_treeView.HideSelection = false;
      this.m_treeView.HotTracking = true;
      this.m_treeView.ImageList = this.m_imageList;
      this.m_treeView.Location = new System.Drawing.Point(0, 0);
      this.m_treeView.Name = "m_treeView";
      this.m_treeView.Size = new System.Drawing.Size(150, 97);
      this.m_treeView.Sorted = true;
      this.m_treeView.TabIndex = 2;
      this.m_treeView.MouseDown +=new System.Windows.Forms.MouseEventHandler(m_treeView_MouseDown);
      this.m_treeView.MouseUp += new System.Windows.Forms.MouseEventHandler(m_treeView_MouseUp);
      this.m_treeView.DragOver +=new System.Windows.Forms.DragEventHandler(m_treeView_DragOver);
      this.m_treeView.AfterSelect +=new System.Windows.Forms.TreeViewEventHandler(m_treeView_AfterSelect);
      this.m_treeView.MouseMove +=new System.Windows.Forms.MouseEventHandler(m_treeView_MouseMove);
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
      this.m_listBox.Resize +=new System.EventHandler(m_listBox_Resize);
      this.m_listBox.MouseDown +=new System.Windows.Forms.MouseEventHandler(m_listBox_MouseDown);
      this.m_listBox.DragOver +=new System.Windows.Forms.DragEventHandler(m_listBox_DragOver);
      this.m_listBox.DragDrop +=new System.Windows.Forms.DragEventHandler(m_listBox_DragDrop);
      this.m_listBox.MeasureItem +=new System.Windows.Forms.MeasureItemEventHandler(m_listBox_MeasureItem);
      this.m_listBox.MouseUp +=new System.Windows.Forms.MouseEventHandler(m_listBox_MouseUp);
      this.m_listBox.MouseMove +=new System.Windows.Forms.MouseEventHandler(m_listBox_MouseMove);
      this.m_listBox.DragEnter +=new System.Windows.Forms.DragEventHandler(m_listBox_DragEnter);
      this.m_listBox.DrawItem +=new System.Windows.Forms.DrawItemEventHandler(m_listBox_DrawItem);
      this.m_listBox.SelectedIndexChanged +=new System.EventHandler(m_listBox_SelectedIndexChanged);
      // 
      // this
      // 
      this.Controls.Add(this.m_listBox);
      this.Controls.Add(this.m_splitter);
      this.Controls.Add(this.m_treeView);
      this.Name = "GImageView";
      this.Size = new System.Drawing.Size(150, 344);
      this.ResumeLayout(false);
      #endregion
    }

    public string Folder {
      get {

        return m_currentFolder;
      }
    }

    public bool SplitterEnabled {
      get {

        return m_splitter.Enabled;
      }
      set {

        if( m_splitter.Enabled == value ) return;

        // Assigns Enabled and branches on the new value: enabling restores the saved height,
        // disabling saves the current height and resets the tree to 97 pixels.
        if( m_splitter.Enabled = value ) {

          m_treeView.Height = m_treeViewHeight;
        }
        else {

          m_treeViewHeight   = m_treeView.Height;
          m_treeView.Height = 97;
        }
      }
    }

    /// <summary>
    /// Depth-first; each node shows only the folder name while Tag keeps the full path, which
    /// valueChange and selectNodeItem later match against. An unreadable directory throws out of
    /// the whole recursion, leaving only the nodes added so far.
    /// </summary>
    protected void addTreeNodes( string folderPath, TreeNodeCollection treeNodes ) {

      foreach( string pathName in Directory.GetDirectories( folderPath ) ) {

        TreeNode treeNode   = new TreeNode( Path.GetFileName( pathName ) );
                 treeNode.Tag = pathName;
        treeNodes.Add( treeNode );

        addTreeNodes( pathName, treeNode.Nodes );
      }
    }

    public void setFormPath( string formPath ) {

      try {

        Cursor.Current = Cursors.WaitCursor;

        try {

          m_treeView.SuspendLayout();

          m_treeView.Nodes.Clear();
          addTreeNodes( formPath, m_treeView.Nodes );
        }
        finally {

          m_treeView.ResumeLayout();
        }

        // Selecting the first root, the first alphabetically because the tree is sorted, fires
        // AfterSelect, which loads its images; with no subfolders the selection is cleared.
        m_treeView.SelectedNode = m_treeView.Nodes.Count > 0 ? m_treeView.Nodes[ 0 ] : null;
      }
      catch( Exception exceptionObject ) { Console.Error.WriteLine( exceptionObject ); }
      finally { Cursor.Current = Cursors.Default; }
    }

    /// <summary>
    /// Used as the thumbnail abort callback; returning false means thumbnail generation is never
    /// cancelled.
    /// </summary>
    public bool hasCacheFormImage() {

      return false;
    }

    protected void saveImageList( string folderPath ) {

      try {

        Cursor.Current = Cursors.WaitCursor;

        // Recorded before any file access, so refreshImageList retries this folder even if listing
        // it fails.
        m_currentFolder = folderPath;

        try {

          m_listBox.SuspendLayout();

          // Each old item owns its thumbnail bitmap, so it is disposed before Clear drops the
          // reference.
          foreach( GIImageItem imageItem in m_listBox.Items ) imageItem.Dispose();
          
          m_listBox.Items.Clear();
        }
        finally {

          m_listBox.ResumeLayout();
        }

        Image.GetThumbnailImageAbort getThumbnailImageAbort = new Image.GetThumbnailImageAbort( hasCacheFormImage );

        // The per-file try logs and skips an unreadable or invalid image without stopping the
        // loop.
        foreach( string imagePath in Directory.GetFiles( folderPath ) ) try {

          // Trim and ToLower make the match ignore case and surrounding spaces, so ".JPG" is
          // accepted.
          switch( Path.GetExtension( imagePath ).Trim().ToLower() ) {
          case ".bmp":
          case ".jpg":
          case ".png":
            {
              Image image = Image.FromFile( imagePath );
              // Width keeps the aspect ratio in integer math, e.g. 1600x1200 gives 1600*75/1200 =
              // 100 by 75.
              m_listBox.Items.Add( new GIImageItem(     imagePath,
                                                        image.GetThumbnailImage(
                                                          image.Width * thumbnailSize / image.Height, thumbnailSize, getThumbnailImageAbort, IntPtr.Zero ) ) );
              // Repaints after each add, so thumbnails appear one by one during a long load.
              m_listBox.Update();
              // The thumbnail is a separate image, so disposing the full-size one releases the
              // file that Image.FromFile keeps open.
              image.Dispose();
            }
            break;
          }
          continue;
        }
        catch( Exception exceptionObject ) { Console.Error.WriteLine( exceptionObject ); }
      }
      catch( Exception exceptionObject ) { Console.Error.WriteLine( exceptionObject ); }
      finally { Cursor.Current = Cursors.Default; }
    }

    /// <summary>
    /// When no folder was ever loaded, Folder is null; saveImageList then empties the list and logs
    /// the exception from Directory.GetFiles.
    /// </summary>
    public void refreshImageList() {

      saveImageList( Folder );
    }

    protected void m_treeView_MouseDown( Object source, MouseEventArgs mouseEvent ) {

      // Tree coordinates need no shift because the tree is docked at the control's top edge.
      vc22_w.instance.mouseDown( this, mouseEvent );
    }

    protected void m_treeView_MouseUp( Object source, MouseEventArgs mouseEvent ) {

      vc22_w.instance.mouseUp( this, mouseEvent );
    }

    protected void m_treeView_MouseMove( Object source, MouseEventArgs mouseEvent ) {

      vc22_w.instance.mouseMove( this, mouseEvent );
      // Copies the tree's Hand cursor onto the control after vc22_w.instance has handled the move.
      this.Cursor = m_treeView.Cursor;
    }

    protected void m_treeView_DragOver( Object source, DragEventArgs mouseEvent ) {

      vc22_w.instance.dragOver( this, mouseEvent );
    }

    protected void m_treeView_AfterSelect( Object source, TreeViewEventArgs mouseEvent ) {

      // Repaints the new selection before the possibly slow image load below.
      m_treeView.Update();

      if( mouseEvent.Node != null ) {

        try {

          // Reports a relative, lowercased path, e.g. Tag "C:\App\Forms\Main" with the executable
          // in "C:\App" becomes "forms\main". A failure here is logged and does not stop the image
          // load.
          vc22_w.instance.valueChange( this, ( mouseEvent.Node.Tag as string ).ToLower().Replace( Path.GetDirectoryName( Application.ExecutablePath ).ToLower() + Path.DirectorySeparatorChar, "" ) );
        }
        catch( Exception exceptionObject ) { Console.Error.WriteLine( exceptionObject ); }

        saveImageList( mouseEvent.Node.Tag as string );
      }
    }

    /// <summary>
    /// Uses the same relative-path conversion as the tree, applied to the item's image file.
    /// </summary>
    protected void m_listBox_SelectedIndexChanged( Object source, EventArgs emptyValue ) {

      if( m_listBox.SelectedItem != null ) try {

        vc22_w.instance.valueChange( this, ( m_listBox.SelectedItem as GIImageItem ).ImagePath.ToLower().Replace( Path.GetDirectoryName( Application.ExecutablePath ).ToLower() + Path.DirectorySeparatorChar, "" ) );
      }
      catch( Exception exceptionObject ) { Console.Error.WriteLine( exceptionObject ); }
    }

    /// <summary>
    /// Rows are drawn to the list's width, so a resize needs a full repaint.
    /// </summary>
    protected void m_listBox_Resize( Object source, EventArgs emptyValue ) {

      m_listBox.Invalidate();
    }

    protected void m_listBox_MouseDown( Object source, MouseEventArgs mouseEvent ) {

      // In design state only synthetic vc22_w.GIMouseEventArgs events are processed; real mouse
      // presses are ignored.
      if( vc22_w.instance.isDesignState()
          && !( mouseEvent is vc22_w.GIMouseEventArgs ) ) return;

      // Adds the tree height to Y to express the point relative to this control rather than the
      // list.
      vc22_w.instance.mouseDown( this, new MouseEventArgs(    mouseEvent.Button,
                                                              mouseEvent.Clicks,
                                                              mouseEvent.X,
                                                              mouseEvent.Y + m_treeView.Height,
                                                              mouseEvent.Delta ) );

      try {
        // Outside design state, a left press over an item starts dragging that item.
        if( !vc22_w.instance.isDesignState()
            && ( mouseEvent.Button & MouseButtons.Left ) != 0 ) {

          int itemIndex = m_listBox.IndexFromPoint( mouseEvent.X, mouseEvent.Y );
          // IndexFromPoint returns -1 when no item is under the point.
          if( itemIndex > -1 && itemIndex < m_listBox.Items.Count ) {

            Point mousePoint = base.PointToScreen( new Point( mouseEvent.X, mouseEvent.Y ) );
            // This event object only carries the item and screen position to dragStart and
            // dragEnd; DoDragDrop blocks until the drag finishes, so dragEnd runs afterwards.
            DragEventArgs dragEvent = new DragEventArgs( new DataObject( m_listBox.Items[ itemIndex ] ),
                                                                         0,
                                                                         mousePoint.X, mousePoint.Y,
                                                                         DragDropEffects.Copy,
                                                                         DragDropEffects.Copy );

            vc22_w.instance.dragStart( this, dragEvent, String.Empty );
            base.DoDragDrop(    m_listBox.Items[ itemIndex ],
                                DragDropEffects.Copy );
            vc22_w.instance.dragEnd( this, dragEvent );
          }
        }
      }
      catch( Exception exceptionObject ) { Console.Error.WriteLine( exceptionObject ); }
    }

    /// <summary>
    /// Unlike press and move, releases are forwarded even in design state.
    /// </summary>
    protected void m_listBox_MouseUp( Object source, MouseEventArgs mouseEvent ) {

      vc22_w.instance.mouseUp( this, new MouseEventArgs(  mouseEvent.Button,
                                                          mouseEvent.Clicks,
                                                          mouseEvent.X,
                                                          mouseEvent.Y + m_treeView.Height,
                                                          mouseEvent.Delta ) );
    }

    protected void m_listBox_MouseMove( Object source, MouseEventArgs mouseEvent ) {

      if( vc22_w.instance.isDesignState()
          && !( mouseEvent is vc22_w.GIMouseEventArgs ) ) return;

      vc22_w.instance.mouseMove( this, new MouseEventArgs(    mouseEvent.Button,
                                                              mouseEvent.Clicks,
                                                              mouseEvent.X,
                                                              mouseEvent.Y + m_treeView.Height,
                                                              mouseEvent.Delta ) );
      // Hovering selects the item under the pointer, which fires SelectedIndexChanged and reports
      // its path; hovering over empty space clears the selection.
      this.Cursor = Cursors.Default;

      try {
        int itemIndex = m_listBox.IndexFromPoint( mouseEvent.X, mouseEvent.Y );
        if( itemIndex > -1 && itemIndex < m_listBox.Items.Count ) {

          m_listBox.SelectedIndex = itemIndex;
        }
        else {

          m_listBox.SelectedItem = null;
        }
      }
      catch( Exception exceptionObject ) { Console.Error.WriteLine( exceptionObject ); }
    }

    protected void m_listBox_DragEnter( Object source, DragEventArgs mouseEvent ) {

      // Accepts items dragged from this list, whose data object holds a GIImageItem, or files from
      // the shell, and only as a copy.
      mouseEvent.Effect =
          mouseEvent.Data.GetDataPresent( typeof( GIImageItem ) )
          || mouseEvent.Data.GetDataPresent( DataFormats.FileDrop ) ?

              DragDropEffects.Copy : DragDropEffects.None;
    }

    protected void m_listBox_DragOver( Object source, DragEventArgs mouseEvent ) {

      vc22_w.instance.dragOver( this, new DragEventArgs( mouseEvent.Data,
                                                         mouseEvent.KeyState,
                                                         mouseEvent.X,
                                                         mouseEvent.Y + m_treeView.Height,
                                                         mouseEvent.AllowedEffect,
                                                         mouseEvent.Effect ) );
    }

    /// <summary>
    /// Only file drops are acted on, by raising ViewFocused; dropped list items are accepted by
    /// DragEnter but ignored here.
    /// </summary>
    protected void m_listBox_DragDrop( Object source, DragEventArgs mouseEvent ) {

      try {
        if( mouseEvent.Data.GetDataPresent( DataFormats.FileDrop ) ) {

          raiseViewFocused( mouseEvent.Data.GetData( DataFormats.FileDrop ) );
        }
      }
      catch( Exception exceptionObject ) { Console.Error.WriteLine( exceptionObject ); }
    }

    protected void m_listBox_MeasureItem( Object source, MeasureItemEventArgs mouseEvent ) {

      // Variable draw mode is set, yet every row gets the same height.
      mouseEvent.ItemHeight = thumbnailSize;
    }

    protected void m_listBox_DrawItem( Object source, DrawItemEventArgs mouseEvent ) {

      try {
        int infoHeight = 19;

        // For a 150x75 row at the top: the thumbnail box is 143x49 at (3,3) and the name strip is
        // 143x19 at y = 75-4-19 = 52.
        Rectangle thumbnailRect = new Rectangle(   mouseEvent.Bounds.Left + 3,
                                                   mouseEvent.Bounds.Top + 3,
                                                   mouseEvent.Bounds.Width - 7,
                                                   mouseEvent.Bounds.Height - 7 - infoHeight );

        Rectangle nameRect      = new Rectangle(   mouseEvent.Bounds.Left + 3,
                                                   mouseEvent.Bounds.Bottom - 4 - infoHeight,
                                                   mouseEvent.Bounds.Width - 7,
                                                   infoHeight );

        // Index is -1 when an empty list is painted; nothing is drawn then.
        GIImageItem imageItem = mouseEvent.Index > -1 && mouseEvent.Index < m_listBox.Items.Count ? m_listBox.Items[ mouseEvent.Index ] as GIImageItem : null;

        if( imageItem != null ) {

          Int32 width  = thumbnailRect.Height * imageItem.Image.Width / imageItem.Image.Height,
                height = thumbnailRect.Width * imageItem.Image.Height / imageItem.Image.Width;

          // Compares aspect ratios by cross-multiplying. A 100x75 thumbnail in 143x49: 100*49 <
          // 75*143, so it fits the height with width 49*100/75 = 65, centered at x+39.
          if( imageItem.Image.Width * thumbnailRect.Height <
              imageItem.Image.Height * thumbnailRect.Width ) {

            mouseEvent.Graphics.DrawImage( imageItem.Image,  thumbnailRect.Left + ( thumbnailRect.Width - width ) / 2,
                                                             thumbnailRect.Top,
                                                             width,
                                                             thumbnailRect.Height );
          }
          else {

            mouseEvent.Graphics.DrawImage( imageItem.Image,  thumbnailRect.Left,
                                                             thumbnailRect.Top + ( thumbnailRect.Height - height ) / 2,
                                                             thumbnailRect.Width,
                                                             height );
          }

          // Selected rows use the selected colours from vc22_u for the name strip and borders.
          using( Brush backgroundBrush = new SolidBrush( ( mouseEvent.State & DrawItemState.Selected ) != 0 ? vc22_u.infoSelectedAreaColor : vc22_u.infoAreaColor ) ) {

            mouseEvent.Graphics.FillRectangle( backgroundBrush, nameRect );
          }

          using( Pen borderPen = new Pen( ( mouseEvent.State & DrawItemState.Selected ) != 0 ? vc22_u.infoSelectedAreaBorderColor : vc22_u.infoAreaBorderColor ) ) {

            mouseEvent.Graphics.DrawRectangle( borderPen, thumbnailRect );
            mouseEvent.Graphics.DrawRectangle( borderPen, nameRect );
          }

          using( StringFormat stringFormat = new StringFormat() ) {

            stringFormat.Alignment     = StringAlignment.Center;
            stringFormat.LineAlignment = StringAlignment.Center;
            
            using( Brush brushFromColor = new SolidBrush( this.ForeColor ) ) {

              // Shows the file name without extension, centered both ways in the name strip.
              mouseEvent.Graphics.DrawString( Path.GetFileNameWithoutExtension( imageItem.ImagePath ), Font, brushFromColor, nameRect, stringFormat );
            }
          }
        }
      }
      catch( Exception error ) { Console.Error.WriteLine( error ); }
    }

    /// <summary>
    /// Depth-first search that compares the lowercased Tag with selectedFolder, so callers must
    /// pass a lowercased path. Setting SelectedNode fires AfterSelect, which reloads the list.
    /// </summary>
    protected bool selectNodeItem( string selectedFolder, TreeNodeCollection treeNodes ) {

      foreach( TreeNode treeNode in treeNodes ) {

        if( ( treeNode.Tag as string ).ToLower() == selectedFolder ) {

          m_treeView.SelectedNode = treeNode;

          return true;
        }

        if( selectNodeItem( selectedFolder, treeNode.Nodes ) ) return true;
      }

      return false;
    }

    /// <summary>
    /// Needs an exact match of the full lowercased path; only the first match is selected.
    /// </summary>
    protected void selectImageItem( string selectedFolder ) {

      foreach( GIImageItem imageItem in m_listBox.Items )
        if( imageItem.ImagePath.ToLower() == selectedFolder ) {

          m_listBox.SelectedItem = imageItem;

          break;
        }
    }

    public void valueChange( vc22_w.ActionType actionType, EventArgs eventArgs ) {

      if( eventArgs is MouseEventArgs ) {

        MouseEventArgs mouseEvent = eventArgs as MouseEventArgs;

        switch( actionType ) {
        case vc22_w.ActionType.MouseMove:
          {
            this.Cursor = Cursors.Default;
          }
          break;
        // Hands the currently selected list item to vc22_w.instance as the drag payload.
        case vc22_w.ActionType.DragStart:
          if( m_listBox.SelectedItem != null ) {

            vc22_w.instance.setDragData( new DataObject( m_listBox.SelectedItem ) );
          }
          break;
        case vc22_w.ActionType.DragOver:
          this.Cursor = vc22_d.cursorDragCopy;
          break;
        case vc22_w.ActionType.DragEnd:
          // Returns early, skipping the cursor move and the navigation check below.
          vc22_w.instance.setDragData( null );
          return;
        }
        if( mouseEvent != null ) {
          // Treats the event's X and Y as control-relative and moves the system cursor there.
          Cursor.Position = this.PointToScreen( new Point( mouseEvent.X,
                                                           mouseEvent.Y ) );
        }
      }

      if( eventArgs is vc22_w.GINavigationEventArgs ) {

        vc22_w.GINavigationEventArgs navigationEvent = eventArgs as vc22_w.GINavigationEventArgs;

        switch( actionType ) {
        case vc22_w.ActionType.FormPathSelect:
          {
            // param is relative to the executable's directory; the result is lowercased to match
            // the lowercase comparisons in selectNodeItem and selectImageItem.
            String parsedPath = Path.Combine( Path.GetDirectoryName( Application.ExecutablePath ), navigationEvent.param ).ToLower();

            // Any path with an extension counts as a file, e.g. "forms\main\logo.png" selects
            // folder "forms\main" and then that item.
            Boolean isFile = Path.HasExtension( parsedPath );

            // The node selection reloads the list synchronously through AfterSelect, so
            // selectImageItem sees the new folder's items; if the node was already selected the
            // list already holds them.
            selectNodeItem( isFile ? Path.GetDirectoryName( parsedPath ) : parsedPath, m_treeView.Nodes );
            if( isFile )

              selectImageItem( parsedPath );
          }
          break;
        }
      }
    }

    /// <summary>
    /// One list row: the image's full path and its thumbnail, which the item owns and releases in
    /// Dispose.
    /// </summary>
    public class GIImageItem: IDisposable {

      private String m_imagePath = null;
      private Image  m_image     = null;

      public GIImageItem( String imagePath, Image image ) {

        m_imagePath = imagePath;
        m_image     = image;
      }

      public void Dispose() {

        if( m_image != null ) m_image.Dispose();
      }

      public String ImagePath {
        get {

          return m_imagePath;
        }
      }

      public Image Image {
        get {

          return m_image;
        }
      }
    }
  }
}
