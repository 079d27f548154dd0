/*
 * Declares a sized node sequence that can append another, search children (optionally by namespace
 * and local name) and become an XPath node set.
 */
namespace BrileRix.Xmlaccess {
    using BrileRix.Xmlaccess.Intrinsics;

    using System;
    public interface NodeArray
    {
        void Append(NodeArray other);
        NodeArray FindChildren();
        NodeArray FindChildren(String uri, String localName);
        XPathObject AsNodeSet();
        int Size();
    }
}
