/*
 * Event arguments that carry the document a request works on; the document is fixed at
 * construction.
 */
using Inventor;

namespace MFGInterop
{
    public class RequestData : System.EventArgs
    {
        public RequestData(Document editingDocument)
        {
            EditingDocument = editingDocument;
        }

        public Document EditingDocument { get; }
    }
}
