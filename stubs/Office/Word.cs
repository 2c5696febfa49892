// Stand-in for Word's interop types (Microsoft.Office.Interop.Word): what the add-in calls, and opening a
// file. The document is held as Flat OPC XML; a range indexes the blocks (w:p, w:tbl ...) of its story.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Office.Interop.Word
{
    public enum WdStoryType
    {
        wdMainTextStory = 1, wdFootnotesStory = 2, wdEndnotesStory = 3, wdCommentsStory = 4, wdTextFrameStory = 5,
        wdEvenPagesHeaderStory = 6, wdPrimaryHeaderStory = 7, wdEvenPagesFooterStory = 8, wdPrimaryFooterStory = 9,
        wdFirstPageHeaderStory = 10, wdFirstPageFooterStory = 11, wdFootnoteSeparatorStory = 12
    }

    public class Application
    {
        public Application(string path)
        {
            // The version is fixed at 16.0 here, whereas Word's Application.Version reports the
            // version of the Word that is running.
            Version = "16.0";
            ActiveDocument = new Document(path);
            Selection = new Selection(ActiveDocument);
        }

        public string Version { get; set; }
        public Document ActiveDocument { get; private set; }
        public Selection Selection { get; private set; }
    }

    public class Document
    {
        internal static readonly XNamespace PKG = "http://schemas.microsoft.com/office/2006/xmlPackage";
        public static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";
        internal XElement package;

        public Document(string path)
        {
            Name = Path.GetFileName(path);
            string extension = Path.GetExtension(path).ToLowerInvariant();
            SaveFormat = extension == ".xml" ? 19 : 12 + Array.IndexOf(new[] { ".docx", ".docm", ".dotx", ".dotm" }, extension);
            if (SaveFormat == 19)
            {
                package = XElement.Load(path);
                return;
            }
            // Anything that is not a zip, such as a .doc file, throws here, while Word opens .doc
            // files.
            using (ZipArchive zip = new ZipArchive(File.OpenRead(path)))
            {
                XElement types = XElement.Load(zip.GetEntry("[Content_Types].xml").Open());
                package = new XElement(PKG + "package", new XAttribute(XNamespace.Xmlns + "pkg", PKG.NamespaceName));
                foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.FullName != "[Content_Types].xml"))
                {
                    string name = "/" + entry.FullName;
                    string type = types.Elements().Where(t => (string)t.Attribute("PartName") == name
                            || (string)t.Attribute("Extension") == Path.GetExtension(name).TrimStart('.'))
                        .OrderBy(t => t.Attribute("PartName") != null).Last().Attribute("ContentType").Value;
                    MemoryStream data = new MemoryStream();
                    entry.Open().CopyTo(data);
                    data.Position = 0;
                    package.Add(new XElement(PKG + "part", new XAttribute(PKG + "name", name), new XAttribute(PKG + "contentType", type),
                        type.EndsWith("xml") ? new XElement(PKG + "xmlData", XElement.Load(data))
                            : new XElement(PKG + "binaryData", Convert.ToBase64String(data.ToArray()))));
                }
            }
        }

        public string Name { get; private set; }
        public int SaveFormat { get; private set; }

        public List<XElement> Blocks(WdStoryType story)
        {
            return Containers(package, story).SelectMany(c => c.Elements().Where(e => e.Name != W + "sectPr")).ToList();
        }

        // The elements whose children are the blocks of a story.
        internal static IEnumerable<XElement> Containers(XElement package, WdStoryType story)
        {
            Func<string, IEnumerable<XElement>> roots = type => package.Elements(PKG + "part")
                .Where(p => ((string)p.Attribute(PKG + "contentType")).EndsWith("." + type + "+xml"))
                .Select(p => p.Element(PKG + "xmlData").Elements().First());
            switch (story)
            {
                case WdStoryType.wdMainTextStory:
                    return roots("main").Elements(W + "body");
                case WdStoryType.wdPrimaryHeaderStory:
                    return roots("header").Take(1);
                case WdStoryType.wdPrimaryFooterStory:
                    return roots("footer").Take(1);
                case WdStoryType.wdFootnotesStory:
                    return roots("footnotes").Elements(W + "footnote").Where(n => n.Attribute(W + "type") == null);
                case WdStoryType.wdEndnotesStory:
                    return roots("endnotes").Elements(W + "endnote").Where(n => n.Attribute(W + "type") == null);
                case WdStoryType.wdCommentsStory:
                    return roots("comments").Elements(W + "comment");
                case WdStoryType.wdTextFrameStory:
                    return package.Descendants(W + "txbxContent").Take(1);
                // Even-page and first-page headers and footers and the separator story give no
                // blocks here, while Word gives their text.
                default:
                    return new XElement[0];
            }
        }
    }

    public class Range
    {
        internal Document document;

        internal Range(Document document)
        {
            this.document = document;
            StoryType = WdStoryType.wdMainTextStory;
        }

        public WdStoryType StoryType { get; set; }
        /// <summary>
        /// Start and End count blocks of the story here, not characters as in Word; for example,
        /// Start 1 and End 3 cover the second and third blocks.
        /// </summary>
        public int Start { get; set; }
        public int End { get; set; }

        public void WholeStory()
        {
            Start = 0;
            End = document.Blocks(StoryType).Count;
        }

        // The document's Flat OPC XML, its body holding the range's blocks.
        public string WordOpenXML
        {
            get
            {
                XElement package = new XElement(document.package);
                XElement body = Document.Containers(package, WdStoryType.wdMainTextStory).First();
                body.Elements().Where(e => e.Name != Document.W + "sectPr").Remove();
                body.AddFirst(document.Blocks(StoryType).Skip(Start).Take(End - Start));
                return package.ToString();
            }
        }

        // Puts the blocks of the given Flat OPC's main document part in place of the range's blocks.
        public void InsertXML(string XML, ref object Transform)
        {
            // Transform is ignored here, whereas Word applies it to the XML as an XSL transform
            // before inserting.
            XElement root = XElement.Parse(XML).Elements(Document.PKG + "part")
                .First(p => (string)p.Attribute(Document.PKG + "name") == "/word/document.xml")
                .Element(Document.PKG + "xmlData").Elements().First();
            List<XElement> blocks = (root.Element(Document.W + "body") ?? root).Elements()
                .Where(e => e.Name != Document.W + "sectPr")
                .SelectMany(e => new[] { "footnote", "endnote", "comment" }.Contains(e.Name.LocalName) ? e.Elements() : new[] { e })
                .ToList();
            List<XElement> story = document.Blocks(StoryType);
            if (Start < story.Count)
            {
                story[Start].AddBeforeSelf(blocks);
            }
            else if (story.Count > 0)
            {
                story.Last().AddAfterSelf(blocks);
            }
            else
            {
                Document.Containers(document.package, StoryType).First().AddFirst(blocks);
            }
            story.Skip(Start).Take(End - Start).Remove();
            End = Start + blocks.Count;
        }
    }

    public class Selection : Range
    {
        internal Selection(Document document) : base(document)
        {
        }

        public Range Range
        {
            get { return (Range)MemberwiseClone(); }
        }
    }
}
