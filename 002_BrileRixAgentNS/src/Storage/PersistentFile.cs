/*
 * Stored file with an id, URI and version. It keeps included files, which can be found by URL, and
 * provides an XSUriFinder and an input stream for its content.
 */
using System;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.XmlSchema;

namespace BrileRix.AgentNS.Storage
{
    public interface PersistentFile
    {
        PersistentFileId GetId();
        String GetUri();
        int GetVersion();
        IJCollection GetIncludes();
        void AddInclude (PersistentFile file);
        PersistentFile FindInclude (String url);
        XSUriFinder GetFinder();
        JInputStream GetInputStream();
    }
}
