/*
 * A small tool window, centered on screen, whose only content is one centered label saying the
 * document is being read. It has no buttons or progress and never closes itself.
 */
using System.Drawing;
using System.Windows.Forms;

namespace com.brivilor.Docx4jHelper.Forms
{
    /// <summary>
    /// Shown while the package is built from the document.
    /// </summary>
    public class Loading : Form
    {
        public Loading()
        {
            Text = "Docx4j Helper";
            ClientSize = new Size(260, 60);
            FormBorderStyle = FormBorderStyle.FixedToolWindow;
            StartPosition = FormStartPosition.CenterScreen;
            Controls.Add(new Label { Text = "Reading the document ...", Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter });
        }
    }
}
