using System.Drawing;
using System.Windows.Forms;

namespace com.brivilor.Docx4jHelper.Forms
{
    /// <summary>
    /// Asks the port of the parts server, and whether its pages are to suit Internet Explorer.
    /// </summary>
    public class FormConfig : Form
    {
        public TextBox textBoxPort = new TextBox { Location = new Point(60, 12), Width = 80 };
        public CheckBox checkBoxIE = new CheckBox { Location = new Point(12, 42), AutoSize = true, Text = "Internet Explorer compatible pages" };

        public FormConfig()
        {
            Text = "Parts server";
            ClientSize = new Size(300, 110);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            textBoxPort.Text = Ribbon.port.ToString();
            Controls.Add(new Label { Text = "Port", Location = new Point(12, 15), AutoSize = true });
            Controls.Add(textBoxPort);
            Controls.Add(checkBoxIE);
            DialogButtons.Add(this, true);
        }
    }
}
