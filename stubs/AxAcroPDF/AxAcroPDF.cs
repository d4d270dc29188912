// Stand-in for Adobe's PDF viewer control (AxAcroPDFLib.AxAcroPDF, a host program's ActiveX
// control that can't be had here): a plain WinForms control with the calls the PDF previewer
// makes; it names the file it was given instead of rendering it.
using System.Windows.Forms;

namespace AxAcroPDFLib
{
    public class AxAcroPDF : Label
    {
        public AxAcroPDF()
        {
            TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
        }

        public bool LoadFile(string fileName)
        {
            Text = "PDF viewer not available: " + System.IO.Path.GetFileName(fileName);
            return false;
        }

        public void setShowToolbar(bool on)
        {
        }

        public void setPageMode(string pageMode)
        {
        }

        public void setView(string viewMode)
        {
        }

        public void setLayoutMode(string layoutMode)
        {
        }
    }
}
