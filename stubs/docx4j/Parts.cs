// Stand-in for docx4j.NET: parts, packages and their Flat OPC XML form, with only the members the
// add-in calls. A package is read from and written back to Flat OPC XML (pkg:package).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using org.docx4j.openpackaging.packages;
using org.docx4j.openpackaging.parts;
using org.docx4j.openpackaging.parts.WordprocessingML;
using org.docx4j.wml;

namespace org.docx4j.openpackaging.parts
{
    public class PartName
    {
        private string name;

        public PartName(string name)
        {
            this.name = name;
        }

        public string getName()
        {
            return name;
        }
    }

    public class Part : java.lang.Object
    {
        internal PartName partName;
        internal string contentType;
        internal OpcPackage package;
        internal byte[] bytes;

        public Part(string name, string contentType)
        {
            partName = new PartName(name);
            this.contentType = contentType;
        }

        public PartName getPartName()
        {
            return partName;
        }
    }

    public class JaxbXmlPart : Part
    {
        protected const string WML = "application/vnd.openxmlformats-officedocument.wordprocessingml.";
        private object jaxbElement;

        public JaxbXmlPart(string name, string contentType) : base(name, contentType)
        {
        }

        public object getJaxbElement()
        {
            return jaxbElement;
        }

        public void setJaxbElement(object jaxbElement)
        {
            this.jaxbElement = jaxbElement;
        }

        public void marshal(Stream os)
        {
            XmlUtils.write(XmlUtils.marshal(jaxbElement, null), os);
        }

        public void unmarshal(Stream stream)
        {
            jaxbElement = XmlUtils.unmarshal(stream);
        }
    }
}

namespace org.docx4j.openpackaging.parts.WordprocessingML
{
    public class MainDocumentPart : JaxbXmlPart
    {
        public MainDocumentPart() : base("/word/document.xml", WML + "document.main+xml")
        {
        }

        public java.util.List getContent()
        {
            return ((Document)getJaxbElement()).getContent().OfType<Body>().First().getContent();
        }

        public StyleDefinitionsPart getStyleDefinitionsPart()
        {
            // The part is found by class among all parts here, whereas docx4j gives the styles
            // part that the main part's relationships point to.
            return package.parts.OfType<StyleDefinitionsPart>().FirstOrDefault();
        }

        public string getXML()
        {
            return XmlUtils.marshaltoString(getJaxbElement());
        }
    }

    public class StyleDefinitionsPart : JaxbXmlPart
    {
        public StyleDefinitionsPart() : base("/word/styles.xml", WML + "styles+xml") { }
    }

    public class HeaderPart : JaxbXmlPart
    {
        public HeaderPart() : base("/word/header.xml", WML + "header+xml") { }
    }

    public class FooterPart : JaxbXmlPart
    {
        public FooterPart() : base("/word/footer.xml", WML + "footer+xml") { }
    }

    public class FootnotesPart : JaxbXmlPart
    {
        public FootnotesPart() : base("/word/footnotes.xml", WML + "footnotes+xml") { }
    }

    public class EndnotesPart : JaxbXmlPart
    {
        public EndnotesPart() : base("/word/endnotes.xml", WML + "endnotes+xml") { }
    }

    public class CommentsPart : JaxbXmlPart
    {
        public CommentsPart() : base("/word/comments.xml", WML + "comments+xml") { }
    }
}

namespace org.docx4j.openpackaging.packages
{
    public class OpcPackage : java.lang.Object
    {
        internal static readonly XNamespace PKG = "http://schemas.microsoft.com/office/2006/xmlPackage";
        internal List<Part> parts = new List<Part>();
    }

    public class WordprocessingMLPackage : OpcPackage
    {
        // The WordprocessingML part classes, by the end of their content type (main+xml, header+xml ...).
        private static Dictionary<string, Type> partTypes = new JaxbXmlPart[]
        {
            new MainDocumentPart(), new StyleDefinitionsPart(), new HeaderPart(), new FooterPart(),
            new FootnotesPart(), new EndnotesPart(), new CommentsPart()
        }.ToDictionary(p => typeEnd(p.contentType), p => p.GetType());

        private static string typeEnd(string contentType)
        {
            return contentType.Substring(contentType.LastIndexOf('.') + 1);
        }

        /// <summary>
        /// Reads a package from Flat OPC XML.
        /// </summary>
        public static WordprocessingMLPackage load(Stream stream)
        {
            WordprocessingMLPackage package = new WordprocessingMLPackage();
            foreach (XElement x in XElement.Load(stream).Elements(PKG + "part"))
            {
                string name = (string)x.Attribute(PKG + "name");
                string contentType = (string)x.Attribute(PKG + "contentType");
                XElement xmlData = x.Element(PKG + "xmlData");
                Part part;
                Type type;
                if (xmlData == null)
                {
                    part = new Part(name, contentType);
                    part.bytes = Convert.FromBase64String(x.Element(PKG + "binaryData").Value);
                }
                else
                {
                    JaxbXmlPart xmlPart = partTypes.TryGetValue(typeEnd(contentType), out type)
                        ? (JaxbXmlPart)Activator.CreateInstance(type) : new JaxbXmlPart(name, contentType);
                    xmlPart.partName = new PartName(name);
                    xmlPart.contentType = contentType;
                    xmlPart.setJaxbElement(XmlUtils.unmarshal(xmlData.Elements().First()));
                    part = xmlPart;
                }
                part.package = package;
                package.parts.Add(part);
            }
            return package;
        }

        public MainDocumentPart getMainDocumentPart()
        {
            // The part is found by class here, whereas docx4j reaches the main part through the
            // package's relationships.
            return parts.OfType<MainDocumentPart>().First();
        }
    }
}

namespace org.docx4j.convert.@out.flatOpcXml
{
    public class FlatOpcXmlCreator
    {
        private OpcPackage package;

        public FlatOpcXmlCreator(OpcPackage package)
        {
            this.package = package;
        }

        public void marshal(Stream os)
        {
            XNamespace pkg = OpcPackage.PKG;
            XmlUtils.write(new XElement(pkg + "package", new XAttribute(XNamespace.Xmlns + "pkg", pkg.NamespaceName),
                package.parts.Select(p => new XElement(pkg + "part",
                    new XAttribute(pkg + "name", p.partName.getName()),
                    new XAttribute(pkg + "contentType", p.contentType),
                    p.bytes == null
                        ? new XElement(pkg + "xmlData", XmlUtils.marshal(((JaxbXmlPart)p).getJaxbElement(), null))
                        : new XElement(pkg + "binaryData", Convert.ToBase64String(p.bytes))))), os);
        }
    }
}

namespace Brivilor.Docx4NET
{
    public class WordprocessingMLPackageFactory
    {
        public static WordprocessingMLPackage createWordprocessingMLPackage(byte[] bytes)
        {
            return WordprocessingMLPackage.load(new java.io.ByteArrayInputStream(bytes));
        }
    }
}
