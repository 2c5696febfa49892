// Stand-in for docx4j.NET: the WordprocessingML objects, their JAXB-like (un)marshalling and the
// docx4j properties, with only the members the add-in calls. Elements named in Context.jc become
// these classes; any other element is kept as it was read, as an XElement.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using org.docx4j.jaxb;
using org.docx4j.wml;

namespace org.docx4j
{
    public class Docx4jProperties
    {
        private static Dictionary<string, object> properties = new Dictionary<string, object>();

        public static void setProperty(string key, object value)
        {
            properties[key] = value;
        }

        public static string getProperty(string key)
        {
            object value;
            return properties.TryGetValue(key, out value) ? value.ToString() : null;
        }
    }

    public class XmlUtils
    {
        internal static readonly XNamespace W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main";

        /// <summary>
        /// Returns its argument unchanged; docx4j's unwrap takes the value out of a JAXBElement
        /// wrapper, which this stub never creates.
        /// </summary>
        public static object unwrap(object o)
        {
            return o;
        }

        public static string marshaltoString(object o)
        {
            return toString(marshal(o, null), false);
        }

        /// <summary>
        /// suppressDeclaration, jc and declaredClass are ignored here, and no XML declaration is
        /// ever written, while docx4j writes one unless suppressDeclaration is true; uri and
        /// localName only name the root element.
        /// </summary>
        public static string marshaltoString(object o, bool suppressDeclaration, bool prettyprint,
            Dictionary<string, Type> jc, string uri, string localName, java.lang.Class declaredClass)
        {
            return toString(marshal(o, XName.Get(localName, uri)), prettyprint);
        }

        public static object unmarshal(Stream stream)
        {
            return unmarshal(XElement.Load(stream));
        }

        internal static object unmarshal(XElement x)
        {
            Type type;
            if (x.Name.Namespace != W || !Context.jc.TryGetValue(x.Name.LocalName, out type))
            {
                return x;
            }
            ContentAccessor o = (ContentAccessor)Activator.CreateInstance(type);
            o.name = x.Name;
            o.attributes.AddRange(x.Attributes());
            foreach (XElement child in x.Elements())
            {
                if (child.Name == W + "pPr" || child.Name == W + "rPr" || child.Name == W + "sectPr")
                {
                    o.properties.Add(child);
                }
                else
                {
                    o.getContent().add(unmarshal(child));
                }
            }
            return o;
        }

        /// <summary>
        /// The element of o; a root in the w namespace always declares the w prefix.
        /// </summary>
        internal static XElement marshal(object o, XName name)
        {
            XElement x = toXml(o, name);
            if (x.Name.Namespace == W && x.GetPrefixOfNamespace(W) == null)
            {
                x.SetAttributeValue(XNamespace.Xmlns + "w", W.NamespaceName);
            }
            return x;
        }

        private static XElement toXml(object o, XName name)
        {
            ContentAccessor c = o as ContentAccessor;
            if (c == null)
            {
                return new XElement((XElement)o);
            }
            XName childName = o is CTEndnotes ? W + "endnote" : null;
            return new XElement(c.name ?? name ?? W + Context.jc.First(e => e.Value == o.GetType()).Key,
                c.attributes,
                c.properties.Where(p => p.Name.LocalName != "sectPr"),
                c.getContent().Select(child => toXml(child, childName)),
                c.properties.Where(p => p.Name.LocalName == "sectPr"));
        }

        internal static string toString(XElement x, bool prettyprint)
        {
            bool indent = prettyprint || Docx4jProperties.getProperty("docx4j.jaxb.formatted.output") == "true";
            return x.ToString(indent ? SaveOptions.None : SaveOptions.DisableFormatting);
        }

        internal static void write(XElement x, Stream stream)
        {
            byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"UTF-8\" standalone=\"yes\"?>\n"
                + toString(x, false));
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace org.docx4j.jaxb
{
    public class Context
    {
        public static Dictionary<string, Type> jc = new Dictionary<string, Type>
        {
            { "document", typeof(Document) }, { "body", typeof(Body) }, { "p", typeof(P) }, { "r", typeof(R) },
            { "footnoteRef", typeof(R.FootnoteRef) }, { "endnoteRef", typeof(R.EndnoteRef) },
            { "hdr", typeof(Hdr) }, { "ftr", typeof(Ftr) }, { "footnotes", typeof(CTFootnotes) },
            { "endnotes", typeof(CTEndnotes) }, { "footnote", typeof(CTFtnEdn) }, { "endnote", typeof(CTFtnEdn) },
            { "comments", typeof(Comments) }, { "comment", typeof(Comments.Comment) },
            { "txbxContent", typeof(CTTxbxContent) }, { "styles", typeof(Styles) }, { "docDefaults", typeof(DocDefaults) }
        };
    }
}

namespace org.docx4j.wml
{
    /// <summary>
    /// An element read or made: its name (null when made with new), attributes, its properties child
    /// (pPr, rPr, sectPr) kept aside, and its other children.
    /// </summary>
    public class ContentAccessor : java.lang.Object
    {
        internal XName name;
        internal List<XAttribute> attributes = new List<XAttribute>();
        internal List<XElement> properties = new List<XElement>();
        private java.util.List content = new java.util.List();

        public java.util.List getContent()
        {
            return content;
        }
    }

    public class Document : ContentAccessor { }
    public class Body : ContentAccessor { }
    public class P : ContentAccessor { }
    public class Hdr : ContentAccessor { }
    public class Ftr : ContentAccessor { }
    public class CTFtnEdn : ContentAccessor { }
    public class CTTxbxContent : ContentAccessor { }
    public class DocDefaults : ContentAccessor { }

    public class R : ContentAccessor
    {
        public class FootnoteRef : ContentAccessor { }
        public class EndnoteRef : ContentAccessor { }
    }

    public class CTFootnotes : ContentAccessor
    {
        public java.util.List getFootnote()
        {
            return getContent();
        }
    }

    public class CTEndnotes : ContentAccessor
    {
        public java.util.List getEndnote()
        {
            return getContent();
        }
    }

    public class Comments : ContentAccessor
    {
        public class Comment : ContentAccessor { }

        public java.util.List getComment()
        {
            return getContent();
        }
    }

    public class Styles : ContentAccessor
    {
        public DocDefaults getDocDefaults()
        {
            return getContent().OfType<DocDefaults>().FirstOrDefault();
        }

        public void setDocDefaults(DocDefaults docDefaults)
        {
            int i = getContent().IndexOf(getDocDefaults());
            getContent().RemoveAll(o => o is DocDefaults);
            getContent().Insert(Math.Max(i, 0), docDefaults);
        }
    }
}
