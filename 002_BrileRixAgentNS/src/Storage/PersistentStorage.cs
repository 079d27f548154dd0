/*
 * Storage tied to a persistent directory. It gets and puts named documents, as DocumentInstance or
 * XmlNode. SupportsFileCollections reports whether it can create a named file collection or reopen
 * one from its index element.
 */
using System;
using System.Xml;
using BrileRix.Xmlaccess;

namespace BrileRix.AgentNS.Storage
{
    public interface PersistentStorage
    {
        string GetPersistentDirectory();

        DocumentInstance GetDocument(String name);
        void PutDocument(String name, DocumentInstance doc);
        void PutDocument(String name, XmlNode doc);

        Boolean              SupportsFileCollections();
        PersistentFileCollection CreateFileCollection(String name);
        PersistentFileCollection OpenFileCollection(XmlElement indexDocument);
    }
}
