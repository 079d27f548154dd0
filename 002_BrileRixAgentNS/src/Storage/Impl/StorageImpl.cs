/*
 * Keeps a versioned record of documents saved in a storage directory, each with a uri-plus-version
 * id, a local file name and a flat list of included documents. A collection is either rebuilt from
 * an XML index document or derived from a committed one through NewVersion. A derived version is
 * filled by collectors that act as uri finders, by ImportTopLevelFile, or by both, and Commit then
 * yields the index document. Calls must follow the order NewVersion, then collecting, then Commit
 * or no Commit, then ReclaimFiles, which deletes whichever set of disk files is no longer needed.
 * FileImpl holds one document, serving its content from an in-memory buffer until WriteFile and
 * from disk after that.
 */
using System;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Digester;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Xmlaccess.Xml;
using BrileRix.XmlSchema;
using System.Xml;

namespace BrileRix.AgentNS.Storage.Impl
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;

    public class FileCollectionImpl : PersistentFileCollection
    {
        /// <summary>
        /// Element and attribute names shared by the writer and the reader of the index document;
        /// elements sit in the ap namespace and attributes are read with no namespace.
        /// </summary>
        internal const string INDEX_TAG = "index";
        internal const string NAME_TAG = "name";
        internal const string FILES_TAG = "files";
        internal const string FILE_TAG = "file";
        internal const string FILE_REF_TAG = "fileRef";
        internal const string TOP_LEVEL_TAG = "topLevelFiles";
        internal const string INCLUDES_TAG = "includes";
        internal const string URI_TAG = "uri";
        internal const string VERSION_TAG = "version";
        internal const string FILENAME_TAG = "fileName";

        static readonly string CLASS_NAME;
        static readonly Logger Logger;

        [Serializable]
        public class DocumentException : System.Exception
        {
            public DocumentException(string msg)
                : base(msg)
            {
            }
        }


        private PersistentStorage M_storage;
        private string M_name;
        private JFile M_directory;
        /// <summary>
        /// Top-level files keyed by uri, so each uri maps to one file version at a time.
        /// </summary>
        private JTreeMap M_toplevel = new JTreeMap();
        /// <summary>
        /// Every file of this version, top-level files and includes alike, keyed by
        /// PersistentFileId (uri plus version); fileRef elements are resolved against this map.
        /// </summary>
        private JTreeMap M_files = new JTreeMap();
        /// <summary>
        /// Version given to files fetched by collectors; a derived collection uses its
        /// predecessor's version plus one.
        /// </summary>
        private int M_version;

        /// <summary>
        /// Upper bound on the candidate names GetNextFileName tries. It defaults to 100000 and can
        /// be overridden by a system property named after CLASS_NAME with ".ITERATION_LIMIT"
        /// appended.
        /// </summary>
        static readonly int ITERATION_LIMIT;

        /// <summary>
        /// Committed predecessor, set only by the constructor NewVersion uses; ReclaimFiles refuses
        /// to run without it.
        /// </summary>
        private FileCollectionImpl M_oldVersion;
        /// <summary>
        /// Files accepted by collectors in this version, keyed by uri. It stays null for
        /// collections built by the public constructors and is cleared by Commit.
        /// </summary>
        private JTreeMap M_currentFiles;
        /// <summary>
        /// Local file names this version refers to; it drives both the choice of fresh names and
        /// which of the predecessor's files ReclaimFiles may delete.
        /// </summary>
        private JTreeSet M_filesInUse = new JTreeSet();
        /// <summary>
        /// Counter appended to the collection name to form candidate file names; it only grows, so
        /// no candidate repeats within one version.
        /// </summary>
        private int M_fileIndex;
        private JArrayList M_collectors;
        /// <summary>
        /// False only between NewVersion and Commit; collecting calls require false, and NewVersion
        /// requires true.
        /// </summary>
        private bool M_committed;

        static FileCollectionImpl()
        {
            CLASS_NAME = "com.brilerix.agent.storage.impl" + ".FileCollectionImpl";
            Logger = Logger.GetLogger(CLASS_NAME);
            int limit = 100000;
            // A property value that fails to parse is ignored, and the default of 100000 is kept.
            string limitProperty = JSystem.GetProperty(Support.ToString(CLASS_NAME) + ".ITERATION_LIMIT");
            if (!string.IsNullOrEmpty(limitProperty))
            {
                try
                {
                    limit = JInteger.ParseInt(limitProperty);
                }
                catch (System.Exception)
                {
                }
            }
            ITERATION_LIMIT = limit;
        }

        /// <summary>
        /// Creates an empty, already committed collection at version 0 with no predecessor.
        /// M_currentFiles and M_collectors stay null, so it can only serve as the base for
        /// NewVersion.
        /// </summary>
        public FileCollectionImpl(PersistentStorage storage, string name)
        {
            M_storage = storage;
            M_name = name;
            Initialize();
            M_committed = true;
        }

        /// <summary>
        /// Starts the next version with empty maps; nothing is copied from the old version, so a
        /// file reaches the new index only if it is imported or collected again. The collection is
        /// left uncommitted.
        /// </summary>
        private FileCollectionImpl(PersistentStorage storage, string name, FileCollectionImpl oldVersion)
        {
            M_storage = storage;
            M_name = name;
            M_version = oldVersion.M_version + 1;
            M_oldVersion = oldVersion;
            M_currentFiles = new JTreeMap();
            M_collectors = new JArrayList();
            Initialize();
        }

        /// <summary>
        /// Rebuilds a committed collection from a stored index. A wrong root element or any error
        /// the digester records ends in DocumentException; M_oldVersion stays null, so ReclaimFiles
        /// cannot be called on the result.
        /// </summary>
        public FileCollectionImpl(PersistentStorage storage, XmlElement doc)
        {
            M_storage = storage;
            Initialize();
            ReadIndexDocument(doc);
 
            M_committed = true;
        }

        private void Initialize()
        {
            // Every later path, for reading, writing or deleting, is resolved against this
            // directory, so M_storage must be set before Initialize runs.
            M_directory = new JFile(M_storage.GetPersistentDirectory());
        }

        public virtual PersistentFile GetTopLevelFile(string url)
        {
            return (PersistentFile)M_toplevel.Get(url);
        }

        /// <summary>
        /// Carries a file from another collection into this one and registers its direct includes
        /// in M_files and M_filesInUse, so ReclaimFiles keeps their disk files. A top-level uri
        /// already present with another version throws PersistentFileVersionException; with the
        /// same version the entry is replaced.
        /// </summary>
        public virtual void ImportTopLevelFile(PersistentFile pFile)
        {
            if (M_committed)
            {
                throw new System.InvalidOperationException("importTopLevelFile called on committed collection");
            }
            FileImpl file = (FileImpl)pFile;
            PersistentFile previous = GetTopLevelFile(file.GetUri());
            if (previous != null)
            {
                if (previous.GetVersion() != file.GetVersion())
                {
                    throw new PersistentFileVersionException("Incompatible version " + file.GetVersion()
                        + " of file " + Support.ToString(file.GetUri())
                        + " included into file " + Support.ToString(file.GetUri()) + ". This file already includes version "
                        + previous.GetVersion());
                }
            }
            M_toplevel.Put(file.GetUri(), file);
            AddFile(file);
            IJIterator includes = file.GetIncludes().Iterator();
            while (includes.HasNext())
            {
                FileImpl include = (FileImpl)includes.Next();
                AddFile(include);
            }
        }

        /// <summary>
        /// Registers the file under its id and marks its local name as in use; a second file with
        /// the same id overwrites the first in M_files.
        /// </summary>
        private void AddFile(FileImpl file)
        {
            M_files.Put(file.GetId(), file);
            M_filesInUse.Add(file.GetFileName());
        }

        public virtual PersistentFileCollector GetCollector(XSUriFinder defaultFinder)
        {
            if (M_committed)
            {
                throw new System.InvalidOperationException("getCollector called on committed collection");
            }
            // Collectors are remembered so that ReclaimFiles can release the buffers of any that
            // were never accepted.
            FileCollectionImpl.CollectorImpl collector = new FileCollectionImpl.CollectorImpl(this, defaultFinder);
            M_collectors.Add(collector);
            return collector;
        }

        public virtual PersistentFileCollection NewVersion()
        {
            if (!M_committed)
            {
                throw new System.InvalidOperationException("newVersion called on uncommitted collection");
            }
            return new FileCollectionImpl(M_storage, M_name, this);
        }

        public virtual DocumentInstance Commit()
        {
            if (M_committed)
            {
                throw new System.InvalidOperationException("commit called on committed collection");
            }
            // The index is built before the flag is set, so a failure while building it leaves the
            // collection uncommitted.
            DocumentInstance indexDoc = GetIndexDocument();
            M_committed = true;
            // Once this map is cleared, ReclaimFiles works from file-name sets instead of the
            // files this version wrote.
            M_currentFiles = null;
            return indexDoc;
        }

        /// <summary>
        /// Expects the root ap:index with name and version attributes, a first child ap:files
        /// holding ap:file entries, and then ap:topLevelFiles holding ap:fileRef entries, each with
        /// an optional ap:includes child. Problems the digester records are thrown together at the
        /// end as one DocumentException.
        /// </summary>
        private void ReadIndexDocument(XmlElement root)
        {
            Digester digester = new StandardDigester();
            if (!DOM.IsNodeNamed(root, BrileRix.Wsutility.Constants.AP_NAMESPACE, INDEX_TAG))
            {
                throw new FileCollectionImpl.DocumentException("Starting element if named " + Support.ToString(root.Name)
                    + ". Expecting ap:" + Support.ToString(INDEX_TAG));
            }
            M_name = digester.GetRequiredAttr(root, null, NAME_TAG, "index name");
            JInteger version = digester.GetRequiredIntegerAttr(root, null, VERSION_TAG, "index version");
            if (version != null)
            {
                // A missing version attribute leaves M_version at 0.
                M_version = version.IntValue();
            }
            // Only the first child element is checked as ap:files, and the element directly after
            // it as ap:topLevelFiles.
            XmlElement fileIndex = DOM.GetFirstChildElement(root);
            if (digester.CheckRequiredChildElement(root, fileIndex, BrileRix.Wsutility.Constants.AP_NAMESPACE,
                FILES_TAG, "file collection"))
            {
                XmlElement fileElm = DOM.GetFirstChildElement(fileIndex);
                while (fileElm != null)
                {
                    if (digester.CheckRequiredChildElement(fileIndex, fileElm, BrileRix.Wsutility.Constants.AP_NAMESPACE,
                        FILE_TAG, "file element"))
                    {
                        // All ap:file entries are registered before any fileRef is processed,
                        // because ProcessFileRef looks files up by id in M_files.
                        FileImpl file = new FileImpl(this, digester, fileElm);
                        AddFile(file);
                    };
                    fileElm = DOM.GetNextElement(fileElm);
                }
                XmlElement topLevelContainer = DOM.GetNextElement(fileIndex);
                if (digester.CheckRequiredChildElement(root, topLevelContainer, BrileRix.Wsutility.Constants.AP_NAMESPACE,
                    TOP_LEVEL_TAG, "top level files"))
                {
                    XmlElement topElm = DOM.GetFirstChildElement(topLevelContainer);
                    while (topElm != null)
                    {
                        if (digester.CheckRequiredChildElement(topLevelContainer, topElm, BrileRix.Wsutility.Constants.AP_NAMESPACE,
                            FILE_REF_TAG, "top level file reference"))
                        {
                            FileImpl file = ProcessFileRef(digester, topElm);
                            if (file != null)
                            {
                                M_toplevel.Put(file.GetUri(), file);
                                ProcessIncludes(digester, topElm, file);
                            }
                        }
                        topElm = DOM.GetNextElement(topElm);
                    }
                }
            };
            if (digester.HasErrors())
            {
                throw new FileCollectionImpl.DocumentException(digester.GetErrorList().ToString());
            }
        }

        private void ProcessIncludes(Digester digester, XmlElement elm, FileImpl file)
        {
            // Only the first child of a fileRef counts as its includes; when the fileRef has no
            // children, the file simply has no includes.
            XmlElement includes = DOM.GetFirstChildElement(elm);
            if (includes != null
                && digester.CheckRequiredChildElement(elm, includes, BrileRix.Wsutility.Constants.AP_NAMESPACE,
                    INCLUDES_TAG, "include tag"))
            {
                XmlElement includeElm = DOM.GetFirstChildElement(includes);
                while (includeElm != null)
                {
                    if (digester.CheckRequiredChildElement(includes, includeElm, BrileRix.Wsutility.Constants.AP_NAMESPACE,
                        FILE_REF_TAG, "included file reference"))
                    {
                        FileImpl includeFile = ProcessFileRef(digester, includeElm);
                        if (includeFile != null)
                        {
                            try
                            {
                                file.AddInclude(includeFile);
                            }
                            catch (System.Exception e)
                            {
                                // A version conflict from AddInclude is recorded as a digester
                                // error instead of stopping the read, and it surfaces in the
                                // DocumentException at the end.
                                digester.ReportError(ErrorList.ERROR, includeElm, e, "Error adding include {0} to {1}", file.GetUri(),
                                    includeFile.GetUri());
                            }
                        }
                    };
                    includeElm = DOM.GetNextElement(includeElm);
                }
            }
        }

        /// <summary>
        /// Builds an id from the uri and version attributes, using 0 when the version is missing,
        /// and looks it up in M_files. An unknown id is reported to the digester and returns null,
        /// so callers skip that reference.
        /// </summary>
        private FileImpl ProcessFileRef(Digester digester, XmlElement fileElm)
        {
            string uri = digester.GetRequiredAttr(fileElm, null, URI_TAG, URI_TAG);
            JInteger versionObj = digester.GetRequiredIntegerAttr(fileElm, null, VERSION_TAG, VERSION_TAG);
            int version = 0;
            if (versionObj != null)
            {
                version = versionObj.IntValue();
            }
            PersistentFileId id = new PersistentFileId(uri, version);
            FileImpl file = (FileImpl)M_files.Get(id);
            if (file == null)
            {
                digester.ReportError(ErrorList.ERROR, fileElm, null, "Unknown file {0} {1} in fileRef", uri, "" + version);
            }
            return file;
        }

        /// <summary>
        /// Writes the layout ReadIndexDocument expects. For example, a top file A including B
        /// yields ap:files holding entries for A and B, then ap:topLevelFiles holding fileRef A
        /// whose includes element contains fileRef B. Entries appear in the iteration order of the
        /// JTreeMap.
        /// </summary>
        public virtual DocumentInstance GetIndexDocument()
        {
            System.Xml.XmlDocument doc = DocumentInstanceFactory.NewDocument();
            XmlElement root = DOM.CreateElement(doc, BrileRix.Wsutility.Constants.AP_NAMESPACE, BrileRix.Wsutility.Constants.AP_PREFIX, INDEX_TAG);

            DOM.AddNamespaceAttr(root, BrileRix.Wsutility.Constants.AP_PREFIX, BrileRix.Wsutility.Constants.AP_NAMESPACE);
            BrileRix.System_Mappings.Xml_Mappings.XmlNode.appendChild(doc, root);
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(root, VERSION_TAG, "" + M_version);
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(root, NAME_TAG, M_name);
            XmlElement files = DOM.CreateChildElement(root, BrileRix.Wsutility.Constants.AP_NAMESPACE, BrileRix.Wsutility.Constants.AP_PREFIX, FILES_TAG);
            IJIterator iter = M_files.Values().Iterator();
            while (iter.HasNext())
            {
                FileImpl file = (FileImpl)iter.Next();
                file.CreateElement(files);
            }
            files = DOM.CreateChildElement(root, BrileRix.Wsutility.Constants.AP_NAMESPACE, BrileRix.Wsutility.Constants.AP_PREFIX, TOP_LEVEL_TAG);
            iter = M_toplevel.Values().Iterator();
            while (iter.HasNext())
            {
                FileImpl file = (FileImpl)iter.Next();
                file.CreateIncludeElement(files);
            }
            return DocumentInstanceFactory.Create(doc, false);
        }

        /// <summary>
        /// After Commit, deletes each file name the old version used that this version does not.
        /// For example, old names {n0, n1} and new names {n1, n2} delete only n0. Without Commit,
        /// deletes every file this version wrote. Delete failures are ignored in both cases.
        /// </summary>
        public virtual void ReclaimFiles()
        {
            if (M_oldVersion == null)
            {
                throw new System.InvalidOperationException("reclaimFiles called on collection not started with newVersion");
            }
            if (M_committed)
            {
                IJIterator iter = M_oldVersion.M_filesInUse.Iterator();
                while (iter.HasNext())
                {
                    string fileName = (string)iter.Next();
                    if (!M_filesInUse.Contains(fileName))
                    {
                        JFile file = new JFile(M_directory, fileName);
                        try
                        {
                            file.Delete();
                        }
                        catch (System.Exception)
                        {
                        }
                    }
                }
            }
            else
            {
                IJIterator iter = M_currentFiles.Values().Iterator();
                while (iter.HasNext())
                {
                    FileImpl file = (FileImpl)iter.Next();
                    JFile theFile = new JFile(M_directory, file.GetFileName());
                    try
                    {
                        theFile.Delete();
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            IJIterator iter3 = M_collectors.Iterator();
            while (iter3.HasNext())
            {
                FileCollectionImpl.CollectorImpl collector = (FileCollectionImpl.CollectorImpl)iter3.Next();
                // Collectors that were never accepted release their buffered streams here.
                collector.Cleanup();
            }
            // The list is dropped, so ReclaimFiles is a one-time step for a version.
            M_collectors = null;
        }

        private FileImpl GetCurrentFile(string uri)
        {
            return (FileImpl)M_currentFiles.Get(uri);
        }

        internal virtual JFile GetFileFor(string fileName)
        {
            return new JFile(M_directory, fileName);
        }

        /// <summary>
        /// Tries the collection name followed by an increasing counter until a name is free in both
        /// this version and the old one. For example, with name "s" and index 3 when "s3" is held
        /// by the old version, it returns "s4" and leaves the index at 5. A returned name is only
        /// marked in use once AddFile runs.
        /// </summary>
        private string GetNextFileName()
        {
            int iters = 0;
            while (iters < ITERATION_LIMIT)
            {
                string candidate = Support.ToString(M_name) + M_fileIndex++;
                if (!M_filesInUse.Contains(candidate) && (M_oldVersion == null || !M_oldVersion.M_filesInUse.Contains(candidate)))
                {
                    return candidate;
                }
                iters++;
            }
            string msg = "No free file found for collection " + Support.ToString(M_name) + " after " + iters
                + "iterations. Directory is " + Support.ToString(M_directory);
            Logger.Log(Level.SEVERE, msg);
            throw new System.InvalidOperationException(msg);
        }

        /// <summary>
        /// Serves as the uri finder while a document and its references are loaded. The first uri
        /// requested becomes the top file, and every later uri becomes a direct include of that top
        /// file.
        /// </summary>
        internal class CollectorImpl : PersistentFileCollector, XSUriFinder
        {
            private FileCollectionImpl _AP_this;
            internal XSUriFinder M_delegateFinder;
            internal JTreeMap M_newFiles;
            internal FileImpl M_topFile;
            /// <summary>
            /// Set when an include conflicts with a version the top file already holds; AcceptFiles
            /// then does nothing.
            /// </summary>
            internal bool M_bad;
            internal bool M_accepted;

            internal CollectorImpl(FileCollectionImpl _AP_this, XSUriFinder defaultFinder)
            {
                this._AP_this = _AP_this;
                M_newFiles = new JTreeMap();
                M_bad = false;
                M_accepted = false;
                if (defaultFinder != null)
                {
                    M_delegateFinder = defaultFinder;
                }
                else
                {
                    M_delegateFinder = XSSchemaFactory.GetDefaultUriFinder();
                }
            }

            public virtual XSUriFinder GetUriFinder()
            {
                return this;
            }

            /// <summary>
            /// Writes each newly fetched file to disk and registers it in the collection. An
            /// IOException marks the top file bad and stops it from being registered as top-level,
            /// although files written before the failure stay registered. When the collector is bad
            /// or nothing was requested, M_accepted stays false and Cleanup later releases the
            /// buffers.
            /// </summary>
            public virtual void AcceptFiles()
            {
                if (!M_bad && M_topFile != null)
                {
                    bool writeFailed = false;
                    IJIterator iter = M_newFiles.Values().Iterator();
                    while (iter.HasNext())
                    {
                        FileImpl file = (FileImpl)iter.Next();
                        try
                        {
                            file.WriteFile();
                            _AP_this.AddFile(file);
                            _AP_this.M_currentFiles.Put(file.GetUri(), file);
                        }
                        catch (System.IO.IOException)
                        {
                            M_topFile.SetBad();
                            writeFailed = true;
                        }
                    }
                    // An existing top-level entry with the same uri is kept, not replaced.
                    if (!writeFailed && _AP_this.M_toplevel.Get(M_topFile.GetUri()) == null)
                    {
                        _AP_this.M_toplevel.Put(M_topFile.GetUri(), M_topFile);
                        _AP_this.M_currentFiles.Put(M_topFile.GetUri(), M_topFile);
                    }
                    M_accepted = true;
                }
            }

            /// <summary>
            /// Looks in files already accepted in this version first, then in this collector's own
            /// fetches, and only then fetches through the delegate finder, which gives the file a
            /// fresh local name and this version number. A version conflict marks the collector bad
            /// instead of throwing, and loading continues.
            /// </summary>
            public virtual JInputStream GetInputStream(string uri)
            {
                FileImpl file = _AP_this.GetCurrentFile(uri);
                if (file == null)
                {
                    file = (FileImpl)M_newFiles.Get(uri);
                    if (file == null)
                    {
                        JInputStream inpStrm = M_delegateFinder.GetInputStream(uri);
                        file = new FileImpl(_AP_this, uri, _AP_this.M_version, _AP_this.GetNextFileName(), inpStrm);
                        M_newFiles.Put(uri, file);
                    }
                }
                if (M_topFile is null)
                {
                    M_topFile = file;
                }
                else
                {
                    try
                    {
                        M_topFile.AddInclude(file);
                    }
                    catch (PersistentFileVersionException)
                    {
                        M_bad = true;
                    }
                }
                // Returns the buffered content rewound to its start, or a file stream once the
                // file has been written.
                return file.GetInputStream();
            }

            /// <summary>
            /// Only unaccepted collectors close their buffers; accepted files already closed theirs
            /// in WriteFile.
            /// </summary>
            internal virtual void Cleanup()
            {
                if (!M_accepted)
                {
                    IJIterator iter = M_newFiles.Values().Iterator();
                    while (iter.HasNext())
                    {
                        FileImpl file = (FileImpl)iter.Next();
                        file.Cleanup();
                    }
                }
            }
        }
    }
}

namespace BrileRix.AgentNS.Storage.Impl
{
    using DOM = BrileRix.Xmlaccess.Xml.DOM;


    /// <summary>
    /// One stored document: its id, its local file name and its includes keyed by uri. Content is
    /// held in memory until WriteFile and read from the directory afterwards.
    /// </summary>
    public class FileImpl : PersistentFile
    {
        internal FileCollectionImpl M_owner;
        /// <summary>
        /// Buffered content; null after WriteFile and for entries read from an index document.
        /// </summary>
        internal BrileRix.Util.RewindableStream M_strm;
        private PersistentFileId M_id;
        private string M_fileName;
        private JTreeMap M_includes = new JTreeMap();
        private bool M_bad;

        public FileImpl(FileCollectionImpl collection, string url, int version, string docName, JInputStream strm)
        {
            M_id = new PersistentFileId(url, version);
            M_fileName = docName;
            M_owner = collection;
            SetInputStream(strm);
        }

        /// <summary>
        /// Entries read from an index carry no stream, so GetInputStream reads them from their
        /// local file.
        /// </summary>
        internal FileImpl(FileCollectionImpl collection, Digester digester, XmlElement fileElm)
        {
            string uri = digester.GetRequiredAttr(fileElm, null, FileCollectionImpl.URI_TAG, "uri attr");
            JInteger versionObj = digester.GetRequiredIntegerAttr(fileElm, null, FileCollectionImpl.VERSION_TAG, "version attr");
            int version = 0;
            if (versionObj != null)
            {
                version = versionObj.IntValue();
            }
            M_id = new PersistentFileId(uri, version);
            M_fileName = digester.GetRequiredAttr(fileElm, null, FileCollectionImpl.FILENAME_TAG, "version attr");
            M_owner = collection;
        }

        public virtual PersistentFileId GetId()
        {
            return M_id;
        }

        public virtual string GetUri()
        {
            return M_id.GetUri();
        }

        public virtual int GetVersion()
        {
            return M_id.GetVersion();
        }

        public virtual IJCollection GetIncludes()
        {
            return M_includes.Values();
        }

        /// <summary>
        /// Including the same uri again with the same version does nothing and keeps the first
        /// file; a different version throws PersistentFileVersionException.
        /// </summary>
        public virtual void AddInclude(PersistentFile file)
        {
            PersistentFile previous = (PersistentFile)M_includes.Get(file.GetUri());
            if (previous != null)
            {
                if (previous.GetVersion() != file.GetVersion())
                {
                    throw new PersistentFileVersionException("Incompatible version " + file.GetVersion()
                        + " of file " + Support.ToString(file.GetUri())
                        + " included into file " + Support.ToString(GetUri()) + ". This file already includes version "
                        + previous.GetVersion());
                }
            }
            else
            {
                M_includes.Put(file.GetUri(), file);
            }
        }

        public virtual PersistentFile FindInclude(string url)
        {
            return (PersistentFile)M_includes.Get(url);
        }

        public virtual XSUriFinder GetFinder()
        {
            return new FileImpl.FileImplFinder(this);
        }

        /// <summary>
        /// The buffer is rewound before every return, so repeated reads each see the whole content.
        /// </summary>
        public virtual JInputStream GetInputStream()
        {
            if (M_strm != null)
            {
                M_strm.Rewind(true);
                return M_strm;
            }
            else if (M_fileName != null)
            {
                return new JFileInputStream(M_owner.GetFileFor(M_fileName));
            }
            else
            {
                throw new System.IO.IOException("FileImpl - no document or stream available");
            }
        }

        /// <summary>
        /// The fetched stream is read whole and closed at once, so its connection is free for the
        /// next file fetched from the same host. Close is ignored on the wrapper, so a reader
        /// closing the stream does not discard the buffer needed for the next read or for
        /// WriteFile.
        /// </summary>
        internal virtual JInputStream SetInputStream(JInputStream strm)
        {
            M_strm = new BrileRix.Util.RewindableStream(strm == null ? null : new JByteArrayInputStream(BrileRix.Util.FileUtil.CopyToBytes(strm, true)), true);
            M_strm.SetIgnoreClose(true);
            return M_strm;
        }

        internal virtual string GetFileName()
        {
            return M_fileName;
        }

        /// <summary>
        /// Copies the buffer to the local file in 4096-byte blocks until Read returns -1. It then
        /// really closes the buffer and drops it, so later reads come from disk. A second call
        /// throws InvalidOperationException because the buffer is gone.
        /// </summary>
        internal virtual void WriteFile()
        {
            if (M_strm is null)
            {
                throw new System.InvalidOperationException("m_strm null for writeFile.");
            }
            M_strm.Rewind(false);
            JFileOutputStream output = new JFileOutputStream(M_owner.GetFileFor(M_fileName));
            byte[] buffer = new byte[4096];
            int length;
            while ((length = M_strm.Read(buffer, 0, 4096)) != -1)
            {
                output.Write(buffer, 0, length);
            }
            output.Close();
            M_strm.SetIgnoreClose(false);
            M_strm.Close();
            M_strm = null;
        }

        internal virtual void SetBad()
        {
            M_bad = true;
        }

        /// <summary>
        /// Writes the uri, version and fileName attributes, which are exactly what the
        /// index-reading constructor reads back.
        /// </summary>
        public virtual void CreateElement(XmlElement parent)
        {
            XmlElement file = DOM.CreateChildElement(parent, BrileRix.Wsutility.Constants.AP_NAMESPACE, BrileRix.Wsutility.Constants.AP_PREFIX, FileCollectionImpl.FILE_TAG);
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(file, FileCollectionImpl.URI_TAG, M_id.GetUri());
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(file, FileCollectionImpl.VERSION_TAG, "" + M_id.GetVersion());
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(file, FileCollectionImpl.FILENAME_TAG, M_fileName);
        }

        /// <summary>
        /// Always writes an includes element, even an empty one, and lists only direct includes,
        /// matching the flat structure ProcessIncludes reads.
        /// </summary>
        public virtual void CreateIncludeElement(XmlElement parent)
        {
            XmlElement refelm = CreateRefElement(parent);
            XmlElement include = DOM.CreateChildElement(refelm, BrileRix.Wsutility.Constants.AP_NAMESPACE, BrileRix.Wsutility.Constants.AP_PREFIX, FileCollectionImpl.INCLUDES_TAG);
            IJIterator iter = M_includes.Values().Iterator();
            while (iter.HasNext())
            {
                FileImpl incl = (FileImpl)iter.Next();
                incl.CreateRefElement(include);
            }
        }

        private XmlElement CreateRefElement(XmlElement parent)
        {
            XmlElement refelm = DOM.CreateChildElement(parent, BrileRix.Wsutility.Constants.AP_NAMESPACE, BrileRix.Wsutility.Constants.AP_PREFIX, FileCollectionImpl.FILE_REF_TAG);
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(refelm, FileCollectionImpl.URI_TAG, M_id.GetUri());
            BrileRix.System_Mappings.Xml_Mappings.XmlElement.setAttribute(refelm, FileCollectionImpl.VERSION_TAG, "" + M_id.GetVersion());
            return refelm;
        }

        internal virtual void Cleanup()
        {
            if (M_strm != null)
            {
                try
                {
                    // Ignore-close has to be switched off first, or Close would have no effect.
                    M_strm.SetIgnoreClose(false);
                    M_strm.Close();
                }
                catch (System.IO.IOException)
                {
                }
            }
        }

        /// <summary>
        /// Resolves only the file's own uri and the uris of its direct includes; any other uri
        /// returns null, so loading from a stored file sees just that set.
        /// </summary>
        internal class FileImplFinder : XSUriFinder
        {
            private FileImpl _AP_this;

            public virtual JInputStream GetInputStream(string uri)
            {
                if (uri.Equals(_AP_this.M_id.GetUri()))
                {
                    return _AP_this.GetInputStream();
                }
                else
                {
                    FileImpl include = (FileImpl)_AP_this.M_includes.Get(uri);
                    if (include != null)
                    {
                        return include.GetInputStream();
                    }
                    else
                    {
                        return null;
                    }
                }
            }

            internal FileImplFinder(FileImpl _AP_this)
            {
                this._AP_this = _AP_this;
            }
        }
    }
}
