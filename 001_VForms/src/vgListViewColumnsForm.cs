/*
 * Pop-up that lists the non-group columns of a list view header as check boxes and sets each
 * column's visibility when its box changes. The constructor places the window near the cursor,
 * fills the list from header.columns and subscribes to the list's ItemChangeState and the
 * renderer's ChangeRenderer events. Dispose removes both subscriptions. The form closes as soon as
 * it loses activation, and closing notifies Teacher with the list box.
 */
namespace V.Forms
{
    using System;
    using System.Windows.Forms;

    public class VGListViewColumnsForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;
        private VCheckedListBox vCheckedListBox;
        /// <summary>
        /// Header whose columns are listed. When it is null the list stays empty and check changes
        /// do nothing.
        /// </summary>
        protected VGListViewHeader m_header;

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Unsubscribing is wrapped in a try so that a failure here still lets
                    // components and the base class be disposed.
                    vCheckedListBox.ItemChangeState -= _vCheckedListBox_ItemChangeState;
                    VToolStripRenderer.ChangeRenderer -= _ChangeRenderer;
                }
                catch (Exception E)
                {
                    Console.Error.WriteLine(E);
                }
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.vCheckedListBox = new V.Forms.VCheckedListBox();
            this.SuspendLayout();
            // 
            // vCheckedListBox
            // 
            this.vCheckedListBox.capture = false;
            this.vCheckedListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.vCheckedListBox.Location = new System.Drawing.Point(0, 0);
            this.vCheckedListBox.Name = "vCheckedListBox";
            this.vCheckedListBox.scrollPosition = 0;
            this.vCheckedListBox.hit = -1;
            this.vCheckedListBox.selected = -1;
            this.vCheckedListBox.Size = new System.Drawing.Size(144, 196);
            this.vCheckedListBox.TabIndex = 0;
            // 
            // VGListViewColumnsForm
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(144, 196);
            this.ControlBox = false;
            this.Controls.Add(this.vCheckedListBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "VGListViewColumnsForm";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "columns";
            this.TopMost = true;
            this.ResumeLayout(false);

        }
        #endregion

        public VGListViewColumnsForm(VGListViewHeader header) : base()
        {
            SetStyle(ControlStyles.UserPaint
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.OptimizedDoubleBuffer, true);
            InitializeComponent();
            Text = Language.languageGlobal.GetExpresion("columns", "columns");
            try
            {
                // Centres the form horizontally on the cursor, with its top 50 pixels above the
                // cursor. For example, a form 150 wide with the cursor at (400, 300) is placed at
                // (325, 250).
                Location = new System.Drawing.Point(
                    Cursor.Position.X - Width / 2, Cursor.Position.Y - 50);
                if ((m_header = header) != null && header.columns != null)
                {
                    vCheckedListBox.BeginUpdate();
                    for (int i = 0; i < header.columns.Count; i ++)
                    {
                        // Grouping columns are left out, so they cannot be hidden from here. Each
                        // item carries its column as data and starts checked when the column is
                        // visible.
                        if (!header.columns[i].group)
                            vCheckedListBox.AddItem(header.columns[i], null, header.columns[i].visible);
                    }
                    vCheckedListBox.EndUpdate();
                }

                vCheckedListBox.ItemChangeState += _vCheckedListBox_ItemChangeState;
                VToolStripRenderer.ChangeRenderer += _ChangeRenderer;
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        [System.ComponentModel.Browsable(false)]
        public VCheckedListBox listBox { get { return vCheckedListBox; } }

        protected override void OnDeactivate(EventArgs e)
        {
            base.OnDeactivate(e);
            // Clicking outside the pop-up deactivates it and so closes it.
            Close();
        }

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
            Invalidate(true);
        }

        protected override void OnMove(EventArgs e)
        {
            base.OnMove(e);
            Invalidate(true);
        }

        protected override void OnClosed(EventArgs e)
        {
            // Teacher is notified with the list box before the base close handling runs.
            Teacher.teacherGlobal.OnFormClose(listBox);
            base.OnClosed(e);
        }

        private void _vCheckedListBox_ItemChangeState(object sender, EventArgs e)
        {
            try
            {
                // The sender is the changed item, not the list box. Items whose data is not a
                // column are ignored.
                VCheckedListBox.Item item = sender as VCheckedListBox.Item;
                if (item != null && m_header != null)
                {
                    VGListView.VGListViewColumn column = item.data as VGListView.VGListViewColumn;
                    if (column != null)
                    {
                        column.visible = item.Checked;
                        if (m_header.vgListView != null)
                        {
                            // The list view is rescaled with 1 - column.size when the column
                            // becomes visible and with 1 when it is hidden. For example, showing a
                            // column whose size is 0.25 passes 0.75. Column bounds are then
                            // recalculated and both the list view and the header are repainted.
                            m_header.vgListView.RescaleColumns(0, column.visible ? 1 - column.size : 1);
                            m_header.vgListView.RecalcColumnBounds();
                            m_header.vgListView.Invalidate();
                        }
                        m_header.Invalidate();
                    }
                }
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }

        private void _ChangeRenderer(object sender, EventArgs e)
        {
            try
            {
                // Repaints with the new renderer only after the window handle exists.
                if (IsHandleCreated) Invalidate(true);
            }
            catch (Exception E)
            {
                Console.Error.WriteLine(E);
            }
        }
    }
}
