/*
 * Shows a part's XML bytes as UTF-8 text in an unwrapped, monospaced editor that fills the window
 * and is titled with the part name. getXml encodes the text as it now stands back into UTF-8
 * bytes.
 */
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using org.docx4j.openpackaging.parts;

namespace com.brivilor.Docx4jHelper.Forms
{
    /// <summary>
    /// Shows a part's XML for editing; getXml gives the edited text.
    /// </summary>
    public class FormXmlEditor : Form
    {
        private TextBox textBox = new TextBox
        {
            Multiline = true,
            AcceptsReturn = true,
            AcceptsTab = true,
            WordWrap = false,
            ScrollBars = ScrollBars.Both,
            Dock = DockStyle.Fill,
            Font = new Font(FontFamily.GenericMonospace, 10)
        };

        public FormXmlEditor(byte[] xml, java.lang.Object content, JaxbXmlPart part, bool isMainDocument)
        {
            Text = part.getPartName().getName();
            ClientSize = new Size(800, 600);
            // A leading byte-order mark becomes an invisible U+FEFF character, and getXml writes
            // it back.
            textBox.Text = Encoding.UTF8.GetString(xml);
            Controls.Add(textBox);
            DialogButtons.Add(this, true);
        }

        public byte[] getXml()
        {
            return Encoding.UTF8.GetBytes(textBox.Text);
        }
    }
}
