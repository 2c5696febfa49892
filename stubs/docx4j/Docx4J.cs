// Stand-in for docx4j.NET: saving a package as a .docx, its PDF export (handed on to the converter
// that the docx4j.PdfExporter property names, such as LibreOffice's soffice) and docx4j-anon.
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using org.docx4j.openpackaging.packages;
using org.docx4j.openpackaging.parts;

namespace org.docx4j
{
    public class Docx4J
    {
        public static void save(OpcPackage package, java.io.File file)
        {
            XNamespace types = "http://schemas.openxmlformats.org/package/2006/content-types";
            // The output is always a zip here; docx4j's save writes Flat OPC XML instead when the
            // file name ends in .xml.
            using (ZipArchive zip = new ZipArchive(File.Create(file.path), ZipArchiveMode.Create))
            {
                using (Stream stream = zip.CreateEntry("[Content_Types].xml").Open())
                {
                    XmlUtils.write(new XElement(types + "Types", package.parts.Select(p => new XElement(types + "Override",
                        new XAttribute("PartName", p.partName.getName()), new XAttribute("ContentType", p.contentType)))), stream);
                }
                foreach (Part part in package.parts)
                {
                    using (Stream stream = zip.CreateEntry(part.partName.getName().TrimStart('/')).Open())
                    {
                        if (part.bytes == null)
                        {
                            ((JaxbXmlPart)part).marshal(stream);
                        }
                        else
                        {
                            stream.Write(part.bytes, 0, part.bytes.Length);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the package as a .docx in a new temp folder and has the converter named by the
        /// docx4j.PdfExporter property turn it into a PDF there.
        /// </summary>
        public static void toPDF(WordprocessingMLPackage package, Stream os)
        {
            string converter = (Docx4jProperties.getProperty("docx4j.PdfExporter") ?? "").Trim();
            string folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            string docx = Path.Combine(Directory.CreateDirectory(folder).FullName, "document.docx");
            save(package, new java.io.File(docx));
            string output = "";
            if (converter.Length > 0)
            {
                ProcessStartInfo info = new ProcessStartInfo(converter,
                    "--headless --convert-to pdf --outdir \"" + folder + "\" \"" + docx + "\"");
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                info.RedirectStandardError = true;
                using (Process process = Process.Start(info))
                {
                    output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                    process.WaitForExit();
                }
            }
            string pdf = Path.ChangeExtension(docx, ".pdf");
            if (!File.Exists(pdf))
            {
                throw new IOException("PDF converter '" + converter + "' made no PDF. " + output);
            }
            byte[] bytes = File.ReadAllBytes(pdf);
            os.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace org.docx4j.anon
{
    public class AnonymizeResult
    {
        internal java.util.List unsafeParts = new java.util.List();
        internal StringBuilder unsafeObjects = new StringBuilder();

        public bool isOK()
        {
            return unsafeParts.size() == 0 && unsafeObjects.Length == 0;
        }

        public java.util.List getUnsafeParts()
        {
            return unsafeParts;
        }

        public string reportUnsafeObjects()
        {
            return unsafeObjects.ToString();
        }
    }

    /// <summary>
    /// Scrambles the text of the story parts and blanks the author in the core properties. Parts of
    /// other kinds than the safe ones, and OLE objects and VML pictures, are reported as unsafe.
    /// </summary>
    public class Anonymize
    {
        private static readonly Regex safe = new Regex(@"\.(main|header|footer|footnotes|endnotes|comments|styles|settings"
            + @"|webSettings|fontTable|theme|numbering|core-properties|extended-properties|relationships)\+xml$");
        private static readonly Regex story = new Regex(@"\.(main|header|footer|footnotes|endnotes|comments)\+xml$");
        private static readonly XNamespace DC = "http://purl.org/dc/elements/1.1/";
        private static readonly XNamespace CP = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";
        private static Random random = new Random();
        private WordprocessingMLPackage package;

        public Anonymize(WordprocessingMLPackage package)
        {
            this.package = package;
        }

        public AnonymizeResult go()
        {
            AnonymizeResult result = new AnonymizeResult();
            foreach (Part part in package.parts)
            {
                if (!safe.IsMatch(part.contentType))
                {
                    result.unsafeParts.add(part);
                    continue;
                }
                JaxbXmlPart xmlPart = (JaxbXmlPart)part;
                XElement x = XmlUtils.marshal(xmlPart.getJaxbElement(), null);
                if (story.IsMatch(part.contentType))
                {
                    foreach (XElement t in x.Descendants(XmlUtils.W + "t"))
                    {
                        t.Value = scramble(t.Value);
                    }
                    foreach (XElement o in x.Descendants().Where(e => e.Name == XmlUtils.W + "object" || e.Name == XmlUtils.W + "pict"))
                    {
                        result.unsafeObjects.Append(Environment.NewLine + part.partName.getName() + "  " + o.Name.LocalName);
                    }
                }
                foreach (XElement author in x.Descendants(DC + "creator").Concat(x.Descendants(CP + "lastModifiedBy")))
                {
                    author.Value = "";
                }
                xmlPart.setJaxbElement(XmlUtils.unmarshal(x));
            }
            return result;
        }

        private static string scramble(string text)
        {
            char[] chars = text.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                if (char.IsDigit(chars[i]))
                {
                    chars[i] = (char)('0' + random.Next(10));
                }
                else if (char.IsLetter(chars[i]))
                {
                    chars[i] = (char)((char.IsUpper(chars[i]) ? 'A' : 'a') + random.Next(26));
                }
            }
            return new string(chars);
        }
    }
}
