/*
 * Draws a one-row header strip for the list view returned by i(), with one cell per column of the
 * attached DataTable, and lets the user hover, resize and drag-reorder those cells. Each column is
 * a bd entry whose fractional size is rescaled so that the visible sizes add up to 1. f() turns
 * those fractions into pixel bounds, which painting and hit testing read. The list view must be
 * set before a table with columns is attached, because layout reads its width. Mouse handlers set
 * hoverIndex, resizing and dragIndex, and the drag handlers reorder, show or hide entries and then
 * lay the strip out again.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using V.Lang;

namespace V.Forms {
	public class vc22_b: UserControl {
		private Container components = null;
		private DataTable table = null;
		private vc22_aa listView = null;
		private vc22_e dropArea = null;
		private bool resizing = false;
		/// <summary>
		/// Both indexes use -1 for none; dragIndex is the array position of the column being
		/// dragged over this header.
		/// </summary>
		private int hoverIndex = -1, dragIndex = -1;
		private ToolTip toolTip = new ToolTip();
		private bd[] columns = null;

		/// <summary>
		/// Per-column state: id is the column's index in the table when the array was built and
		/// stays fixed while the entry moves; size is a fraction of the width left after the
		/// grouped-column offset.
		/// </summary>
		public class bd {
			public int id = 0;
			public float size = 0;
			public bool visible = true, group = false, translate = false;
			public DataColumn column = null;
			public Rectangle bounds = Rectangle.Empty;

			public bd(int index, float width, DataColumn dataColumn): base() {
				id = index;
				size = width;
				column = dataColumn;
			}

			/// <summary>
			/// Label for the cell: passes the key "ci_" plus the column name, and the name itself,
			/// to the lookup; gives an empty string when no column is set.
			/// </summary>
			public string a() {
				return column != null ? V.Lang.vc22_b.a().a("ci_" + column.ToString(), column.ToString()) : string.Empty;
			}
		}

		/// <summary>
		/// Drag payload; sender lets the drop handler tell whether the drag began on this same
		/// header.
		/// </summary>
		public class be {
			public object sender = null;
			public bd columnInfo = null;

			public be(object source, vc22_b.bd info): base() {
				sender = source;
				columnInfo = info;
			}
		}

		public vc22_b(): base() {
			InitializeComponent();
			SetStyle(ControlStyles.UserPaint | ControlStyles.Opaque | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			OnLayoutChanged(this, EventArgs.Empty);
		}

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			AllowDrop = true;
			Name = "GListViewHeader";
			Size = new System.Drawing.Size(150, 32);
			Resize += new System.EventHandler(this.OnLayoutChanged);
			DragEnter += new System.Windows.Forms.DragEventHandler(this.OnHeaderDragEnter);
			MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnHeaderMouseUp);
			DragLeave += new System.EventHandler(this.OnHeaderDragLeave);
			DragDrop += new System.Windows.Forms.DragEventHandler(this.OnHeaderDragDrop);
			DragOver += new System.Windows.Forms.DragEventHandler(this.OnHeaderDragOver);
			MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnHeaderMouseMove);
			MouseLeave += new System.EventHandler(this.OnHeaderMouseLeave);
			MouseDown += new MouseEventHandler(this.OnHeaderMouseDown);
		}

		public DataTable j() {
			return table;
		}

		/// <summary>
		/// Rebuilds every column entry from scratch, so sizes, order and visibility set earlier are
		/// lost.
		/// </summary>
		public void a(DataTable value) {
			if(table == value) {
				return;
			}
			table = value;
			b();
			Invalidate();
		}

		public DataView d() {
			return j() != null ? j().DefaultView : null;
		}

		public vc22_aa i() {
			return listView;
		}

		/// <summary>
		/// Moves the Resize subscription to the new list view so that the header lays itself out
		/// again whenever the list is resized.
		/// </summary>
		public void a(vc22_aa value) {
			if(listView == value) {
				return;
			}
			if(listView != null) {
				listView.Resize -= new EventHandler(OnLayoutChanged);
			}
			if((listView = value) != null) {
				listView.Resize += new EventHandler(OnLayoutChanged);
			}
		}

		public vc22_e c() {
			return dropArea;
		}

		public void a(vc22_e value) {
			if(dropArea == value) {
				return;
			}
			dropArea = value;
		}

		public bd[] g() {
			return columns;
		}

		public int h() {
			return 19;
		}

		/// <summary>
		/// Returns -1 unless the stored hover index is inside the table's column count.
		/// </summary>
		public int l() {
			return (j() == null || hoverIndex <= -1 || hoverIndex >= j().Columns.Count) ? -1 : hoverIndex;
		}

		/// <summary>
		/// Repaints the old and the new cell and raises HoverChanged after each, so listeners are
		/// notified twice per change.
		/// </summary>
		public void b(int index) {
			if(hoverIndex == index) {
				return;
			}
			Invalidate(a(hoverIndex));
			e();
			Invalidate(a(hoverIndex = index));
			e();
		}

		/// <summary>
		/// Counts grouped columns; f() multiplies the count by h() to get the left offset where the
		/// first cell starts.
		/// </summary>
		public int k() {
			int i = 0;
			if(g() != null) {
				for(int j = 0; j < g().Length; j++) {
					if(g()[j].group) {
						i++;
					}
				}
			}
			return i;
		}

		protected override void OnPaint(PaintEventArgs args) {
			try {
				ControlPaint.DrawBorder3D(args.Graphics, ClientRectangle, Border3DStyle.RaisedInner, Border3DSide.All);
				if(g() != null) {
					using(Brush dsl = new SolidBrush(vc22_u.d()), dlf = new SolidBrush(vc22_u.b()), fontColor = new SolidBrush(ForeColor)) {
						using(Pen dpn = new Pen(vc22_u.c())) {
							using(StringFormat dst = new StringFormat(StringFormatFlags.NoWrap)) {
								dst.Alignment = StringAlignment.Near;
								dst.LineAlignment = StringAlignment.Center;
								dst.Trimming = StringTrimming.EllipsisCharacter;

								// left and right begin inverted and shrink to the span the visible
								// cells cover, so the empty areas to either side get their own 3D
								// border.
								int left = ClientRectangle.Right, right = ClientRectangle.Left;
								for(int i = 0; i < g().Length; i++) {
									if(g()[i].visible) {
										Rectangle bounds = a(i);
										left = Math.Min(left, bounds.Left);
										right = Math.Max(right, bounds.Right);

										// The hovered or dragged cell is filled, with the fill
										// colour depending on whether the mouse is captured.
										if(l() == i || dragIndex == i) {
											args.Graphics.FillRectangle(Capture ? dlf : dsl, bounds);
											args.Graphics.DrawRectangle(dpn, bounds.X, bounds.Y, bounds.Width - 1, bounds.Height - 1);
										} else {
											ControlPaint.DrawBorder3D(args.Graphics, bounds, Border3DStyle.RaisedInner, Border3DSide.All);
										}
										args.Graphics.DrawString(g()[i].a(), Font, fontColor, bounds, dst);
									}
								}

								if(left != 0) {
									ControlPaint.DrawBorder3D(args.Graphics, 0, 0, left, ClientSize.Height, Border3DStyle.RaisedInner, Border3DSide.All);
								}
								if(right != ClientSize.Width) {
									ControlPaint.DrawBorder3D(args.Graphics, right, 0, ClientSize.Width - right, ClientSize.Height, Border3DStyle.RaisedInner, Border3DSide.All);
								}
							}
						}
					}
				}
			} catch(Exception ex) {
				System.Console.Error.WriteLine(ex);
			}
		}

		public int c(int id) {
			if(g() != null) {
				for(int i = 0; i < g().Length; i++) {
					if(g()[i].id == id) {
						return i;
					}
				}
			}
			return -1;
		}

		/// <summary>
		/// Matches by reference, not by column name.
		/// </summary>
		public bd a(DataColumn column) {
			if(g() != null) {
				foreach(bd i in g()) {
					if(i.column == column) {
						return i;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Each new entry gets an equal share: with four columns each size is 0.25.
		/// </summary>
		protected void b() {
			if((columns = (j() != null && j().Columns.Count > 0) ? new bd[j().Columns.Count] : null) != null) {
				for(int i = 0; i < columns.Length; i++) {
					columns[i] = new bd(i, 1.0f / columns.Length, j().Columns[i]);
				}
			}
			f();
		}

		/// <summary>
		/// Scales the visible sizes from start onward so they add up to total; for example sizes
		/// 0.2 and 0.2 with total 0.6 both become 0.3. Nothing changes when the sum is zero or
		/// total is not positive.
		/// </summary>
		public void a(int start, float total) {
			if(g() != null) {
				float f = 0.0f;
				for(int i = start; i < g().Length; i++) {
					if(g()[i].visible) {
						f += g()[i].size;
					}
				}
				if(f != 0.0f && total > 0.0f) for(int i = start; i < g().Length; i++) {
					if(g()[i].visible) {
						g()[i].size *= total / f;
					}
				}
			}
		}

		/// <summary>
		/// Removes the entry with this id and inserts it at target, shifting the entries in
		/// between; moving index 0 to 2 turns A,B,C into B,C,A. The pointer is then moved to the
		/// centre of the moved cell. Returns the entry's new index, or -1 if the id is unknown.
		/// </summary>
		public int b(int id, int target) {
			if(g() != null && target > -1 && target < g().Length) {
				int from = c(id);
				if(from > -1 && from != target) {
					bd temp = g()[from];
					for(int i = from; i < target; i++) {
						g()[i] = g()[i + 1];
					}
					for(int i = from; i > target; i--) {
						g()[i] = g()[i - 1];
					}
					g()[target] = temp;

					OnLayoutChanged(this, EventArgs.Empty);
					Cursor.Position = PointToScreen(new Point(g()[target].bounds.Width / 2 + g()[target].bounds.X, g()[target].bounds.Height / 2 + g()[target].bounds.Y));
					i().Invalidate();
				}
			}
			return c(id);
		}

		/// <summary>
		/// Lays out the visible cells from left to right, starting after the grouped-column offset.
		/// The last visible cell takes whatever width is left, so rounding never leaves a gap: with
		/// list width 300, one group (offset 19) and three sizes of 1/3, the widths are 93, 93 and
		/// 95.
		/// </summary>
		public void f() {
			if(g() != null) {
				a(0, 1.0f);
				Rectangle r = new Rectangle(k() * h(), 0, 0, ClientSize.Height);
				int last = g().Length - 1;
				for(; last >= 0 && !g()[last].visible;) {
					last--;
				}
				for(int n = 0; n <= last; n++) {
					if(g()[n].visible) {
						r.Width = Math.Max(0, (n == last) ? i().ClientSize.Width - r.X : (int) (g()[n].size * (i().ClientSize.Width - k() * h())));
						g()[n].bounds = r;
						r.X += r.Width;
					}
				}
			}
		}

		public Rectangle a(int index) {
			return (g() == null || index <= -1 || index >= g().Length) ? Rectangle.Empty : g()[index].bounds;
		}

		/// <summary>
		/// Turns a pixel width into a fraction of the usable width, then rescales the columns after
		/// index to fill what remains. With usable width 381, a width of 100 gives about 0.262, and
		/// the later columns share 0.738.
		/// </summary>
		public void c(int index, int width) {
			if(g() == null) {
				return;
			}
			g()[index].size = (float)Math.Max(Math.Min(width, i().ClientSize.Width - k() * h() - g().Length * 0), 0) / (float)Math.Max(i().ClientSize.Width - k() * h(), 1);
			float f = 0.0f;
			for(int n = 0; n <= index; n++) {
				if(g()[n].visible) {
					f += g()[n].size;
				}
			}
			a(index + 1, 1.0f - f);
			OnLayoutChanged(this, EventArgs.Empty);
			i().Invalidate();
		}

		public int a(int x, int y) {
			if(g() != null) {
				for(int i = 0; i < g().Length; i++) {
					if(g()[i].visible) {
						if(a(i).Contains(x, y)) {
							return i;
						}
					}
				}
			}
			return -1;
		}

		public int a(Point point) {
			return a(point.X, point.Y);
		}

		/// <summary>
		/// Forces the fixed height, recomputes the bounds, and repaints at once, since painting
		/// reads the bounds.
		/// </summary>
		private void OnLayoutChanged(object sender, EventArgs args) {
			if(Height != h()) {
				Height = h();
			}
			f();
			Refresh();
		}

		private void OnHeaderMouseDown(object sender, MouseEventArgs args) {
			// Returns early without handling the press whenever vc22_w.a().u() is true.
			if(vc22_w.a().u()) {
				return;
			}
			Invalidate(a(l()));
			if((args.Button & MouseButtons.Right) != 0) {
				try {
					new vc22_r(this).Show();
				} catch(Exception ex) {
					System.Console.Error.WriteLine(ex);
				}
			} else if(l() > -1) {
				// A press within 4 pixels of the cell's right edge starts a resize instead of a
				// drag.
				if(args.X + 4 > a(l()).Right) {
					resizing = true;
				} else {
					if(g() != null) {
						try {
							// Confines the pointer to this header plus the drop area while the
							// drag runs; DoDragDrop blocks until the drag ends, after which the
							// clip is cleared.
							Cursor.Clip = Rectangle.Union(new Rectangle(PointToScreen(ClientRectangle.Location), ClientRectangle.Size), new Rectangle(c().PointToScreen(c().ClientRectangle.Location), c().ClientRectangle.Size));
							DoDragDrop(new be(this, g()[l()]), DragDropEffects.Move);
						} catch(Exception ex) {
							System.Console.Error.WriteLine(ex);
						}
						Cursor.Clip = Rectangle.Empty;
					}
				}
			}
		}

		private void OnHeaderMouseUp(object sender, MouseEventArgs args) {
			if(vc22_w.a().u()) {
				return;
			}
			resizing = false;
			Invalidate(a(l()));
		}

		private void OnHeaderMouseMove(object sender, MouseEventArgs args) {
			vc22_w.a().d(this, args);
			if(!Capture) {
				int index = a(args.X, args.Y);
				b(index);
				// Shows the split cursor only when the pointer is within 4 pixels of the hovered
				// cell's right edge, the same test that starts a resize.
				Cursor = (index <= -1 || args.X + 4 <= a(l()).Right) ? Cursors.Default : Cursors.VSplit;
				if(g() != null && l() > -1) {
					string s = g()[l()].a();
					toolTip.InitialDelay = 0;

					using(Graphics graphics = CreateGraphics()) {
						// The tooltip is kept only when the label is wider than its cell, meaning
						// it is drawn with an ellipsis.
						s = g()[l()].bounds.Width < (int) graphics.MeasureString(s, Font).Width ? s : null;
						if(toolTip.GetToolTip(this) != s) {
							toolTip.SetToolTip(this, s);
						}
					}
				} else {
					toolTip.SetToolTip(this, null);
				}
			} else {
				if(g() != null && l() > -1 && resizing) {
					// While resizing, the new width is measured from the cell's left edge to the
					// pointer, limited to the list width.
					c(l(), Math.Min(args.X, i().ClientSize.Width) - g()[l()].bounds.X);
				}
				toolTip.SetToolTip(this, null);
			}
		}

		private void OnHeaderMouseLeave(object sender, EventArgs args) {
			// Keeps the dragged column highlighted during a drag; otherwise clears the hover.
			b(dragIndex);
		}

		private void OnHeaderDragEnter(object sender, DragEventArgs args) {
			if(args.Data.GetDataPresent(typeof(be))) {
				args.Effect = DragDropEffects.Move;
				// If the entry was hidden, the other visible columns are shrunk to 1 minus its
				// size first, so after it is shown the sizes again add up to 1. It is also taken
				// out of the grouped set.
				if((dragIndex = c(((be) args.Data.GetData(typeof(be))).columnInfo.id)) > -1) {
					a(0, 1.0f - g()[dragIndex].size);
					g()[dragIndex].visible = true;
					g()[dragIndex].group = false;
					OnLayoutChanged(this, EventArgs.Empty);
					Rectangle r = a(dragIndex);
					Cursor.Position = PointToScreen(new Point(r.Width / 2 + r.X, r.Height / 2 + r.Y));
					i().Invalidate();
				}
			} else {
				args.Effect = DragDropEffects.None;
			}
		}

		private void OnHeaderDragOver(object sender, DragEventArgs args) {
			vc22_w.a().b(this, args);

			// Moves the dragged column to the cell under the pointer; when no cell is there, b(id,
			// -1) leaves it in place and returns its current index.
			b(dragIndex = g() != null && dragIndex > -1 ? b(g()[dragIndex].id, a(PointToClient(new Point(args.X, args.Y)))) : -1);
		}

		private void OnHeaderDragLeave(object sender, EventArgs args) {
			// A column dragged out of the header is hidden, and the remaining visible sizes are
			// stretched back to 1.
			if(dragIndex > -1) {
				g()[dragIndex].visible = false;
				a(0, 1.0f);
				OnLayoutChanged(this, EventArgs.Empty);
				i().Invalidate();
			}
			b(dragIndex = -1);
		}

		private void OnHeaderDragDrop(object sender, DragEventArgs args) {
			dragIndex = -1;
			// Only drops that started on another control trigger i().s().
			if(args.Data.GetDataPresent(typeof(be)) && ((be) args.Data.GetData(typeof(be))).sender != this) {
				i().s();
			}
		}
		public event EventHandler HoverChanged;
		public void e() {
			if(HoverChanged != null) {
				HoverChanged(this, EventArgs.Empty);
			}
		}
	}
}
