/*
 * Plots one or more data series from a DiagramEnumerate provider onto a grid, using two
 * AxisControl objects to map between values and pixels, and lets the user pan, drag-zoom,
 * wheel-zoom or zoom to a dragged window. SelectDiagram puts the units on the axes, scans every
 * selected series for its bounds and fits the axes around them. Painting then draws the grid, the
 * zero axes, each series from a per-point cache and any dividers. The provider's activeDiagram
 * must be set before its per-diagram members are read, so every loop over the selection sets it
 * first. Mouse handlers also report to Teacher.teacherGlobal, and while its player is active only
 * replayed events passed through Perform are acted on.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace V.Forms
{
	/// <summary>
	/// Implements Teacher.IPerformAction so that recorded mouse actions can be replayed through
	/// Perform.
	/// </summary>
	public class DiagramControl : System.Windows.Forms.UserControl, Teacher.IPerformAction
	{
		/// <summary>
		/// Base data provider whose members all return empty defaults. The per-diagram members
		/// (color, path, points, units, dividers) describe whichever diagram activeDiagram
		/// currently selects.
		/// </summary>
		public class DiagramEnumerate : IDisposable
		{
			public enum DividerType
			{
				None,
				Horizontal,
				Vertical
			}

			/// <summary>
			/// Draw puts a red watermark over the plot when this contains "student" in any letter
			/// case.
			/// </summary>
			virtual public string license
			{
				get { return String.Empty; }
			}

			virtual public int diagramCount
			{
				get { return 0; }
			}

			virtual public int activeDiagram
			{
				get { return 0; }
				set {}
			}

			virtual public Color diagramColor
			{
				get { return Color.Black; }
			}

			virtual public string[] path
			{
				get { return null; }
			}

			virtual public int pointCount
			{
				get { return 0; }
			}

			virtual public string unitX
			{
				get { return String.Empty; }
			}

			virtual public string unitY
			{
				get { return String.Empty; }
			}

			/// <summary>
			/// Chooses the coordinate that RefreshDiagramCache smooths: true smooths Y, false
			/// smooths X.
			/// </summary>
			virtual public bool filteredY
			{
				get { return true; }
			}

			virtual public int dividerCount
			{
				get { return 0; }
			}

			virtual public DividerType dividerType
			{
				get { return DividerType.None; }
			}

			virtual public DividerType HasDividers(int[] selection)
			{
				return DividerType.None;
			}

			virtual public bool IsUserDiagram(int diagram)
			{
				return false;
			}

			virtual public bool AddUserDiagram(object diagram)
			{
				return false;
			}

			virtual public bool RemoveUserDiagram(int diagram)
			{
				return false;
			}

			virtual public double GetPointX(int point)
			{
				return 0;
			}

			virtual public double GetPointY(int point)
			{
				return 0;
			}

			virtual public double GetDivider(int divider)
			{
				return 0;
			}

			public event EventHandler PostDispose;

			public void OnPostDispose()
			{
				if (PostDispose != null)
				{
					PostDispose(this, EventArgs.Empty);
				}
			}

			public event EventHandler PostChange;

			public void OnPostChange()
			{
				if (PostChange != null)
				{
					PostChange(this, EventArgs.Empty);
				}
			}

			public event EventHandler PostChangeContent;

			/// <summary>
			/// Raises PostChangeContent and then PostChange, so a listener on PostChange alone,
			/// such as DiagramControl, also sees content changes.
			/// </summary>
			public void OnPostChangeContent()
			{
				if (PostChangeContent != null)
				{
					PostChangeContent(this, EventArgs.Empty);
				}

				OnPostChange();
			}

			/// <summary>
			/// Here Dispose only raises PostDispose.
			/// </summary>
			virtual public void Dispose()
			{
				OnPostDispose();
			}
		}

		public event EventHandler ChangeAction;

		public void OnChangeAction()
		{
			if (ChangeAction != null)
			{
				ChangeAction(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Numbered from 1, so a value of 0 matches no member and gets the default cursor in
		/// _MouseMove.
		/// </summary>
		public enum Action
		{
			Pan = 1,
			Zoom = 2,
			ZoomWindow = 3,
		};

		/// <summary>
		/// Each cursor is loaded from an embedded resource once, when the type is first used, and
		/// shared by every instance.
		/// </summary>
		public static Cursor cursorPan = new Cursor(
			Assembly.GetExecutingAssembly().GetManifestResourceStream
			("V.Forms.Images.Pan.cur"));

		public static Cursor cursorZoom = new Cursor(
			Assembly.GetExecutingAssembly().GetManifestResourceStream
			("V.Forms.Images.Zoom.cur"));

		public static Cursor cursorZoomWindow = new Cursor(
			Assembly.GetExecutingAssembly().GetManifestResourceStream
			("V.Forms.Images.ZoomWindow.cur"));

		public static Cursor cursorDragCopy = new Cursor(
			Assembly.GetExecutingAssembly().GetManifestResourceStream
			("V.Forms.Images.DragCopy.cur"));

		private System.Windows.Forms.ToolTip m_toolTip = new ToolTip();

		private System.ComponentModel.Container components = null;

		/// <summary>
		/// The axes supply the value-to-pixel mapping; when either is null, OnPaint draws only the
		/// background.
		/// </summary>
		private AxisControl m_Xcontrol;
		private AxisControl m_Ycontrol;
		private DiagramEnumerate m_diagrams;
		private int[] m_selectedDiagrams;
		private double m_minX;
		private double m_maxX;
		private double m_minY;
		private double m_maxY;

		private Point m_pointFirst = new Point();
		private Point m_pointLast = new Point();
		private Action m_action = Action.Pan;
		/// <summary>
		/// True while a rubber-band frame is on screen. The frame is drawn with XOR, so drawing it
		/// again with the same rectangle erases it.
		/// </summary>
		private bool m_beginZoomWnd;

		/// <summary>
		/// Set by _diagrams_PostChange. OnPaint recomputes the bounds and refits the axes on the
		/// next paint, then clears it.
		/// </summary>
		private bool m_bChangeDocument;

		/// <summary>
		/// Press state used in place of the real mouse capture while recorded actions are played
		/// back.
		/// </summary>
		private bool m_capture;

		private bool m_filtered;

		/// <summary>
		/// Holds four doubles per point: X, X, Y, Y. RefreshDiagramCache overwrites one copy with a
		/// smoothed value, so the raw value stays beside it.
		/// </summary>
		private double[] m_cachePoints;

		public DiagramControl()
		{
			InitializeComponent();

			// The control is opaque and double buffered: OnPaint fills the whole clip itself and
			// no separate background pass runs.
			SetStyle(ControlStyles.UserPaint
				| ControlStyles.Opaque
				| ControlStyles.SupportsTransparentBackColor
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.DoubleBuffer, true);

			// The wheel is hooked here because the designer method does not hook it.
			MouseWheel += new MouseEventHandler(_MouseWheel);
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			this.MouseEnter += new EventHandler(_MouseEnter);
			this.MouseMove += new MouseEventHandler(_MouseMove);
			this.MouseDown += new MouseEventHandler(_MouseDown);
			this.MouseUp += new MouseEventHandler(_MouseUp);
			this.Resize += new EventHandler(_Resize);
		}
		#endregion

		[System.ComponentModel.Browsable(false)]
		public bool capture
		{
			get
			{
				// During playback the recorded press state is used. Otherwise the control's own
				// Capture state is reported, and the value written by the setter is not read.
				return Teacher.teacherGlobal.playerActive ? m_capture : Capture;
			}

			set
			{
				m_capture = value;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public AxisControl Xcontrol
		{
			get
			{
				return m_Xcontrol;
			}

			set
			{
				if (m_Xcontrol == value)
				{
					return;
				}

				// The old axis is unhooked first, so a replaced axis no longer repaints this
				// control. Both events only call Invalidate.
				if (m_Xcontrol != null)
				{
					m_Xcontrol.ChangeOffset -= new EventHandler(_axisControl_Change);
					m_Xcontrol.ChangeSize -= new EventHandler(_axisControl_Change);
				}

				if ((m_Xcontrol = value) != null)
				{
					m_Xcontrol.ChangeOffset += new EventHandler(_axisControl_Change);
					m_Xcontrol.ChangeSize += new EventHandler(_axisControl_Change);
				}
			}
		}

		[System.ComponentModel.Browsable(false)]
		public AxisControl Ycontrol
		{
			get
			{
				return m_Ycontrol;
			}

			set
			{
				if (m_Ycontrol == value)
				{
					return;
				}

				if (m_Ycontrol != null)
				{
					m_Ycontrol.ChangeOffset -= new EventHandler(_axisControl_Change);
					m_Ycontrol.ChangeSize -= new EventHandler(_axisControl_Change);
				}

				if ((m_Ycontrol = value) != null)
				{
					m_Ycontrol.ChangeOffset += new EventHandler(_axisControl_Change);
					m_Ycontrol.ChangeSize += new EventHandler(_axisControl_Change);
				}
			}
		}

		/// <summary>
		/// These hold the bounds of the selected data. ComputeMinMax writes the fields directly
		/// without repainting, while these setters repaint only on a real change.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public double minX
		{
			get
			{
				return m_minX;
			}

			set
			{
				if (m_minX == value)
				{
					return;
				}

				m_minX = value;
				Invalidate();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public double maxX
		{
			get
			{
				return m_maxX;
			}

			set
			{
				if (m_maxX == value)
				{
					return;
				}

				m_maxX = value;
				Invalidate();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public double minY
		{
			get
			{
				return m_minY;
			}

			set
			{
				if (m_minY == value)
				{
					return;
				}

				m_minY = value;
				Invalidate();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public double maxY
		{
			get
			{
				return m_maxY;
			}

			set
			{
				if (m_maxY == value)
				{
					return;
				}

				m_maxY = value;
				Invalidate();
			}
		}

		[System.ComponentModel.Browsable(false)]
		public Action action
		{
			get
			{
				return m_action;
			}

			set
			{
				if (m_action == value)
				{
					return;
				}

				m_action = value;
				OnChangeAction();
			}
		}

		/// <summary>
		/// Only PostChange is hooked. Content changes still arrive because OnPostChangeContent
		/// chains into it.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public DiagramEnumerate diagrams
		{
			get
			{
				return m_diagrams;
			}

			set
			{
				if (m_diagrams == value)
				{
					return;
				}

				if (m_diagrams != null)
				{
					m_diagrams.PostChange -= new EventHandler(_diagrams_PostChange);
				}

				if ((m_diagrams = value) != null)
				{
					m_diagrams.PostChange += new EventHandler(_diagrams_PostChange);
				}
			}
		}

		[System.ComponentModel.Browsable(false)]
		public int[] selectedDiagrams
		{
			get
			{
				return m_selectedDiagrams;
			}
		}

		[System.ComponentModel.Browsable(false)]
		public bool filtered
		{
			get
			{
				return m_filtered;
			}

			// Smoothing changes the plotted values, so the bounds are recomputed; the axes are not
			// refitted here.
			set
			{
				if (m_filtered == value)
				{
					return;
				}

				m_filtered = value;
				ComputeMinMax();
				Invalidate();
			}
		}

		public double VtoX(double d, Rectangle client)
		{
			return Xcontrol.ValueToL(d, client);
		}

		public double XtoV(int i, Rectangle client)
		{
			return Xcontrol.LtoValue(i, client);
		}

		/// <summary>
		/// Y values are negated before going to Ycontrol so that larger values land higher on
		/// screen, and YtoV undoes the sign. Ycontrol offsets set elsewhere are therefore in
		/// negated units.
		/// </summary>
		public double VtoY(double d, Rectangle client)
		{
			return Ycontrol.ValueToL(-d, client);
		}

		public double YtoV(int i, Rectangle client)
		{
			return -Ycontrol.LtoValue(i, client);
		}

		public void DrawVerticalLines(Graphics gc, Rectangle client)
		{
			// The step is the value span of 5 pixels, rounded up to a power of ten, then times
			// ten. Example: if 5 pixels span 0.03, log10 is -1.52, the ceiling is -1, giving 0.1,
			// so lines fall every 1.0.
			double step = Math.Pow(10, Math.Ceiling(Math.Log10(Xcontrol.DLtoValue(5, client)))) * 10;

			// Runs from one step left of the left edge to one step right of the right edge. Lines
			// outside minX..maxX are skipped, so the vertical grid covers only the data range.
			for (double vv = (Math.Ceiling(XtoV(client.Left, client) / step) - 1) * step;
				vv <= (Math.Ceiling(XtoV(client.Right, client) / step) + 1) * step;
				vv += step)
			{
				if (vv < minX || vv > maxX)
				{
					continue;
				}

				double xx = VtoX(vv, client);
				gc.DrawLine(SystemPens.Control, (float)xx, (float)client.Top, (float)xx, (float)client.Bottom);
			}
		}

		public void DrawHorizontalLines(Graphics gc, Rectangle client)
		{
			// Uses the same power-of-ten rounding as the vertical grid but without the factor of
			// ten, so rows are ten times denser than columns.
			double step = Math.Pow(10, Math.Ceiling(Math.Log10(Ycontrol.DLtoValue(5, client))));
			int count = 0;

			// The start is aligned to a multiple of ten steps, so every tenth row (count 0, 10,
			// 20...) falls on such a multiple and gets the 2-pixel pen. The loop runs from the
			// bottom value up to the top value because screen Y grows downward.
			for (double vv = (Math.Ceiling(YtoV(client.Bottom, client) / step / 10) - 1) * step * 10;
				vv <= (Math.Ceiling(YtoV(client.Top, client) / step / 10) + 1) * step * 10;
				vv += step)
			{
				using (Pen pen = new Pen(SystemColors.Control, 2))
				{
					double yy = VtoY(vv, client);
					gc.DrawLine(count++ % 10 == 0 ? pen : SystemPens.Control,
						(float)client.Right, (float)yy, (float)client.Left, (float)yy);
				}
			}
		}

		/// <summary>
		/// Draws the divider lines in the diagram's own pen. The provider's single dividerType sets
		/// the direction of all of them, and None draws nothing.
		/// </summary>
		protected void DrawDividers(Graphics gc, Rectangle client, Pen pen)
		{
			try
			{
				DiagramEnumerate.DividerType type = diagrams.dividerType;

				if (type != DiagramEnumerate.DividerType.None)
				{
					for (int divider = 0; divider < diagrams.dividerCount; divider++)
					{
						double coor = diagrams.GetDivider(divider);

						switch (type)
						{
							case DiagramEnumerate.DividerType.Horizontal:
								{
									gc.DrawLine(pen, (float)client.Left, (float)VtoY(coor, client), (float)client.Right, (float)VtoY(coor, client));
									break;
								}
							case DiagramEnumerate.DividerType.Vertical:
								{
									gc.DrawLine(pen, (float)VtoX(coor, client), (float)client.Top, (float)VtoX(coor, client), (float)client.Bottom);
									break;
								}
							default:
								{
									break;
								}
						}
					}
				}
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}
		}

		/// <summary>
		/// Fills m_cachePoints for the active diagram. The array is reallocated only when too
		/// small, so it may be longer than four times pointCount.
		/// </summary>
		protected void RefreshDiagramCache()
		{
			try
			{
				int pointCount = diagrams.pointCount;
				bool filteredY = diagrams.filteredY;
				
				if (m_cachePoints == null || m_cachePoints.Length < (pointCount << 2))
				{
					m_cachePoints = new double[pointCount << 2];
				}

				for (int point = 0, pos = 0; point < pointCount; point++, pos += 4)
				{
					m_cachePoints[pos] = m_cachePoints[pos + 1] = diagrams.GetPointX(point);
					m_cachePoints[pos + 2] = m_cachePoints[pos + 3] = diagrams.GetPointY(point);
				}

				// Smoothing turns each point into a weighted mean of up to 16 neighbours on each
				// side, with weight 1/(distance+1) and the window clamped at the ends. Only the
				// raw slot (2 or 0) is read, so earlier smoothed values never feed later ones.
				if (filtered)
				{
					for (int point = 0, cur = filteredY ? 2 : 0, filt = filteredY ? 3 : 1; point < pointCount; point++, cur += 4, filt += 4)
					{
						m_cachePoints[filt] = 0;
						int begin = Math.Max(point - 16, 0);
						int end = Math.Min(point + 16, pointCount - 1);
						double sum = 0;
						
						for (int p1 = begin, cur1 = (begin << 2) + (filteredY ? 2 : 0);
							p1 <= end; p1++, cur1 += 4)
						{
							double div = 1.0 / (Math.Abs(p1 - point) + 1);
							// Summing the differences from the centre and then dividing by the
							// total weight gives the weighted mean. Example: for values 0, 3, 6 at
							// point 0, weights 1, 0.5 and 0.333 give (0+1.5+2)/1.833 = 1.909.
							m_cachePoints[filt] += (m_cachePoints[cur1] - m_cachePoints[cur]) * div;
							sum += div;
						}

						m_cachePoints[filt] = m_cachePoints[cur] + m_cachePoints[filt] / sum;
					}
				}

			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}
		}

		public void DrawDiagrams(Graphics gc, Rectangle client)
		{
			try
			{
				if (selectedDiagrams == null || diagrams == null)
				{
					return;
				}

				foreach (int selection in selectedDiagrams)
				{
					if (!(selection > -1 && selection < diagrams.diagramCount))
					{
						continue;
					}

					double ox = 0, oy = 0;

					try
					{
						// Switches the provider to this diagram and rebuilds the cache, so the
						// cache holds only the diagram being drawn.
						diagrams.activeDiagram = selection;

						RefreshDiagramCache();

						using (Pen pen = new Pen(diagrams.diagramColor, 1))
						{
							int pointCount = diagrams.pointCount;
							bool filteredY = diagrams.filteredY;
							// With filteredY true, X comes from slot 0 and Y from slot 3; with
							// false, X comes from slot 1 and Y from slot 2. The axis that
							// filteredY names thus takes the smoothed copy when filtered is set,
							// and the other axis takes the raw value.
							for (int point = 0, cur = filteredY ? 0 : 1, filt = filteredY ? 3 : 2; point < pointCount; point++, cur += 4, filt += 4)
							{
								double nx = VtoX(m_cachePoints[cur], client);
								double ny = VtoY(m_cachePoints[filt], client);
								// The first point only sets the start, and each later point joins
								// to the previous one.
								if (point > 0)
								{
									gc.DrawLine(pen, (float)ox, (float)oy, (float)nx, (float)ny);
								}

								ox = nx;
								oy = ny;
							}

							DrawDividers(gc, client, pen);
						}
					}
					catch (Exception x)
					{
						// A failing diagram is logged and skipped, and the remaining selections
						// are still drawn.
						Console.Error.WriteLine(x);
					}
				}
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}
		}

		public void Draw(Graphics gc, Rectangle client)
		{
			try
			{
				DrawVerticalLines(gc, client);

				DrawHorizontalLines(gc, client);

				using (Pen pen = new Pen(Color.Black, 2))
				{
					// Heavy lines mark value zero on each axis. They are drawn before the series
					// so the data lies on top.
					gc.DrawLine(pen, (float)VtoX(0, client), (float)client.Top, (float)VtoX(0, client), (float)client.Bottom);
					gc.DrawLine(pen, (float)client.Left, (float)VtoY(0, client), (float)client.Right, (float)VtoY(0, client));
				}

				DrawDiagrams(gc, client);

				// The watermark text is centered over the whole client area in translucent red.
				if (diagrams != null 
					&& diagrams.license != null 
					&& diagrams.license.ToLower().IndexOf("student") > -1)
				{
					using (StringFormat sf = new StringFormat())
					{
						sf.Alignment = StringAlignment.Center;
						sf.LineAlignment = StringAlignment.Center;

						using (Font font = new Font(
								   Font.FontFamily, 48, FontStyle.Bold))
						{
							using (Brush brush = new SolidBrush(
									   Color.FromArgb(100, 255, 0, 0)))
							{
								gc.DrawString(
									"only for student purpose",
									font, brush, client, sf);
							}
						}
					}
				}
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}
		}

		// Handlers
		protected override void OnPaint( PaintEventArgs e )
		{
			try
			{
				// Re-calc of source data events
				if (m_bChangeDocument)
				{
					// This is the deferred recompute from _diagrams_PostChange; several changes
					// before one paint lead to a single refit.
					ComputeMinMax();
					ZoomExtents();
					m_bChangeDocument = false;
				}

				using (Brush brush = new SolidBrush(ControlColors.selectedDraw))
				{
					e.Graphics.FillRectangle(brush, e.ClipRectangle);
				}

				if (Xcontrol == null || Ycontrol == null)
				{
					return;
				}

				// x and y are the pixel columns of minX and maxX, clamped to the clip. The band
				// between them gets the fill colour that marks the data range.
				int x = Math.Max((int)VtoX(minX, ClientRectangle), e.ClipRectangle.Left);
				int y = Math.Min((int)VtoX(maxX, ClientRectangle), e.ClipRectangle.Right);

				using (Brush brush = new SolidBrush(ControlColors.selectedFill))
				{
					e.Graphics.FillRectangle(brush, x, e.ClipRectangle.Y, y - x, e.ClipRectangle.Height);
				}

				Draw(e.Graphics, ClientRectangle);
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}
		}

		public void ZoomExtents()
		{
			try
			{
				// Fits each axis to the bounds plus a 5% margin on each side. Example: minX 0 and
				// maxX 100 give size 110 and offset -5. A zero or negative range leaves that axis
				// unchanged.
				if (Xcontrol != null && (maxX - minX) > 0)
				{
					Xcontrol.size = (maxX - minX) * 1.1;
					Xcontrol.offset = minX - (maxX - minX) * 0.05;
				}

				if (Ycontrol != null && (maxY - minY) > 0)
				{
					Ycontrol.size = (maxY - minY) * 1.1;
					// The Y offset is in negated units: maxY plus the margin, negated.
					Ycontrol.offset = -maxY - (maxY - minY) * 0.05;
				}
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}

			Invalidate();
		}

		/// <summary>
		/// Keeps the passed array itself. The order matters because the bounds must be known before
		/// zooming.
		/// </summary>
		public void SelectDiagram(params int[] selection)
		{
			m_selectedDiagrams = selection;

			AssignUnit();
			ComputeMinMax();
			ZoomExtents();
		}

		/// <summary>
		/// Collects each distinct unit in brackets. Example: X units s and s with Y units V and A
		/// give X "[s]" and Y "[V]", a newline, then "[A]". With no valid selection, both axes get
		/// an empty string.
		/// </summary>
		public void AssignUnit()
		{
			try
			{
				string xstr = String.Empty;
				string ystr = String.Empty;

				if (selectedDiagrams != null && diagrams != null)
				{
					foreach (int selection in selectedDiagrams)
					{
						if (selection > -1 && selection < diagrams.diagramCount)
						{
							diagrams.activeDiagram = selection;
							string xx = "[" + diagrams.unitX + "]";
							string yy = "[" + diagrams.unitY + "]";

							if (xstr.IndexOf(xx) < 0)
							{
								xstr += xx;
							}

							if (ystr.IndexOf(yy) < 0)
							{
								ystr += (ystr.Length > 0 ? "\n" : "") + yy;
							}
						}
					}

				}

				if (Xcontrol != null)
				{
					Xcontrol.unit = xstr;
				}

				if (Ycontrol != null)
				{
					Ycontrol.unit = ystr;
				}
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}
		}

		public void ComputeMinMax()
		{
			try
			{
				// The reset comes first, so with nothing selected or no points the bounds are 0..0
				// and ZoomExtents leaves the axes alone.
				m_minX = m_maxX = 0;
				m_minY = m_maxY = 0;

				if (selectedDiagrams == null || diagrams == null)
				{
					return;
				}

				bool bFirst = true;

				foreach (int selection in selectedDiagrams)
				{
					if (!(selection > -1 && selection < diagrams.diagramCount))
					{
						continue;
					}

					diagrams.activeDiagram = selection;
					RefreshDiagramCache();
					int pointCount = diagrams.pointCount;
					bool filteredY = diagrams.filteredY;
					// Reads the same slots as DrawDiagrams, so the bounds follow the smoothed
					// values when filtering is on.
					for (int point = 0, cur = filteredY ? 0 : 1, filt = filteredY ? 3 : 2; point < pointCount; point++, cur += 4, filt += 4)
					{
						if (bFirst)
						{
							m_minX = m_maxX = m_cachePoints[cur];
						
							m_minY = m_maxY = m_cachePoints[filt];
							bFirst = false;
							continue;
						}

						m_minX = Math.Min(m_minX, m_cachePoints[cur]);
						m_maxX = Math.Max(m_maxX, m_cachePoints[cur]);
						m_minY = Math.Min(m_minY, m_cachePoints[filt]);
						m_maxY = Math.Max(m_maxY, m_cachePoints[filt]);
					}
				}
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}
		}

		private void _axisControl_Change(object sender, EventArgs e)
		{
			Invalidate();
		}

		private void _MouseDown(object sender, MouseEventArgs e)
		{
			// During playback real mouse input is ignored, and only a Teacher.MouseEventArgs from
			// Perform gets through. Each accepted event is forwarded to Teacher.teacherGlobal
			// before it is handled.
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
			{
				return;
			}

			Teacher.teacherGlobal.OnMouseDown(this, e);

			capture = true;

			try
			{
				// A press while a zoom window is open keeps the existing start point.
				if (action != Action.ZoomWindow || !m_beginZoomWnd)
				{
					m_pointFirst.X = e.X;
					m_pointFirst.Y = e.Y;
					m_pointLast.X = e.X;
					m_pointLast.Y = e.Y;

					if ((e.Button & MouseButtons.Right) != 0)
					{
						// The right button toggles between Pan and Zoom. From ZoomWindow it
						// switches to Pan, so no frame is started.
						action = action == Action.Pan ? Action.Zoom : Action.Pan;

						switch (action)
						{
							case Action.Pan:
								Cursor = cursorPan;
								break;
							case Action.Zoom:
								Cursor = cursorZoom;
								break;
						}
					}

					if (action == Action.ZoomWindow)
					{
						// Draws the first XOR frame. Its size is clamped so the frame stays inside
						// the client area.
						ControlPaint.DrawReversibleFrame(
							new Rectangle(
								PointToScreen(
									new Point(m_pointFirst.X,
											  m_pointFirst.Y)),
								new Size(
									Math.Min(Math.Max(m_pointLast.X - m_pointFirst.X, -m_pointFirst.X), ClientRectangle.Width - m_pointFirst.X),
									Math.Min(Math.Max(m_pointLast.Y - m_pointFirst.Y, -m_pointFirst.Y), ClientRectangle.Height - m_pointFirst.Y)
								)
							),
							SystemColors.Highlight,
							FrameStyle.Thick);
						m_beginZoomWnd = true;
					}
				}
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}
		}

		private void _MouseUp(object sender, MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
			{
				return;
			}

			Teacher.teacherGlobal.OnMouseUp(this, e);

			try
			{
				// Erases the frame by drawing it again, then applies the dragged rectangle to each
				// axis that has a nonzero extent in it.
				if (action == Action.ZoomWindow && m_beginZoomWnd)
				{
					m_beginZoomWnd = false;
					ControlPaint.DrawReversibleFrame(
						new Rectangle(
							PointToScreen(
								new Point(m_pointFirst.X,
										  m_pointFirst.Y)),
							new Size(
								Math.Min(Math.Max(m_pointLast.X - m_pointFirst.X, -m_pointFirst.X), ClientRectangle.Width - m_pointFirst.X),
								Math.Min(Math.Max(m_pointLast.Y - m_pointFirst.Y, -m_pointFirst.Y), ClientRectangle.Height - m_pointFirst.Y)
							)
						),
						SystemColors.Highlight,
						FrameStyle.Thick);

					if (Xcontrol != null)
					{
						double d = XtoV(Math.Min(m_pointFirst.X, m_pointLast.X), ClientRectangle);
						double s = XtoV(Math.Max(m_pointFirst.X, m_pointLast.X), ClientRectangle);

						if (s - d > 0)
						{
							Xcontrol.size = s - d;
							Xcontrol.offset = d;
						}
					}

					if (Ycontrol != null)
					{
						// The larger pixel Y is the lower value. The offset is -s because Ycontrol
						// works in negated values.
						double d = YtoV(Math.Max(m_pointFirst.Y, m_pointLast.Y), ClientRectangle);
						double s = YtoV(Math.Min(m_pointFirst.Y, m_pointLast.Y), ClientRectangle);

						if (s - d > 0)
						{
							Ycontrol.size = s - d;
							Ycontrol.offset = -s;
						}
					}
				}
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}

			capture = false;
		}

		private void _MouseMove(object sender, MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
			{
				return;
			}

			Teacher.teacherGlobal.OnMouseMove(this, e);

			// With no button held, shows the action's cursor and a tooltip with the values under
			// the pointer to three decimals. The tooltip is reset only when its text changes.
			if (capture == false)
			{
				switch (action)
				{
					case Action.Pan:
						Cursor = cursorPan;
						break;
					case Action.Zoom:
						Cursor = cursorZoom;
						break;
					case Action.ZoomWindow:
						Cursor = cursorZoomWindow;
						break;
					default:
						Cursor = Cursors.Default;
						break;
				}

				String toolTipString = String.Format("x: {0}; y: {1}",
					XtoV(e.X, ClientRectangle).ToString("f3"),
					YtoV(e.Y, ClientRectangle).ToString("f3"));

				m_toolTip.InitialDelay = 0;
				if (m_toolTip.GetToolTip(this) != toolTipString)
				{
					m_toolTip.SetToolTip(this, toolTipString);
				}
			}
			else
			{
				try
				{
					switch (action)
					{
						case Action.Pan:
							{
								if (Xcontrol != null)
								{
									// Shifts the offset by the value moved since the last event,
									// so the data follows the pointer.
									Xcontrol.offset += Xcontrol.LtoValue(m_pointLast.X, ClientRectangle) - Xcontrol.LtoValue(e.X, ClientRectangle);
								}

								if (Ycontrol != null)
								{
									Ycontrol.offset += Ycontrol.LtoValue(m_pointLast.Y, ClientRectangle) - Ycontrol.LtoValue(e.Y, ClientRectangle);
								}

								break;
							}
						case Action.Zoom:
							{
								if (Xcontrol != null)
								{
									// The factor comes from the drag since the last event and is
									// applied about the press point. Example: width 400 and a drag
									// of 20 pixels to the right give 1 - 0.1 = 0.9. Y uses the
									// opposite sign because screen Y grows downward.
									Xcontrol.Scale((m_pointLast.X - e.X) * 2.0 / ClientRectangle.Width + 1, m_pointFirst.X, m_pointFirst.Y);
								}
								if (Ycontrol != null)
								{
									Ycontrol.Scale((e.Y - m_pointLast.Y) * 2.0 / ClientRectangle.Height + 1, m_pointFirst.X, m_pointFirst.Y);
								}
								break;
							}
						case Action.ZoomWindow:
							{
								// Erases the old frame with XOR; after the last point is updated,
								// the new frame is drawn below.
								ControlPaint.DrawReversibleFrame(
									new Rectangle(
										PointToScreen(
											new Point(m_pointFirst.X,
													  m_pointFirst.Y)),
										new Size(
											Math.Min(Math.Max(m_pointLast.X - m_pointFirst.X, -m_pointFirst.X), ClientRectangle.Width - m_pointFirst.X),
											Math.Min(Math.Max(m_pointLast.Y - m_pointFirst.Y, -m_pointFirst.Y), ClientRectangle.Height - m_pointFirst.Y)
										)
									),
									SystemColors.Highlight,
									FrameStyle.Thick);
								break;
							}
					}

					m_pointLast.X = e.X;
					m_pointLast.Y = e.Y;

					if (action == Action.ZoomWindow)
					{
						ControlPaint.DrawReversibleFrame(
							new Rectangle(
								PointToScreen(
									new Point(m_pointFirst.X,
											  m_pointFirst.Y)),
								new Size(
									Math.Min(Math.Max(m_pointLast.X - m_pointFirst.X, -m_pointFirst.X), ClientRectangle.Width - m_pointFirst.X),
									Math.Min(Math.Max(m_pointLast.Y - m_pointFirst.Y, -m_pointFirst.Y), ClientRectangle.Height - m_pointFirst.Y)
								)
							),
							SystemColors.Highlight,
							FrameStyle.Thick);
					}
				}
				catch (Exception x)
				{
					Console.Error.WriteLine(x);
				}

				// The tooltip is hidden while dragging.
				m_toolTip.SetToolTip(this, null);
			}
		}

		private void _MouseWheel(object sender, MouseEventArgs e)
		{
			if (Teacher.teacherGlobal.playerActive && !(e is Teacher.MouseEventArgs))
			{
				return;
			}

			Teacher.teacherGlobal.OnMouseWheel(this, e);

			// The wheel is ignored during a window drag. Otherwise it scales X with no button held
			// and Y while pressed: by 1.1 for a negative Delta and 0.9 otherwise.
			if (action == Action.ZoomWindow && capture)
			{
				return;
			}

			try
			{
				if (Xcontrol != null && !capture)
				{
					Xcontrol.Scale(e.Delta < 0 ? 1.1 : 0.9, e.X, e.Y);
				}

				if (Ycontrol != null && capture)
				{
					Ycontrol.Scale(e.Delta < 0 ? 1.1 : 0.9, e.X, e.Y);
				}
			}
			catch (Exception x)
			{
				Console.Error.WriteLine(x);
			}
		}

		private void _MouseEnter(object sender, EventArgs e)
		{
			// Takes focus, which wheel input needs, only when this control's form is the active
			// one.
			if (TopLevelControl == Form.ActiveForm)
			{
				Focus();
			}
		}

		private void _diagrams_PostChange(object sender, EventArgs e)
		{
			// Only flags the change, so the refit waits for OnPaint. The axes repaint too, since
			// their ranges may change.
			m_bChangeDocument = true;
			Invalidate();

			if (Xcontrol != null)
			{
				Xcontrol.Invalidate();
			}

			if (Ycontrol != null)
			{
				Ycontrol.Invalidate();
			}
		}

		private void _Resize(object sender, EventArgs e)
		{
			Invalidate();
		}

		/// <summary>
		/// Replays a recorded action by calling the matching handler. The wheel goes through
		/// OnMouseWheel, which raises MouseWheel and so reaches _MouseWheel. The screen cursor is
		/// then moved to the event point.
		/// </summary>
		public void Perform(Teacher.ActionType actionType, EventArgs e)
		{
			if (e is MouseEventArgs)
			{
				MouseEventArgs me = e as MouseEventArgs;

				switch (actionType)
				{
					case Teacher.ActionType.MouseDown:
						{
							_MouseDown(this, me);
							break;
						}
					case Teacher.ActionType.MouseUp:
						{
							_MouseUp(this, me);
							break;
						}
					case Teacher.ActionType.MouseMove:
						{
							_MouseMove(this, me);
							break;
						}
					case Teacher.ActionType.MouseWheel:
						{
							OnMouseWheel(me);
							break;
						}
				}

				if (me != null)
				{
					Cursor.Position = PointToScreen(new Point(me.X, me.Y));
				}
			}
		}
	}
}
