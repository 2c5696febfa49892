/*
 * Builds a fixed-size About dialog. One label fills the window and shows the add-in name and the
 * running assembly's version. DialogButtons adds an OK row, and Escape also answers that OK
 * button.
 */
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace com.brivilor.Docx4jHelper.Forms
{
    public class AboutWin : Form
    {
        public AboutWin()
        {
            Text = "About";
            ClientSize = new Size(320, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Controls.Add(new Label
            {
                Text = "Docx4j Helper for Word" + "\nVersion " + Assembly.GetExecutingAssembly().GetName().Version,
                Dock = DockStyle.Fill,
                TextAlign = ContentAlignment.MiddleCenter
            });
            DialogButtons.Add(this, false);
        }
    }
}
