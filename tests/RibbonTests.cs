/*
 * Drives the add-in's ribbon buttons against a Word Application opened on files in the test's data
 * folder, with the fixture itself serving as both the ribbon UI and the clicked control. Open
 * builds a new add-in and ribbon for each document. Run then calls a button handler while a 200 ms
 * timer closes each modal dialog it raises, recording message-box text in messages and answering
 * other dialogs in turn from the given functions. Tests then check story text, the recorded
 * messages, saved files found through paths quoted in those messages, and the HTTP server that the
 * Start button launches.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using com.brivilor.Docx4jHelper;
using com.brivilor.Docx4jHelper.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Word;
using NUnit.Framework;

namespace Tests
{
    // Each button run as Word runs it, with this class as the IRibbonUI and the IRibbonControl.
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class RibbonTests : IRibbonUI, IRibbonControl
    {
        private Microsoft.Office.Interop.Word.Application word;
        private Ribbon ribbon;
        private List<string> messages = new List<string>();

        /// <summary>
        /// The ribbon reads this as the control's id, so set it before any callback that depends on
        /// which button is asked about, such as GetImage.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// This does nothing, so tests check button state by calling the ribbon's enabled callbacks
        /// directly.
        /// </summary>
        public void Invalidate()
        {
        }

        private void Open(string file)
        {
            word = new Microsoft.Office.Interop.Word.Application(Path.Combine(TestContext.CurrentContext.TestDirectory, "data", file));
            // Each Open replaces both word and ribbon, so later Run calls act on the newly opened
            // document.
            ribbon = (Ribbon)new ThisAddIn(word).CreateRibbonExtensibilityObject();
            ribbon.Ribbon_Load(this);
        }

        // Runs a job: a message box's text is kept and the box closed; any other dialog goes to the next
        // answer, which gives the result to close it with. Process.Start(file) throws under Mono.
        private void Run(Action job, params Func<Form, DialogResult>[] answers)
        {
            messages.Clear();
            int next = 0;
            using (Timer timer = new Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    // Picks the most recently opened modal form that has not been answered yet;
                    // setting its DialogResult closes it, and the None filter stops a closing form
                    // from being handled twice.
                    Form form = System.Windows.Forms.Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.DialogResult == DialogResult.None);
                    // A form with a private msgbox_text field is taken to be a message box, and
                    // its text is recorded.
                    FieldInfo text = form?.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    if (text != null)
                    {
                        messages.Add((string)text.GetValue(form));
                        form.DialogResult = DialogResult.OK;
                    }
                    else if (form != null)
                    {
                        // Every other dialog takes the next answer in order, so answers must list
                        // the dialogs in the order the job opens them.
                        form.DialogResult = answers[next++](form);
                    }
                };
                timer.Start();
                try
                {
                    // The job runs on this thread; while its modal dialogs run their own message
                    // loops, the timer keeps ticking and can close them.
                    job();
                }
                catch (Win32Exception)
                {
                }
            }
        }

        private static Func<Form, DialogResult> Edit(Func<string, string> change)
        {
            return form =>
            {
                // The dialog must hold exactly one TextBox, or Single throws; the returned text is
                // what gets submitted.
                TextBox box = form.Controls.OfType<TextBox>().Single();
                box.Text = change(box.Text);
                return DialogResult.OK;
            };
        }

        private List<string> Story(WdStoryType story)
        {
            // Gives one string per block by joining its w:t texts, so a paragraph with runs "Hello
            // " and "world" yields "Hello world".
            return word.ActiveDocument.Blocks(story).Select(b => string.Concat(b.Descendants(Document.W + "t").Select(t => t.Value))).ToList();
        }

        private string Saved(string message)
        {
            // Finds the one message that contains the phrase and returns the rest of it, trimmed;
            // "File saved at /tmp/a.docx" gives "/tmp/a.docx". This throws if no message, or more
            // than one, contains the phrase.
            return messages.Select(m => m.Split(new[] { message }, StringSplitOptions.None)).Single(s => s.Length > 1)[1].Trim();
        }

        private static int FreePort()
        {
            // Port 0 lets the system choose a free port; the listener is stopped so that the
            // server can bind the port afterwards.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        private void Start(string port)
        {
            // The only dialog expected is a FormConfig; its port box is filled in and the dialog
            // is accepted.
            Run(() => ribbon.buttonStart_Click(this), form =>
            {
                ((FormConfig)form).textBoxPort.Text = port;
                return DialogResult.OK;
            });
        }

        [Test]
        public void RibbonLoads()
        {
            Open("sample.docx");
            string ui = ribbon.GetCustomUI("Microsoft.Word.Document");
            StringAssert.Contains("xmlns:x=", ui);
            // Each callback attribute whose name starts with "on" or "get" must name a public
            // method of Ribbon, since GetMethod without flags finds only public ones.
            foreach (XAttribute callback in XElement.Parse(ui).DescendantsAndSelf().Attributes().Where(a => a.Name.LocalName.StartsWith("on") || a.Name.LocalName.StartsWith("get")))
            {
                Assert.IsNotNull(typeof(Ribbon).GetMethod(callback.Value), callback.Value);
            }
            foreach (string id in new[] { "buttonStart", "buttonPDF", "button2" })
            {
                Id = id;
                Assert.IsNotNull(ribbon.GetImage(this), id);
            }
            // With version 12.0, the UI must be generated without the x namespace declaration.
            word.Version = "12.0";
            StringAssert.DoesNotContain("xmlns:x=", ribbon.GetCustomUI("Microsoft.Word.Document"));
        }

        [Test]
        public void AboutOpensAndCloses()
        {
            Open("sample.docx");
            bool shown = false;
            Run(() => ribbon.buttonAbout_Click(this), form =>
            {
                shown = form is AboutWin;
                return DialogResult.OK;
            });
            Assert.IsTrue(shown);
        }

        [Test]
        public void StartChecksThePortAndStartsTheServer()
        {
            Open("sample.docx");
            // A port that is not a number is rejected with a message, and Start stays enabled.
            Start("abc");
            CollectionAssert.AreEqual(new[] { "abc is not an integer" }, messages);
            Assert.IsTrue(ribbon.isButtonStartEnabled(this));
            int port = FreePort();
            // Holding the port open makes the server fail to start; the error text must mention an
            // exception, and Start stays enabled.
            TcpListener busy = new TcpListener(IPAddress.Loopback, port);
            busy.Start();
            Start(port.ToString());
            busy.Stop();
            Assert.That(messages.Single(), Does.Contain("Exception"));
            Assert.IsTrue(ribbon.isButtonStartEnabled(this));
            // Once the port is released, the same number works: Start turns off, Parts turns on,
            // and the server answers.
            Start(port.ToString());
            CollectionAssert.AreEqual(new[] { "Server started on port " + port }, messages);
            Assert.IsFalse(ribbon.isButtonStartEnabled(this));
            Assert.IsTrue(ribbon.isButtonPartsEnabled(this));
            StringAssert.Contains("<html>", new WebClient().DownloadString("http://localhost:" + port + "/parts.html"));
        }

        [Test]
        public void PartsBrowserShowsThePackage()
        {
            Open("sample.docx");
            int port = FreePort();
            Start(port.ToString());
            Run(() => ribbon.buttonParts_Click(this));
            WebClient client = new WebClient();
            string parts = client.DownloadString("http://localhost:" + port + "/parts.html");
            // The parts page links each package part, and each part can be fetched by its path.
            StringAssert.Contains("href=\"/word/document.xml\"", parts);
            StringAssert.Contains("href=\"/word/styles.xml\"", parts);
            StringAssert.Contains("Hello world", client.DownloadString("http://localhost:" + port + "/word/document.xml"));
        }

        [Test]
        public void EditPutsTheXmlBackOrShowsTheError()
        {
            Open("sample.docx");
            Run(() => ribbon.buttonEdit_Click(this), Edit(xml => xml.Replace("Hello world", "Howdy world")));
            Assert.AreEqual("Howdy world", Story(WdStoryType.wdMainTextStory)[0]);
            // Dropping the closing body tag makes the XML malformed; the error is shown and the
            // document keeps the earlier edit.
            Run(() => ribbon.buttonEdit_Click(this), Edit(xml => xml.Replace("</w:body>", "")));
            StringAssert.Contains("XmlException", messages.Single());
            Assert.AreEqual("Howdy world", Story(WdStoryType.wdMainTextStory)[0]);
        }

        [Test]
        public void EditShowsEachStoryInItsShape()
        {
            Open("sample.docx");
            var shapes = new Dictionary<WdStoryType, string>
            {
                { WdStoryType.wdPrimaryHeaderStory, "<w:hdr" }, { WdStoryType.wdPrimaryFooterStory, "<w:ftr" },
                { WdStoryType.wdTextFrameStory, "<w:txbxContent" }, { WdStoryType.wdCommentsStory, "<w:comments" },
                { WdStoryType.wdFootnotesStory, "<w:footnote>" }, { WdStoryType.wdEndnotesStory, "<w:endnote>" }
            };
            foreach (var shape in shapes)
            {
                word.Selection.StoryType = shape.Key;
                List<string> before = Story(shape.Key);
                string shown = null;
                Run(() => ribbon.buttonEdit_Click(this), Edit(xml => shown = xml));
                // The footnote and endnote views are expected to show two notes, and the other
                // stories one root element; the split count minus one gives the occurrences, and
                // the '>' in the note patterns keeps "<w:footnotes" from counting.
                int notes = shape.Key == WdStoryType.wdFootnotesStory || shape.Key == WdStoryType.wdEndnotesStory ? 2 : 1;
                Assert.AreEqual(notes, shown.Split(new[] { shape.Value }, StringSplitOptions.None).Length - 1, shape.Key.ToString());
                // Accepting the XML unchanged must leave the story's text exactly as it was.
                CollectionAssert.AreEqual(before, Story(shape.Key), shape.Key.ToString());
            }
            // A separator story has no supported XML view, so the button only reports it.
            word.Selection.StoryType = WdStoryType.wdFootnoteSeparatorStory;
            Run(() => ribbon.buttonEdit_Click(this));
            StringAssert.StartsWith("Unsupported story type wdFootnoteSeparatorStory", messages.Single());
        }

        [Test]
        public void DocDefaultsAreSavedForKnownSaveFormats()
        {
            Open("sample.docx");
            // Raises the default size value from 22 to 28, then reads styles.xml from the saved
            // copy, whose path is quoted in the message.
            Run(() => ribbon.buttonDocDefaults_Click(this), Edit(xml => xml.Replace("w:val=\"22\"", "w:val=\"28\"")));
            using (ZipArchive docx = ZipFile.OpenRead(Saved("File saved at")))
            {
                StringAssert.Contains("<w:sz w:val=\"28\" />", new StreamReader(docx.GetEntry("word/styles.xml").Open()).ReadToEnd());
            }
            word.Selection.WholeStory();
            string flat = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".xml");
            // Writes the whole document as a flat XML file and reopens it; for that format no file
            // is saved, and the single message reports the unknown save format's number.
            File.WriteAllText(flat, word.Selection.WordOpenXML);
            Open(flat);
            Run(() => ribbon.buttonDocDefaults_Click(this), Edit(xml => xml));
            CollectionAssert.AreEqual(new[] { "SaveFormat unknown:19" }, messages);
        }

        [Test]
        public void PdfIsMadeByTheConverter()
        {
            Open("sample.docx");
            Run(() => ribbon.buttonPDF_Click(this));
            // The first message names the converter; the PDF path comes from a later message, and
            // the file must begin with the PDF signature.
            Assert.AreEqual("pdf converter set to soffice", messages[0]);
            StringAssert.StartsWith("%PDF", File.ReadAllText(Saved("PDF saved at")));
        }

        [Test]
        public void AnonymizeScramblesTheTextAndReportsUnsafeParts()
        {
            Open("sample.docx");
            Run(() => ribbon.buttonAnon_Click(this));
            // The saved message may span several lines; its first line is the anonymized file's
            // path, which is opened without building a new ribbon.
            word = new Microsoft.Office.Interop.Word.Application(Saved("File saved to").Split('\n')[0]);
            string text = Story(WdStoryType.wdMainTextStory)[0];
            // Scrambling keeps the text's length but changes its characters.
            Assert.AreEqual("Hello world".Length, text.Length);
            Assert.AreNotEqual("Hello world", text);
            Open("image.docx");
            Run(() => ribbon.buttonAnon_Click(this));
            // In image.docx the image part is named in the report.
            StringAssert.Contains("/word/media/image1.png", messages.Single());
        }
    }
}
