/*
 * Declares a name-keyed collection of document instances that is itself an XML context. Every add,
 * remove, invalidate and get operation accepts the name either as a plain string or as a QName,
 * and GetDocument returns the DOM rather than the instance.
 */
namespace BrileRix.Xmlaccess {
    using BrileRix.Framework.IO;
    using BrileRix.Framework.Util;
    using BrileRix.Xmlaccess.Intrinsics;
    using BrileRix.Xmlaccess.Xml;
    using System;
    using System.Xml;

    public interface DocumentMap : XMLContext
    {
        DocumentInstance Add(QName name, DocumentInstance doc);
        DocumentInstance Add(String name, DocumentInstance doc);
        DocumentInstance Remove(String name);
        DocumentInstance Remove(QName name);
        void Invalidate(String name);
        void Invalidate(QName name);
        DocumentInstance Get(String name);
        DocumentInstance Get(QName name);
        XmlDocument GetDocument(String name);
        XmlDocument GetDocument(QName name);
        IJSet GetNames();
        IJSet EntrySet();
    }
}
