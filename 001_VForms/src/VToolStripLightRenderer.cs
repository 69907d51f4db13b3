using System;
using System.Drawing;

namespace V.Forms
{
    /// <summary>
    /// Light counterpart of the "dark" theme: the same flat drawing over light greys.
    /// </summary>
    public class VToolStripLightRenderer : VToolStripDarkRenderer
    {
        public override string theme
        {
            get
            {
                return "light";
            }
        }

        public VToolStripLightRenderer()
        {
            backColor =					Color.FromArgb(255, 225, 225, 225);
            frameColor =				Color.FromArgb(255, 245, 245, 245);
            toolStripBkgColor =			Color.FromArgb(255, 205, 205, 205);
            textBoxColor =				Color.White;
            groupBoxBkgColor =			Color.FromArgb(64, 255, 255, 255);
            statusBarBkgColor =			backColor;
            Init();
        }
    }
}
