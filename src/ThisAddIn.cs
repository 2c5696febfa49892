using Microsoft.Office.Core;

namespace com.brivilor.Docx4jHelper
{
    /// <summary>
    /// The class Word loads: it holds Word's Application and hands Word the ribbon.
    /// </summary>
    public class ThisAddIn
    {
        public ThisAddIn(Microsoft.Office.Interop.Word.Application application)
        {
            Application = application;
            Globals.ThisAddIn = this;
        }

        public Microsoft.Office.Interop.Word.Application Application { get; private set; }

        public IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Ribbon();
        }
    }

    internal static class Globals
    {
        internal static ThisAddIn ThisAddIn { get; set; }
    }
}
