/*
 * Stacks panes vertically, each one a header above a content control, with exactly one pane
 * expanded at a time. AddPane wraps each pair in a panel. The first pane fills the view and later
 * panes are collapsed to their header height. Clicking a header expands its pane, redocks the
 * others above and below it, focuses its content and raises SelectedChanged.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Collections;
using V;

namespace V.Forms {
	public class vc22_z: UserControl {
		private IContainer components = null;
		private ArrayList panels = new ArrayList();
		private Control selected = null;

		public vc22_z(): base() {
			InitializeComponent();
		}

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			Name = "GTabView";
		}

		/// <summary>
		/// Returns the selected header control, not its panel.
		/// </summary>
		public Control GetSelected() {
			return selected;
		}

		public void AddPane(Control header, Control content) {
			if(header == null || content == null) {
				throw new System.ArgumentNullException("GTabView", "any argument in GTabView constructor is null");
			}
			Panel panel = new Panel();
			panel.SuspendLayout();

			panel.Dock = panels.Count > 0 ? DockStyle.Top : DockStyle.Fill;
			panel.Height = header.Height;
			// Content is added first, so inside each panel Controls[0] is the content and
			// Controls[1] is the header; the click handler depends on this order.
			panel.Controls.Add(content);
			panel.Controls.Add(header);
			header.Dock = DockStyle.Top;
			content.Dock = DockStyle.Fill;
			header.Click += new EventHandler(this.OnHeaderClick);
			if(panels.Count == 0) {
				selected = header;
			}
			panels.Add(panel);
			Controls.Add(panel);
	
			panel.ResumeLayout();
		}

		public event EventHandler SelectedChanged;
		public void OnSelectedChanged() {
			if(SelectedChanged != null) {
				SelectedChanged(this, EventArgs.Empty);
			}
		}

		private void OnHeaderClick(object sender, EventArgs args) {
			try {
				selected = sender as Control;
				int i = 0;
				foreach(Panel panel in panels) {
					// Panes added after the selected one dock to the top and earlier ones to the
					// bottom; each is collapsed to its header's height.
					bool below = panels.IndexOf(panel) > panels.IndexOf(selected.Parent);
					panel.Dock = panel == selected.Parent ? DockStyle.Fill : below ? DockStyle.Top : DockStyle.Bottom;
					if(panel != selected.Parent) {
						panel.Height = panel.Controls[1].Height;
					}
					// Sets the z-order so the selected panel sits at index 0 and is docked last,
					// taking the space left over after the collapsed panels.
					Controls.SetChildIndex(panel, panel != selected.Parent ? below ? ++i : panels.Count - ++i : 0);
				}

				if(!selected.Parent.Controls[0].Focused) {
					selected.Parent.Controls[0].Focus();
				}
				OnSelectedChanged();
			} catch(Exception e) {
				Console.Error.WriteLine(e);
			}
		}
	}
}
