/*
 * Serves three ribbon images as static properties, each get decoding a new Bitmap from the PNG
 * embedded under that name.
 */
using System.Drawing;

namespace com.brivilor.Docx4jHelper.Properties
{
    /// <summary>
    /// The ribbon's button images, read from the PNGs embedded in the assembly.
    /// </summary>
    internal class Resources
    {
        internal static Bitmap start
        {
            get { return Load("start.png"); }
        }

        internal static Bitmap pdf
        {
            get { return Load("pdf.png"); }
        }

        internal static Bitmap mimetypes_application_vnd_openofficeorg_extension
        {
            get { return Load("mimetypes_application_vnd_openofficeorg_extension.png"); }
        }

        private static Bitmap Load(string name)
        {
            // A name with no matching manifest resource gives a null stream, which the Bitmap
            // constructor rejects.
            return new Bitmap(typeof(Resources).Assembly.GetManifestResourceStream(name));
        }
    }
}
