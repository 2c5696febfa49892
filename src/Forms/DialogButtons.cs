using System.Windows.Forms;

namespace com.brivilor.Docx4jHelper.Forms
{
    internal static class DialogButtons
    {
        /// <summary>
        /// Adds a bottom row with OK, and Cancel when asked, as the form's accept and cancel buttons.
        /// </summary>
        internal static void Add(Form form, bool withCancel)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 35 };
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            Button cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            if (withCancel)
            {
                panel.Controls.Add(cancel);
            }
            panel.Controls.Add(ok);
            form.Controls.Add(panel);
            form.AcceptButton = ok;
            form.CancelButton = withCancel ? cancel : ok;
            form.StartPosition = FormStartPosition.CenterScreen;
        }
    }
}
