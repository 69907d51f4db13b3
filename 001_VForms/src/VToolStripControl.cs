/*
 * Provides a base for property rows placed in tool strips, laid out as three horizontal zones:
 * label text, a user area and a value area. The control's width is always recomputed as the sum of
 * the measured text width, the value width and the user width. Its height is m_height plus
 * m_extraHeight. Derived controls supply the value area, State, Rebuild and UpdateValue, which
 * here do nothing.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace V.Forms {
	public class VToolStripControl : UserControl, VIToolStripControl {

		#region fields
		protected ulong m_cid;
		protected int m_id;
		protected VIPropertyWraper m_wraper;
		protected int m_type;
		protected string m_langID;

		protected int m_dim;

		protected string m_text = string.Empty;

		/// <summary>
		/// These three widths are summed to give the control's width. m_sizeXuser defaults to 150
		/// pixels.
		/// </summary>
		protected int m_sizeXvalue = 0;
		protected int m_sizeXtext = 0;
		protected int m_sizeXuser = 150;

		/// <summary>
		/// When this is -1, no number is appended to the text. Any value of 0 or more is appended
		/// after a space.
		/// </summary>
		protected int m_postID = -1;

		protected int m_group;

		protected int m_height = 21;

		/// <summary>
		/// Extra height added below the row, excluded from all three layout rectangles.
		/// </summary>
		protected int m_extraHeight;
		#endregion

		#region c-tor
		public VToolStripControl(ulong cid, int id, VIPropertyWraper wraper, int type, int dim, string text, string langID, int postID, int group) :
			base() {
			// SupportsTransparentBackColor must be set before BackColor is assigned
			// Color.Transparent, because WinForms rejects a transparent BackColor without it.
			SetStyle(ControlStyles.UserPaint | ControlStyles.SupportsTransparentBackColor | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			BackColor = Color.Transparent;

			m_cid = cid;
			m_id = id;
			m_wraper = wraper;
			m_type = type;
			m_text = text;
			m_langID = langID;
			m_dim = dim;
			m_group = group;
			m_postID = postID;
		}
		#endregion

		#region props
		public virtual ulong cid {
			get { return m_cid; }
			set {
				m_cid = value;
			}
		}

		public virtual int id {
			get { return m_id; }
			set {
				m_id = value;
			}
		}

		public virtual int type {
			get { return m_type; }
		}

		public override string Text {
			get { return m_text; }
			set {
				// An unchanged value returns early, which skips the measure, resize and repaint.
				// The width is measured on the translated string. For example, a text measuring 60
				// pixels with value width 0 and user width 150 gives a 210x21 control.
				if (m_text == value)
					return;
				m_text = value;
				try {
					using (Graphics g = this.CreateGraphics()) {
						m_sizeXtext = (int)g.MeasureString(this.ToStringTranslated(), this.Font).Width;
					}

					Size = new Size(m_sizeXtext + m_sizeXvalue + m_sizeXuser, m_height + m_extraHeight);
				}
				catch (Exception e) { Console.Error.WriteLine(e); }

				Invalidate();
			}
		}

		public virtual object State {
			get { return null; }
			set {
			}
		}

		public virtual int sizeXtext {
			get { return m_sizeXtext; }
			set {
				Size = new Size((m_sizeXtext = value) + m_sizeXvalue + m_sizeXuser, m_height + m_extraHeight);
			}
		}

		public virtual int sizeXvalue {
			get { return m_sizeXvalue; }
			set {
				Size = new Size(m_sizeXtext + (m_sizeXvalue = value) + m_sizeXuser, m_height + m_extraHeight);
			}
		}



		/// <summary>
		/// For a 210-wide control with sizeXtext 60, the result is X 3 and width 66, so Right is
		/// 69.
		/// </summary>
		public virtual Rectangle textRect {
			get {
				Rectangle rc = ClientRectangle;

				rc.X += 3;
				rc.Width = m_sizeXtext + 6;
				rc.Height -= m_extraHeight;

				return rc;
			}
		}

		public virtual Rectangle valueRect {
			get {
				Rectangle rc = ClientRectangle;

				// The value zone is anchored to the right edge. With width 210 and sizeXvalue 40,
				// X is 167 and the width is 43.
				rc.X = rc.Width - m_sizeXvalue - 3;
				rc.Width = m_sizeXvalue + 3;
				rc.Height -= m_extraHeight;

				return rc;
			}
		}

		public virtual Rectangle userRect {
			get {
				Rectangle rc = ClientRectangle;

				// The user zone fills the gap between the text and value zones, leaving 10 pixels
				// on each side. With the numbers above, X is 79 and the width is 167 - 69 - 20 =
				// 78.
				rc.X = textRect.Right + 10;
				rc.Width = valueRect.Left - textRect.Right - 20;
				rc.Height -= m_extraHeight;

				return rc;
			}
		}
		#endregion

		#region events
		public override string ToString() {
			if (m_text == null)
				return string.Empty;
			// Appends the post number, as in "Speed 2". A null text gives an empty string, even
			// when a post number is set.
			return m_text + ((m_postID > -1) ? " " + m_postID : string.Empty);
		}

		public virtual string ToStringTranslated() {
			return Language.languageGlobal.GetPropertyText(m_langID, m_text) + ((m_postID > -1) ? " " + m_postID : string.Empty);
		}

		public override int GetHashCode() {
			// Hashes the untranslated display string. Two controls with the same text and post
			// number therefore hash equally.
			return this.ToString().GetHashCode();
		}

		#endregion

		#region methods
		public virtual void Rebuild() {
		}

		public virtual void UpdateValue(bool bSet, bool bRefresh) {
			
		}
		#endregion

	}
}
