/*
 * A Windows Forms user control that draws one numeric axis, either horizontal or vertical, and
 * lets the user pan it by dragging and zoom it with the mouse wheel. The visible window is stored
 * as a start value (MinValue) and a width (MaxValue). Four conversion methods map between axis
 * values and pixels inside a rectangle, and painting, dragging and zooming all go through them.
 * Changing either stored value repaints the control and raises ChartValueChanged or
 * ChartRangeChanged. Each mouse handler first hands the event to vc22_w.Mediator. While
 * CombineStatus is on, a handler acts only on vc22_w.MediatedMouseEventArgs. ApplyMouseAction
 * sends actions from linked views through these same handlers.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.Windows.Forms;

namespace V.Forms {
    public class vc22_ab : System.Windows.Forms.UserControl, vc22_w.IMouseActionTarget
    {
		
        
        /// <summary>
		/// MinValueなどに使用するもっとも小さい値(マイナス大切)
		/// </summary>
        protected const double MINVAL_MIN = -1E+6;
		
		/// <summary>
		/// MaxValueなどに使用するもっとも大きい値
		/// </summary>
        protected const double MAXVAL_MAX = 1E+6;
		
		/// <summary>
		/// DigしたときのMinDig
		/// </summary>
        protected const double MINDIG_MIN = 1E-7;
		
		/// <summary>
		/// ViewRangeなどのもっとも大きい値(パフォーマンスのためこんくらい)
		/// </summary>
        protected const double MAXRANGE_MAX = 1E+6;

        /// <summary>
        /// Raised by doChartValueChanged, which the MinValue setter calls after the start value
        /// really changes.
        /// </summary>
        public event System.EventHandler ChartValueChanged;
        
        /// <summary>
        /// onChartValueChanged
        /// </summary>
        public void doChartValueChanged() {
            // The null check skips the call when no handler is attached.
            if(ChartValueChanged != null) {
                ChartValueChanged(this, System.EventArgs.Empty);
            }
        }

        /// <summary>
        /// Raised by doChartRangeChanged after the width (MaxValue) really changes, either through
        /// the setter or through rangeChange.
        /// </summary>
        public event System.EventHandler ChartRangeChanged;

        /// <summary>
        /// onChartRangeChanged
        /// </summary>
        public void doChartRangeChanged() {
            if(ChartRangeChanged != null) {
                ChartRangeChanged(this, System.EventArgs.Empty);
            }
        }
		
        /// <summary>
        /// 必要なデザイナ変数です。
        /// </summary>
        private System.ComponentModel.Container components = null;

        /// <summary>
        /// 座標軸が横向きかどうかを設定します
        /// </summary>
        private bool ori = true;

        /// <summary>
        /// 左端の座標値を取得または設定します
        /// </summary>
        private double mtMinValue = 0.0;

        /// <summary>
        /// 表示範囲の幅を取得または設定します
        /// </summary>
        private double mtMaxValue = 100.0;

        /// <summary>
        /// 目盛りの説明を取得または設定します
        /// </summary>
        private string labelName = string.Empty;

        
        /// <summary>
        /// ドラッグ操作のために前回のマウス位置を保持
        /// </summary>
        private Point lastPosition = new Point();

        
		/// <summary>
		/// isMouseDown
        /// MouseCaptureは無駄なのでフラグにした
		/// </summary>
        private bool mouseDownFlag = false;

        /// <summary>
        /// 目盛りを反転して描画するか。
        /// </summary>
        private bool invert = false;
        
        
        /// <summary>
        /// constructor
        /// </summary>
        public vc22_ab()
        {
            InitializeComponent();

			// OnPaint fills the background itself, so Opaque stops the base class from painting it
			// first. Double buffering together with painting in WM_PAINT only keeps each repaint
			// in a single pass.
			SetStyle(
                ControlStyles.AllPaintingInWmPaint|
                ControlStyles.DoubleBuffer|
                ControlStyles.Opaque|
                ControlStyles.UserPaint|
                ControlStyles.SupportsTransparentBackColor, true);
			
			// The wheel handler is attached here, outside InitializeComponent, next to the other
			// mouse handlers that InitializeComponent attaches.
			MouseWheel += new MouseEventHandler(OnMouseWheel_cb);
        }
        
        /// <summary>
        /// リソースに後始末をします
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only a disposing call releases the designer container. A finalizer call goes
            // straight to the base class.
            if(disposing)
            {
                if(components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// デザイナ サポートに必要なメソッドです。
        /// このメソッドの内容を
        /// コード エディタで変更しないでください。
        /// </summary>
        private void InitializeComponent() {
            this.Name = "AxisControl";
            this.Size = new System.Drawing.Size(360, 88);
            this.Resize += new System.EventHandler(this.OnResize_cb);
            this.MouseEnter += new System.EventHandler(this.OnEnter_cb);
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove_cb);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown_cb);
            this.MouseUp += new System.Windows.Forms.MouseEventHandler(this.OnMouseUp_cb);
        }
        #region プロパティ


        /// <summary>
        /// マウスがクリックされたか
        /// </summary>
        public bool IsMouseDown {
            get{
                // Without mediation the mouse capture state decides. With mediation the flag set
                // by the handlers decides, because mediated events come from other views and do
                // not set capture here.
                if(!vc22_w.Mediator.CombineStatus) {
                    return Capture;
                } else {
                    return this.mouseDownFlag;
                }
            }
            set{
                // The setter always stores the flag, even when the getter would report Capture
                // instead.
                this.mouseDownFlag = value;
            }
        }


        /// <summary>
        /// 横軸か縦軸か
        /// </summary>
        public bool isH  {
            get{
                return ori;
            }
            set{
                // Changing the orientation does not repaint here. The next resize or paint picks
                // it up.
                ori = value;
            }
        }
        
        /// <summary>
        /// 座標名
        /// </summary>
        public string LabelName {
            get{
                return labelName;
            }
            set {
                // Refresh repaints at once, so the new label shows without waiting for a later
                // paint.
                labelName = value;
                Refresh();
            }
        }
        
        /// <summary>
        /// 左端の座標値
        /// </summary>
        public double MinValue {
            get{
                return mtMinValue;
            }
            set{
                // The value is clamped to [-1E+6, 1E+6] first, so repeated out-of-range sets give
                // the same stored value.
                double newValue = Math.Min(Math.Max(value,MINVAL_MIN),MAXVAL_MAX);
                // An unchanged value returns early, which avoids an extra repaint and a
                // ChartValueChanged event. This is also the case during a drag with no movement.
                if(mtMinValue == newValue) {
                    return;
                }
                mtMinValue = newValue;
                Refresh();
                doChartValueChanged();
            }
        }
        /// <summary>
        /// 表示範囲の幅
        /// </summary>
        public double MaxValue {
            get{
                return mtMaxValue;
            }
            set{
                // MaxValue is the width of the view, not its end. It is clamped to [1E-7, 1E+6],
                // which keeps it above zero, so the conversions below never divide by it when it
                // is zero.
                double newValue = Math.Min(Math.Max(value,MINDIG_MIN),MAXRANGE_MAX);
                if(mtMaxValue == newValue) {
                    return;
                }
                mtMaxValue = newValue;
                Refresh();
                doChartRangeChanged();
            }
        }
		
		/// <summary>
        /// 目盛りを反転して描画するか
        /// </summary>
        public bool Invert {
            get{
                return this.invert;
            }
            set{
                if(this.invert == value) {
                    return;
                }
                this.invert = value;
                // Invalidate queues a repaint, whereas the other setters repaint immediately with
                // Refresh.
                Invalidate();
            }
		}
        #endregion
        #region 画面への座標変換

        /// <summary>
        /// 座標値の長さ→画面上の距離に変換する
        /// </summary>
        public double toDValueSprit(double length, Rectangle r) {
            // Converts a length in axis units to pixels. The side length is floored at 1 so a
            // zero-size rectangle gives no zero divisor. For example, width 360 and MaxValue 100
            // turn a length of 10 into 36 px.
            return length * Math.Max(isH?r.Width:r.Height, 1)/MaxValue;
        }

        /// <summary>
        /// 座標値→画面上の距離に変換する
        /// </summary>
        public double toDValue(double valu, Rectangle r)
        {
            // With MinValue 0, MaxValue 100 and a rectangle 360 wide starting at 0, the value 50
            // maps to 50*360/100 = 180 px.
            return (valu - MinValue) * Math.Max(isH?r.Width:r.Height, 1)/MaxValue  + (isH?r.Left:r.Top); 
            
        }

        /// <summary>
        /// 画面上の距離→座標値の長さに変換する
        /// </summary>
        public double toDSprit(double length, Rectangle r) {
            // This is the inverse of toDValueSprit, so 36 px maps back to 10 units at the same
            // scale.
            return length * MaxValue /Math.Max(isH?r.Width:r.Height, 1);
        }
        
        /// <summary>
        /// 画面上の距離→ 座標値に変換する
        /// </summary>
        public double toDPosition(double dvalu, Rectangle r)
        {
            // This is the inverse of toDValue, so pixel 180 in the example above returns 50.
            // drawAxis, rangeChange and the drag handler all use it.
            return (dvalu - (isH?r.Left:r.Top)) * MaxValue /Math.Max(isH?r.Width:r.Height, 1) + MinValue;
        }
        #endregion

        #region メソッド

        /// <summary>
        /// 目盛り名を描画
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="r"></param>
        public void drawLabel(Graphics graph, Rectangle r) {
            //ラベル名描く
            int labelWidth = (isH?(int)graph.MeasureString(LabelName,Font).Width + (int)Font.GetHeight():r.Width - 2);
            // Along the axis, the box is the text size plus one font height of padding. Across the
            // axis, it fills the rectangle less 2 px.
            int labelHeight = (!isH?(int)graph.MeasureString(LabelName,Font).Height + (int)Font.GetHeight():r.Height - 2);

            // The box sits in the top-right corner of the rectangle.
            Rectangle labelRectangle = new Rectangle(r.Right - labelWidth - 1,r.Top + 1,labelWidth-1,labelHeight -1);
            graph.FillRectangle(SystemBrushes.Control,labelRectangle);
            // Dark lines on the right and bottom and light lines on the top and left make the box
            // look raised.
            graph.DrawLine(SystemPens.ControlDark,labelRectangle.Right,labelRectangle.Top,labelRectangle.Right,labelRectangle.Bottom);
            graph.DrawLine(SystemPens.ControlDark,labelRectangle.Right,labelRectangle.Bottom,labelRectangle.Left,labelRectangle.Bottom);
            graph.DrawLine(SystemPens.ControlLightLight,labelRectangle.Left,labelRectangle.Top,labelRectangle.Right,labelRectangle.Top);
            graph.DrawLine(SystemPens.ControlLightLight,labelRectangle.Left,labelRectangle.Top,labelRectangle.Left,labelRectangle.Bottom);
            
            using(StringFormat labelDrawFormat = new StringFormat((StringFormatFlags)StringFormatFlags.NoWrap)){
                labelDrawFormat.Alignment = StringAlignment.Center;
                labelDrawFormat.LineAlignment = StringAlignment.Center;
                graph.DrawString(LabelName,Font,SystemBrushes.ControlText,labelRectangle,labelDrawFormat);						
            }
        }

        /// <summary>
        /// 目盛りを描画
        /// </summary>
        /// <param name="graph"></param>
        /// <param name="r"></param>
        public void drawAxis(Graphics graph, Rectangle r) {
            // digStep is the power of ten just above the value span of 5 px. With MaxValue 100 and
            // width 360, 5 px is about 1.39 units, so digStep is 10.
            double digStep = Math.Pow(10, Math.Ceiling(Math.Log10(toDSprit(5, r))));
            // The start is rounded down to a multiple of 10*digStep, one block before the visible
            // edge. In the example this gives -100 for the edge value 0, and the end below gives
            // 200 for the edge value 100.
            double drawMin = (Math.Ceiling(toDPosition((isH?r.Left:r.Top), r) / digStep / 10) - 1) * (digStep) * 10;
            double drawMax = (Math.Ceiling(toDPosition((isH?r.Right:r.Bottom), r) / digStep / 10) + 1) * (digStep) * 10;
            
            using(Pen axisLinePen =  new Pen(ForeColor, 0f)){
                using(Brush axisTextBrush = new SolidBrush(ForeColor)){
                    using(StringFormat axisDrawFormat = new StringFormat((StringFormatFlags)StringFormatFlags.NoWrap)){
                        axisDrawFormat.Alignment = (isH?StringAlignment.Near:StringAlignment.Far);
                        axisDrawFormat.LineAlignment = StringAlignment.Near;

                        // The label interval in ticks depends on tick spacing. Ticks less than
                        // 12.5 px apart are labelled every 10th tick, less than 25 px apart every
                        // 5th, and otherwise every 2nd. In the example ticks are 36 px apart, so
                        // every 2nd tick is labelled.
                        int partitions = (toDValueSprit(digStep, r) / 5 < 2.5 ? 10 : (toDValueSprit(digStep, r) / 5 < 5 ? 5 : 2));
                        int cou = 0; 
                        // Because drawMin is a multiple of 10*digStep, ticks where cou is a
                        // multiple of 10 fall on round multiples of 10*digStep and are drawn long.
                        // The example runs from -100 to 200, giving 31 ticks.
                        for(double i = drawMin;i <= drawMax;i = i + digStep, ++cou){
                            double dRelativeValue = toDValue(i,r);
                            if(cou % partitions == 0) {
                                if(isH) {
                                    // Horizontal labels show -i when Invert is set. Vertical
                                    // labels do the opposite and show -i when Invert is off. Steps
                                    // below 1 use three decimals, and all others use none.
                                    graph.DrawString((invert?-i:i).ToString(digStep < 1 ? "f3":"f0")
                                        ,Font,axisTextBrush,(float)dRelativeValue,r.Top + 6,axisDrawFormat);
                                } else {
                                    graph.DrawString((invert?i:-i).ToString(digStep < 1 ? "f3":"f0")
                                        ,Font,axisTextBrush,r.Right - 4,(float)dRelativeValue ,axisDrawFormat);
                                }
                            }
                            if(isH)	{
                                graph.DrawLine(axisLinePen, (float)dRelativeValue, r.Top + 1,
                                    (float)dRelativeValue, r.Top + (cou % 10 == 0 ? r.Height : 5)
                                    );
                            }else{
                                graph.DrawLine(axisLinePen, r.Right - 2, (float)dRelativeValue,
                                    r.Right - (cou % 10 == 0 ? 10 : 5 ),(float)dRelativeValue
                                    );
                            }
                        }
                    }
                }
            }
            // The base line is drawn last, over the tick roots: at the top edge for a horizontal
            // axis and 2 px from the right edge for a vertical one.
            using(Pen axisLinePen =  new Pen(ForeColor, 0f)){
                if(isH)
                    graph.DrawLine(axisLinePen, r.Left, r.Top+1, r.Right, r.Top + 1);
                else
                    graph.DrawLine(axisLinePen, r.Right-2, r.Top, r.Right-2, r.Bottom);
            }
        }
        #endregion

        /// <summary>
		/// onPaint
        /// </summary>
		protected override void OnPaint(PaintEventArgs e) {
			// Any drawing exception is written to standard error instead of leaving OnPaint.
			try {
				using(Brush bgBrush = new SolidBrush(BackColor)){
					e.Graphics.FillRectangle(bgBrush, e.ClipRectangle);
				}
				// The order matters: axis, then border, then label, so the label box covers any
				// ticks under it.
				drawAxis(e.Graphics, ClientRectangle);
				
				ControlPaint.DrawBorder3D(e.Graphics, ClientRectangle,Border3DStyle.SunkenOuter,(Border3DSide)(Border3DSide.Left|Border3DSide.Top|Border3DSide.Right|Border3DSide.Bottom));
				
				drawLabel(e.Graphics, ClientRectangle);
			} catch (Exception PaintEx) {
				Console.Error.WriteLine(PaintEx);
			}
		}
        
        /// <summary>
        /// radiousLevelの倍率でMinValueとMaxValueを設定する
        /// 目盛りの表示を拡大縮小する
        /// </summary>
        public void rangeChange(double radiousLevel, double radiousPos_x, double radiousPos_y) {
			try {
				// The value under the pointer is taken before the scale changes, so it can be kept
				// under the pointer afterwards.
				double rangeCenter = toDPosition((isH?radiousPos_x:radiousPos_y), ClientRectangle);
				// The field is set directly, not through MaxValue. This avoids a repaint with a
				// shifted view; the repaint and ChartRangeChanged follow once MinValue is shifted.
				double oldMaxValue = mtMaxValue;
				mtMaxValue = Math.Min(Math.Max(mtMaxValue * radiousLevel,MINDIG_MIN),MAXRANGE_MAX);
				
				// The shift puts the remembered value back under the pointer. With range 0–100
				// over 360 px, the pointer at 180 and a level of 0.9, the width becomes 90 and
				// pixel 180 reads 45, so MinValue moves by 5 and gives 5–95.
				MinValue = MinValue + (rangeCenter - toDPosition((isH?radiousPos_x:radiousPos_y), ClientRectangle));
				// The MinValue setter does not repaint when the shift is zero, so a width change
				// still needs this Refresh and the range event.
				if(mtMaxValue != oldMaxValue) {
					Refresh();
					doChartRangeChanged();
				}
			} catch (Exception EIgn) {
				Console.Error.WriteLine(EIgn);
			}
        }

		
		#region イベント

        private void OnResize_cb(Object sender, EventArgs e) {
			try {
				if(isH) {
					// A horizontal axis is held at two font heights tall and a vertical one at
					// five font heights wide. The second Resize that follows a correction finds
					// the size already equal and stops.
					int letterBlockHeight = (int)(Font.GetHeight() * 2);
					if(Height != letterBlockHeight) {
						Height = letterBlockHeight;
					}
				} else {
					int letterBlockWidth = (int)(Font.GetHeight() * 5);
					if(Width != letterBlockWidth) {
						Width = letterBlockWidth;
					}
				}
			} catch (Exception EIgn) {
				Console.Error.WriteLine(EIgn);
			}
			Refresh();
        }
		
		private void OnMouseDown_cb(object sender, MouseEventArgs e){
			// While mediation is on, only events wrapped as vc22_w.MediatedMouseEventArgs get past
			// this check.
			if(vc22_w.Mediator.CombineStatus && !(e is vc22_w.MediatedMouseEventArgs)) {return;}
			
			vc22_w.Mediator.commonDown_cb(this, e);

			IsMouseDown = true;
			
			// The press point is the anchor for the first drag step in OnMouseMove_cb.
			lastPosition.X = e.X;
			lastPosition.Y = e.Y;
		}
		
		private void OnMouseUp_cb(object sender, MouseEventArgs e){
			if(vc22_w.Mediator.CombineStatus && !(e is vc22_w.MediatedMouseEventArgs)) {return;}
			
            vc22_w.Mediator.commonUp_cb(this, e);
            
            IsMouseDown = false;
		}
		
		private void OnMouseMove_cb(object sender, MouseEventArgs e){
			if(vc22_w.Mediator.CombineStatus && !(e is vc22_w.MediatedMouseEventArgs)) {return;}
			
            vc22_w.Mediator.commonMove_cb(this, e);

            
			// With no button down, the move only sets the pan cursor.
			if(!IsMouseDown) {
				Cursor = vc22_d.cursorPan;
            } else {
				try {
					// The start value shifts by the value difference between the last and current
					// pointer positions. At 100 units per 360 px, dragging 36 px right lowers
					// MinValue by 10, so the scale follows the pointer.
					MinValue = MinValue + (toDPosition((isH?lastPosition.X:lastPosition.Y), ClientRectangle) - toDPosition((isH?e.X:e.Y), ClientRectangle));
					
					// Updating the anchor after each step makes every move apply only its own
					// delta.
					lastPosition.X = e.X;
					lastPosition.Y = e.Y;
				} catch (Exception EIgn) {
					Console.Error.WriteLine(EIgn);
				}
            }
		}
		
		private void OnMouseWheel_cb(object sender, MouseEventArgs e){
			if(vc22_w.Mediator.CombineStatus && !(e is vc22_w.MediatedMouseEventArgs)) {return;}
			
            vc22_w.Mediator.commonWheel_cb(this, e);

			
			// Wheel-down (negative Delta) widens the range by 10 % and zooms out. Any other Delta,
			// including zero, narrows it to 90 % and zooms in, around the pointer position.
			rangeChange(e.Delta < 0 ? 1.1 : 0.9, e.X, e.Y);
		}
		
        private void OnEnter_cb(object sender, EventArgs e){
            // Focus is taken when the mouse enters and the control's form is active, so wheel
            // events reach this control, because Windows Forms sends them to the focused control.
            if(TopLevelControl == Form.ActiveForm && !Focused) {
                Focus();
            }
        }
		#endregion
        
        

		/// <summary>
		/// ApplyMouseAction 
		/// 連動している他のビューからのマウス操作を適用する
		/// </summary>
		public void ApplyMouseAction(vc22_w.ActionType ActionType, EventArgs e){
			// Only mouse events are replayed. Other EventArgs are ignored.
			if(e is MouseEventArgs) {
				MouseEventArgs mea = (e as MouseEventArgs);
				switch (ActionType) {
	                case vc22_w.ActionType.MouseDown :  OnMouseDown_cb (this, mea); break;
	                case vc22_w.ActionType.MouseUp   :  OnMouseUp_cb   (this, mea); break;
	                case vc22_w.ActionType.MouseMove :  OnMouseMove_cb (this, mea); break;
	                // The base OnMouseWheel raises MouseWheel, which the constructor wired to
	                // OnMouseWheel_cb, so the wheel goes through the same path as the other
	                // actions.
	                case vc22_w.ActionType.MouseWheel:  OnMouseWheel(mea); break;
				}
				if(mea != null) {
					// The system cursor is moved to the event point, converted from this control's
					// coordinates to screen coordinates.
					Cursor.Position = PointToScreen(new Point(mea.X, mea.Y));
				}
			}
		}

	}
}
