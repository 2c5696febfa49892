using System.Net;
using System.Windows.Forms;

namespace com.brivilor.office
{
    public class Util
    {
        /// <summary>
        /// Whether the pages ask Internet Explorer for its newest mode.
        /// </summary>
        public static bool IE = false;

        public static void showMessage(string text)
        {
            MessageBox.Show(text);
        }

        /// <summary>
        /// An HTML page with the given title, and the body as it is.
        /// </summary>
        public static string page(string title, string body)
        {
            return "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\">"
                + (IE ? "<meta http-equiv=\"X-UA-Compatible\" content=\"IE=edge\">" : "")
                + "<title>" + WebUtility.HtmlEncode(title) + "</title></head><body>" + body + "</body></html>";
        }
    }
}
