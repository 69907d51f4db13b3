/*
 * Implements a scrollable, owner-drawn property panel that shows collapsible categories of typed
 * property rows, each bound through a VIPropertyWraper to a class ID and property ID.
 * BuildProperties walks the core's property enumeration, groups consecutive entries into Category
 * objects and creates one row subclass per addin code. Every add or remove calls Update, which
 * recomputes vertical offsets through UpdateSize unless BeginUpdate has suspended it. Mouse events
 * are hit-tested to a category or row, passed to that item, and reported to Teacher.teacherGlobal
 * in item-relative coordinates so that Perform can replay them. Text and slider rows edit through
 * one shared TextBox opened by EditActivate and committed by EditDeactivate; other rows open menus
 * or popup type editors.
 */
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing.Design;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using VForms = V.Forms.Properties.Resources;

namespace V.Forms
{
	public class VPropertyPanel : VScrollPanel, Teacher.VIPerformAction, VItemIDConverter
	{
		/// <summary>
		/// Action names used when reporting property-enter events to Teacher; Perform compares a
		/// recorded name against these two fields to decide whether to replay a text-box commit or
		/// a file-open choice.
		/// </summary>
		protected static readonly string m_textBoxID = "0x01";
		protected static readonly string m_openFileDlgID = "0x02";
		/// <summary>
		/// Borderless, top-most layered window that previews an image file next to the cursor. Show
		/// loads and caches the image for one file name, and a one-second timer hides the window
		/// unless another Show call restarts the countdown first.
		/// </summary>
		public class ImageTooltip : Form
		{
			/// <summary>
			/// Control that gets the focus back right after the tooltip is first shown, so the
			/// popup does not keep keyboard focus.
			/// </summary>
			private Control m_parent;
			private Bitmap m_bmp;
			/// <summary>
			/// File currently shown; Show compares against it so repeated hovers over the same
			/// entry skip loading and rebuilding the bitmap.
			/// </summary>
			private string m_fileName;
			/// <summary>
			/// Hide timer; InitializeComponent sets it to 1000 ms, disabled, with _timer_Tick as
			/// its handler.
			/// </summary>
			private System.Windows.Forms.Timer m_timer = new System.Windows.Forms.Timer();
			///////////////////////////////////////////////////////////////////
			#region ImageTooltip: Construction and Destruction
			public ImageTooltip(Control parent)
			{
				InitializeComponent();
				m_parent = parent;
			}
			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
			}
			#endregion

			/// <summary>
			/// Sets the layered extended style when the window is created; Show then applies the
			/// composed bitmap through VCoreAPI.SetBackground with alpha 255.
			/// </summary>
			protected override CreateParams CreateParams
			{
				get
				{
					CreateParams cp = base.CreateParams;
					cp.ExStyle |= 0x80000; // WS_EX_LAYERED
					return cp;
				}
			}
			///////////////////////////////////////////////////////////////////
			#region ImageTooltip: Designer generated code
			private void InitializeComponent()
			{
				this.SuspendLayout();
				m_timer.Enabled = false;
				m_timer.Interval = 1000;
				m_timer.Tick += new EventHandler(_timer_Tick);

				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
				this.BackColor = VToolStripRenderer.toolStripRenderer.frameColor;
				this.BackgroundImageLayout = ImageLayout.None;
				this.ClientSize = new System.Drawing.Size(10, 10);
				this.ControlBox = false;
				this.FormBorderStyle = FormBorderStyle.None;
				this.MaximizeBox = false;
				this.MinimizeBox = false;
				this.Name = "ImageTooltip";
				this.ShowIcon = false;
				this.ShowInTaskbar = false;
				this.SizeGripStyle = SizeGripStyle.Hide;
				this.StartPosition = FormStartPosition.CenterScreen;
				this.Text = "ImageTooltip";
				this.TopMost = true;

				this.ResumeLayout(false);
			}
			#endregion

			#region ImageTooltip: Event callbacks overloaded
			/// <summary>
			/// Draws a one-pixel black frame just inside the client area, then stretches the cached
			/// bitmap over the whole client rectangle when one is loaded.
			/// </summary>
			protected override void OnPaint(PaintEventArgs e)
			{
				try
				{
					e.Graphics.DrawRectangle(Pens.Black, 0, 0, this.ClientRectangle.Width - 1, this.ClientRectangle.Height - 1);
					if (m_bmp != null)
						e.Graphics.DrawImage(m_bmp, this.ClientRectangle);
				}
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			#endregion

			#region ImageTooltip: Internal routines
			/// <summary>
			/// Composes the image onto a fresh copy of the circle_ttip resource: every background
			/// pixel keeps its own alpha but takes the renderer's back colour, then the image is
			/// scaled to fit while keeping its aspect ratio and is centred along the other axis. A
			/// null or zero-sized bitmap, or any exception, returns the input bitmap unchanged.
			/// </summary>
			protected Bitmap AddBkgToBmp(Bitmap bmp)
			{
				try
				{ if ((bmp != null) && (bmp.Width > 0) && (bmp.Height > 0))
					{ Bitmap backImg = new Bitmap(VForms.circle_ttip);
						if (backImg != null)
						{
							Color bg = VToolStripRenderer.toolStripRenderer.backColor;
							int backW = backImg.Width;
							int backH = backImg.Height;
							// Recolours the resource pixel by pixel, so its shape comes only from
							// the alpha channel and its colour always follows the current
							// renderer.
							for (int y = 0; y < backH; y++)
								for (int x = 0; x < backW; x++)
								backImg.SetPixel(x, y, Color.FromArgb(backImg.GetPixel(x, y).A, bg));
							using (Graphics g = Graphics.FromImage(backImg))
							{
								int imgW = bmp.Width;
								int imgH = bmp.Height;
								// Fit example: a 64x64 background and a 200x100 image give w =
								// 64*200/100 = 128 and h = 64*100/200 = 32; since 200*64 is not
								// less than 100*64, the image is drawn 64 wide and 32 high at y =
								// (64-32)/2 = 16.
								int w = backH * imgW / imgH;
								int h = backW * imgH / imgW;
								// A relatively taller image (imgW/imgH below backW/backH) fills
								// the full height and is centred horizontally instead.
								if (imgW * backH < imgH * backW) g.DrawImage(bmp, (backW - w) / 2, 0, w, backH);
								else g.DrawImage(bmp, 0, (backH - h) / 2, backW, h);
							}
							return backImg;
				} } }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
				// Reached when the input was null, empty, or composing failed.
				return bmp;
			}
			/// <summary>
			/// Copies the file's image into a new Bitmap; a read or decode failure is logged and
			/// gives null.
			/// </summary>
			protected Bitmap LoadImage(string fileName)
			{
				try { return new Bitmap(Image.FromFile(fileName)); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
				return null;
			}
			/// <summary>
			/// Shows the preview for a file name, or hides the window when the name is null, empty,
			/// missing on disk or unloadable. The short-circuit condition loads only when the name
			/// differs from the cached one: the file is loaded, black is turned into transparency
			/// by VToolStripRenderer.ARGBtoAlpha, the background is added, and the result lands in
			/// m_bmp.
			/// </summary>
			public void Show(string fileName)
			{
				try
				{
					// Stops the hide countdown first so a pending tick cannot hide the window in
					// the middle of a refresh.
					m_timer.Enabled = false;
					if ((fileName != null) && (fileName.Length > 0)
						&& ((m_fileName == fileName)
						|| (File.Exists(fileName)
						&& ((m_bmp = AddBkgToBmp(VToolStripRenderer.ARGBtoAlpha(LoadImage(fileName), Color.Black))) != null))))
					{
						BackColor = VToolStripRenderer.toolStripRenderer.frameColor;
						// Moves the window 15 pixels right of the cursor on every call, so it
						// follows the pointer from entry to entry.
						Location = new Point(Cursor.Position.X + 15, Cursor.Position.Y);
						// Size and layered background are only redone when the file differs from
						// the one already shown.
						if (m_fileName != fileName)
						{
							m_fileName = fileName;
							Size = m_bmp.Size;
							VCoreAPI.SetBackground(this, m_bmp, 255);
						}
						// Showing the form takes focus, so focus is handed back to the parent
						// control right after.
						if (!Visible)
						{
							base.Show();
							if (m_parent != null)
								m_parent.Focus();
						}
						Invalidate();
						Update();
						// Restarts the one-second countdown; while the pointer keeps moving over
						// entries, Show keeps being called and the preview stays up.
						m_timer.Interval = 1000;
						m_timer.Enabled = true;
					}
					else if (Visible) Hide();
				}
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			/// <summary>
			/// Answers every non-client hit test with the caption code, so Windows treats a press
			/// anywhere on the form as a press on its title bar.
			/// </summary>
			protected override void WndProc(ref Message m)
			{
				try
				{ if (m.Msg == 0x84/*WM_NCHITTEST*/)
					{
						m.Result = new IntPtr(2) /*HTCAPTION*/; // Just treat any part of the form as being caption
						// Returning before base.WndProc stops the default handling from replacing
						// the result set here.
						return;
					} }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
				base.WndProc(ref m);
			}
			#endregion
			/// <summary>
			/// Runs once per Show: the timer switches itself off and hides the window.
			/// </summary>
			private void _timer_Tick(object sender, EventArgs e)
			{
				try
				{
					m_timer.Enabled = false;
					Hide();
				}
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
		}

		/// <summary>
		/// Base for anything the panel's HitTest can return. The panel passes mouse events here,
		/// and a true return means the item consumed the event, so the panel skips its base
		/// handling. id, offset, classID and propID let Teacher address the item and convert
		/// coordinates; the defaults here identify nothing.
		/// </summary>
		public class Item
		{
			public Item()
			{
			}

			public virtual string id { get { return string.Empty; } }
			public virtual Point offset { get { return Point.Empty; } }
			public virtual ulong classID { get { return 0; } }
			public virtual int propID { get { return 0; } }

			/// <summary>
			/// Mouse hooks all default to not consuming the event.
			/// </summary>
			public virtual bool OnMouseDown(MouseEventArgs e) { return false; }
			public virtual bool OnMouseUp(MouseEventArgs e) { return false; }
			public virtual bool OnMouseMove(MouseEventArgs e) { return false; }
			public virtual bool OnMouseWheel(MouseEventArgs e) { return false; }
			public virtual bool OnMouseEnter(EventArgs e) { return false; }
			public virtual bool OnMouseLeave(EventArgs e) { return false; }

			/// <summary>
			/// Clears transient hover and click state; Perform calls it on a Teacher reset.
			/// </summary>
			public virtual void Reset() { }
		}
		/// <summary>
		/// Collapsible group of rows. Constructing one adds it to the panel's categories list and
		/// Dispose removes it, so lifetime and list membership stay in step. Its height is the
		/// caption plus, when expanded, the summed row heights and a border.
		/// </summary>
		public class Category : Item, IDisposable
		{
			protected VPropertyPanel m_propertyPanel;
			protected string m_text = string.Empty;
			protected string m_langID;
			/// <summary>
			/// -1 means no number is appended to the caption; any value from 0 upwards is added
			/// after a space.
			/// </summary>
			protected int m_postID = -1;
			/// <summary>
			/// New categories start collapsed; AddCategory expands them again when their caption
			/// key was saved by Clear.
			/// </summary>
			protected bool m_collapsed = true;
			/// <summary>
			/// A simple caption is drawn as plain text and can never collapse; the collapsed getter
			/// returns false for it.
			/// </summary>
			protected bool m_simpleCaption;
			protected bool m_selected;
			/// <summary>
			/// A pending caption click, armed on press and cancelled when the pointer moves
			/// vertically by 3 pixels or more.
			/// </summary>
			protected bool m_click;
			/// <summary>
			/// Y of the press that armed the click.
			/// </summary>
			protected int m_first;
			/// <summary>
			/// m_y is the category's top in content coordinates and m_dy its full height; both are
			/// set by UpdateSize.
			/// </summary>
			protected int m_y;
			protected int m_dy;
			/// <summary>
			/// Pixel sizes shared by all categories: the frame border and the caption height.
			/// </summary>
			protected static int m_border = 2;
			protected static int m_caption = 18;
			/// <summary>
			/// Rows in display order; rows add and remove themselves from this list.
			/// </summary>
			protected List<CategoryItem> m_items = new List<CategoryItem>();

			/// <summary>
			/// The category adds itself to the panel and asks for a relayout; a failure there is
			/// logged, leaving the object built but possibly not listed.
			/// </summary>
			public Category(VPropertyPanel _propertyPanel, string _text, string _langID, int _postID)
			{
				m_propertyPanel = _propertyPanel;
				m_text = _text;
				m_langID = _langID;
				m_postID = _postID;

				try {
					propertyPanel.categories.Add(this);
					propertyPanel.Update(this);
				} catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			/// <summary>
			/// Disposes every row first (each removes itself from items), then leaves the panel's
			/// list and relayouts; m_propertyPanel is cleared last, so the category cannot be used
			/// afterwards.
			/// </summary>
			public void Dispose()
			{
				Clear();
				try {
					propertyPanel.categories.Remove(this);
					propertyPanel.Update(this);
				} catch (Exception exception) { Console.Error.WriteLine(exception); }
				m_propertyPanel = null;
			}

			/// <summary>
			/// The id is the unsigned hash of the caption key, as text, so two categories with the
			/// same text and post number share an id.
			/// </summary>
			public override string id { get { return (((uint)(ToString().GetHashCode()))).ToString(); } }
			/// <summary>
			/// Top-left of the category in panel client coordinates including scroll; Teacher
			/// events for it are stored relative to this point.
			/// </summary>
			public override Point offset { get { return ClientRectangle(propertyPanel.DisplayRectangle).Location; } }
			public VPropertyPanel propertyPanel { get { return m_propertyPanel; } }
			/// <summary>
			/// The setter ignores simple-caption categories and unchanged values; a real change
			/// relayouts the whole panel because every category below moves.
			/// </summary>
			public bool collapsed
			{
				get { return !m_simpleCaption && m_collapsed; }
				set
				{
					try {
						if (m_simpleCaption || (m_collapsed == value))
							return;
						m_collapsed = value;
						propertyPanel.Update(this);
					} catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// Switching caption style relayouts because it also changes whether the category
			/// counts as collapsed.
			/// </summary>
			public bool simpleCaption
			{
				get { return m_simpleCaption; }
				set
				{
					try {
						if (m_simpleCaption == value)
							return;
						m_simpleCaption = value;
						propertyPanel.Update(this);
					} catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// Only the caption strip is invalidated, since hover highlighting does not change the
			/// layout.
			/// </summary>
			public bool selected
			{
				get { return m_selected; }
				set
				{
					try {
						if (m_selected == value)
							return;
						m_selected = value;
						propertyPanel.Invalidate(CaptionRectangle(propertyPanel.DisplayRectangle));
					} catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}

			public List<CategoryItem> items { get { return m_items; } }


			/// <summary>
			/// Caption key used by the instance ToString and by BuildProperties to decide whether a
			/// property starts a new category. Example: ("Light", 2) gives "Light 2" and ("Light",
			/// -1) gives "Light".
			/// </summary>
			static public string ToString(string text, int postID) { return text + (postID > -1 ? " " + postID : string.Empty); }
			public override string ToString() { return ToString(m_text, m_postID); }
			/// <summary>
			/// Translates the caption through Language, keyed by m_langID with the raw text as
			/// fallback, then appends the same post number as ToString.
			/// </summary>
			public virtual string ToStringTranslated() { return (Language.languageGlobal.GetPropertyCategory(m_langID, m_text) + (m_postID > -1 ? " " + m_postID : string.Empty)); }

			/// <summary>
			/// Walks backwards because each row's Dispose removes it from items; a forward walk
			/// would skip every other row.
			/// </summary>
			public void Clear()
			{
				try
				{ for (int i = items.Count - 1; i >= 0; i--)
						items[i].Dispose(); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}

			/// <summary>
			/// Each Add method only constructs a row type; the row's constructor adds it to this
			/// category and relayouts, so nothing else is needed here.
			/// </summary>
			public void AddCheckItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new CheckItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddCheckButtonItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new CheckButtonItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddColorSwatchItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new ColorSwatchItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddSliderItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new SliderItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddTextItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new TextItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddTextComboBoxItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new TextComboBoxItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddComboBoxItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new ComboBoxItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddTextBoxItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new TextBoxItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddToolButtonItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new ToolButtonItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddFileOpenButtonItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new FileOpenButtonItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddFileSaveButtonItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new FileSaveButtonItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddChoiceButtonItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new ChoiceButtonItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddFontItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new FontItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddListBoxItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new ListBoxItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddValReadOnlyItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new ValReadOnlyItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddCtrlValItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new CtrlValItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
			public void AddLabelItem(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
			{
				try { new LabelItem(this, cid, id, wraper, type, dim, text, langID, postID); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}

			/// <summary>
			/// Stores y as the category's top and returns its height. Rows are stacked from 0
			/// relative to the display area, each getting the running total as its offset. Example:
			/// expanded with two 21-pixel rows gives 21 + 21 + 2 + 18 + 1 = 63; collapsed gives 18
			/// + 1 = 19.
			/// </summary>
			public int UpdateSize(int y)
			{
				try
				{
					m_y = y;
					m_dy = 0;
					if (!collapsed)
					{
						foreach (CategoryItem item in items)
							m_dy += item.UpdateSize(m_dy);
						m_dy += m_border;
					}
					// The caption and one spacing pixel are always counted, collapsed or not.
					m_dy += m_caption + 1;
				}
				catch (Exception exception) { Console.Error.WriteLine(exception); }
				return m_dy;
			}
			/// <summary>
			/// Turns the panel display rectangle into this category's full band, adding the scroll
			/// position, which the panel keeps at zero or below.
			/// </summary>
			public Rectangle ClientRectangle(Rectangle rc)
			{
				rc.Y += m_y + propertyPanel.scrollPosition;
				rc.Height = m_dy;
				return rc;
			}
			/// <summary>
			/// Area the rows are laid out in: it starts one pixel above the caption bottom and is
			/// shrunk by the border on every side. Example: m_y 0, scroll 0 and m_dy 63 give Y 17
			/// and height 45, then Y 19 and height 41 after the inset, 4 pixels narrower.
			/// </summary>
			public Rectangle DisplayRectangle(Rectangle rc)
			{
				rc.Y += m_y + m_caption - 1 + propertyPanel.scrollPosition;
				rc.Height = m_dy - m_caption;
				rc.Inflate(-m_border, -m_border);
				return rc;
			}
			/// <summary>
			/// Caption strip is 17 pixels high and inset by a quarter of that on each side: 17/4 =
			/// 4, so X moves 4 right and the width drops by 8.
			/// </summary>
			public Rectangle CaptionRectangle(Rectangle rc)
			{
				rc.Y += m_y + propertyPanel.scrollPosition;
				rc.Height = m_caption - 1;
				rc.Width -= rc.Height / 4 * 2;
				rc.X += rc.Height / 4;
				return rc;
			}
			/// <summary>
			/// Returns false once this category starts below the clip so the panel stops drawing
			/// the rest; a category entirely above returns true to keep going. Rows are drawn
			/// before the frame and caption, so those lines paint over row edges.
			/// </summary>
			public bool Draw(Graphics g, Rectangle rc)
			{
				try
				{
					Rectangle item_rc = ClientRectangle(rc);
					if (item_rc.Top > rc.Bottom) return false;
					if (item_rc.Bottom < rc.Top) return true;
					if (!collapsed)
						foreach (CategoryItem item in items)
							if (!item.Draw(g, rc))
								break;
					// Frame around the category
					Rectangle caption_rc = CaptionRectangle(rc);
					// One pixel narrower so the right frame line falls inside the band.
					item_rc.Width -= 1;
					// A collapsed frame is a short bracket around the middle half of the caption;
					// an expanded one runs from the caption's middle down to two pixels above the
					// band bottom.
					if (collapsed)
					{
						item_rc.Y += caption_rc.Height / 4;
						item_rc.Height = caption_rc.Height / 2;
					}
					else
					{
						item_rc.Y += caption_rc.Height / 2;
						item_rc.Height -= caption_rc.Height / 2 + 2;
					}
					// Horizontal edges next to the caption are only short stubs of 17/4 - 1 = 3
					// pixels at each end, leaving room for the caption button between them.
					int corner = caption_rc.Height / 4 - 1;
					g.DrawLine(VToolStripRenderer.toolStripRenderer.buttonDarkPen, item_rc.Left + 1, item_rc.Top, item_rc.Left + corner, item_rc.Top);
					g.DrawLine(VToolStripRenderer.toolStripRenderer.buttonDarkPen, item_rc.Right - 1, item_rc.Top, item_rc.Right - corner, item_rc.Top);
					g.DrawLine(VToolStripRenderer.toolStripRenderer.buttonDarkPen, item_rc.Left, item_rc.Top, item_rc.Left, item_rc.Bottom);
					g.DrawLine(VToolStripRenderer.toolStripRenderer.buttonDarkPen, item_rc.Right, item_rc.Top, item_rc.Right, item_rc.Bottom);
					if (collapsed)
					{
						g.DrawLine(VToolStripRenderer.toolStripRenderer.buttonDarkPen, item_rc.Left + 1, item_rc.Bottom, item_rc.Left + corner, item_rc.Bottom);
						g.DrawLine(VToolStripRenderer.toolStripRenderer.buttonDarkPen, item_rc.Right - 1, item_rc.Bottom, item_rc.Right - corner, item_rc.Bottom);
					}
					else g.DrawLine(VToolStripRenderer.toolStripRenderer.buttonDarkPen, item_rc.Left + 1, item_rc.Bottom, item_rc.Right - 1, item_rc.Bottom);
					// Caption
					if (simpleCaption)
					{
						// Simple captions are plain text without a button or +/- marker.
						item_rc = caption_rc;
						using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
						{
							sf.LineAlignment = StringAlignment.Center;
							sf.Trimming = StringTrimming.EllipsisCharacter;
							item_rc.Inflate(-2, 0);
							if (item_rc.Width > 0)
								g.DrawString(ToStringTranslated(), propertyPanel.Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, item_rc, sf);
						}
					}
					else
					{
						item_rc = caption_rc;
						// The caption button shows pushed while the pointer hovers over it.
						VToolStripRenderer.toolStripRenderer.DrawButton(g, item_rc, ButtonState.Flat | ButtonState.Inactive | (selected ? ButtonState.Pushed : 0));
						using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
						{
							sf.LineAlignment = StringAlignment.Center;
							sf.Trimming = StringTrimming.EllipsisCharacter;
							item_rc.Inflate(-2, 0);
							if (item_rc.Width > 0)
								g.DrawString(collapsed ? "+" : "-", propertyPanel.Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, item_rc, sf);
							sf.Alignment = StringAlignment.Center;
							// The title is centred in the space after a half-height slot that
							// holds the +/- marker.
							item_rc.X += item_rc.Height / 2;
							item_rc.Width = Math.Max(item_rc.Width - item_rc.Height / 2, 0);
							if (item_rc.Width > 0)
								g.DrawString(ToStringTranslated(), propertyPanel.Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, item_rc, sf);
						}
					}
				}
				catch (Exception exception) { Console.Error.WriteLine(exception); }
				return true;
			}
			/// <summary>
			/// Arms a click only when the press lands inside the caption and records its Y; returns
			/// false so the panel also runs its own handling.
			/// </summary>
			public override bool OnMouseDown(MouseEventArgs e)
			{
				try { m_click = CaptionRectangle(propertyPanel.DisplayRectangle).Contains(e.X, m_first = e.Y); }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
				return false;
			}
			/// <summary>
			/// Toggles collapse only when a press was armed and not cancelled by movement; always
			/// disarms and returns false.
			/// </summary>
			public override bool OnMouseUp(MouseEventArgs e)
			{
				if (m_click)
					collapsed = !collapsed;
				return m_click = false;
			}
			/// <summary>
			/// A vertical drift of three pixels or more disarms the pending click, so a drag does
			/// not toggle the category. Hover highlighting is skipped while the panel holds
			/// capture.
			/// </summary>
			public override bool OnMouseMove(MouseEventArgs e)
			{
				try
				{
					if (m_click)
						m_click = Math.Abs(e.Y - m_first) < 3;
					if (!propertyPanel.capture)
					{
						// The assignment updates selected with the hit result, and the branch runs
						// only when the pointer is over the caption.
						if (selected = CaptionRectangle(propertyPanel.DisplayRectangle).Contains(e.X, e.Y))
						{
							propertyPanel.Cursor = Cursors.Default;
							return true;
				} }	}
				catch (Exception exception) { Console.Error.WriteLine(exception); }
				return false;
			}
			/// <summary>
			/// Only refreshes the hover highlight; never consumes the event.
			/// </summary>
			public override bool OnMouseEnter(EventArgs e)
			{
				try
				{
					// Replayed Teacher events carry their own location; live events read the
					// cursor position instead.
					Point pt = (e is Teacher.MouseEventArgs) ? ((e as Teacher.MouseEventArgs).Location) : (propertyPanel.PointToClient(Cursor.Position));
					selected = CaptionRectangle(propertyPanel.DisplayRectangle).Contains(pt);
				}
				catch (Exception exception) { Console.Error.WriteLine(exception); }
				return false;
			}
			public override bool OnMouseLeave(EventArgs e) { return selected = false; }
			/// <summary>
			/// Clears hover and click state here and in every row; collapse state is reset
			/// separately by Perform.
			/// </summary>
			public override void Reset()
			{
				try
				{
					selected = m_click = false;
					m_first = 0;
					foreach (CategoryItem item in items)
						item.Reset();
				}
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}

			/// <summary>
			/// Base row. Construction adds the row to its category, relayouts the panel, then pulls
			/// the current value with UpdateValue(null); because that call is virtual, overrides
			/// run before derived constructor bodies. Rows are 21 pixels high by default and
			/// positioned relative to the category's display rectangle.
			/// </summary>
			public class CategoryItem : Item, IDisposable
			{
				protected Category m_category;
				protected ulong m_cid;
				protected int m_id;
				protected VIPropertyWraper m_wraper;
				protected int m_type;
				protected int m_dim;
				protected string m_text = string.Empty;
				protected string m_langID;
				protected int m_postID = -1;
				protected int m_y;
				protected int m_dy;

				/// <summary>
				/// cid and id address the property in the wrapper; type selects the
				/// VCoreAPI.ParamType branch in subclasses, and dim is passed to the unit
				/// conversion calls.
				/// </summary>
				public CategoryItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				{
					m_category = category;
					m_cid = cid;
					m_id = id;
					m_wraper = wraper;
					m_type = type;
					m_dim = dim;
					m_text = text;
					m_langID = langID;
					m_postID = postID;

					try
					{
						category.items.Add(this);
						propertyPanel.Update(this);
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					// Runs outside the try, after the row is listed, so the first value is read
					// even if the relayout failed.
					UpdateValue(null);
				}
				/// <summary>
				/// Removes itself and relayouts, then drops its category and wrapper; propertyPanel
				/// returns null from then on because it goes through category.
				/// </summary>
				public virtual void Dispose()
				{
					try
					{
						category.items.Remove(this);
						propertyPanel.Update(this);
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					m_category = null;
					m_wraper = null;
				}

				/// <summary>
				/// Row id is the category id, a colon, then the unsigned hash of the row text;
				/// IDtoItem splits on that colon to find the row again.
				/// </summary>
				public override string id { get { return (category.id + ":" + (((uint)(ToString().GetHashCode())))); } }
				public override Point offset { get { return ClientRectangle(propertyPanel.DisplayRectangle).Location; } }
				public override ulong classID { get { return m_cid; } }
				public override int propID { get { return m_id; } }
				public Category category { get { return m_category; } }
				/// <summary>
				/// Null once the row is disposed; several handlers check this after calls that may
				/// end the row.
				/// </summary>
				public VPropertyPanel propertyPanel { get { return ((category != null) ? category.propertyPanel : null); } }
				/// <summary>
				/// Rows share the panel's cursor; reading falls back to the default arrow when the
				/// panel is gone.
				/// </summary>
				public virtual Cursor Cursor
				{
					get
					{
						try { return propertyPanel.Cursor; }
						catch (Exception exception) { Console.Error.WriteLine(exception); }
						return Cursors.Default;
					}
					set
					{
						try { propertyPanel.Cursor = value; }
						catch (Exception exception) { Console.Error.WriteLine(exception); }
					}
				}
				/// <summary>
				/// Text placed into the shared TextBox by EditActivate; the base row has none.
				/// </summary>
				public virtual object value { get { return null; } }

				public override string ToString() { return (m_text + (m_postID > -1 ? " " + m_postID : string.Empty)); }
				public virtual string ToStringTranslated() { return (Language.languageGlobal.GetPropertyText(m_langID, m_text) + (m_postID > -1 ? " " + m_postID : string.Empty)); }

				/// <summary>
				/// Convention used by every subclass: null means reload from the wrapper, any other
				/// value is written to the wrapper.
				/// </summary>
				public virtual void UpdateValue(object value) { }
				public virtual bool Activate(Rectangle rc) { return false; }
				/// <summary>
				/// Commits any edit open in the shared TextBox.
				/// </summary>
				public virtual void Deactivate() { propertyPanel.EditDeactivate(); }
				/// <summary>
				/// Returns this row's height so Category.UpdateSize can stack rows.
				/// </summary>
				public virtual int UpdateSize(int y) { m_y = y; m_dy = 21; return m_dy; }
				/// <summary>
				/// Row band: the category display area moved down by the row offset, one pixel
				/// shorter than the row height to leave a gap.
				/// </summary>
				public virtual Rectangle ClientRectangle(Rectangle rc)
				{
					rc = category.DisplayRectangle(rc);
					rc.Y += m_y;
					rc.Height = m_dy - 1;
					return rc;
				}
				public virtual bool Draw(Graphics g, Rectangle rc) { return true; }
			}
			/// <summary>
			/// Row with a label on the left and, from the right edge, a 20-pixel drop button, a
			/// 55-pixel value box and an optional 20-pixel controller button. The drop button opens
			/// the editor from CreateTypeEditor in a context strip; the controller button lists the
			/// controllers the wrapper offers for this property.
			/// </summary>
			public class CtrlDefItem : CategoryItem
			{
				/// <summary>
				/// Fixed widths of the value box, drop slot and controller slot.
				/// </summary>
				protected static int m_textbox = 55;
				protected static int m_dropbox = 20;
				protected static int m_ctrlbox = 20;

				protected string m_value = string.Empty;

				/// <summary>
				/// Subclasses switch the drop or controller button off in their constructors.
				/// </summary>
				protected bool m_ctrlEnabled = true;
				protected bool m_dropEnabled = true;

				/// <summary>
				/// Class ID of the controller whose icon is cached in m_ctrlImg; compared in
				/// UpdateValue to detect a change.
				/// </summary>
				protected ulong m_ctrlCID;
				protected bool m_overCtrl;
				protected Image m_ctrlImg;

				protected bool m_overDrop;

				public CtrlDefItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
					// The controller button is offered only when the wrapper reports at least one
					// controller, found by asking for the one after 0.
					m_ctrlEnabled = ((wraper != null) && (wraper.NextController(cid, id, 0) != 0));
				}

				public bool overDrop
				{
					get { return m_overDrop; }
					set
					{
						try {
							if (m_overDrop == value)
								return;
							m_overDrop = value;
							propertyPanel.Invalidate(DropRectangle(propertyPanel.DisplayRectangle));
						} catch (Exception exception) { Console.Error.WriteLine(exception); }
					}
				}
				public bool overCtrl
				{
					get { return m_overCtrl; }
					set
					{
						try {
							if (m_overCtrl == value)
								return;
							m_overCtrl = value;
							propertyPanel.Invalidate(CtrlRectangle(propertyPanel.DisplayRectangle));
						} catch (Exception exception) { Console.Error.WriteLine(exception); }
					}
				}

				/// <summary>
				/// Cached display text from GetValue, also used to fill the TextBox.
				/// </summary>
				public override object value { get { return m_value; } }

				/// <summary>
				/// Cursor shown over the value box; text-like rows override it with the I-beam.
				/// </summary>
				protected virtual Cursor valueCursor { get { return Cursors.Default; } }

				/// <summary>
				/// Value box sits left of the drop slot and widens over that slot, minus 2 pixels,
				/// when the drop button is off. Example: a 200-wide row gives an X offset of 125
				/// and width 55, or width 73 without the drop button.
				/// </summary>
				public virtual Rectangle ValueRectangle(Rectangle rc)
				{
					rc = ClientRectangle(rc);
					rc.X += Math.Max(rc.Width - m_textbox - m_dropbox, 0);
					rc.Width = Math.Min(rc.Width, m_textbox + (m_dropEnabled ? 0 : (m_dropbox - 2)));
					return rc;
				}
				/// <summary>
				/// The label takes what is left and never goes negative: 200 - 55 - 20 - 20 = 105
				/// pixels with a controller button, 125 without.
				/// </summary>
				public virtual Rectangle LabelRectangle(Rectangle rc)
				{
					rc = ClientRectangle(rc);
					rc.Width = Math.Max(rc.Width - m_textbox - m_dropbox - (m_ctrlEnabled ? m_ctrlbox : 0), 0);
					return rc;
				}
				/// <summary>
				/// Drop slot: X offset 125 + 55 = 180 on a 200-wide row, width 20; the width drops
				/// to zero when the row is 75 pixels wide or less.
				/// </summary>
				public virtual Rectangle DropRectangle(Rectangle rc)
				{
					rc = ClientRectangle(rc);
					rc.X += Math.Max(rc.Width - m_textbox - m_dropbox, 0) + Math.Min(rc.Width, m_textbox);
					rc.Width = (rc.Width - m_textbox) > m_dropbox ? m_dropbox : 0;
					return rc;
				}
				/// <summary>
				/// Controller slot left of the value box: X offset 105 on a 200-wide row; zero
				/// width when the button is off or the row is 95 pixels wide or less.
				/// </summary>
				public virtual Rectangle CtrlRectangle(Rectangle rc)
				{
					rc = ClientRectangle(rc);
					rc.X += Math.Max(rc.Width - m_textbox - m_dropbox - m_ctrlbox, 0);
					rc.Width = (m_ctrlEnabled && ((rc.Width - m_textbox - m_dropbox) > m_ctrlbox)) ? m_ctrlbox : 0;
					return rc;
				}

				/// <summary>
				/// Returns the property as display text; an empty string stands for no readable
				/// value.
				/// </summary>
				protected virtual string GetValue()
				{
					return string.Empty;
				}
				/// <summary>
				/// Writes a value received from an editor; it may throw on bad input, which
				/// UpdateValue catches.
				/// </summary>
				protected virtual void PushValue(object value)
				{
				}

				/// <summary>
				/// Popup editor for the drop button; null means clicking the drop does nothing.
				/// </summary>
				protected virtual ToolStripControlHost CreateTypeEditor()
				{
					return null;
				}

				protected virtual void DrawValue(Graphics g, Rectangle rc)
				{
				}
				/// <summary>
				/// Draws the drop button, filled with the highlight and outlined darker while
				/// hovered, with an arrow centred in it.
				/// </summary>
				protected virtual void DrawDrop(Graphics g, Rectangle rc)
				{
					try
					{
						if (!m_dropEnabled) return;
						if (rc.Width > 0)
						{
							rc.X += 1;
							rc.Width -= 3;
							if (overDrop)
								g.FillRectangle(VToolStripRenderer.toolStripRenderer.highlightBrush, rc);
							g.DrawRectangle(overDrop ? VToolStripRenderer.toolStripRenderer.windowTextPen : VToolStripRenderer.toolStripRenderer.buttonDarkPen, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
							VToolStripRenderer.toolStripRenderer.DrawArrow(g, overDrop ? VToolStripRenderer.toolStripRenderer.windowTextBrush : VToolStripRenderer.toolStripRenderer.buttonDarkBrush, rc.Width / 2 + rc.Left, rc.Height / 2 + rc.Top, 3, false, false, false);
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
				/// <summary>
				/// Hosts the type editor in a VContextMenuStrip shown 50 pixels right of the slot's
				/// bottom-right corner and opening to the left; rc is in screen coordinates. The
				/// strip is also stored in VCoreAPI.quickMenu.
				/// </summary>
				protected virtual bool OnDropClick(Rectangle rc)
				{
					try
					{
						if (!m_dropEnabled) return false;
						ToolStripControlHost editor = CreateTypeEditor();
						if (editor != null)
						{
							// The editor's Tag gets this row's id from ItemID.
							editor.Tag = propertyPanel.ItemID(this);
							VContextMenuStrip dlg = new VContextMenuStrip(propertyPanel);
							VCoreAPI.quickMenu = dlg;
							dlg.SuspendLayout();
							dlg.ShowCheckMargin = false;
							dlg.ShowImageMargin = false;
							dlg.Items.Add(editor);
							dlg.ResumeLayout();
							dlg.Show(new Point(rc.Right + 50, rc.Bottom), ToolStripDropDownDirection.Left);
							editor.Focus();
							return true;
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				/// <summary>
				/// Same visibility protocol as Category.Draw: false once the row starts below the
				/// clip, true for rows above it.
				/// </summary>
				public override bool Draw(Graphics g, Rectangle rc)
				{
					try
					{
						Rectangle item_rc = ClientRectangle(rc);
						if (item_rc.Top > rc.Bottom) return false;
						if (item_rc.Bottom < rc.Top) return true;
						using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
						{
							sf.LineAlignment = StringAlignment.Center; sf.Trimming = StringTrimming.EllipsisCharacter;
							item_rc = LabelRectangle(rc); item_rc.Inflate(-2, 0);
							if (item_rc.Width > 0)
								g.DrawString(ToStringTranslated(), propertyPanel.Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, item_rc, sf);
						}
						// Value and drop button are drawn by overridable steps, so subclasses
						// change only those parts.
						DrawValue(g, ValueRectangle(rc));
						DrawDrop(g, DropRectangle(rc));
						// Controller button
						if (m_ctrlEnabled)
						{
							item_rc = CtrlRectangle(rc);
							if (item_rc.Width > 0)
							{
								item_rc.Width -= 1;
								// The icon is drawn first and the hover highlight is filled over
								// it.
								if (m_ctrlImg != null)
									g.DrawImage(m_ctrlImg, item_rc);
								if (overCtrl)
									g.FillRectangle(VToolStripRenderer.toolStripRenderer.highlightBrush, item_rc);
								g.DrawRectangle(overCtrl ? VToolStripRenderer.toolStripRenderer.windowTextPen : VToolStripRenderer.toolStripRenderer.buttonDarkPen, item_rc.X, item_rc.Y, item_rc.Width - 1, item_rc.Height - 1);
							}
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return true;
				}

				/// <summary>
				/// With null, reloads the text through GetValue and repaints the value box only if
				/// it changed, then asks the wrapper for the current controller and, when its class
				/// ID changed, loads its icon. With a value, writes it through PushValue; if that
				/// throws, for example on unparsable text, the shown value is reloaded instead.
				/// Either way UpdateUI marks a refresh as pending.
				/// </summary>
				public override void UpdateValue(object value)
				{
					try
					{
						if (value == null)
						{
							string new_value = GetValue();
							if (m_value != new_value)
							{
								m_value = new_value;
								propertyPanel.Invalidate(ValueRectangle(propertyPanel.DisplayRectangle));
							}

							if (m_wraper != null)
							{
								// A controller change can come from outside this row, so it is
								// checked on every reload.
								ulong cid = m_wraper.GetController(m_cid, m_id);
								if (m_ctrlCID != cid)
								{
									IntPtr name, text, icon = IntPtr.Zero;
									// m_ctrlCID is updated before the lookup, so a failed lookup
									// is not retried until the controller changes again; a missing
									// or unloadable icon keeps the previous image.
									if ((VCoreAPI.core_CtrlInfo((m_ctrlCID = cid), out name, out text, out icon) != 0))
									{
										try { if (icon != IntPtr.Zero) m_ctrlImg = VToolStripRenderer.ImageFromFile(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Marshal.PtrToStringUni(icon))); }
										catch (Exception) { }
									}
									else m_ctrlImg = null;
									propertyPanel.Invalidate(CtrlRectangle(propertyPanel.DisplayRectangle));
								}
							}
						}
						else
						{
							// PushValue failures are caught here so a rejected value restores the
							// displayed one.
							try
							{
								PushValue(value);
							}
							catch (Exception) { UpdateValue(null); }
							finally { propertyPanel.UpdateUI(); }
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
				public override bool Activate(Rectangle rc)
				{
					try { return propertyPanel.EditActivate(rc, this); }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				/// <summary>
				/// Checks three zones in order: drop slot, controller slot, value box. Any open
				/// text edit is committed before a popup opens, and the handler gives up if
				/// propertyPanel has become null, meaning the row was disposed meanwhile.
				/// </summary>
				public override bool OnMouseDown(MouseEventArgs e)
				{
					try
					{
						// Handle DropDown
						Rectangle rc = DropRectangle(propertyPanel.DisplayRectangle);
						// Hover is cleared first so the button does not stay highlighted behind
						// the popup.
						if (m_dropEnabled && rc.Contains(e.X, e.Y))
						{
							overDrop = false;
							Deactivate();
							if (propertyPanel == null) return false;
							if (OnDropClick(propertyPanel.RectangleToScreen(rc))) return true;
						}
						// Handle Inspector
						if (m_ctrlEnabled && (rc = CtrlRectangle(propertyPanel.DisplayRectangle)).Contains(e.X, e.Y))
						{
							// Building quick popup menu
							overCtrl = false;
							Deactivate();
							if (propertyPanel == null) return false;
						
							// Controller menu: an edit entry and a separator when the current
							// controller is editable, then one item per controller, the current
							// one checked.
							VContextMenuStrip dlg = new VContextMenuStrip(null);
							VCoreAPI.quickMenu = dlg;

							dlg.SuspendLayout();
							dlg.ShowCheckMargin = false;

							if (m_wraper != null)
							{
								// Build menu item for editing inspector
								if (m_wraper.EditableController(m_cid, m_id))
								{
									// Edit entry, handled by _ctrl_Edit.
									dlg.Items.Add(new VToolStripMenuItem(3006477107900/*editID*/, 0, "edit", "ctrl_edit", null, propertyPanel.TopLevelControl as VShortcutManager, null, _ctrl_Edit));
									dlg.Items.Add(new VToolStripSeparator());
								}

								// Build menu items for switching inspectors
								ulong cid = 0;
								// NextController is called with the previous class ID, starting
								// from 0, until it returns 0.
								while ((cid = m_wraper.NextController(m_cid, m_id, cid)) != 0)
								{
									try
									{
										IntPtr name, text, icon = IntPtr.Zero;
										if ((VCoreAPI.core_CtrlInfo(cid, out name, out text, out icon) != 0))
										{
											// Menu items carry the controller's class ID, which
											// _ctrl_Click reads back through VIProperty.classID.
											bool ctrlSelected = (cid == m_ctrlCID);
											VToolStripMenuItem item = new VToolStripMenuItem(cid, 0, Marshal.PtrToStringUni(name), Marshal.PtrToStringUni(text), null, propertyPanel.TopLevelControl as VShortcutManager, null, _ctrl_Click);
											item.Checked = ctrlSelected;
											// An icon that loads is shown at natural size; a
											// missing one leaves SizeToFit.
											try { if (icon != IntPtr.Zero) item.ImageScaling = (item.Image = VToolStripRenderer.ImageFromFile(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Marshal.PtrToStringUni(icon)))) != null ? ToolStripItemImageScaling.None : ToolStripItemImageScaling.SizeToFit; }
											catch (Exception) { }
											dlg.Items.Add(item);
										}
									}
									catch (Exception exception) { Console.Error.WriteLine(exception); }
								}
							}
							rc = propertyPanel.RectangleToScreen(rc);
							dlg.ResumeLayout();
							dlg.Show(new Point(rc.Right + 50, rc.Bottom), ToolStripDropDownDirection.Left);
							return true;
						}

						// Handle Value
						if ((rc = ValueRectangle(propertyPanel.DisplayRectangle)).Contains(e.X, e.Y))
							return Activate(rc);
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				/// <summary>
				/// Drop and controller hover flags are refreshed on every move; the cursor becomes
				/// the arrow over those buttons and valueCursor over the value box. Returning true
				/// marks the event consumed.
				/// </summary>
				public override bool OnMouseMove(MouseEventArgs e)
				{
					try
					{
						if (!propertyPanel.capture)
						{
							Rectangle rc = propertyPanel.DisplayRectangle;
							overDrop = m_dropEnabled && DropRectangle(rc).Contains(e.X, e.Y);
							overCtrl = m_ctrlEnabled && CtrlRectangle(rc).Contains(e.X, e.Y);
							if (overDrop || overCtrl)
							{
								Cursor = Cursors.Default;
								return true;
							}
							if (ValueRectangle(rc).Contains(e.X, e.Y))
							{
								Cursor = valueCursor;
								return true;
							}
					} }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				/// <summary>
				/// Sets hover flags for the entry point without consuming the event.
				/// </summary>
				public override bool OnMouseEnter(EventArgs e)
				{
					try
					{
						Point pt = (e is Teacher.MouseEventArgs) ? ((e as Teacher.MouseEventArgs).Location) : (propertyPanel.PointToClient(Cursor.Position));
						Rectangle rc = propertyPanel.DisplayRectangle;
						overDrop = m_dropEnabled && DropRectangle(rc).Contains(pt);
						overCtrl = m_ctrlEnabled && CtrlRectangle(rc).Contains(pt);
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				/// <summary>
				/// Clears both hover highlights when the pointer leaves the row.
				/// </summary>
				public override bool OnMouseLeave(EventArgs e)
				{
					overDrop = overCtrl = false;
					return false;
				}
				public override void Reset()
				{
					overDrop = overCtrl = false;
				}

				/// <summary>
				/// Switches to the chosen controller and opens it for editing, between hold_Begin
				/// and hold_Accept; the finally makes sure Accept runs even if a call throws.
				/// Afterwards the UI is refreshed and the status bar text is cleared.
				/// </summary>
				protected void _ctrl_Click(object sender, EventArgs e)
				{
					try
					{ if ((m_wraper != null) && (sender is VIProperty))
						{ try { VCoreAPI.hold_Begin(); m_wraper.SetController(m_cid, m_id, (sender as VIProperty).classID); m_wraper.EditController(m_cid, m_id); }
							finally { VCoreAPI.hold_Accept(); }
							VToolStripRenderer.OnUpdateUI();
							VCoreAPI.statusBarText = string.Empty; } }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
				/// <summary>
				/// Opens the current controller for editing, bracketed by hold_Begin and
				/// hold_Accept like _ctrl_Click.
				/// </summary>
				protected void _ctrl_Edit(object sender, EventArgs e)
				{
					try
					{ if (m_wraper != null)
						{ try { VCoreAPI.hold_Begin(); m_wraper.EditController(m_cid, m_id); }
							finally { VCoreAPI.hold_Accept(); }
							VToolStripRenderer.OnUpdateUI();
					} }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// String-only row edited in the shared TextBox, without a drop button. Line breaks are
			/// converted: \n from the wrapper becomes \r\n for the TextBox, and back again when
			/// pushed.
			/// </summary>
			public class TextItem : CtrlDefItem
			{
				public TextItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
					m_dropEnabled = false;
				}

				protected override Cursor valueCursor { get { return Cursors.IBeam; } }

				/// <summary>
				/// Types other than string, and failed reads, show an empty value.
				/// </summary>
				protected override string GetValue()
				{
					if (m_wraper != null)
					{
						string s = string.Empty;
						switch ((VCoreAPI.ParamType)m_type)
						{
							case VCoreAPI.ParamType.tstring: if (!m_wraper.GetValueString(m_cid, m_id, out s)) return string.Empty; break;
							default: return string.Empty;
						}
						// A null result from the wrapper is shown as empty.
						if (s != null)
							return s.Replace("\n", "\r\n");
					}
					return string.Empty;
				}
				/// <summary>
				/// Other types are silently not written.
				/// </summary>
				protected override void PushValue(object value)
				{
					if (m_wraper != null)
						switch ((VCoreAPI.ParamType)m_type)
						{
							case VCoreAPI.ParamType.tstring: m_wraper.SetValueString(m_cid, m_id, value.ToString().Replace("\r\n", "\n")); break;
							default: break;
						}
				}

				/// <summary>
				/// Fills the value box, draws the text unwrapped and untrimmed, then outlines it
				/// one pixel inside.
				/// </summary>
				protected override void DrawValue(Graphics g, Rectangle rc)
				{
					try
					{
						if (rc.Width > 0)
						{
							using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
							{
								format.LineAlignment = StringAlignment.Center;
								format.Trimming = StringTrimming.None;
								g.FillRectangle(VToolStripRenderer.toolStripRenderer.textBoxBrush, rc);
								switch ((VCoreAPI.ParamType)m_type)
								{
									case VCoreAPI.ParamType.tstring: g.DrawString(m_value, propertyPanel.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rc, format); break;
									default: break;
								}
								rc.Width -= 1;
								rc.Height -= 1;
								g.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rc);
							}
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// Text row with the drop button switched back on; the popup lists the wrapper's choice
			/// strings, and the TextBox still accepts free typing.
			/// </summary>
			public class TextComboBoxItem : TextItem
			{
				public TextComboBoxItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
					m_dropEnabled = true;
				}

				protected override ToolStripControlHost CreateTypeEditor()
				{
					try
					{
						// The list editor gets the same cid, id and wrapper as this row.
						VCheckedListBox editor = new VCheckedListBox(m_cid, m_id, m_wraper, m_type, m_dim, string.Empty, null, -1, 0);
						if (editor != null)
						{
							editor.useCheckBox = false;
							try
							{
								editor.BeginUpdate();
								if (m_wraper != null)
								{
									string icon, name, langID, addInfo, hashName = null;
									// Reads choices by index until ChoiceStringParams returns
									// false; each item uses the hash name as both text and value.
									for (int index = 0; m_wraper.ChoiceStringParams(m_cid, m_id, index++, out icon, out name, out langID, out addInfo, out hashName);)
										editor.AddItem(hashName, hashName);
								}
							}
							finally { editor.EndUpdate(); }
							return new VToolStripControlHost(editor);
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return null;
				}
			}
			/// <summary>
			/// Multi-line text row 80 pixels tall: label, drop and controller slots stay in the top
			/// 21 pixels, and the value box spans the row width below, 22 pixels down. EditActivate
			/// makes the TextBox multiline and accepting Enter for this type.
			/// </summary>
			public class TextBoxItem : TextItem
			{
				public TextBoxItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}

				public override int UpdateSize(int y) { m_y = y; m_dy = 80; return m_dy; }
				/// <summary>
				/// Example: an 80-pixel row has a 79-pixel band, so the value box is 57 pixels high
				/// and 4 narrower than the band.
				/// </summary>
				public override Rectangle ValueRectangle(Rectangle rc) { rc = ClientRectangle(rc); rc.X += 2; rc.Width -= 4; rc.Y += 22; rc.Height -= 22; return rc; }
				public override Rectangle LabelRectangle(Rectangle rc) { rc = base.LabelRectangle(rc); rc.Height = 21; return rc; }
				public override Rectangle DropRectangle(Rectangle rc) { rc = base.DropRectangle(rc); rc.Height = 21; return rc; }
				public override Rectangle CtrlRectangle(Rectangle rc) { rc = base.CtrlRectangle(rc); rc.Height = 21; return rc; }

				protected override void DrawValue(Graphics g, Rectangle rc)
				{
					try
					{
						if (rc.Width > 0)
						{
							using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
							{
								// Text starts at the top of the box instead of being centred.
								format.LineAlignment = StringAlignment.Near;
								format.Trimming = StringTrimming.None;
								g.FillRectangle(VToolStripRenderer.toolStripRenderer.textBoxBrush, rc);
								switch ((VCoreAPI.ParamType)m_type)
								{
									case VCoreAPI.ParamType.tstring: g.DrawString(m_value, propertyPanel.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rc, format); break;
									default: break;
								}
								rc.Width -= 1;
								rc.Height -= 1;
								g.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rc);
							}
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// String row whose drop list offers every installed font family name. It passes text
			/// through without line-break conversion and is not a TextItem, so EditActivate does
			/// not open the TextBox for it.
			/// </summary>
			public class FontItem : CtrlDefItem
			{
				public FontItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}

				protected override string GetValue()
				{
					if (m_wraper != null)
					{
						string s = string.Empty;
						switch ((VCoreAPI.ParamType)m_type)
						{
							case VCoreAPI.ParamType.tstring: if (!m_wraper.GetValueString(m_cid, m_id, out s)) return string.Empty; return s;
							default: break;
						}
					}
					return string.Empty;
				}
				
				protected override void PushValue(object value)
				{
					if (m_wraper != null)
					{
						switch ((VCoreAPI.ParamType)m_type)
						{
							case VCoreAPI.ParamType.tstring: m_wraper.SetValueString(m_cid, m_id, value.ToString()); break;
							default: break;
						}
					}
				}

				protected override void DrawValue(Graphics g, Rectangle rc)
				{
					try
					{
						if (rc.Width > 0)
						{
							using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
							{
								format.LineAlignment = StringAlignment.Center;
								format.Trimming = StringTrimming.None;
								g.FillRectangle(VToolStripRenderer.toolStripRenderer.textBoxBrush, rc);
								switch ((VCoreAPI.ParamType)m_type)
								{
									case VCoreAPI.ParamType.tstring: g.DrawString(m_value, propertyPanel.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rc, format); break;
									default: break;
								}
								rc.Width -= 1;
								rc.Height -= 1;
								g.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rc);
							}
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}

				/// <summary>
				/// Lists FontFamily.Families by name; the chosen name is the value pushed back.
				/// </summary>
				protected override ToolStripControlHost CreateTypeEditor()
				{
					try
					{
						VCheckedListBox editor = new VCheckedListBox(m_cid, m_id, m_wraper, m_type, m_dim, string.Empty, null, -1, 0);
						if (editor != null)
						{
							editor.useCheckBox = false;
							try
							{
								editor.BeginUpdate();
								foreach (FontFamily ff in FontFamily.Families)
									editor.AddItem(ff.Name, ff.Name);
							}
							finally { editor.EndUpdate(); }
							return new VToolStripControlHost(editor);
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return null;
				}
			}

			/// <summary>
			/// Numeric row for double or int values shown in display units: GetValue converts with
			/// dim_Convert and PushValue converts back with dim_UnConvert. Doubles show three
			/// decimals, and the popup editor is a VSliderControl.
			/// </summary>
			public class SliderItem : CtrlDefItem
			{
				public SliderItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}

				protected override Cursor valueCursor { get { return Cursors.IBeam; } }
				protected override string GetValue()
				{
					if (m_wraper != null)
					{
						double vd = 0;
						int vi = 0;
						switch ((VCoreAPI.ParamType)m_type)
						{
							// Other types and failed reads show an empty value.
							case VCoreAPI.ParamType.tdouble: if (!m_wraper.GetValueReal(m_cid, m_id, out vd)) return string.Empty; return VCoreAPI.dim_Convert(m_dim, vd).ToString("f3");
							case VCoreAPI.ParamType.tint: if (!m_wraper.GetValueInt(m_cid, m_id, out vi)) return string.Empty; return ((int)VCoreAPI.dim_Convert(m_dim, vi)).ToString();
						}
					}
					return string.Empty;
				}
				protected override void PushValue(object value)
				{
					if (m_wraper != null)
						switch ((VCoreAPI.ParamType)m_type)
						{
							// Commas become dots and the text is parsed with the invariant
							// culture, so both "1,5" and "1.5" give 1.5 before conversion back to
							// stored units.
							case VCoreAPI.ParamType.tdouble: m_wraper.SetValueReal(m_cid, m_id, VCoreAPI.dim_UnConvert(m_dim, double.Parse(value.ToString().Replace(",", "."), System.Globalization.CultureInfo.InvariantCulture))); break;
							// A value with a fractional part fails int.Parse; UpdateValue then
							// catches the exception and reloads the stored value.
							case VCoreAPI.ParamType.tint: m_wraper.SetValueInt(m_cid, m_id, (int)VCoreAPI.dim_UnConvert(m_dim, int.Parse(value.ToString().Replace(",", ".")))); break;
							default: break;
						}
				}

				/// <summary>
				/// Only double and int rows get a slider popup; other types return null, so their
				/// drop button does nothing.
				/// </summary>
				protected override ToolStripControlHost CreateTypeEditor()
				{
					try
					{
						switch((VCoreAPI.ParamType)m_type)
						{
							case VCoreAPI.ParamType.tdouble:
							case VCoreAPI.ParamType.tint:
							return new VToolStripControlHost(new VSliderControl(m_cid, m_id, m_wraper, m_type, m_dim, string.Empty, null, -1, 0));
					} }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return null;
				}
				protected override void DrawValue(Graphics g, Rectangle rc)
				{
					try
					{
						if (rc.Width > 0)
						{
							using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
							{
								format.LineAlignment = StringAlignment.Center;
								format.Trimming = StringTrimming.None;
								g.FillRectangle(VToolStripRenderer.toolStripRenderer.textBoxBrush, rc);
								switch ((VCoreAPI.ParamType)m_type)
								{
									case VCoreAPI.ParamType.tint:
									// The unit name from dim_Name follows the number.
									case VCoreAPI.ParamType.tdouble: g.DrawString(m_value + Marshal.PtrToStringUni(VCoreAPI.dim_Name(m_dim)), propertyPanel.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rc, format); break;
									default: break;
								}
								rc.Width -= 1;
								rc.Height -= 1;
								g.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rc);
							}
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// Colour row over a four-component vector in 0..1. The value text is the decimal ARGB
			/// integer: r=1, g=0, b=0, a=1 gives Color.FromArgb(255,255,0,0).ToArgb() = -65536,
			/// which DrawValue and PushValue parse back.
			/// </summary>
			public class ColorSwatchItem : CtrlDefItem
			{
				public ColorSwatchItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}

				protected override string GetValue()
				{
					double r, g, b, a;
					if ((m_wraper == null) || !m_wraper.GetValueVector4(m_cid, m_id, out r, out g, out b, out a)) return string.Empty;
					// Components are scaled by 255 and truncated, so 0.999 becomes 254.
					return Color.FromArgb((int)(a * 255), (int)(r * 255), (int)(g * 255), (int)(b * 255)).ToArgb().ToString();
				}
				protected override void PushValue(object value)
				{
					if (m_wraper != null)
					{
						// The reverse of GetValue: each channel divided by 255.0.
						Color c = Color.FromArgb(int.Parse(value.ToString()));
						m_wraper.SetValueVector4(m_cid, m_id, c.R / 255.0, c.G / 255.0, c.B / 255.0, c.A / 255.0);
					}
				}

				protected override ToolStripControlHost CreateTypeEditor()
				{
					try { return new VToolStripControlHost(new VColorPickerControl(m_cid, m_id, m_wraper, m_type, m_dim, string.Empty, null, -1, 0, true)); }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return null;
				}
				protected override void DrawValue(Graphics g, Rectangle rc)
				{
					try
					{
						if (rc.Width > 0)
						{
							try
							{
								if ((m_value != null) && (m_value.Length > 0))
								{
									Color c = Color.FromArgb(int.Parse(m_value));
									// The swatch is always drawn opaque, whatever the stored
									// alpha.
									using (Brush b = new SolidBrush(Color.FromArgb(255, c)))
										g.FillRectangle(b, rc);
								}
								else
								{
									// No value is drawn as a cross; the catch below draws the same
									// cross when the text does not parse.
									g.DrawLine(VToolStripRenderer.toolStripRenderer.windowTextPen, rc.Left, rc.Top, rc.Right - 1, rc.Bottom - 1);
									g.DrawLine(VToolStripRenderer.toolStripRenderer.windowTextPen, rc.Right - 1, rc.Top, rc.Left, rc.Bottom - 1);
								}
							}
							catch (Exception)
							{
								g.DrawLine(VToolStripRenderer.toolStripRenderer.windowTextPen, rc.Left, rc.Top, rc.Right - 1, rc.Bottom - 1);
								g.DrawLine(VToolStripRenderer.toolStripRenderer.windowTextPen, rc.Right - 1, rc.Top, rc.Left, rc.Bottom - 1);
							}
							rc.Width -= 1;
							rc.Height -= 1;
							g.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rc);
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// Boolean row drawn as a toggle button that takes over both the value box and drop
			/// slot; the value text is "on" or "off", and "-" is drawn when nothing was read.
			/// </summary>
			public class CheckItem : CtrlDefItem
			{
				protected bool m_pressed;
				public CheckItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}
				/// <summary>
				/// The button covers the value box and drop slot together, up to 75 pixels.
				/// </summary>
				public override Rectangle DropRectangle(Rectangle rc)
				{
					rc = ClientRectangle(rc);
					rc.X += Math.Max(rc.Width - m_textbox - m_dropbox, 0);
					rc.Width = Math.Min(rc.Width, m_textbox + m_dropbox);
					return rc;
				}
				public override Rectangle ValueRectangle(Rectangle rc) { return DropRectangle(rc); }

				protected override string GetValue()
				{
					// Besides the text, this caches the state in m_pressed, which DrawDrop and
					// OnDropClick use.
					if ((m_wraper == null) || !m_wraper.GetValueBool(m_cid, m_id, out m_pressed)) return string.Empty;
					return (m_pressed ? "on" : "off");
				}
				protected override void PushValue(object value)
				{
					if (m_wraper != null)
					{
						m_wraper.SetValueBool(m_cid, m_id, value.ToString() == "on");
					}
				}

				/// <summary>
				/// A click sends the opposite of the cached state through UpdateValue between
				/// hold_Begin and hold_Accept, and always counts as handled.
				/// </summary>
				protected override bool OnDropClick(Rectangle rc)
				{
					try { VCoreAPI.hold_Begin(); UpdateValue(m_pressed ? "off" : "on"); }
					finally { VCoreAPI.hold_Accept(); }
					return true;
				}
				/// <summary>
				/// Drawn as a flat button, pushed while hovered and checked while on, with the
				/// value text centred.
				/// </summary>
				protected override void DrawDrop(Graphics g, Rectangle rc)
				{
					try
					{
						rc.Width -= 2;
						VToolStripRenderer.toolStripRenderer.DrawButton(g, rc, ButtonState.Flat | (overDrop ? ButtonState.Pushed : 0) | (m_pressed ? ButtonState.Checked : 0));
						using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
						{
							sf.LineAlignment = StringAlignment.Center; sf.Alignment = StringAlignment.Center; sf.Trimming = StringTrimming.EllipsisCharacter;
							rc.Inflate(-2, 0);
							if (rc.Width > 0)
								g.DrawString(((m_value != null) && (m_value.Length > 0)) ? m_value : "-", propertyPanel.Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, rc, sf);
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// 22-pixel row drawn as one button inset 15 pixels on each side. OnClick fires only
			/// when press and release both land on the button and the pointer has not drifted 3
			/// pixels or more vertically in between.
			/// </summary>
			public class ButtonItem : CategoryItem
			{
				protected bool m_selected;
				protected bool m_pressed;
				protected bool m_click;
				protected int m_first;
				public ButtonItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}

				public bool selected
				{
					get { return m_selected; }
					set
					{
						try {
							if (m_selected == value)
								return;
							m_selected = value;
							propertyPanel.Invalidate(ButtonRectangle(propertyPanel.DisplayRectangle));
						} catch (Exception exception) { Console.Error.WriteLine(exception); }
					}
				}
				public bool pressed
				{
					get { return m_pressed; }
					set
					{
						try {
							if (m_pressed == value)
								return;
							m_pressed = value;
							propertyPanel.Invalidate(ButtonRectangle(propertyPanel.DisplayRectangle));
						} catch (Exception exception) { Console.Error.WriteLine(exception); }
					}
				}

				/// <summary>
				/// Fixed height of 22 instead of the base 21.
				/// </summary>
				public override int UpdateSize(int y) { m_y = y; m_dy = 22; return m_dy; }
				/// <summary>
				/// The one-pixel vertical inset keeps adjacent buttons apart.
				/// </summary>
				public virtual Rectangle ButtonRectangle(Rectangle rc) { rc = ClientRectangle(rc); rc.Inflate(-15, -1); return rc; }
				public virtual Rectangle LabelRectangle(Rectangle rc) { return ButtonRectangle(rc); }
				public override bool Draw(Graphics g, Rectangle rc)
				{
					try
					{
						Rectangle item_rc = ClientRectangle(rc);
						if (item_rc.Top > rc.Bottom) return false;
						if (item_rc.Bottom < rc.Top) return true;
						item_rc = ButtonRectangle(rc);
						VToolStripRenderer.toolStripRenderer.DrawButton(g, item_rc, ButtonState.Flat | (selected ? ButtonState.Pushed : 0) | (pressed ? ButtonState.Checked : 0));
						using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
						{
							format.LineAlignment = StringAlignment.Center;
							format.Alignment = StringAlignment.Center;
							format.Trimming = StringTrimming.EllipsisCharacter;
							item_rc = LabelRectangle(rc);
							item_rc.Inflate(-2, 0);
							if (item_rc.Width > 0)
								g.DrawString(ToStringTranslated(), propertyPanel.Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, item_rc, format);
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return true;
				}
				public virtual bool OnClick() { return false; }
				/// <summary>
				/// Arms the click when the press is on the button; returns false so the panel still
				/// handles the press.
				/// </summary>
				public override bool OnMouseDown(MouseEventArgs e)
				{
					try { m_click = ButtonRectangle(propertyPanel.DisplayRectangle).Contains(e.X, m_first = e.Y); }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				/// <summary>
				/// A release off the button, or a cancelled press, just disarms and returns false.
				/// </summary>
				public override bool OnMouseUp(MouseEventArgs e)
				{
					try
					{
						if (m_click)
						{
							if (ButtonRectangle(propertyPanel.DisplayRectangle).Contains(e.X, e.Y))
							{
								m_click = false;
								return OnClick();
							}
					} }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return m_click = false;
				}
				/// <summary>
				/// Drift cancels the click; hover highlight is updated only while the panel is not
				/// captured.
				/// </summary>
				public override bool OnMouseMove(MouseEventArgs e)
				{
					try
					{
						if (m_click)
							m_click = Math.Abs(e.Y - m_first) < 3;
						if (!propertyPanel.capture)
						{
							if (selected = ButtonRectangle(propertyPanel.DisplayRectangle).Contains(e.X, e.Y))
							{
								Cursor = Cursors.Default;
								return true;
					} }	}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				public override bool OnMouseEnter(EventArgs e)
				{
					try
					{
						Point pt = (e is Teacher.MouseEventArgs) ? ((e as Teacher.MouseEventArgs).Location) : (propertyPanel.PointToClient(Cursor.Position));
						selected = ButtonRectangle(propertyPanel.DisplayRectangle).Contains(pt);
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				public override bool OnMouseLeave(EventArgs e) { return selected = false; }

				/// <summary>
				/// Clears hover and click state for a Teacher reset; pressed is left to
				/// UpdateValue.
				/// </summary>
				public override void Reset() { selected = m_click = false; m_first = 0; }
			}
			/// <summary>
			/// Momentary action button: pressed mirrors the wrapper's boolean. OnClick shows it
			/// pressed, sets the property true, repaints at once, waits 75 ms and reloads, so the
			/// button ends up showing whatever the property holds afterwards.
			/// </summary>
			public class ToolButtonItem : ButtonItem
			{
				public ToolButtonItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}
					
				/// <summary>
				/// Ignores the argument and always reads the boolean; a failed read leaves pressed
				/// as it was.
				/// </summary>
				public override void UpdateValue(object value)
				{
					try
					{
						if (m_wraper != null)
						{
							bool vb = false;
							if (m_wraper.GetValueBool(m_cid, m_id, out vb))
								pressed = vb;
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
				/// <summary>
				/// Runs on the UI thread; the short sleep only gives the pressed look time to be
				/// seen.
				/// </summary>
				public override bool OnClick()
				{
					try
					{
						if(m_wraper != null)
						{
							try
							{
								VCoreAPI.hold_Begin();
								pressed = true;
								m_wraper.SetValueBool(m_cid, m_id, true);
								propertyPanel.Update();
								// Update above paints synchronously, so the pressed state is
								// visible during the pause.
								Thread.Sleep(75);
								UpdateValue(null);
							}
							finally { VCoreAPI.hold_Accept(); }
						}
						propertyPanel.UpdateUI();
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
			}
			/// <summary>
			/// Toggle drawn as a small square that gets a cross when on, with the label to its
			/// right; OnClick writes the negation of the current boolean. The pressed state comes
			/// from the inherited UpdateValue.
			/// </summary>
			public class CheckButtonItem : ToolButtonItem
			{
				public CheckButtonItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}

				/// <summary>
				/// Unlike ButtonItem, the full button face is drawn only while hovered.
				/// </summary>
				public override bool Draw(Graphics g, Rectangle rc)
				{
					try
					{
						Rectangle item_rc = ClientRectangle(rc);
						if (item_rc.Top > rc.Bottom) return false;
						if (item_rc.Bottom < rc.Top) return true;
						item_rc = ButtonRectangle(rc);
						if (selected)
							VToolStripRenderer.toolStripRenderer.DrawButton(g, item_rc, ButtonState.Flat | ButtonState.Pushed);
						using (StringFormat sf = new StringFormat(StringFormatFlags.NoWrap))
						{
							sf.LineAlignment = StringAlignment.Center;
							sf.Alignment = StringAlignment.Center;
							sf.Trimming = StringTrimming.EllipsisCharacter;
							item_rc.Inflate(-2, 0);
							Rectangle text_rc = item_rc;
							// The label shifts right by one button height to leave room for the
							// square.
							text_rc.Width -= text_rc.Height;
							text_rc.X += text_rc.Height;
							if (text_rc.Width > 0)
								g.DrawString(ToStringTranslated(), propertyPanel.Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, text_rc, sf);
						}
						// The square is as wide as it is high, two pixels inside the button
						// vertically, and is skipped when the row is too narrow.
						item_rc.Inflate(0, -2);
						if (item_rc.Width > item_rc.Height)
						{
							item_rc.Width = item_rc.Height;
							VToolStripRenderer.toolStripRenderer.DrawButton(g, item_rc, ButtonState.Flat);
							if (pressed)
							{
								item_rc.Width -= 1; item_rc.Height -= 1;
								item_rc.Inflate(-3, -3);
								g.DrawLine(VToolStripRenderer.toolStripRenderer.buttonTextPen, item_rc.Left, item_rc.Top, item_rc.Right, item_rc.Bottom);
								g.DrawLine(VToolStripRenderer.toolStripRenderer.buttonTextPen, item_rc.Right, item_rc.Top, item_rc.Left, item_rc.Bottom);
							}
					} }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return true;
				}
				/// <summary>
				/// Reads then writes the negated value, with only the write inside the hold
				/// bracket.
				/// </summary>
				public override bool OnClick()
				{
					try
					{
						if(m_wraper != null)
						{
							bool vb;
							m_wraper.GetValueBool(m_cid, m_id, out vb);
							try
							{
								VCoreAPI.hold_Begin();
								m_wraper.SetValueBool(m_cid, m_id, !vb);
							}
							finally { VCoreAPI.hold_Accept(); }
						}
						propertyPanel.UpdateUI();
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
			}
			/// <summary>
			/// Button that flashes pressed for 75 ms and then, unless Teacher is replaying, shows
			/// an open dialog filtered by the wrapper's file types and stores the chosen path. The
			/// choice is reported to Teacher with the row id, which Perform uses to replay it.
			/// </summary>
			public class FileOpenButtonItem : ButtonItem
			{
				public FileOpenButtonItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}
					
				/// <summary>
				/// Only non-null values are written, so the constructor's reload does nothing here
				/// apart from marking a UI refresh.
				/// </summary>
				public override void UpdateValue(object value)
				{
					try
					{
						try { if ((m_wraper != null) && (value != null)) m_wraper.SetValueString(m_cid, m_id, value.ToString()); }
						finally { propertyPanel.UpdateUI(); }
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
				/// <summary>
				/// The pressed flash runs even when the dialog is skipped.
				/// </summary>
				public override bool OnClick()
				{
					try
					{
						pressed = true;
						propertyPanel.Update();
						Thread.Sleep(75);
						pressed = false;
						propertyPanel.Update();
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					try
					{
						// During replay the dialog is not shown; Perform applies the recorded path
						// instead.
						if ((!Teacher.teacherGlobal.playerActive) && (m_wraper != null))
						{
							string filter = string.Empty;
							OpenFileDialog dlg = new OpenFileDialog();
							dlg.Title = Language.languageGlobal.GetExpresion("dlg_open", "Open...");
							if (m_wraper.FileTypes(m_cid, m_id, out filter))
								dlg.Filter = filter;
							if (dlg.ShowDialog() == DialogResult.OK)
							{
								// teaching...
								try
								{
									VCoreAPI.hold_Begin();
									UpdateValue(dlg.FileName);
									// The recorded text is "id:path", with the path lower-cased
									// and made relative to the executable folder. Example:
									// executable in c:\app and file C:\App\Data\x.png give id +
									// ":" + "data\x.png".
									Teacher.teacherGlobal.OnPropertyEnter(propertyPanel, m_openFileDlgID, string.Format("{0}:{1}", id, dlg.FileName.ToLower().Replace(Path.GetDirectoryName(Application.ExecutablePath).ToLower() + Path.DirectorySeparatorChar, "")));
								}
								finally { VCoreAPI.hold_Accept(); }
								return true;
						} }
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
			}
			/// <summary>
			/// Like the open button but with a save dialog, skipped while Teacher is active and not
			/// reported to Teacher; WaitForThreads may stop it before the dialog opens.
			/// </summary>
			public class FileSaveButtonItem : ButtonItem
			{
				public FileSaveButtonItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}

				public override void UpdateValue(object value)
				{
					try
					{
						try { if ((m_wraper != null) && (value != null)) m_wraper.SetValueString(m_cid, m_id, value.ToString()); }
						finally { propertyPanel.UpdateUI(); }
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
				/// <summary>
				/// When the property's CtrlUpdate flags include 0x20000000 and the core reports
				/// that the background worker has not stopped, warns the user and returns true so
				/// OnClick abandons the save.
				/// </summary>
				public bool WaitForThreads()
				{
					try
					{ if ((m_wraper != null) && ((m_wraper.CtrlUpdate(m_cid, m_id) & 0x20000000) != 0) && (VCoreAPI.core_BkgWorkerStopped() == 0))
						{ MessageBox.Show(Language.languageGlobal.GetExpresion("wait_threads", "Please, wait for all threads to finish!"), Application.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
							return true; } }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				/// <summary>
				/// When CtrlUpdate has 0x40000 set, passes the same flag to core_SetUpdateFlag and
				/// refreshes the UI; OnClick calls it before the path is stored.
				/// </summary>
				public void HandleCtrlUpdate()
				{
					try { if ((m_wraper != null) && ((m_wraper.CtrlUpdate(m_cid, m_id) & 0x40000) != 0)) { VCoreAPI.core_SetUpdateFlag(0x40000); VToolStripRenderer.OnUpdateUI(); } }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
				/// <summary>
				/// Same pressed flash as FileOpenButtonItem.OnClick.
				/// </summary>
				public override bool OnClick()
				{
					try
					{
						pressed = true;
						propertyPanel.Update();
						Thread.Sleep(75);
						pressed = false;
						propertyPanel.Update();
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					try
					{
						if ((!Teacher.teacherGlobal.active) && (m_wraper != null))
						{
							// Returns without a dialog while background work is still running.
							if (WaitForThreads()) return false;
							string filter = string.Empty;
							SaveFileDialog dlg = new SaveFileDialog();
							dlg.Title = Language.languageGlobal.GetExpresion("dlg_save", "Save...");
							if (m_wraper.FileTypes(m_cid, m_id, out filter))
								dlg.Filter = filter;
							if (dlg.ShowDialog() == DialogResult.OK)
							{
								HandleCtrlUpdate();
								UpdateValue(dlg.FileName);
								return true;
						} }
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
			}
			/// <summary>
			/// Button whose caption shows the label plus the name of the current choice, with the
			/// choice's icon in a square at its left. The property may be a string, double or int;
			/// its value is matched against the wrapper's choice list to find the name, language
			/// ID, extra info and icon. Clicking opens a menu of all choices.
			/// </summary>
			public class ChoiceButtonItem : ButtonItem
			{
				protected string m_value = string.Empty;
				protected string m_valueLangID;
				protected string m_valueAddInfo;
				protected Image m_valueImg;
				public ChoiceButtonItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}

				/// <summary>
				/// The label starts one button height further right, leaving a square for the
				/// choice image.
				/// </summary>
				public override Rectangle LabelRectangle(Rectangle rc)
				{
					rc = ButtonRectangle(rc);
					rc.Width -= rc.Height; rc.X += rc.Height; // Move right and give part of area to the value image
					return rc;
				}

				/// <summary>
				/// Reads the raw value into the out parameter that matches m_type; other types
				/// return false.
				/// </summary>
				protected bool GetValue(out string vs, out double vd, out int vi)
				{
					vs = null; vd = 0; vi = 0;
					if (m_wraper != null)
					{
						switch ((VCoreAPI.ParamType)m_type)
						{
							case VCoreAPI.ParamType.tstring: return m_wraper.GetValueString(m_cid, m_id, out vs);
							case VCoreAPI.ParamType.tdouble: return m_wraper.GetValueReal(m_cid, m_id, out vd);
							case VCoreAPI.ParamType.tint: return m_wraper.GetValueInt(m_cid, m_id, out vi);
						}
					}
					return false;
				}
				/// <summary>
				/// Fetches choice i into the matching typed out parameter; callers step i from 0
				/// until it returns false.
				/// </summary>
				protected bool ChoiceParams(int i, out string icon, out string name, out string langID, out string addInfo, out string vs, out double vd, out int vi)
				{
					icon = null; name = null; langID = null; addInfo = null; vs = null; vd = 0; vi = 0;
					if (m_wraper != null)
					{
						switch ((VCoreAPI.ParamType)m_type)
						{
							case VCoreAPI.ParamType.tstring: return m_wraper.ChoiceStringParams(m_cid, m_id, i, out icon, out name, out langID, out addInfo, out vs);
							case VCoreAPI.ParamType.tdouble: return m_wraper.ChoiceRealParams(m_cid, m_id, i, out icon, out name, out langID, out addInfo, out vd);
							case VCoreAPI.ParamType.tint: return m_wraper.ChoiceIntParams(m_cid, m_id, i, out icon, out name, out langID, out addInfo, out vi);
						}
					}
					return false;
				}

				/// <summary>
				/// Example: label "Mode", choice "Fast" and extra info "x2" give "Mode: Fast [ x2
				/// ]" after translation.
				/// </summary>
				public override string ToStringTranslated()
				{
					try { return base.ToStringTranslated() + ": " + Language.languageGlobal.GetMenuItem(m_valueLangID, m_value) + ((m_valueAddInfo != null) ? " [ " + m_valueAddInfo + " ]" : ""); }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return base.ToStringTranslated();
				}

				/// <summary>
				/// With null, finds the first choice equal to the current value and shows its name
				/// and extra info, repainting only when the shown text changes; if nothing matches,
				/// the name becomes empty. With a value, parses and writes it by type, reloading if
				/// that throws.
				/// </summary>
				public override void UpdateValue(object value)
				{
					try
					{
						if (value == null)
						{
							// Detecting current value
							string vs; double vd; int vi;
							string valueStr = string.Empty; string valueAddInfo = null;
							if (GetValue(out vs, out vd, out vi))
							{
								// Detecting current valueStr
								string icon, name, langID, addInfo, hashName = null; double cd; int ci;
								int index = 0;
								while (ChoiceParams(index++, out icon, out name, out langID, out addInfo, out hashName, out cd, out ci))
								{
									// Strings compare against the choice's hash name, doubles and
									// ints with ==.
									if (
										((m_type == (int)VCoreAPI.ParamType.tstring) && vs == hashName) ||
										((m_type == (int)VCoreAPI.ParamType.tdouble) && vd == cd) ||
										((m_type == (int)VCoreAPI.ParamType.tint) && vi == ci)
									   )
									{
										// Detecting current value image name
										if ((name != m_value) || (addInfo != m_valueAddInfo))
										{
											// Language ID and image are reloaded only when the
											// matched name or extra info differs from what is
											// shown.
											m_valueLangID = langID;
											m_valueImg = null;
											try
											{
												if (icon != null)
													m_valueImg = VToolStripRenderer.ImageFromFile(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), icon));
											}
											catch (Exception) { }
										}
										valueStr = name;
										valueAddInfo = addInfo;
										break;
									}
								}
							}
							// Repaint only on a change to the shown text.
							if ((m_value != valueStr) || (m_valueAddInfo != valueAddInfo))
							{
								m_value = valueStr; m_valueAddInfo = valueAddInfo;
								propertyPanel.Invalidate(ButtonRectangle(propertyPanel.DisplayRectangle));
							}
						}
						else
						{
							// The value arrives as text from a menu item's Tag and is parsed per
							// type.
							try
							{
								if (m_wraper != null)
									switch ((VCoreAPI.ParamType)m_type)
									{
										case VCoreAPI.ParamType.tstring: m_wraper.SetValueString(m_cid, m_id, value.ToString()); break;
										case VCoreAPI.ParamType.tdouble: m_wraper.SetValueReal(m_cid, m_id, double.Parse(value.ToString())); break;
										case VCoreAPI.ParamType.tint: m_wraper.SetValueInt(m_cid, m_id, int.Parse(value.ToString())); break;
										default: break;
									}
							}
							catch (Exception) { UpdateValue(null); }
							finally { propertyPanel.UpdateUI(); }
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}

				/// <summary>
				/// Draws the base button, then the choice image in a square at the left, if the
				/// button is wider than high.
				/// </summary>
				public override bool Draw(Graphics g, Rectangle rc)
				{
					try
					{ if (!base.Draw(g, rc)) return false;
						if (m_valueImg != null)
						{
							rc = ButtonRectangle(rc);
							if (rc.Width > rc.Height)
							{
								rc.Width = rc.Height;
								g.DrawImage(m_valueImg, rc);
					} } }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return true;
				}
				/// <summary>
				/// Builds the menu lazily on the first choice, so an empty list opens nothing and
				/// returns false. Each item's Tag holds the raw choice value for its type, which
				/// _item_Click sends back as text through UpdateValue.
				/// </summary>
				public override bool OnClick()
				{
					try
					{
						Rectangle rc = propertyPanel.RectangleToScreen(ButtonRectangle(propertyPanel.DisplayRectangle));
						if (m_wraper != null)
						{
							VContextMenuStrip menu = null;
							string icon, name, langID, addInfo, hashName = null; double cd; int ci;
							int index = 0;
							while (ChoiceParams(index++, out icon, out name, out langID, out addInfo, out hashName, out cd, out ci))
							{
								Image img = null;
								try { if (icon != null) img = VToolStripRenderer.ImageFromFile(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), icon)); }
								catch (Exception) { }
								// Menu item IDs come from the choice name's hash.
								VToolStripMenuItem item = new VToolStripMenuItem((ulong)(name.GetHashCode()), 0, name, langID, addInfo, null, propertyPanel.TopLevelControl as VShortcutManager, img, _item_Click);
								if (item != null)
								{
									switch ((VCoreAPI.ParamType)m_type)
									{
										// Tag keeps the typed value so ToString in _item_Click
										// gives text that UpdateValue parses back.
										case VCoreAPI.ParamType.tstring: item.Tag = hashName; break;
										case VCoreAPI.ParamType.tdouble: item.Tag = cd; break;
										case VCoreAPI.ParamType.tint: item.Tag = ci; break;
										default: break;
									}
									// The menu is also stored in VCoreAPI.quickMenu.
									if (menu == null)
									{
										VCoreAPI.quickMenu = menu = new VContextMenuStrip(null);
										if (menu != null)
											menu.SuspendLayout();
									}
									if (menu != null)
									{
										menu.Items.Add(item);
										// A choice named "edit" gets a separator after it.
										if (name == "edit") menu.Items.Add(new VToolStripSeparator());
								} }
							}
							if (menu != null)
							{
								menu.ResumeLayout();
								// Opens leftwards from the button's bottom-right corner in screen
								// coordinates.
								menu.Show(new Point(rc.Right, rc.Bottom), ToolStripDropDownDirection.Left);
					return true; } }	}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}

				/// <summary>
				/// The finally flushes the pending UI refresh and clears the status bar, even when
				/// the write fails.
				/// </summary>
				protected void _item_Click(object sender, EventArgs e)
				{
					try
					{
						try { VCoreAPI.hold_Begin(); UpdateValue((sender as VToolStripMenuItem).Tag.ToString()); }
						finally { VCoreAPI.hold_Accept();
							propertyPanel.UpdateUI(true);
							VCoreAPI.statusBarText = string.Empty; }
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// Scrollable multi-select list, five entries of 19 pixels high, whose entries are read
			/// once at construction from ListCount and ListParams. Selection changes stay local
			/// during a drag and are written back to the wrapper for every entry on mouse-up. The
			/// scroll offset is read from, and written back to, the wrapper's int value.
			/// </summary>
			public class ListBoxItem : CategoryItem
			{
				/// <summary>
				/// One list entry; tabIndex keeps the wrapper's list index, so ListSelect addresses
				/// the right entry even when some ListParams calls failed and were skipped.
				/// </summary>
				public class Item
				{
					protected string m_text = string.Empty;
					protected string m_langID;
					protected int m_postID = -1;
					protected string m_icon;
					/// <summary>
					/// -1 until set by the constructor.
					/// </summary>
					protected int m_tabIndex = -1;
					protected bool m_selected;

					public Item(int tabIndex, string text, string langID, int postID, string icon, bool selected)
					{
						m_tabIndex = tabIndex;
						m_text = text;
						m_langID = langID;
						m_postID = postID;
						m_icon = icon;
						m_selected = selected;
					}

					public int tabIndex { get { return m_tabIndex; } }
					public bool selected
					{
						get { return m_selected; }
						set { m_selected = value; }
					}

					public string icon { get { return m_icon; } }

					public override string ToString() { return (m_text + ((m_postID > -1) ? " " + m_postID : string.Empty)); }
					public virtual string ToStringTranslated() { return (Language.languageGlobal.GetExpresion(m_langID, m_text) + (m_postID > -1 ? " " + m_postID : string.Empty)); }
				}

				/// <summary>
				/// Chosen on mouse-down: Clear replaces the selection with the dragged range, Add
				/// and Remove extend or shrink it.
				/// </summary>
				public enum SelectionMode { None, Add, Remove, Clear }

				/// <summary>
				/// Entries in wrapper order, without the ones whose ListParams call failed.
				/// </summary>
				protected List<Item> m_items = new List<Item>();
				/// <summary>
				/// Scroll offset, zero or negative, clamped by the scrollPosition property.
				/// </summary>
				protected int m_scrollPosition;
				/// <summary>
				/// Y of the last pointer position during a scrollbar drag.
				/// </summary>
				protected int m_offset;
				/// <summary>
				/// Entry under the pointer, or -1; while selecting it is the anchor of the dragged
				/// range.
				/// </summary>
				protected int m_hotItem = -1;
				/// <summary>
				/// Which part the press landed on; decides how OnMouseMove and OnMouseUp behave
				/// until release.
				/// </summary>
				protected bool m_hitScrollBar;
				protected bool m_hitListBox;
				/// <summary>
				/// Mode fixed at mouse-down for the whole drag.
				/// </summary>
				protected SelectionMode m_selectionMode;

				/// <summary>
				/// The base constructor already ran UpdateValue before the entries below are
				/// loaded.
				/// </summary>
				public ListBoxItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
					try
					{
						if (m_wraper != null)
						{
							// n is read once; entries whose ListParams fails are skipped.
							for(int n = m_wraper.ListCount(cid, id), i = 0; i < n; i++)
							{
								string icon_, text_, langID_;
								int postID_ = -1;
								bool selected = false;
								if (m_wraper.ListParams(cid, id, i, out icon_, out text_, out langID_, out postID_, out selected))
									m_items.Add(new Item(i, text_, langID_, postID_, icon_, selected));
							}
							// Restores the stored scroll offset; it is clamped whenever the
							// property is read.
							m_wraper.GetValueInt(cid, id, out m_scrollPosition);
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}

				/// <summary>
				/// Entry height in pixels; the row shows five of them.
				/// </summary>
				public virtual int itemHeight { get { return 19; } }
				/// <summary>
				/// Content height plus one: 10 entries give 191.
				/// </summary>
				public virtual int scrollSize { get { return itemHeight * m_items.Count + 1; } }
				/// <summary>
				/// Clamped between the negative overflow and 0. Example: 10 entries in the 96-pixel
				/// band give scrollSize 191 and a range of -95..0.
				/// </summary>
				public virtual int scrollPosition
				{
					get
					{
						try
						{ Rectangle rc = ClientRectangle(propertyPanel.DisplayRectangle);
							return Math.Min(Math.Max(m_scrollPosition, rc.Height - scrollSize), 0); }
						catch (Exception exception) { Console.Error.WriteLine(exception); }
						return m_scrollPosition;
					}
					set
					{
						try
						{ Rectangle rc = ClientRectangle(propertyPanel.DisplayRectangle);
							// Stores, repaints and writes to the wrapper only when the clamped
							// value changes.
							int scroll = Math.Min(Math.Max(value, rc.Height - scrollSize), 0);
							if(m_scrollPosition != scroll)
							{
								m_scrollPosition = scroll;
								propertyPanel.Invalidate(rc);
								if (m_wraper != null)
									m_wraper.SetValueInt(m_cid, m_id, m_scrollPosition);
						} }
						catch (Exception exception) { Console.Error.WriteLine(exception); }
					}
				}
				/// <summary>
				/// Repaints the list only when the hot entry changes.
				/// </summary>
				public virtual int hotItem
				{
					get { return m_hotItem; }
					set
					{
						try {
							if (m_hotItem == value)
								return;
							m_hotItem = value;
							propertyPanel.Invalidate(ListBoxRectangle(propertyPanel.DisplayRectangle));
						} catch (Exception exception) { Console.Error.WriteLine(exception); }
					}
				}

				/// <summary>
				/// Five entries plus two pixels: 97.
				/// </summary>
				public override int UpdateSize(int y) { m_y = y; m_dy = itemHeight * 5 + 2; return m_dy; }
				/// <summary>
				/// Inset 15 pixels sideways and 1 vertically, with the scrollbar width taken off
				/// the right.
				/// </summary>
				public virtual Rectangle ListBoxRectangle(Rectangle rc) { rc = ClientRectangle(rc); rc.Inflate(-15, -1); rc.Width = Math.Max(rc.Width - VToolStripRenderer.toolStripRenderer.scrollBarWidth, 0); return rc; }
				/// <summary>
				/// The scrollbar sits one pixel right of the list, one pixel narrower than the
				/// renderer's scrollbar width.
				/// </summary>
				public Rectangle ScrollBarRectangle(Rectangle rc) { rc = ListBoxRectangle(rc); rc.X = rc.Right + 1; rc.Width = Math.Max(VToolStripRenderer.toolStripRenderer.scrollBarWidth - 1, 0); return rc; }
				/// <summary>
				/// Thumb height is the track scaled by visible over total, plus 2, capped at the
				/// track. Example: a 92-pixel track and scrollSize 191 give 92*92/191 + 2 = 46
				/// pixels, and scroll -40 moves it 40*92/191 = 19 pixels down.
				/// </summary>
				public Rectangle ScrollBarVisibleRectangle(Rectangle rc)
				{
					rc = ScrollBarRectangle(rc);
					try
					{
						rc.Inflate(-1, -1);
						int aheight = rc.Height;
						// The thumb offset is capped so it never runs past the track end.
						rc.Height = Math.Min(rc.Height * aheight / scrollSize + 2, rc.Height);
						rc.Y += Math.Min(-scrollPosition * aheight / scrollSize, aheight - rc.Height);
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return rc;
				}

				/// <summary>
				/// Turns a point into an entry index by removing the scroll offset and list top and
				/// dividing by 19; points beyond the entries give -1.
				/// </summary>
				protected virtual int HitTest(Point pt)
				{
					try
					{
						// Example: scroll -38, list top 100 and Y 130 give (130 + 38 - 100) / 19 =
						// 3.
						int i = (pt.Y - scrollPosition - ListBoxRectangle(propertyPanel.DisplayRectangle).Y) / itemHeight;
						if ((i > -1) && (i < m_items.Count))
							return i;
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return -1;
				}
				/// <summary>
				/// Returns true only when the state actually changed, so callers know whether to
				/// repaint.
				/// </summary>
				protected virtual bool SelectItem(int i, bool select)
				{
					try
					{
						if ((i > -1) && (i < m_items.Count) && (m_items[i].selected != select))
						{
							m_items[i].selected = select;
							return true;
					} }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				/// <summary>
				/// Keeps entry i visible with the smallest move: the offset stays unless the entry
				/// lies above it or below the visible height. Example: 19-pixel entries, a 94-pixel
				/// view, old offset 0 and i = 6 give max(min(0, 114), 133 - 94) = 39, so
				/// scrollPosition becomes -39.
				/// </summary>
				public void ScrollTo(int i, int oldScrollY) { scrollPosition = -Math.Max(Math.Min(oldScrollY, (i) * itemHeight), (i + 1) * itemHeight - ScrollBarRectangle(propertyPanel.DisplayRectangle).Height); }
				/// <summary>
				/// -1 means no entry, so nothing scrolls.
				/// </summary>
				protected virtual void ScrollTo(int i) { if (i > -1) ScrollTo(i, -scrollPosition); }
				/// <summary>
				/// Fills the list, then draws entries from the first one reaching into view and
				/// stops once the next starts below the bottom; the hot entry draws pushed and
				/// selected ones checked. Frame, scrollbar track and thumb come last.
				/// </summary>
				public override bool Draw(Graphics g, Rectangle rc)
				{
					try
					{
						// default drawing of category item
						Rectangle item_rc = ClientRectangle(rc);
						if (item_rc.Top > rc.Bottom) return false;
						if (item_rc.Bottom < rc.Top) return true;
						g.FillRectangle(VToolStripRenderer.toolStripRenderer.textBoxBrush, item_rc = ListBoxRectangle(rc));
						// The first entry starts at the list top moved by the zero or negative
						// scroll.
						Rectangle itemRc = new Rectangle(item_rc.X, item_rc.Y + scrollPosition, item_rc.Width, itemHeight);
						if (itemRc.Width > 0)
						{
							using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
							{
								format.Alignment = StringAlignment.Near;
								format.LineAlignment = StringAlignment.Center;
								format.Trimming = StringTrimming.EllipsisCharacter;
								// Clipping keeps partly scrolled entries inside the list frame;
								// the finally always removes it.
								g.SetClip(item_rc);
								try
								{ for (int i = 0; i < m_items.Count; i++)
									{ if (itemRc.Bottom > item_rc.Top)
										{ if ((hotItem == i) || m_items[i].selected)
												VToolStripRenderer.toolStripRenderer.DrawButton(g, itemRc, hotItem == i ? ButtonState.Pushed : ButtonState.Flat | ButtonState.Checked);
											g.DrawString(m_items[i].ToStringTranslated(), propertyPanel.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, itemRc, format);
										}
										itemRc.Y += itemHeight;
										if (itemRc.Y > item_rc.Bottom)
											break;
								} }
								finally { g.ResetClip(); }
						} }
						g.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, item_rc.X, item_rc.Y, item_rc.Width - 1, item_rc.Height - 1);
						g.FillRectangle(VToolStripRenderer.toolStripRenderer.scrollBarBkgBrush, ScrollBarRectangle(rc));
						g.FillRectangle(VToolStripRenderer.toolStripRenderer.scrollBarForeBrush, ScrollBarVisibleRectangle(rc));
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return true;
				}
				/// <summary>
				/// Records Y for scrollbar drags. In the list, Ctrl or the right button toggles
				/// relative to the clicked entry (Remove if it was selected, else Add), and a plain
				/// click means Clear. Returns true when either part was hit, so the panel treats
				/// the press as consumed.
				/// </summary>
				public override bool OnMouseDown(MouseEventArgs e)
				{
					try
					{
						m_offset = e.Y;
						Rectangle sb_rc = ScrollBarRectangle(propertyPanel.DisplayRectangle), lb_rc = ListBoxRectangle(propertyPanel.DisplayRectangle);
						if (m_hitScrollBar = sb_rc.Contains(e.Location))
						{
							Cursor = Cursors.Default;
						}
						else if (m_hitListBox = lb_rc.Contains(e.Location))
						{
							if (!propertyPanel.Focused) propertyPanel.Focus();
							if (propertyPanel != null)
							{
								Cursor = Cursors.Default;
								hotItem = HitTest(e.Location);
								// hotItem becomes the anchor for the drag and decides Add or
								// Remove.
								m_selectionMode =
									((Control.ModifierKeys & Keys.Control) != 0) || ((e.Button & MouseButtons.Right) != 0) ?
									((hotItem > -1) && m_items[hotItem].selected ? SelectionMode.Remove : SelectionMode.Add) : SelectionMode.Clear;
								// Applies the selection for the pressed entry at once, as if the
								// pointer had moved.
								OnMouseMove(e);
					} } }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return m_hitScrollBar || m_hitListBox;
				}
				/// <summary>
				/// Writes the selected state of every entry, by wrapper index, inside one hold
				/// bracket, then refreshes the UI.
				/// </summary>
				public override bool OnMouseUp(MouseEventArgs e)
				{
					try
					{
						if ((m_hitListBox) && (m_wraper != null))
						{
							VCoreAPI.hold_Begin();
							try
							{ for (int i = 0; i < m_items.Count; i++)
									m_wraper.ListSelect(m_cid, m_id, m_items[i].tabIndex, m_items[i].selected); }
							finally { VCoreAPI.hold_Accept(); }
							VToolStripRenderer.OnUpdateUI();
					} }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					// Both hit flags reset, ending the drag.
					return m_hitListBox = m_hitScrollBar = false;
				}
				/// <summary>
				/// While dragging, the scrollbar scrolls and the list extends the selection;
				/// otherwise the pointer sets the hot entry and the image tooltip. Returning true
				/// marks the event consumed.
				/// </summary>
				public override bool OnMouseMove(MouseEventArgs e)
				{
					try
					{
						if (m_hitScrollBar)
						{
							// Drag distance is scaled by scrollSize over track height: dragging
							// down 10 pixels on a 94-pixel track with scrollSize 191 changes the
							// offset by -10*191/94 = -20.
							scrollPosition += (m_offset - e.Y) * scrollSize / Math.Max(ScrollBarRectangle(propertyPanel.DisplayRectangle).Height, 1);
							m_offset = e.Y;
							return true;
						}
						else if (m_hitListBox)
						{
							int index = HitTest(e.Location);
							bool selectionChanged = false;
							// Runs only when both the pointer entry and the anchor exist.
							if ((index > -1) && (hotItem > -1))
							{
								int i1 = Math.Min(index, hotItem), i2 = Math.Max(index, hotItem);
								// In Clear mode the anchor stays and entries outside the
								// anchor-to-pointer range are deselected; in Add or Remove mode
								// the anchor follows the pointer, so only entries swept since the
								// last move change.
								if (m_selectionMode == SelectionMode.Clear)
								{
									for (int i = 0; i < m_items.Count; i++)
										if ((i < i1) || (i > i2))
											selectionChanged |= SelectItem(i, false);
								}
								else hotItem = index;
								for (int i = i1; i <= i2; i++)
									selectionChanged |= SelectItem(i, m_selectionMode != SelectionMode.Remove);
								if (selectionChanged)
									propertyPanel.Invalidate(ListBoxRectangle(propertyPanel.DisplayRectangle));
								// Keeps the entry under the pointer visible while dragging past
								// the edges.
								ScrollTo(index);
							}
							return true;
						}
						else if (!propertyPanel.capture)
						{
							// Hover: a null icon hides the image tooltip.
							bool overLb = ListBoxRectangle(propertyPanel.DisplayRectangle).Contains(e.Location);
							hotItem = overLb ? HitTest(e.Location) : -1;
							propertyPanel.SetImageTooltip(hotItem > -1 ? m_items[hotItem].icon : null);
							if (ScrollBarRectangle(propertyPanel.DisplayRectangle).Contains(e.Location) || overLb)
							{
								Cursor = Cursors.Default;
								return true;
							}
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				/// <summary>
				/// One entry per wheel event in the Delta direction, whatever its size; returns
				/// true only when the offset moved, so at the ends the panel scrolls instead.
				/// </summary>
				public override bool OnMouseWheel(MouseEventArgs e)
				{
					try
					{
						if (ListBoxRectangle(propertyPanel.DisplayRectangle).Contains(e.Location))
						{
							int index = HitTest(e.Location);
							propertyPanel.SetImageTooltip(index > -1 ? m_items[index].icon : null);
							int oldScrollPosition = scrollPosition;
							// The setter clamps, so the comparison below detects hitting an end.
							scrollPosition += e.Delta > 0 ? itemHeight : -itemHeight;
							return oldScrollPosition != scrollPosition;
					} }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}
				public override bool OnMouseLeave(EventArgs e)
				{
					hotItem = -1;
					return m_hitListBox = m_hitScrollBar = false;
				}
			}
			/// <summary>
			/// Display-only row without drop or controller button, showing strings as they are and
			/// numbers converted like SliderItem, on the control background colour. It is neither a
			/// TextItem nor a SliderItem, so clicking the value does not open the TextBox.
			/// </summary>
			public class ValReadOnlyItem : CtrlDefItem
			{
				public ValReadOnlyItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
					m_dropEnabled = false;
					m_ctrlEnabled = false;
				}

				/// <summary>
				/// Same conversions as SliderItem.GetValue, plus plain strings.
				/// </summary>
				protected override string GetValue()
				{
					if (m_wraper != null)
					{
						string valS = string.Empty; double valD = 0; int valI = 0;
						switch ((VCoreAPI.ParamType)m_type)
						{
							case VCoreAPI.ParamType.tstring: if (!m_wraper.GetValueString(m_cid, m_id, out valS)) return string.Empty; return valS;
							case VCoreAPI.ParamType.tdouble: if (!m_wraper.GetValueReal(m_cid, m_id, out valD)) return string.Empty; return VCoreAPI.dim_Convert(m_dim, valD).ToString("f3");
							case VCoreAPI.ParamType.tint: if (!m_wraper.GetValueInt(m_cid, m_id, out valI)) return string.Empty; return ((int)VCoreAPI.dim_Convert(m_dim, valI)).ToString();
						}
					}
					return string.Empty;
				}

				/// <summary>
				/// Uses the control brush instead of the text-box brush to mark the value as not
				/// editable.
				/// </summary>
				protected override void DrawValue(Graphics g, Rectangle rc)
				{
					try
					{
						if (rc.Width > 0)
						{
							using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
							{
								format.LineAlignment = StringAlignment.Center;
								format.Trimming = StringTrimming.None;
								g.FillRectangle(VToolStripRenderer.toolStripRenderer.controlBrush, rc);
								switch ((VCoreAPI.ParamType)m_type)
								{
									case VCoreAPI.ParamType.tint:
									case VCoreAPI.ParamType.tdouble: g.DrawString(m_value + Marshal.PtrToStringUni(VCoreAPI.dim_Name(m_dim)), propertyPanel.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rc, format); break;
									case VCoreAPI.ParamType.tstring: g.DrawString(m_value, propertyPanel.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rc, format); break;
									default: break;
								}
								rc.Width -= 1;
								rc.Height -= 1;
								g.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rc);
							}
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// Shows the current controller's translated name as its value, next to the controller
			/// button, instead of the property value; the drop button is off.
			/// </summary>
			public class CtrlValItem : CtrlDefItem
			{
				public CtrlValItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
					m_dropEnabled = false;
				}

				/// <summary>
				/// Ignores the argument and always re-reads the controller; when the lookup fails,
				/// both the icon and the text are cleared.
				/// </summary>
				public override void UpdateValue(object value)
				{
					try
					{
						IntPtr name, text, icon = IntPtr.Zero;
						if ((VCoreAPI.core_CtrlInfo((m_ctrlCID = m_wraper.GetController(m_cid, m_id)), out name, out text, out icon) != 0))
						{
							try
							{
								if (icon != IntPtr.Zero) m_ctrlImg = VToolStripRenderer.ImageFromFile(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), Marshal.PtrToStringUni(icon)));
								m_value = Language.languageGlobal.GetMenuItem(Marshal.PtrToStringUni(text), Marshal.PtrToStringUni(name));
							}
							catch (Exception) { }
						}
						else
						{
							m_ctrlImg = null;
							m_value = string.Empty;
						}
						propertyPanel.Invalidate(CtrlRectangle(propertyPanel.DisplayRectangle));
						propertyPanel.Invalidate(ValueRectangle(propertyPanel.DisplayRectangle));
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
				protected override void DrawValue(Graphics g, Rectangle rc)
				{
					try
					{
						if (rc.Width > 0)
						{
							using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
							{
								format.LineAlignment = StringAlignment.Center;
								format.Trimming = StringTrimming.None;
								g.FillRectangle(VToolStripRenderer.toolStripRenderer.controlBrush, rc);
								g.DrawString(m_value, propertyPanel.Font, VToolStripRenderer.toolStripRenderer.windowTextBrush, rc, format);
								rc.Width -= 1;
								rc.Height -= 1;
								g.DrawRectangle(VToolStripRenderer.toolStripRenderer.windowTextPen, rc);
							}
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
			/// <summary>
			/// Static heading row: an inactive flat button inset 15 pixels with the label centred,
			/// and no value or mouse handling of its own.
			/// </summary>
			public class LabelItem : CategoryItem
			{
				public LabelItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}

				public override bool Draw(Graphics g, Rectangle rc)
				{
					try
					{
						Rectangle item_rc = ClientRectangle(rc);
						if (item_rc.Top > rc.Bottom) return false;
						if (item_rc.Bottom < rc.Top) return true;
						item_rc.Inflate(-15, -1);
						VToolStripRenderer.toolStripRenderer.DrawButton(g, item_rc, ButtonState.Flat | ButtonState.Inactive);
						using (StringFormat format = new StringFormat(StringFormatFlags.NoWrap))
						{
							format.LineAlignment = StringAlignment.Center;
							format.Alignment = StringAlignment.Center;
							format.Trimming = StringTrimming.EllipsisCharacter;
							item_rc.Inflate(-2, 0);
							if (item_rc.Width > 0)
								g.DrawString(ToStringTranslated(), propertyPanel.Font, VToolStripRenderer.toolStripRenderer.buttonTextBrush, item_rc, format);
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return true;
				}
			}
			/// <summary>
			/// Choice row whose click opens a list editor instead of a menu; the list shows
			/// translated names with raw values by type, and closes when the pointer leaves it
			/// unless Teacher is replaying.
			/// </summary>
			public class ComboBoxItem : ChoiceButtonItem
			{
				public ComboBoxItem(Category category, ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID)
				: base(category, cid, id, wraper, type, dim, text, langID, postID)
				{
				}
					
				/// <summary>
				/// Like the base text but translates the choice name with GetExpresion instead of
				/// GetMenuItem.
				/// </summary>
				public override string ToStringTranslated()
				{
					try { return Language.languageGlobal.GetPropertyText(m_langID, m_text) + (m_postID > -1 ? " " + m_postID : string.Empty) + ": " + Language.languageGlobal.GetExpresion(m_valueLangID, m_value) + ((m_valueAddInfo != null) ? " [ " + m_valueAddInfo + " ]" : ""); }
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return base.ToStringTranslated();
				}
				/// <summary>
				/// Same popup placement as CtrlDefItem.OnDropClick, with the editor's Tag set to
				/// this row's id.
				/// </summary>
				public override bool OnClick()
				{
					try
					{
						Rectangle rc = propertyPanel.RectangleToScreen(ButtonRectangle(propertyPanel.DisplayRectangle));
						ToolStripControlHost editor = CreateTypeEditor();
						if (editor != null)
						{
							editor.Tag = propertyPanel.ItemID(this);
							VContextMenuStrip dlg = new VContextMenuStrip(propertyPanel);
							VCoreAPI.quickMenu = dlg;
							dlg.SuspendLayout();
							dlg.ShowCheckMargin = false;
							dlg.ShowImageMargin = false;
							dlg.Items.Add(editor);
							dlg.ResumeLayout();
							dlg.Show(new Point(rc.Right + 50, rc.Bottom), ToolStripDropDownDirection.Left);
							editor.Focus();
							return true;
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return false;
				}

				/// <summary>
				/// Declared here because ButtonItem rows do not inherit the CtrlDefItem editor
				/// hook.
				/// </summary>
				protected virtual ToolStripControlHost CreateTypeEditor()
				{
					try
					{
						VCheckedListBox editor = new VCheckedListBox(m_cid, m_id, m_wraper, m_type, m_dim, string.Empty, null, -1, 0);
						if (editor != null)
						{
							editor.useCheckBox = false;
							// Leaving the list closes the popup through _list_MouseLeave.
							editor.MouseLeave += new EventHandler(_list_MouseLeave);
							try
							{
								editor.BeginUpdate();
								if (m_wraper != null)
								{
									string icon, name, langID, addInfo, hashName = null;
									double cd = 0;
									int ci = 0;
									for (int index = 0; ChoiceParams(index++, out icon, out name, out langID, out addInfo, out hashName, out cd, out ci); )
									{
										// Names are translated before being added, while values
										// stay raw for UpdateValue.
										name = Language.languageGlobal.GetExpresion(langID, name);
										switch ((VCoreAPI.ParamType)m_type)
										{
											case VCoreAPI.ParamType.tstring: editor.AddItem(name, hashName); break;
											case VCoreAPI.ParamType.tdouble: editor.AddItem(name, cd); break;
											case VCoreAPI.ParamType.tint: editor.AddItem(name, ci); break;
									}	}
							}	}
							finally { editor.EndUpdate(); }
							return new VToolStripControlHost(editor);
						}
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
					return null;
				}
				/// <summary>
				/// Closes and forgets the shared quick menu, except during Teacher replay.
				/// </summary>
				private void _list_MouseLeave(object sender, EventArgs e)
				{
					try
					{
						if (!Teacher.teacherGlobal.playerActive)
						if (VCoreAPI.quickMenu != null)
						{ VCoreAPI.quickMenu.Close(); VCoreAPI.quickMenu = null; }
					}
					catch (Exception exception) { Console.Error.WriteLine(exception); }
				}
			}
		}

		/// <summary>
		/// Categories in display order; Category adds and removes itself here.
		/// </summary>
		protected List<Category> m_categories = new List<Category>();
		/// <summary>
		/// Caption keys of categories that were expanded when the panel was last cleared;
		/// AddCategory re-expands matching categories after a rebuild.
		/// </summary>
		protected List<string> m_expanded = new List<string>();
		/// <summary>
		/// Total content height from the last UpdateSize.
		/// </summary>
		protected int m_scrollSize;
		/// <summary>
		/// Item under the pointer, or the item that got the press while captured; it receives the
		/// forwarded mouse events.
		/// </summary>
		protected Item m_itemHit;
		/// <summary>
		/// Row currently edited in m_textBox, or null.
		/// </summary>
		protected Category.CategoryItem m_itemEdit;
		/// <summary>
		/// The one TextBox shared by every editable row, moved over the value box being edited.
		/// </summary>
		protected TextBox m_textBox;
		/// <summary>
		/// m_update is false between BeginUpdate and EndUpdate; m_capture stands for mouse capture
		/// during replay; m_updateUI marks a pending UI refresh.
		/// </summary>
		protected bool m_update = true, m_capture, m_updateUI;
		/// <summary>
		/// Created on first use by SetImageTooltip.
		/// </summary>
		protected ImageTooltip m_imageTooltip;
		///////////////////////////////////////////////////////////////////
		#region VPropertyPanel: Construction and Destruction
		public VPropertyPanel()
		{
			m_layoutEngine = null;
			this.SizeChanged += new EventHandler(_SizeChanged);
			// The TextBox is created hidden and added to the panel; EditActivate moves it into
			// place and ChangeRenderer recolours it.
			if ((m_textBox = new TextBox()) != null)
			{
				m_textBox.Visible = false;
				m_textBox.BorderStyle = BorderStyle.FixedSingle;
				m_textBox.BackColor = VToolStripRenderer.toolStripRenderer.textBoxColor;
				m_textBox.ForeColor = VToolStripRenderer.toolStripRenderer.windowTextColor;

				m_textBox.LostFocus += new EventHandler(_textBox_LostFocus);
				m_textBox.KeyDown += new KeyEventHandler(_textBox_KeyDown);

				this.Controls.Add(m_textBox);
			}
			VToolStripRenderer.ChangeRenderer += new EventHandler(_ChangeRenderer);
		}
		/// <summary>
		/// Clears inside Begin/EndUpdate so disposing categories does not relayout after each one,
		/// and detaches from the static ChangeRenderer event.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				BeginUpdate();
				Clear();
				EndUpdate();
				VToolStripRenderer.ChangeRenderer -= new EventHandler(_ChangeRenderer);
			}
			base.Dispose(disposing);
		}
		#endregion

		/// <summary>
		/// During replay the panel uses its own flag, set by the mouse handlers, instead of the
		/// window's Capture state.
		/// </summary>
		public override bool capture
		{
			get { return Teacher.teacherGlobal.playerActive ? m_capture : this.Capture; }
			set { m_capture = value; }
		}
		/// <summary>
		/// Never below 1, so divisions by it are defined.
		/// </summary>
		public override int scrollSize
		{
			get { return Math.Max(m_scrollSize, 1); }
		}
		/// <summary>
		/// Ignored during replay, where Perform applies FormScroll directly. Clamped to Height -
		/// scrollSize..0: content 500 high in a 200-high panel allows -300..0. A change repaints
		/// synchronously and is reported to Teacher.
		/// </summary>
		public override int scrollPosition
		{
			get
			{
				return base.scrollPosition;
			}
			set
			{
				try
				{
					// Replay moves the view only through Perform.
					if (Teacher.teacherGlobal.playerActive) return;
					// Content shorter than the panel clamps to 0.
					int scroll = Math.Min(Math.Max(value, this.Height - scrollSize), 0);
					if (m_scrollPosition != scroll)
					{
						m_scrollPosition = scroll;
						Refresh();
						Teacher.teacherGlobal.OnFormScroll(this, 0, m_scrollPosition);
				} }
				catch (Exception exception) { Console.Error.WriteLine(exception); }
			}
		}

		[Browsable(false)]
		public List<Category> categories { get { return m_categories; } }
		/// <summary>
		/// True only while a row is edited and the TextBox is showing.
		/// </summary>
		[Browsable(false)]
		public bool editActivated { get { try { if((m_itemEdit != null) && m_textBox.Visible) return true; } catch (Exception exception) { Console.Error.WriteLine(exception); } return false; } }

		/// <summary>
		/// Creates the tooltip on first use with VCoreAPI.topControl as its focus owner; a null or
		/// empty name hides it.
		/// </summary>
		public void SetImageTooltip(string fileName)
		{
			try
			{
				if (m_imageTooltip == null)
					m_imageTooltip = new ImageTooltip(VCoreAPI.topControl);
				if (m_imageTooltip != null)
					m_imageTooltip.Show(fileName);
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}
		/// <summary>
		/// Commits any previous edit first, then opens the TextBox only for slider and text rows
		/// whose category is still listed, sized and placed to rc. It is multiline and accepts
		/// Enter only for TextBoxItem. Opening starts a hold through hold_Begin, which
		/// EditDeactivate ends with hold_Accept.
		/// </summary>
		public bool EditActivate(Rectangle rc, Category.CategoryItem item)
		{
			EditDeactivate();
			try
			{
				// Rows of categories no longer in the panel are refused.
				if ((m_itemEdit = ((item != null) && categories.Contains(item.category)) ? item : null) != null)
				{
					// TextItem covers its subclasses TextComboBoxItem and TextBoxItem as well.
					if ((item is Category.SliderItem) || (item is Category.TextItem))
					{
						// Multiline and AcceptsReturn are reset on every activation because the
						// one box serves every row type.
						m_textBox.Multiline = (item is Category.TextBoxItem);
						m_textBox.AcceptsReturn = (item is Category.TextBoxItem);
						m_textBox.WordWrap = false;
						m_textBox.Location = rc.Location;
						m_textBox.Size = rc.Size;
						m_textBox.Text = (item.value != null) ? item.value.ToString() : string.Empty;
						m_textBox.SelectAll();
						m_textBox.Show();
						if (!m_textBox.Focused)
							m_textBox.Focus();
						// The hold stays open for the whole edit.
						try { VCoreAPI.hold_Begin(); }
						catch (Exception exception) { Console.Error.WriteLine(exception); }
						return true;
					}
				}
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			return false;
		}
		/// <summary>
		/// When the TextBox is showing, pushes its text into the row, ends the hold and hides the
		/// box; then gives the panel focus and flushes the pending UI refresh.
		/// </summary>
		public void EditDeactivate()
		{
			try
			{
				if (m_itemEdit != null)
				{
					if (m_textBox.Visible)
					{
						// UpdateValue parses and writes the text; a parse failure reloads the row
						// instead.
						m_itemEdit.UpdateValue(m_textBox.Text);
						// Cleared before hiding: hiding the focused box raises LostFocus, whose
						// handler calls this method again and must find nothing to commit.
						m_itemEdit = null;
						try { VCoreAPI.hold_Accept(); }
						catch (Exception exception) { Console.Error.WriteLine(exception); }
						m_textBox.Hide();
					}
					m_itemEdit = null;
					// Focus goes back to the panel so it keeps receiving keyboard and wheel input.
					if (!this.Focused)
						this.Focus();
					// Flushes any refresh marked by the commit.
					UpdateUI(true);
				}
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}

		/// <summary>
		/// Batch bracket: while suspended, Update skips relayout, and EndUpdate always relayouts
		/// and repaints once. Calls are not counted, so a nested pair ends at the first EndUpdate.
		/// </summary>
		public void BeginUpdate() { m_update = false; }
		public void EndUpdate() { m_update = true; UpdateSize(); Invalidate(); }
		/// <summary>
		/// Relayouts and invalidates the whole panel, unless suspended.
		/// </summary>
		public void Update(Item item)
		{
			try { if (!m_update) return; }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			UpdateSize();
			Invalidate();
		}
		/// <summary>
		/// Reloads every row's value, then paints pending invalid areas at once through
		/// Control.Update.
		/// </summary>
		public void UpdateValues()
		{
			try
			{
				foreach (Category cat in categories)
					foreach (Category.CategoryItem item in cat.items)
						item.UpdateValue(null);	
				base.Update();
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}
		/// <summary>
		/// Stacks categories top to bottom, each starting where the previous ends, and sums their
		/// heights into m_scrollSize.
		/// </summary>
		protected void UpdateSize()
		{
			try
			{
				m_scrollSize = 0;
				foreach (Category cat in categories)
					m_scrollSize += cat.UpdateSize(m_scrollSize);
				// The self-assignment runs the setter's clamp, so shrinking content pulls the view
				// back into range.
				scrollPosition = scrollPosition;
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}
		/// <summary>
		/// Two-phase UI refresh: UpdateUI() only marks a refresh as pending; UpdateUI(true) fires
		/// VToolStripRenderer.OnUpdateUI once if one was marked and clears the mark. Mouse handlers
		/// flush at the end of each event, so several changes in one event cause one refresh.
		/// </summary>
		internal void UpdateUI() { UpdateUI(false); }
		internal void UpdateUI(bool flush)
		{
			try
			{ if (flush)
				{	if (m_updateUI)
						VToolStripRenderer.OnUpdateUI();
					m_updateUI = false; }
				else m_updateUI = true; }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}
		/// <summary>
		/// Saves each category's expanded state by caption key into m_expanded so AddCategory can
		/// restore it, then drops the hit item, commits any edit and disposes categories from the
		/// end, since each removes itself from the list.
		/// </summary>
		public void Clear()
		{
			try
			{
				string text;
				bool expanded;
				foreach (Category cat in categories)
				{ text = cat.ToString();
					expanded = m_expanded.IndexOf(text) > -1;
					// Keeps m_expanded free of duplicates: keys are added only when missing and
					// removed when the category is collapsed.
					if (cat.collapsed)
					{ if (expanded)
							m_expanded.Remove(text); }
					if (!cat.collapsed)
					{ if (!expanded)
							m_expanded.Add(text); }
			} }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			// The second try disposes even if saving the expanded state failed.
			try
			{
				m_itemHit = null;
				EditDeactivate();
				// Backwards because Dispose removes the category from this list.
				for (int i = categories.Count - 1; i >= 0; i--)
					categories[i].Dispose();
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}

		/// <summary>
		/// Returns null if construction throws.
		/// </summary>
		public Category AddCategory(string text, string langID, int postID)
		{
			try
			{ Category category = new Category(this, text, langID, postID);
				// Re-expands a category whose caption key was expanded before the last Clear.
				if (m_expanded.IndexOf(category.ToString()) > -1)
					category.collapsed = false;
				return category; }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			return null;
		}
		/// <summary>
		/// Expands everything with a single relayout at the end.
		/// </summary>
		public void ExpandAll()
		{
			try { try{BeginUpdate();
					foreach (Category cat in categories)
						cat.collapsed = false; }
				finally { EndUpdate(); } }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}
		/// <summary>
		/// Stops at the first category that starts below the visible area.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			try
			{
				Rectangle rc = DisplayRectangle;
				foreach (Category category in categories)
					if (!category.Draw(e.Graphics, rc))
						break;
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}
		/// <summary>
		/// Returns the first row containing the point within the first category band containing it,
		/// the category itself for its caption or border, or null.
		/// </summary>
		protected Item HitTest(int x, int y)
		{
			try
			{
				Rectangle rc = DisplayRectangle;
				foreach (Category category in categories)
					if (category.ClientRectangle(rc).Contains(x, y))
					{ foreach (Category.CategoryItem item in category.items)
							if (item.ClientRectangle(rc).Contains(x, y))
								return item;
						return category; }
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			return null;
		}
		/// <summary>
		/// During replay, live mouse events are dropped and only Teacher's own event type passes.
		/// Capture is set, the hit item is updated with leave/enter notices, and the item gets the
		/// press. Each press is reported to Teacher in item-relative coordinates with the item id;
		/// base handling runs only when the item did not consume it.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			// The same replay guard starts every mouse handler in the panel.
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;
			// Set before hit-testing so rows already see the panel as captured.
			capture = true;
			try
			{
				// Hover notices are sent here as well, since the pointer may reach a new item
				// without an earlier move.
				Item item = HitTest(e.X, e.Y);
				if (m_itemHit != item)
				{
					if (m_itemHit != null) m_itemHit.OnMouseLeave(e);
					if ((m_itemHit = item) != null) m_itemHit.OnMouseEnter(e);
				}

				// A consuming item skips base handling but still gets the UI refresh.
				if ((m_itemHit != null) && m_itemHit.OnMouseDown(e))
				{
					Teacher.teacherGlobal.OnMouseDown(this, WrapMouseMsg(e, m_itemHit), ItemID(m_itemHit));
					m_offset = e.Y;
					UpdateUI(true);
					return;
				}
				Teacher.teacherGlobal.OnMouseDown(this, WrapMouseMsg(e, m_itemHit), ItemID(m_itemHit));
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			base.OnMouseDown(e);
			UpdateUI(true);
		}
		/// <summary>
		/// Clears capture, lets the pressed item handle the release and reports it to Teacher like
		/// OnMouseDown.
		/// </summary>
		protected override void OnMouseUp(MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;
			capture = false;
			try
			{
				if ((m_itemHit != null) && m_itemHit.OnMouseUp(e))
				{
					Teacher.teacherGlobal.OnMouseUp(this, WrapMouseMsg(e, m_itemHit), ItemID(m_itemHit));
					UpdateUI(true);
					return;
				}
				Teacher.teacherGlobal.OnMouseUp(this, WrapMouseMsg(e, m_itemHit), ItemID(m_itemHit));
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			base.OnMouseUp(e);
			UpdateUI(true);
		}
		/// <summary>
		/// Reports every move to Teacher, consumed or not.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;
			try
			{
				// While captured, the hit item is not re-evaluated, so a drag keeps going to the
				// item that got the press.
				if (!capture)
				{
					Item item = HitTest(e.X, e.Y);
					if (m_itemHit != item)
					{
						if (m_itemHit != null) m_itemHit.OnMouseLeave(e);
						if ((m_itemHit = item) != null) m_itemHit.OnMouseEnter(e);
					}
				}

				if ((m_itemHit != null) && m_itemHit.OnMouseMove(e))
				{
					Teacher.teacherGlobal.OnMouseMove(this, WrapMouseMsg(e, m_itemHit), ItemID(m_itemHit));
					m_offset = e.Y;
					UpdateUI(true);
					return;
				}
				Teacher.teacherGlobal.OnMouseMove(this, WrapMouseMsg(e, m_itemHit), ItemID(m_itemHit));
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			base.OnMouseMove(e);
			UpdateUI(true);
		}
		/// <summary>
		/// The wheel is reported only when an item consumed it; otherwise base handling scrolls the
		/// panel.
		/// </summary>
		protected override void OnMouseWheel(MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;
			try
			{
				// While captured, the pressed item gets the wheel wherever the pointer is.
				Item item = capture ? m_itemHit : HitTest(e.X, e.Y);
				if ((item != null) && item.OnMouseWheel(e))
				{
					Teacher.teacherGlobal.OnMouseWheel(this, WrapMouseMsg(e, m_itemHit), ItemID(m_itemHit));
					return;
				}
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			base.OnMouseWheel(e);
		}
		/// <summary>
		/// Picks the item under the entry point and reports the entry with the point form of
		/// WrapMouseMsg.
		/// </summary>
		protected override void OnMouseEnter(EventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;
			try
			{
				Point pt = e is Teacher.MouseEventArgs ? (e as Teacher.MouseEventArgs).Location : PointToClient(Cursor.Position);
				if ((m_itemHit = HitTest(pt.X, pt.Y)) != null)
					if (m_itemHit.OnMouseEnter(e))
					{
						Teacher.teacherGlobal.OnMouseEnter(this, WrapMouseMsg(pt, m_itemHit), ItemID(m_itemHit));
						UpdateUI(true);
						return;
					}
				Teacher.teacherGlobal.OnMouseEnter(this, WrapMouseMsg(pt, m_itemHit), ItemID(m_itemHit));
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			base.OnMouseEnter(e);
			UpdateUI(true);
		}
		/// <summary>
		/// Notifies and forgets the hit item on either path.
		/// </summary>
		protected override void OnMouseLeave(EventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
				return;
			try
			{
				Point pt = e is Teacher.MouseEventArgs ? (e as Teacher.MouseEventArgs).Location : PointToClient(Cursor.Position);
				if (m_itemHit != null)
					if (m_itemHit.OnMouseLeave(e))
					{
						Teacher.teacherGlobal.OnMouseLeave(this, WrapMouseMsg(pt, m_itemHit), ItemID(m_itemHit));
						m_itemHit = null;
						UpdateUI(true);
						return;
					}
				Teacher.teacherGlobal.OnMouseLeave(this, WrapMouseMsg(pt, m_itemHit), ItemID(m_itemHit));
				m_itemHit = null;
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			base.OnMouseLeave(e);
			UpdateUI(true);
		}

		/// <summary>
		/// Rebuilds the panel from the core's property enumeration for the wrapper's mode, inside
		/// Begin/EndUpdate so layout runs once at the end. props_First and props_Next step through
		/// entries and props_Info reads the current one; a failing entry is logged and skipped.
		/// </summary>
		public void BuildProperties(VIPropertyWraper wraper)
		{
			try
			{
				try
				{
					BeginUpdate();
					Clear();
					Category cat = null;
					// props_First returning 0 means no entries, leaving the panel empty.
					if (VCoreAPI.props_First(wraper.mode) != 0)
					{
						do
						{
							try
							{
								IntPtr name = IntPtr.Zero, text = IntPtr.Zero, icon = IntPtr.Zero;
								ulong cid = 0;
								int id = 0, type = 0, postID = 0, dim = 0, addin = 0;
								if ((VCoreAPI.props_Info(wraper.mode, out cid, out id, out postID, 0, out name, out text, out icon, out type, out dim, out addin) != 0))
								{
									string sname = Marshal.PtrToStringUni(name), stext = Marshal.PtrToStringUni(text), sicon = Marshal.PtrToStringUni(icon);
									// Outside mode 1 the sign of postID decides where the number
									// goes: a positive value numbers the row, a negative one
									// numbers the category after negation. Example: -3 gives
									// category "Name 3", 2 gives row "Text 2"; in mode 1 neither
									// is numbered.
									int item_postID = ((wraper.mode != 1) && (postID > 0)) ? postID : -1;
									int cat_postID = ((wraper.mode != 1) && (postID < 0)) ? -postID : -1;
									// A new category starts whenever the caption key differs from
									// the previous entry's.
									if ((cat == null) || (cat.ToString() != Category.ToString(sname, cat_postID)))
										cat = AddCategory(sname, sicon, cat_postID);
									// The addin code picks the row type; codes not listed add no
									// row.
									if (cat != null)
										switch (addin)
										{
											// The icon string from props_Info is passed as the
											// language ID for both categories and rows.
											case 3: cat.AddCheckItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 4: cat.AddCheckButtonItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 0: cat.AddColorSwatchItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 1: case 2: cat.AddSliderItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 5: cat.AddToolButtonItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 6: cat.AddFileOpenButtonItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 7: cat.AddFileSaveButtonItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 8: cat.AddChoiceButtonItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 9: cat.AddTextItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 12: cat.AddTextComboBoxItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 10: cat.AddTextBoxItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 11: cat.AddFontItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 13: cat.AddListBoxItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 14: cat.AddValReadOnlyItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 15: cat.AddCtrlValItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
											case 16: cat.AddLabelItem(cid, id, wraper, type, dim, stext, sicon, item_postID); break;
										}
							} }
							catch (Exception exception) { Console.Error.WriteLine(exception); }
						} while (VCoreAPI.props_Next(wraper.mode) != 0);
					}
				}
				finally { EndUpdate(); this.Update(); }
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}

		/// <summary>
		/// Recolours the TextBox when the renderer changes, since its colours were copied at
		/// construction.
		/// </summary>
		private void _ChangeRenderer(object sender, EventArgs e)
		{
			try
			{
				if (m_textBox != null)
				{
					m_textBox.BackColor = VToolStripRenderer.toolStripRenderer.textBoxColor;
					m_textBox.ForeColor = VToolStripRenderer.toolStripRenderer.windowTextColor;
				}
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}
		#region VPropertyPanel: Event callbacks
		/// <summary>
		/// A resize moves value boxes, so any open edit is committed instead of leaving the box at
		/// a stale position.
		/// </summary>
		private void _SizeChanged(object sender, EventArgs e)
		{
			EditDeactivate();
		}
		/// <summary>
		/// During replay only Teacher's PropertyEventArgs pass. The typed text is reported to
		/// Teacher under m_textBoxID before the commit, so Perform can later set the text and
		/// commit the same way.
		/// </summary>
		private void _textBox_LostFocus(object sender, EventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.PropertyEventArgs))
				return;
			try { Teacher.teacherGlobal.OnPropertyEnter(this, m_textBoxID, m_textBox.Text); }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			EditDeactivate();
		}
		/// <summary>
		/// Enter commits a single-line box; a multiline box needs Ctrl+Enter, and plain Enter types
		/// a line break.
		/// </summary>
		private void _textBox_KeyDown(object sender, KeyEventArgs e)
		{
			try { if (e.KeyCode == Keys.Return) if (!m_textBox.Multiline || e.Control) { EditDeactivate(); } }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
		}
		#endregion
		/// <summary>
		/// Converts panel coordinates to item-relative ones by subtracting the item's offset;
		/// without an item it removes the scroll offset to give content coordinates. UnWrapMouseMsg
		/// reverses both. Example: item offset (0, 40) and point (30, 55) are recorded as (30, 15).
		/// </summary>
		protected MouseEventArgs WrapMouseMsg(Point pt, Item item)
		{
			try
			{ if (item != null)
				{ Point point = item.offset;
					return new MouseEventArgs(MouseButtons.None, 0, pt.X - point.X, pt.Y - point.Y, 0); } }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			// Scroll is zero or negative, so subtracting it moves the point down into content
			// coordinates.
			return new MouseEventArgs(MouseButtons.None, 0, pt.X, pt.Y - scrollPosition, 0);
		}
		/// <summary>
		/// Same conversion, keeping button, click count and wheel delta.
		/// </summary>
		protected MouseEventArgs WrapMouseMsg(MouseEventArgs e, Item item)
		{
			try
			{ if (item != null)
				{ Point point = item.offset;
					return new MouseEventArgs(e.Button, e.Clicks, e.X - point.X, e.Y - point.Y, e.Delta); }
				else return new MouseEventArgs(e.Button, e.Clicks, e.X, e.Y - scrollPosition, e.Delta); }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			return e;
		}
		/// <summary>
		/// Finds the recorded item by id in the current layout and adds its present offset, so a
		/// replay lands on the same item even after scrolling or layout changes; an unknown or
		/// missing id falls back to the scroll-only conversion.
		/// </summary>
		protected Teacher.MouseEventArgs UnWrapMouseMsg(Teacher.MouseEventArgs e)
		{
			try
			{ if (e != null)
				{ if (e.param != null)
					{
						Item item = IDtoItem(e.param) as Item;
						if (item != null)
						{ Point pt = item.offset;
							return new Teacher.MouseEventArgs(e.Button, e.Clicks, e.X + pt.X, e.Y + pt.Y, e.Delta, e.ctrl, e.alt, e.shift, e.param); }
					}
					return new Teacher.MouseEventArgs(e.Button, e.Clicks, e.X, e.Y + scrollPosition, e.Delta, e.ctrl, e.alt, e.shift, e.param); } }
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			return e;
		}

		/// <summary>
		/// Empty for null or non-item objects.
		/// </summary>
		public string ItemID(object item) { return (item is Item) ? (item as Item).id : string.Empty; }
		/// <summary>
		/// Splits the id on ':'; the first part picks the category, an exact match returns the
		/// category, otherwise its rows are searched for the whole id. Only the first category
		/// whose id matches the first part is examined.
		/// </summary>
		public object IDtoItem(string id)
		{
			Item item = null;
			try
			{ if (id != null)
				{ string[] path = id.Split(new char[]{':'});
					if (path.Length > 0)
						foreach (Category category in categories)
							if (category.id == path[0])
							{ if (category.id == id)
								{ item = category; break; }
								// A bare category id that matched nothing exactly stops the
								// search.
								if (path.Length <= 1)
									break;
								foreach (Category.CategoryItem i in category.items)
									if (i.id == id)
									{ item = i; break; }
								break; } }
			}
			catch (Exception exception) { Console.Error.WriteLine(exception); }
			return item;
		}

		/// <summary>
		/// Both give 0 for anything that is not an item.
		/// </summary>
		public ulong ClassID(object item) { return (item is Item) ? (item as Item).classID : 0; }
		public int PropID(object item) { return (item is Item) ? (item as Item).propID : 0; }

		/// <summary>
		/// Teacher's replay entry point, dispatching on the event type. The replay guards in the
		/// handlers let these calls through because they carry Teacher's own event classes.
		/// </summary>
		public void Perform(Teacher.ActionType actionType, EventArgs e)
		{
			// Reset clears capture, the pending refresh, cursor and hover state, collapses every
			// category and forgets saved expansions.
			if (actionType == Teacher.ActionType.Reset)
			{
				capture = false;
				m_updateUI = false;
				this.Cursor = Cursors.Default;

				foreach (Category cat in categories)
				{
					cat.Reset();
					cat.collapsed = true;
				}
				m_expanded.Clear();
				m_itemHit = null;
				return;
			}
			
			if (e is Teacher.FormEventArgs)
			{
				Teacher.FormEventArgs e1 = e as Teacher.FormEventArgs;
				switch (actionType)
				{
					case Teacher.ActionType.FormScroll:
					// The offset is the second ';'-separated field of the parameter, clamped like
					// the scrollPosition setter, whose replay guard would otherwise reject it.
					int scroll = Math.Min(Math.Max(int.Parse(e1.param.Split(';')[1]), this.Height - scrollSize), 0);
					if(m_scrollPosition != scroll)
					{
						m_scrollPosition = scroll;
						this.Refresh();
					}
					break;
				}
			}

			if (e is Teacher.MouseEventArgs)
			{
				// Unwraps to panel coordinates and moves the real cursor there, so handlers that
				// read Cursor.Position see the replayed point.
				Teacher.MouseEventArgs e1 = UnWrapMouseMsg(e as Teacher.MouseEventArgs);
				if(e1 != null)
					Cursor.Position = PointToScreen(new Point(e1.X, e1.Y));
				switch (actionType)
				{
					case Teacher.ActionType.MouseDown: OnMouseDown(e1); break;
					case Teacher.ActionType.MouseUp: OnMouseUp(e1); break;
					case Teacher.ActionType.MouseMove: OnMouseMove(e1); break;
					case Teacher.ActionType.MouseWheel: OnMouseWheel(e1); break;
					case Teacher.ActionType.MouseEnter: OnMouseEnter(e1); break;
					case Teacher.ActionType.MouseLeave: OnMouseLeave(e1); break;
					// DragOver only shows the no-drop cursor.
					case Teacher.ActionType.DragOver: this.Cursor = Cursors.No; break;
				}
			}
			
			if (e is Teacher.PropertyEventArgs)
			{
				Teacher.PropertyEventArgs e1 = e as Teacher.PropertyEventArgs;
				switch (actionType)
				{
					// Text-box entries set the text and run the LostFocus path with the Teacher
					// event; file-open entries restore a recorded path; any other name just
					// commits the current edit.
					case Teacher.ActionType.PropertyEnter:
					if (e1.name == m_textBoxID)
					{
						m_textBox.Text = e1.text;
						_textBox_LostFocus(this, e);
					}
					else if (e1.name == m_openFileDlgID)
					{
						if (e1.text != null)
						{
							// "categoryId:rowHash:path" is split into at most three parts, so
							// colons inside the path stay in the third part.
							string[] path = e1.text.Split(new char[]{':'}, 3);
							if (path.Length > 2)
							{
								Category.CategoryItem item = IDtoItem(path[0] + ":" + path[1]) as Category.CategoryItem;
								if (item != null)
								{
									// The path goes through VCoreAPI.CheckPath and is lower-cased
									// before being stored, inside a hold bracket.
									try { VCoreAPI.hold_Begin(); item.UpdateValue(VCoreAPI.CheckPath(path[2]).ToLower()); }
									finally { VCoreAPI.hold_Accept(); }
									UpdateUI(true);
									return;
								}
							}
						}
					}
					else EditDeactivate();
					break;
				}
			}
		}
	}
}
