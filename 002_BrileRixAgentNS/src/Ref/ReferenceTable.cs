/*
 * Table of Referenceable items added by QName. Items are looked up by QName or by XmlElement, and
 * CompileRefs is a separate compile step.
 */
using System.Xml;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.AgentNS.Ref
{
	public interface ReferenceTable {
        Referenceable Reference(QName name);
        Referenceable Reference(XmlElement root);

        void Add(QName name, Referenceable item);
        void CompileRefs();
    }
}
