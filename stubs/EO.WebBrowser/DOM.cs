// Stand-in for EO.WebBrowser.DOM (the EO browser's view of a page's document), which no registry
// here serves. Only the members the add-in calls. No page is ever loaded, so the document holds
// no element.
namespace EO.WebBrowser.DOM
{
    /// <summary>
    /// The page's window object (named so as not to clash with System.Windows.Window).
    /// </summary>
    public class DOMWindow
    {
        public Document document { get; } = new Document();
    }

    public class Document
    {
        /// <summary>
        /// Always null: the document is empty.
        /// </summary>
        public Element getElementById(string id)
        {
            return null;
        }
    }

    /// <summary>
    /// An element's properties by name. getElementById returns none, so none is ever read.
    /// </summary>
    public class Element
    {
        public object this[string name]
        {
            get { return null; }
        }
    }
}
