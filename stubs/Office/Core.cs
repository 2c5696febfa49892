// Stand-in for the Office ribbon interfaces (Microsoft.Office.Core) through which Word, the host
// program, talks to the add-in's ribbon. The host window (WordHost) implements IRibbonUI and IRibbonControl.
namespace Microsoft.Office.Core
{
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    public interface IRibbonUI
    {
        void Invalidate();
    }

    public interface IRibbonControl
    {
        string Id { get; }
    }
}
