/*
 * Produces the DocumentInstance for a named document within a Context.
 */
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS
{
	public interface ContextDocumentBuilder
    {
        DocumentInstance GetDocument (QName name, Context context);
    }
}
