// Stand-in for the Java classes that docx4j.NET (docx4j compiled for .NET with IKVM) brings along:
// only the members the add-in calls, on top of the .NET types that do the same work.
using System.IO;

namespace java.lang
{
    public class Object
    {
        public Class getClass()
        {
            return new Class(GetType());
        }
    }

    public class Class
    {
        private System.Type type;

        public Class(System.Type type)
        {
            this.type = type;
        }

        public string getName()
        {
            return type.FullName.Replace('+', '$');
        }
    }

    public class Boolean : Object
    {
        /// <summary>
        /// Only TRUE exists here, and it prints true; Java's Boolean also has FALSE and holds its
        /// value, which booleanValue reads.
        /// </summary>
        public static readonly Boolean TRUE = new Boolean();

        public override string ToString()
        {
            return "true";
        }
    }

    public class String
    {
        public static string newhelper(byte[] bytes, string charset)
        {
            return System.Text.Encoding.GetEncoding(charset).GetString(bytes);
        }
    }
}

namespace java.util
{
    /// <summary>
    /// This is a class here, whereas java.util.List in Java is an interface.
    /// </summary>
    public class List : System.Collections.Generic.List<object>
    {
        public int size()
        {
            return Count;
        }

        public object get(int i)
        {
            return this[i];
        }

        public bool add(object o)
        {
            Add(o);
            return true;
        }

        public bool addAll(List list)
        {
            AddRange(list);
            return true;
        }
    }
}

namespace java.io
{
    public class File
    {
        public string path;

        public File(string path)
        {
            this.path = path;
        }
    }

    public class ByteArrayInputStream : MemoryStream
    {
        public ByteArrayInputStream(byte[] bytes) : base(bytes)
        {
        }
    }

    public class ByteArrayOutputStream : MemoryStream
    {
        public void write(byte[] bytes)
        {
            Write(bytes, 0, bytes.Length);
        }

        public byte[] toByteArray()
        {
            return ToArray();
        }
    }
}

namespace org.apache.commons.io
{
    public class FileUtils
    {
        public static void writeByteArrayToFile(java.io.File file, byte[] bytes)
        {
            System.IO.File.WriteAllBytes(file.path, bytes);
        }
    }
}
