/*
 * Group of persistent files keyed by top-level URI, with files imported individually. NewVersion
 * yields another collection and Commit returns a DocumentInstance; ReclaimFiles and an index
 * document are also offered. A PersistentFileCollector, obtained with a default XSUriFinder,
 * exposes its own finder and AcceptFiles.
 */
using System;
using BrileRix.Xmlaccess;
using BrileRix.XmlSchema;

namespace BrileRix.AgentNS.Storage
{
    public interface PersistentFileCollection
    {
        PersistentFile GetTopLevelFile (String uri);
        void ImportTopLevelFile (PersistentFile file);

        PersistentFileCollector GetCollector (XSUriFinder defaultFinder);
        PersistentFileCollection NewVersion();
        DocumentInstance Commit();
        void ReclaimFiles();

        DocumentInstance GetIndexDocument();
    }

    public interface PersistentFileCollector
    {
        XSUriFinder GetUriFinder();
        void AcceptFiles();
    }
}
