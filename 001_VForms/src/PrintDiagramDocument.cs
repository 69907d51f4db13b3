using System;
using System.Drawing;
using System.Windows.Forms;

namespace V.Forms
{
	/// <summary>
	/// Summary description for PrintDiagramDocument.
	/// </summary>
	public class PrintDiagramDocument : System.Drawing.Printing.PrintDocument
	{
		DiagramControl m_diagramControl;
		public PrintDiagramDocument(DiagramControl diagramControl)
		{
			if((m_diagramControl = diagramControl) == null)
				throw new System.ArgumentNullException("diagramControl", "diagramControl argument in PrintDiagramDocument constructor is null");
			this.DefaultPageSettings = PreviewForm.pageSettings;
		}
		protected override void OnPrintPage(System.Drawing.Printing.PrintPageEventArgs e)
		{
			base.OnPrintPage(e);
			try
			{
				float headerHeight = e.Graphics.MeasureString("0", m_diagramControl.Font).Height;
				int subHeaderHeight = (int)(headerHeight * 2);
				int footerHeight = (int)(headerHeight * 2);
				// All margins are multiples of the font's line height, so with a 14-pixel line the
				// y axis is 70 pixels wide and the header strip 28 pixels.
				int yAxisWidth = (int)(headerHeight*5);
				int subFooterHeight = (int)(headerHeight*2);
				// Each valid selected diagram adds one legend line of 1.2 line heights to the
				// footer, so the plot area shrinks as more are listed.
				if(m_diagramControl.selectedDiagrams != null && m_diagramControl.selectedDiagrams.Length > 0)
					foreach(int i in m_diagramControl.selectedDiagrams)
					if(i > -1 && i < m_diagramControl.diagrams.diagramCount)
						footerHeight += (int)(headerHeight*1.2);

				Rectangle realBounds = new Rectangle(e.MarginBounds.Left + yAxisWidth, e.MarginBounds.Top + subHeaderHeight, e.MarginBounds.Width - yAxisWidth, e.MarginBounds.Height - subFooterHeight - footerHeight - subHeaderHeight), realBoundsX = new Rectangle(e.MarginBounds.Left + yAxisWidth, realBounds.Bottom, e.MarginBounds.Width - yAxisWidth, subFooterHeight), realBoundsY = new Rectangle(e.MarginBounds.Left, e.MarginBounds.Top + subHeaderHeight, yAxisWidth, e.MarginBounds.Height - subFooterHeight - footerHeight - subHeaderHeight);

				e.Graphics.Clip = new Region(realBoundsX);
				m_diagramControl.Xcontrol.DrawAxes(e.Graphics, realBoundsX);
				m_diagramControl.Xcontrol.DrawInfo(e.Graphics, realBoundsX);
				
				e.Graphics.Clip = new Region(realBoundsY);
				m_diagramControl.Ycontrol.DrawAxes(e.Graphics, realBoundsY);
				m_diagramControl.Ycontrol.DrawInfo(e.Graphics, realBoundsY);
				
				e.Graphics.Clip = new Region(realBounds);
				m_diagramControl.Draw(e.Graphics, realBounds);

				// Draw Header
				
				int hyy;
				hyy = realBoundsX.Bottom + (int)(headerHeight);
				e.Graphics.Clip = new Region(e.MarginBounds);

				e.Graphics.DrawString(string.Format(V.Lang.Language.languageGlobal.GetFormat("license", "{0} license: {1}"), System.Windows.Forms.Application.ProductName, m_diagramControl.diagrams.license), m_diagramControl.Font, Brushes.Black, e.MarginBounds.Left, e.MarginBounds.Top);

				// Draw footer
				if(m_diagramControl.selectedDiagrams != null && m_diagramControl.selectedDiagrams.Length > 0)
					foreach(int i in m_diagramControl.selectedDiagrams)
					if(i > -1 && i < m_diagramControl.diagrams.diagramCount)
					{
						// Selecting a diagram as active is what makes path and diagramColor below
						// refer to it; this leaves the last listed diagram active after printing.
						m_diagramControl.diagrams.activeDiagram = i;
						string str = string.Empty;
						foreach(string s in m_diagramControl.diagrams.path)
							str += str.Length > 0 ? " - " + s : s;
						Brush brush = new SolidBrush(m_diagramControl.diagrams.diagramColor);
						try
						{
							e.Graphics.DrawString(str, m_diagramControl.Font, brush, realBounds.Left, hyy);
						}
						finally
						{
							if(brush != null)
								brush.Dispose();
						}
						hyy += (int)(headerHeight*1.2);
					}
			}
			catch(Exception exc)
			{
				Console.Error.WriteLine(exc);
			}
			// The chart always fits on one page.
			e.HasMorePages = false;
		}
	}
}
