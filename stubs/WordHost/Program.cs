// WordHost: a stand-in for Word, the host program. It opens a document in the Word stand-in, shows the
// add-in's ribbon as buttons whose callbacks it calls as Word does, and a story's blocks to select.
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using com.brivilor.Docx4jHelper;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;

namespace WordHost
{
    public class Host : Form, IRibbonUI, IRibbonControl
    {
        private Microsoft.Office.Interop.Word.Application application;
        private IRibbonExtensibility ribbon;
        private FlowLayoutPanel buttons = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
        private ComboBox stories = new ComboBox { Dock = DockStyle.Top, DropDownStyle = ComboBoxStyle.DropDownList };
        private ListBox blocks = new ListBox { Dock = DockStyle.Fill, SelectionMode = SelectionMode.MultiExtended };

        [STAThread]
        public static void Main(string[] args)
        {
            if (AppDomain.CurrentDomain.IsDefaultAppDomain())
            {
                // Word gives each add-in its own configuration file.
                AppDomainSetup setup = new AppDomainSetup();
                setup.ApplicationBase = AppDomain.CurrentDomain.BaseDirectory;
                setup.ConfigurationFile = Path.Combine(setup.ApplicationBase, "Docx4jHelper.dll.config");
                AppDomain.CreateDomain("Docx4jHelper", null, setup).ExecuteAssembly(Assembly.GetExecutingAssembly().Location, args);
                return;
            }
            System.Windows.Forms.Application.Run(new Host(args[0]));
        }

        public Host(string path)
        {
            Text = "Word - " + Path.GetFileName(path);
            ClientSize = new Size(900, 500);
            application = new Microsoft.Office.Interop.Word.Application(path);
            ribbon = new ThisAddIn(application).CreateRibbonExtensibilityObject();
            XElement customUI = XElement.Parse(ribbon.GetCustomUI("Microsoft.Word.Document"));
            // Only button elements become controls here; Word also builds the tabs, groups and
            // other controls of the markup.
            foreach (XElement button in customUI.Descendants(customUI.Name.Namespace + "button"))
            {
                Button b = new Button { Text = (string)button.Attribute("label"), Tag = button, AutoSize = true };
                b.TextImageRelation = TextImageRelation.ImageAboveText;
                b.Image = (Image)Call((string)button.Attribute("getImage"), button);
                b.Click += delegate
                {
                    Call((string)button.Attribute("onAction"), button);
                    ShowBlocks();
                };
                buttons.Controls.Add(b);
            }
            stories.Items.AddRange(Enum.GetValues(typeof(WdStoryType)).Cast<object>()
                .Where(story => application.ActiveDocument.Blocks((WdStoryType)story).Count > 0).ToArray());
            stories.SelectedIndexChanged += delegate
            {
                application.Selection.StoryType = (WdStoryType)stories.SelectedItem;
                ShowBlocks();
            };
            blocks.SelectedIndexChanged += delegate
            {
                int[] selected = blocks.SelectedIndices.Cast<int>().ToArray();
                application.Selection.Start = selected.Length == 0 ? 0 : selected.Min();
                application.Selection.End = selected.Length == 0 ? 0 : selected.Max() + 1;
            };
            Controls.Add(blocks);
            Controls.Add(stories);
            Controls.Add(buttons);
            Call((string)customUI.Attribute("onLoad"), this);
            ((IRibbonUI)this).Invalidate();
            stories.SelectedIndex = 0;
        }

        public string Id { get; private set; }

        void IRibbonUI.Invalidate()
        {
            // Only getEnabled is called again here, whereas Word's Invalidate makes it call all of
            // the controls' get callbacks again, labels and images too.
            foreach (Button b in buttons.Controls)
            {
                b.Enabled = (bool?)Call((string)((XElement)b.Tag).Attribute("getEnabled"), b.Tag) ?? true;
            }
        }

        private void ShowBlocks()
        {
            blocks.Items.Clear();
            blocks.Items.AddRange(application.ActiveDocument.Blocks(application.Selection.StoryType)
                .Select(block => string.Concat(block.Descendants(Document.W + "t").Select(t => t.Value))).ToArray());
        }

        // Calls a callback with this window as the IRibbonUI, or as the IRibbonControl of the button given.
        private object Call(string callback, object argument)
        {
            if (callback == null)
            {
                return null;
            }
            XElement button = argument as XElement;
            Id = button == null ? null : (string)button.Attribute("id");
            try
            {
                return ribbon.GetType().GetMethod(callback).Invoke(ribbon, new[] { button == null ? argument : this });
            }
            catch (TargetInvocationException e)
            {
                // Each callback error is shown here; Word by default says nothing of them unless
                // showing add-in user interface errors is turned on.
                MessageBox.Show(e.InnerException.ToString(), callback);
                return null;
            }
        }
    }
}
