using System;
using System.IO;
using System.Windows.Forms;
using V.Forms;
using static V.Forms.Language;

namespace VCrash
{
	/// <summary>
	/// Window > Language: lists the dictionary folders under lang\ and applies the one chosen.
	/// </summary>
	public class LangForm : Form
	{
		ListBox								m_list				= new ListBox();

		public LangForm()
		{
			this.Text							= languageGlobal.GetMenuItem("wnd_lang", "Language");
			this.ClientSize						= new System.Drawing.Size(240, 200);
			this.StartPosition					= FormStartPosition.CenterParent;
			this.ShowInTaskbar					= false;
			this.BackColor						= VToolStripRenderer.toolStripRenderer.backColor;
			this.m_list.Dock					= DockStyle.Fill;
			System.Windows.Forms.Button			ok					= new System.Windows.Forms.Button();
			ok.Text								= "OK";
			ok.Dock								= DockStyle.Bottom;
			ok.DialogResult						= DialogResult.OK;
			this.AcceptButton					= ok;
			this.Controls.Add(this.m_list);
			this.Controls.Add(ok);
			try
			{
				foreach(string dir in Directory.GetDirectories(Path.Combine(Config.configGlobal.rootPath, "lang")))
					this.m_list.Items.Add(Path.GetFileName(dir));
				this.m_list.SelectedItem		= Config.configGlobal.language;
			}
			catch(Exception e)
			{
				Console.Error.WriteLine(e);
			}
			this.m_list.DoubleClick				+= delegate { this.DialogResult = DialogResult.OK; };
		}

		protected override void OnClosed(EventArgs e)
		{
			if(this.DialogResult == DialogResult.OK && this.m_list.SelectedItem != null)
				Config.configGlobal.language	= this.m_list.SelectedItem.ToString();
			base.OnClosed(e);
		}
	}
}
