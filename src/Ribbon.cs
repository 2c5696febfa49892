/*
 * Ribbon callbacks for a Word add-in. Each action button turns the current selection into a docx4j
 * package through getPkgFromSelection, or the whole story when only a caret is placed, and then
 * works on that package. The edit button shows the XML of the selected story in an editor and
 * inserts the result back into Word as flat OPC XML. The other buttons edit document defaults,
 * export a PDF, anonymize, or store the package for a parts page served on the configured port.
 * Static fields carry state between calls: the ribbon UI captured on load, the port, and whether
 * the last extraction took the whole story, which the edit button reads after its own extraction.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using com.brivilor.Docx4jHelper.Forms;
using com.brivilor.office;
using Microsoft.Office.Core;
using NLog;
using org.apache.commons.io;
using org.docx4j;
using org.docx4j.anon;
using org.docx4j.convert.@out.flatOpcXml;
using org.docx4j.jaxb;
using org.docx4j.openpackaging.packages;
using org.docx4j.openpackaging.parts;
using org.docx4j.openpackaging.parts.WordprocessingML;
using org.docx4j.wml;
using Brivilor.Docx4NET;
using File = System.IO.File;

namespace com.brivilor.Docx4jHelper
{
    /// <summary>
    /// Exposed to COM so that Office can call GetCustomUI and the ribbon callbacks on this
    /// instance.
    /// </summary>
    [ComVisible(true)]
    public class Ribbon : IRibbonExtensibility
    {

        private static Logger MyLogger = LogManager.GetLogger("Ribbon");

        /// <summary>
        /// Set by buttonStart_Click from the config dialog and read by buttonParts_Click to build
        /// the browser URL. 9998 is only the value used before the first successful parse.
        /// </summary>
        public static int port = 9998;

        /// <summary>
        /// Stays null until Server.startServer returns. The enabled callbacks below key off it, so
        /// it alone switches between the start button and the parts button.
        /// </summary>
        private Server server;
        /// <summary>
        /// Captured by Ribbon_Load. myInvalidate dereferences it, so myInvalidate must not be
        /// called before Office has loaded the ribbon.
        /// </summary>
        private static IRibbonUI theRibbonUI;

        /// <summary>
        /// Written by getPkgFromSelection and read later in buttonEdit_Click to decide whether the
        /// edited XML replaces the whole story or only the selection. Because it is static, a later
        /// extraction from any button overwrites it.
        /// </summary>
        private static bool orig_selection_is_all = false;

        /// <summary>
        /// Holds the most recently constructed instance so that static code can reach it.
        /// </summary>
        public static Ribbon ribbon;

        public Ribbon()
        {
            ribbon = this;
        }

        /// <summary>
        /// Invalidate makes Office query every callback again, which is how the start and parts
        /// buttons change state after the server starts.
        /// </summary>
        public static void myInvalidate()
        {
            theRibbonUI.Invalidate();
        }

        /// <summary>
        /// Start is offered only while this instance has no server.
        /// </summary>
        public bool isButtonStartEnabled(IRibbonControl control)
        {
            return (server == null);
        }

        /// <summary>
        /// The parts button is enabled only once a server exists, since the parts page is reached
        /// through it.
        /// </summary>
        public bool isButtonPartsEnabled(IRibbonControl control)
        {
            return (server != null);
        }

        /// <summary>
        /// Edit does not depend on server state.
        /// </summary>
        public bool isButtonEditEnabled(IRibbonControl control)
        {
            return true;
        }

        public string GetCustomUI(string ribbonID)
        {
            // The file is looked up among the embedded resources by name, ignoring case.
            string str = GetResourceTextFile("PkgParts.ribbon.xml");
            MyLogger.Info("Word version "
                          + Globals.ThisAddIn.Application.Version);
            if (Convert.ToInt32(Globals.ThisAddIn.Application.Version.Split('.')[0]) >= 14)
            {
                return str;
            }
            else
            {
                // The replacement matches only that exact text with one space on each side; any
                // other spacing leaves the XML as it is.
                return str.Replace(" xmlns:x=\"http://schemas.microsoft.com/office/FlatOpcXml/2009/ribbon\" ",
                                   " ");
            }
        }

        public void Ribbon_Load(IRibbonUI ribbonUI)
        {
            // Office calls this once when the ribbon loads; the stored UI object is what later
            // invalidations go through.
            theRibbonUI = ribbonUI;
        }

        public void buttonAbout_Click(IRibbonControl control)
        {
            MyLogger.Info("buttonAbout_Click");

            AboutWin aboutWin = new AboutWin();

            // A form shown with ShowDialog is not disposed when it closes, so it is disposed
            // explicitly afterwards.
            aboutWin.ShowDialog();
            aboutWin.Dispose();
        }

        public void buttonStart_Click(IRibbonControl control)
        {
            MyLogger.Info("buttonStart_Click");

            FormConfig frm = new FormConfig();
            // Each exit path disposes the dialog, but only after the fields it needs have been
            // read, since textBoxPort and checkBoxIE are used after ShowDialog returns.
            if (frm.ShowDialog() != DialogResult.OK)
            {
                frm.Dispose();
                return;
            }

            // Text that is not an integer, such as "99a", aborts before port or Util.IE change. A
            // numeric value is accepted without any range check here, so startServer decides what
            // happens with it.
            if (!int.TryParse(frm.textBoxPort.Text, out int typedPort))
            {
                MessageBox.Show(frm.textBoxPort.Text + " is not an integer");
                frm.Dispose();
                return;
            }
            // port is updated before the server starts. If startServer throws, port keeps the new
            // value while server stays null and the start button stays enabled.
            port = typedPort;
			Util.IE = frm.checkBoxIE.Checked;
            frm.Dispose();

            MyLogger.Debug("Server listening on port");

            try
            {
                server = Server.startServer(port);
            }
            catch (Exception e)
            {
                // On failure the full exception text is shown, and the method returns before the
                // invalidate, so the ribbon keeps its state.
                MessageBox.Show(e.ToString());
                return;
            }
            
            System.Windows.Forms.MessageBox.Show("Server started on port " + port);
            MyLogger.Debug("Server starting ...");
            // Makes Office re-read isButtonStartEnabled and isButtonPartsEnabled now that server
            // is set.
            Ribbon.myInvalidate();
        }

        /// <summary>
        /// Construct a package out of the Word document currently opened.
        ///
        /// Use the selected part, or the
        /// whole document (if nothing is selected) 
        /// </summary>
        /// <returns></returns>
        public static WordprocessingMLPackage getPkgFromSelection()
        {
            MyLogger.Debug("Invoking getPkgWordFromWord");

            Microsoft.Office.Interop.Word.Selection wordSelection;
            string wordopenxml = null;

            wordSelection = Globals.ThisAddIn.Application.Selection;
            // Equal start and end means a caret with no text selected. The range is then widened
            // to the whole story containing the caret, which may be a header, a note or another
            // story rather than the main text.
            if (wordSelection.Start == wordSelection.End)
            {
                MyLogger.Debug("No selection; using entire document");
                Microsoft.Office.Interop.Word.Range range = wordSelection.Range;
                range.WholeStory();
                // WordOpenXML gives the range as a flat OPC XML string, which is encoded as UTF-8
                // bytes for the docx4j factory.
                wordopenxml = range.WordOpenXML;

                orig_selection_is_all = true;
            }
            else
            {
                MyLogger.Debug("Got a selection");
                wordopenxml = wordSelection.WordOpenXML;

                orig_selection_is_all = false;
            }            
            
            byte[] wordopenxmlBytes = System.Text.Encoding.UTF8.GetBytes(wordopenxml);

            // Only when debug logging is on, the exact bytes given to the factory are written to a
            // randomly named file in the temp folder, so the input can be inspected.
            if (MyLogger.IsDebugEnabled)
            {
                string wordDocumentPath;

                string filename = Path.GetRandomFileName() + ".docx";
                wordDocumentPath = Path.Combine(Path.GetTempPath(), filename);


                FileUtils.writeByteArrayToFile(new java.io.File(wordDocumentPath), wordopenxmlBytes);
                MyLogger.Debug("Selection saved as .docx at " + wordDocumentPath );

            }

            // A COMException from the Word calls above passes out to the caller; the button
            // handlers check its message for the "being edited" case.
            return WordprocessingMLPackageFactory.createWordprocessingMLPackage(wordopenxmlBytes);
 
        }
       
        /// <summary>
        /// Serializes the whole package into one flat OPC XML string, the form that InsertXML
        /// accepts, decoding the written bytes as UTF-8.
        /// </summary>
        private string getFlatOpcXml(WordprocessingMLPackage wordMLPackage)
        {
            MyLogger.Debug("Using method 2 (more work to do for DocumentPart etc, but this should be faster)");
            FlatOpcXmlCreator worker = new FlatOpcXmlCreator(wordMLPackage);

            java.io.ByteArrayOutputStream os = new java.io.ByteArrayOutputStream();
            worker.marshal(os);

            return java.lang.String.newhelper(os.toByteArray(), "utf-8");

        }

        public static string generateExceptionMessage(Exception e)
        {
            // Walks the InnerException chain and appends each level's ToString and stack trace. An
            // exception wrapping one inner exception gives two blocks, outer first; with no inner
            // exception there is one block.
            string message = e.ToString() + Environment.NewLine + e.StackTrace;
            while (e.InnerException != null)
            {
                e = e.InnerException;
                message = message + Environment.NewLine + e.ToString() + Environment.NewLine + e.StackTrace;
            }
            return message;
        }

        /// <summary>
        /// Distribute the given block level content over notes,
        /// starting a new note at each paragraph which begins with a note reference.
        /// </summary>
        private void splitIntoNotes(java.util.List content, java.util.List notes)
        {
            // The current note. Every item is added to the most recent note, so content before the
            // first note reference goes into a note created for it. For example, content [plain P,
            // Tbl, P opening with a footnote reference, P] gives two notes, {P, Tbl} and {P, P}.
            // Empty content adds no notes.
            CTFtnEdn note = null;
            for (int i = 0; i < content.size(); i++)
            {
                object item = content.get(i);
                if (item.GetType().Name.Equals("P"))
                {
                    P paragraph = (P)item;
                    // A paragraph opens a new note only when its first run's first child, once
                    // unwrapped from its JAXB element, is a FootnoteRef or an EndnoteRef. Types are
                    // matched by simple class name, so any class called "P" or "R" matches.
                    if (paragraph.getContent().size() > 0
                        && paragraph.getContent().get(0).GetType().Name.Equals("R")
                        && ((R)paragraph.getContent().get(0)).getContent().size() > 0
                        && XmlUtils.unwrap(((R)paragraph.getContent().get(0)).getContent().get(0)).GetType().Name.EndsWith("noteRef"))
                    {
                        note = new CTFtnEdn();
                        notes.add(note);
                    }
                    else if (note == null)
                    {
                        note = new CTFtnEdn();
                        notes.add(note);
                    }
                    note.getContent().add(paragraph);
                }
                else
                {
                    // Items that are not paragraphs, such as tables, never start a note; they join
                    // the current one.
                    if (note == null)
                    {
                        note = new CTFtnEdn();
                        notes.add(note);
                    }
                    note.getContent().add(item);
                }
            }
        }

        /// <summary>
        /// Open the XML of the current selection (or the whole story) with the
        /// XML editor, and insert the saved changes back into Word.
        /// </summary>
        /// <param name="control"></param>
        public void buttonEdit_Click(IRibbonControl control)
        {
            MyLogger.Info("buttonEdit_Click");

            // The selection is read before extraction, and its StoryType picks the part that the
            // extracted content is wrapped in.
            Microsoft.Office.Interop.Word.Selection wordSelection = Globals.ThisAddIn.Application.Selection;
            bool isMainDocument = false;

            Loading loadingForm = new Loading();
            // Show and then Refresh, so the loading form paints before the blocking extraction.
            loadingForm.Show();
            loadingForm.Refresh();

            try
            {
                // Requests indented XML so the editor shows readable markup. A failure is logged,
                // and editing carries on with docx4j's default output.
                Docx4jProperties.setProperty("docx4j.jaxb.formatted.output", java.lang.Boolean.TRUE);
            }
            catch (Exception e)
            {
                MyLogger.ErrorException("Could not set docx4j property", e);
                MyLogger.Error(e.Message);
                MyLogger.Error<Exception>(e);
                MyLogger.Error(e.StackTrace);
            }

            WordprocessingMLPackage wordMLPackage = null;
            try
            {
                wordMLPackage = Ribbon.getPkgFromSelection();
            }
            catch (COMException e)
            {
                // The friendly hint depends on the wording of Word's message. Any other
                // COMException is shown in full.
                if (e.Message.Contains("not available because the document is being edited"))
                {
                    MessageBox.Show("Please save the document in Word first!");
                }
                else
                {
                    MessageBox.Show(generateExceptionMessage(e));
                }
                loadingForm.Close();
                return;
            }
            loadingForm.Close();

            try
            {
                java.lang.Object content = null;
                JaxbXmlPart part = null;
                java.io.ByteArrayOutputStream os = null;

                // Only the main story is edited as the package's own document part. For the other
                // stories, the body content the factory produced is added to a fresh part of the
                // matching kind, so the editor shows header, footer, note or comment markup.
                if (wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdMainTextStory)
                {
                    content = (java.lang.Object)wordMLPackage.getMainDocumentPart().getJaxbElement();
                    part = wordMLPackage.getMainDocumentPart();
                    // Passed to the editor; it is true only on this branch.
                    isMainDocument = true;
                }
                else if (wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdEvenPagesHeaderStory
                    || wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdFirstPageHeaderStory
                    || wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryHeaderStory)
                {
                    HeaderPart headerPart = new HeaderPart();
                    Hdr hdr = new Hdr();
                    headerPart.setJaxbElement(hdr);
                    hdr.getContent().addAll(wordMLPackage.getMainDocumentPart().getContent());
                    content = hdr;
                    part = headerPart;
                }
                else if (wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdEvenPagesFooterStory
                    || wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdFirstPageFooterStory
                    || wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdPrimaryFooterStory)
                {
                    FooterPart footerPart = new FooterPart();
                    Ftr ftr = new Ftr();
                    footerPart.setJaxbElement(ftr);
                    ftr.getContent().addAll(wordMLPackage.getMainDocumentPart().getContent());
                    content = ftr;
                    part = footerPart;
                }
                else if (wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdEndnotesStory)
                {
                    EndnotesPart endnotesPart = new EndnotesPart();
                    CTEndnotes endnotes = new CTEndnotes();
                    endnotesPart.setJaxbElement(endnotes);
                    // Endnote and footnote parts hold separate note elements, so splitIntoNotes
                    // groups the body content into one note per note reference.
                    splitIntoNotes(wordMLPackage.getMainDocumentPart().getContent(), endnotes.getEndnote());
                    content = endnotes;
                    part = endnotesPart;
                }
                else if (wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdFootnotesStory)
                {
                    FootnotesPart footnotesPart = new FootnotesPart();
                    CTFootnotes footnotes = new CTFootnotes();
                    footnotesPart.setJaxbElement(footnotes);
                    splitIntoNotes(wordMLPackage.getMainDocumentPart().getContent(), footnotes.getFootnote());
                    content = footnotes;
                    part = footnotesPart;
                }
                else if (wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdTextFrameStory)
                {
                    // Text box content gets no part of its own here. txbxContent is marshalled
                    // directly, with an explicit namespace and element name, and written into os.
                    // part stays the main document part, and the marshal step below is skipped
                    // because os is already set.
                    MessageBox.Show("Editing text box content");
                    part = wordMLPackage.getMainDocumentPart();
                    CTTxbxContent txbxContent = new CTTxbxContent();
                    txbxContent.getContent().addAll(wordMLPackage.getMainDocumentPart().getContent());
                    content = txbxContent;
                    os = new java.io.ByteArrayOutputStream();
                    string txbxXml = XmlUtils.marshaltoString(content, true, true, Context.jc,
                        "http://schemas.openxmlformats.org/wordprocessingml/2006/main", "txbxContent",
                        txbxContent.getClass());
                    byte[] txbxBytes = System.Text.Encoding.UTF8.GetBytes(txbxXml);
                    os.write(txbxBytes);
                }
                else if (wordSelection.StoryType == Microsoft.Office.Interop.Word.WdStoryType.wdCommentsStory)
                {
                    CommentsPart commentsPart = new CommentsPart();
                    Comments comments = new Comments();
                    commentsPart.setJaxbElement(comments);
                    // All of the selected content goes into a single comment.
                    Comments.Comment comment = new Comments.Comment();
                    comments.getComment().add(comment);
                    comment.getContent().addAll(wordMLPackage.getMainDocumentPart().getContent());
                    content = comments;
                    part = commentsPart;
                }
                else
                {
                    // For any other story, the extracted XML is shown and the method stops without
                    // opening the editor.
                    MessageBox.Show("Unsupported story type " + wordSelection.StoryType
                        + Environment.NewLine + wordMLPackage.getMainDocumentPart().getXML());
                    return;
                }

                // Runs for every branch except the text box one, which filled os itself.
                if (os == null)
                {
                    os = new java.io.ByteArrayOutputStream();
                    part.marshal(os);
                }

                // The editor receives the serialized bytes together with the object and the part
                // they came from.
                using (FormXmlEditor xmlEditBox = new FormXmlEditor(os.toByteArray(), content, part, isMainDocument))
                {
                    if (xmlEditBox.ShowDialog() == DialogResult.OK)
                    {
                        byte[] editedXml = xmlEditBox.getXml();
                        // Whatever story was edited, the edited bytes are unmarshalled into the
                        // main document part, and the whole package is then flattened for Word.
                        wordMLPackage.getMainDocumentPart().unmarshal(new java.io.ByteArrayInputStream(editedXml));

                        string flatOpcXml = getFlatOpcXml(wordMLPackage);

                        // Read again, so the insert targets Word's selection as it is when the
                        // editor closes.
                        wordSelection = Globals.ThisAddIn.Application.Selection;
                        object missing = Type.Missing;
                        // When extraction took the whole story, the range is widened again so the
                        // whole story is replaced; otherwise only the selected text is replaced.
                        if (orig_selection_is_all)
                        {
                            MyLogger.Debug("Replacing entire story");
                            Microsoft.Office.Interop.Word.Range range = wordSelection.Range;
                            range.WholeStory();
                            range.InsertXML(flatOpcXml, ref missing);
                        }
                        else
                        {
                            MyLogger.Debug("Replacing selection");
                            wordSelection.InsertXML(flatOpcXml, ref missing);
                        }
                    }
                }
            }
            catch (COMException e)
            {
                MyLogger.Warn("The document could not be updated");
                MyLogger.Info(generateExceptionMessage(e));
                // A message containing "locked" gets a short notice. In every case the full text
                // is logged at Info level.
                if (e.Message.Contains("locked"))
                {
                    MessageBox.Show("The document could not be updated");
                }
                else
                {
                    MessageBox.Show(generateExceptionMessage(e));
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(generateExceptionMessage(e));
            }
        }

        /// <summary>
        /// Obtain the package from the Word document which is currently active,
        /// open the document defaults of the w:styles part with the XML editor,
        /// and save the changed package as a new file.
        /// </summary>
        /// <param name="control"></param>
        public void buttonDocDefaults_Click(IRibbonControl control)
        {
            MyLogger.Info("buttonDocDefaults_Click");

            Loading loadingForm = new Loading();
            loadingForm.Show();
            loadingForm.Refresh();

            WordprocessingMLPackage wordMLPackage = null;
            try
            {
                wordMLPackage = Ribbon.getPkgFromSelection();

            } catch (COMException e)
            {
                if (e.Message.Contains("not available because the document is being edited"))
                {
                    MessageBox.Show("Please save the document in Word first!");
                }
                else
                {
                    MessageBox.Show(generateExceptionMessage(e));
                }
                loadingForm.Close();
                return;
            }
            // Reads the styles part through the main document part; only its docDefaults element
            // is marshalled for the editor.
            Styles styles = (Styles)wordMLPackage.getMainDocumentPart().getStyleDefinitionsPart().getJaxbElement();
            String wordstr = XmlUtils.marshaltoString(styles.getDocDefaults());

            byte[] docDefaultsBytes = System.Text.Encoding.UTF8.GetBytes(wordstr);

            loadingForm.Close();
            
            try
            {
                // The editor gets the styles part as its target part and true as its last
                // argument.
                using (FormXmlEditor xmlEditBox = new FormXmlEditor(docDefaultsBytes, styles.getDocDefaults(),
                        wordMLPackage.getMainDocumentPart().getStyleDefinitionsPart(), true))
                {

                if (xmlEditBox.ShowDialog() == DialogResult.OK)
                {

                    // The edited XML is unmarshalled as a DocDefaults and replaces the old one in
                    // the in-memory styles. The Word document is not changed; only the saved copy
                    // carries the edit.
                    org.docx4j.wml.DocDefaults dd 
                        = (org.docx4j.wml.DocDefaults)XmlUtils.unmarshal(new java.io.ByteArrayInputStream(xmlEditBox.getXml()));

                    styles.setDocDefaults(dd);

                    // SaveFormat picks the extension: 12 and 14 give .docx, and 13 and 15 give
                    // .docm. Any other value shows a message and returns without saving.
                    int fmt = Globals.ThisAddIn.Application.ActiveDocument.SaveFormat;
                    string ex = null;
                    if (fmt == 12)
                    {
                        ex = ".docx";

                    }
                    else if (fmt == 13)
                    {
                        ex = ".docm";

                    }
                    else if (fmt == 14)
                    {
                        ex = ".docx";

                    }

                    else if (fmt == 15)
                    {
                        ex = ".docm";

                    }
                    else
                    {
                        MessageBox.Show("SaveFormat unknown:" + Globals.ThisAddIn.Application.ActiveDocument.SaveFormat);
                        return;
                    }

                    // Each run writes a new randomly named file in the temp folder. Process.Start
                    // then opens it with the program the system associates with that extension.
                    string filename = Path.GetRandomFileName() + ex;
                    string savedDocumentPath = Path.Combine(Path.GetTempPath(), filename);

                    Docx4J.save(wordMLPackage, new java.io.File(savedDocumentPath));

                    MessageBox.Show("File saved at " + savedDocumentPath);

                    System.Diagnostics.Process.Start(savedDocumentPath);
                }
                }
            } catch (COMException e)
            {
                MessageBox.Show(generateExceptionMessage(e));
            } catch (Exception e)
            {
                MessageBox.Show(generateExceptionMessage(e));
            }

        }

       
        public void buttonParts_Click(IRibbonControl control)
        {
            MyLogger.Info("buttonParts_Click");

            Loading loadingForm = new Loading();
            loadingForm.Show();

            // Unlike the other buttons, this has no COMException handling: if the call throws, the
            // loading form is closed and the exception passed on.
            WordprocessingMLPackage wordMLPackage = null;
            try
            {
                // Unlike the other buttons, this one has no COMException handling. If the call
                // throws, the loading form is closed and the exception is passed on.
                wordMLPackage = getPkgFromSelection();
            }
            catch
            {
                loadingForm.Close();
                throw;
            }

            AbstractSession session = SimpleSession.getSession();
            // Stores the package in the shared session under SimpleBrowser.WORDOPENXML, replacing
            // any package stored by an earlier click. The message then points to the parts page on
            // the port set by buttonStart_Click.
            session.setAttribute(SimpleBrowser.WORDOPENXML, wordMLPackage);

            loadingForm.Close();
            
            Util.showMessage("Parts browser is ready at http://localhost:" + Ribbon.port + "/parts.html");
        }

        public void buttonPDF_Click(IRibbonControl control)
        {
            MyLogger.Info("buttonPDF_Click");

            Loading loadingForm = new Loading();
            loadingForm.Show();
            loadingForm.Refresh();

            WordprocessingMLPackage wordMLPackage = null;
            try
            {
                wordMLPackage = Ribbon.getPkgFromSelection();
            } catch (COMException e)
            {
                if (e.Message.Contains("not available because the document is being edited"))
                {
                    MessageBox.Show("Please save the document in Word first!");
                }
                else
                {
                    MessageBox.Show(Ribbon.generateExceptionMessage(e));
                }
                loadingForm.Close();
                return;
            }

            loadingForm.Close();

            // to PDF
            string saveTemp = null;
            // The "saveTemp" setting is looked up in the exe configuration first; the default
            // AppSettings are used only when that has no such key.
            System.Configuration.Configuration config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            if (config.AppSettings.Settings["saveTemp"] != null) {
                saveTemp = config.AppSettings.Settings["saveTemp"].Value;
            } else { 
                saveTemp = System.Configuration.ConfigurationManager.AppSettings["saveTemp"];
            }
            // A space is appended to the value. When neither source has the key, saveTemp is null
            // and the property becomes a single space.
            Docx4jProperties.setProperty("docx4j.PdfExporter", saveTemp + " ");
            MessageBox.Show("pdf converter set to " + saveTemp);
            MyLogger.Info(saveTemp);

            java.io.ByteArrayOutputStream os 
                = new java.io.ByteArrayOutputStream();

            try {
                // A conversion failure is shown, and the method returns before any file is
                // written.
                Docx4J.toPDF(wordMLPackage, os);
            } catch (Exception e)
            {
                MessageBox.Show(Ribbon.generateExceptionMessage(e));
                return;
            }
            // Write to a File
            byte[] contents = os.toByteArray();

            string filename = Path.GetRandomFileName() + ".pdf";
            string pdfDocumentPath = Path.Combine(Path.GetTempPath(), filename);

            // The PDF goes to a random name in the temp folder and is then opened by the system's
            // handler for .pdf.
            File.WriteAllBytes(pdfDocumentPath, contents);
            MessageBox.Show("PDF saved at " + pdfDocumentPath);

            System.Diagnostics.Process.Start(pdfDocumentPath);

        }

        /// <summary>
        /// Call the Anonymize facade class, and save the resulting package.
        /// </summary>
        /// <param name="control"></param>
        public void buttonAnon_Click(IRibbonControl control)
        {
            MyLogger.Info("buttonAnon_Click");

            Loading loadingForm = new Loading();
            loadingForm.Show();
            loadingForm.Refresh();

            WordprocessingMLPackage wordMLPackage = null;
            try
            {
                wordMLPackage = Ribbon.getPkgFromSelection();
            } catch (COMException e)
            {
                if (e.Message.Contains("not available because the document is being edited"))
                {
                    MessageBox.Show("Please save the document in Word first!");
                }
                else {
                    MessageBox.Show(Ribbon.generateExceptionMessage(e));
                }
                loadingForm.Close();
                return;
            }
            loadingForm.Close();

            // Anonymize works on the extracted package in memory; the open Word document is
            // untouched.
            Anonymize anon = new Anonymize(wordMLPackage);
            AnonymizeResult result = anon.go();

            // Uses the same SaveFormat-to-extension mapping as buttonDocDefaults_Click. An unknown
            // format returns before saving, so nothing is written or opened.
            int fmt = Globals.ThisAddIn.Application.ActiveDocument.SaveFormat;
            string ex = null;
            if (fmt == 12)
            {
                ex = ".docx";

            }
            else if (fmt == 13)
            {
                ex = ".docm";

            }
            else if (fmt == 14)
            {
                ex = ".docx";

            }

            else if (fmt == 15)
            {
                ex = ".docm";

            }
            else
            {
                MessageBox.Show("SaveFormat unknown:" + Globals.ThisAddIn.Application.ActiveDocument.SaveFormat);
                return;
            }

            string filename = Path.GetRandomFileName() + ex;
            string savedDocumentPath = Path.Combine(Path.GetTempPath(), filename);

            // The package is saved before the result is checked, so the file exists and is opened
            // whether or not anonymizing reported problems.
            Docx4J.save(wordMLPackage, new java.io.File(savedDocumentPath));
            
            if (result.isOK())
            {
                MyLogger.Info("Anonymize succeeded.");
                MessageBox.Show("Document is ok");
            }
            else
            {
                // unsafe, so report which parts


                StringBuilder sb = new StringBuilder("Some parts were in neither safe list, nor unsafe list!  Details:"
                    + Environment.NewLine
                    + "File saved to " + savedDocumentPath);
                // Unsafe parts are listed by part name and class, and reportUnsafeObjects appends
                // its own text after them.
                if (result.getUnsafeParts().size() > 0)
                {

                    sb.AppendLine(Environment.NewLine + "Unsafe parts:");
                    foreach (org.docx4j.openpackaging.parts.Part part in result.getUnsafeParts())
                    {
                        sb.AppendLine(part.getPartName().getName()
                            + "  " + part.getClass().getName());
                    }                    
                }

                sb.AppendLine(result.reportUnsafeObjects());                

                MessageBox.Show(sb.ToString());

                MyLogger.Info("Found unsafe parts..");
                MyLogger.Debug(sb.ToString());

            }

            System.Diagnostics.Process.Start(savedDocumentPath);
        }

        private static string GetResourceTextFile(string filename)
        {
            MyLogger.Debug("GetResourceTextFile:" + filename);
            
            // Compares the requested name with each manifest resource name, ignoring case, and
            // returns the full text of the first match. With no match it logs the name and returns
            // null. Every resource name is logged at Debug level during the search.
            Assembly assembly = Assembly.GetExecutingAssembly();
            string[] names = assembly.GetManifestResourceNames();

            for (int k = 0; k < names.Length; k++)
            {
                MyLogger.Debug(names[k]);
                if (string.Compare(filename, names[k], StringComparison.OrdinalIgnoreCase) == 0)
                {
                    using (StreamReader _sr = new StreamReader(assembly.GetManifestResourceStream(names[k])))
                    {
                        if (_sr != null) return _sr.ReadToEnd();
                    }
                }
            }
            MyLogger.Debug("NOT FOUND: " + filename);

            return null;
        }

        public Bitmap GetImage(IRibbonControl control)
        {
            MyLogger.Debug("GetImage");
            string idName = control.Id;
            // Chooses the image by control id, building a new Bitmap from the resource on each
            // call; ids not listed return null.
            switch (idName)
            {
                case "buttonStart":
                    return new Bitmap(global::com.brivilor.Docx4jHelper.Properties.Resources.start);
                case "buttonPDF":
                    return new Bitmap(global::com.brivilor.Docx4jHelper.Properties.Resources.pdf);

                case "button2":
                    return new Bitmap(global::com.brivilor.Docx4jHelper.Properties.Resources.mimetypes_application_vnd_openofficeorg_extension);

                default:
                    return null;

            }
        }
    }
}
