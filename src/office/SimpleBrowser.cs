using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml.Linq;
using org.docx4j.convert.@out.flatOpcXml;
using org.docx4j.openpackaging.packages;

namespace com.brivilor.office
{
    /// <summary>
    /// The pages of the parts browser: /parts.html lists the parts of the package stored in the
    /// session, and each part's name is the path of its own page.
    /// </summary>
    public class SimpleBrowser
    {
        public const string WORDOPENXML = "WORDOPENXML";

        private static readonly XNamespace PKG = "http://schemas.microsoft.com/office/2006/xmlPackage";

        /// <summary>
        /// The page at the path, or null when there is none.
        /// </summary>
        public static string getPage(string path)
        {
            OpcPackage package = (OpcPackage)SimpleSession.getSession().getAttribute(WORDOPENXML);
            if (package == null)
            {
                return path == "/parts.html" ? Util.page("Parts", "No document yet: press Parts in Word.") : null;
            }
            MemoryStream os = new MemoryStream();
            new FlatOpcXmlCreator(package).marshal(os);
            os.Position = 0;
            XElement[] parts = XElement.Load(os).Elements(PKG + "part").ToArray();
            if (path == "/parts.html")
            {
                return Util.page("Parts", "<table>" + string.Concat(parts.Select(p => "<tr><td><a href=\"" + name(p) + "\">"
                    + name(p) + "</a></td><td>" + describe(p) + "</td></tr>")) + "</table>");
            }
            XElement part = parts.FirstOrDefault(p => (string)p.Attribute(PKG + "name") == path);
            XElement xml = part?.Element(PKG + "xmlData")?.Elements().First();
            return part == null ? null : Util.page(path, "<h1>" + name(part) + "</h1><p>" + describe(part) + "</p>"
                + (xml == null ? "" : "<pre>" + WebUtility.HtmlEncode(xml.ToString()) + "</pre>"));
        }

        private static string name(XElement part)
        {
            return WebUtility.HtmlEncode((string)part.Attribute(PKG + "name"));
        }

        /// <summary>
        /// The part's content type and size.
        /// </summary>
        private static string describe(XElement part)
        {
            XElement xml = part.Element(PKG + "xmlData");
            return WebUtility.HtmlEncode((string)part.Attribute(PKG + "contentType")) + ", " + (xml == null
                ? Convert.FromBase64String(part.Value).Length
                : Encoding.UTF8.GetByteCount(xml.Elements().First().ToString(SaveOptions.DisableFormatting))) + " bytes";
        }
    }
}
