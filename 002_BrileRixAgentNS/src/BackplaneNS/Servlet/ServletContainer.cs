/*
 * Adapts a servlet context to the agent's container interfaces. It says where logs and persistent
 * data go, reads and writes stored documents through an optional PersistentStorage, and locates
 * module descriptors among the web application's resources. Storage is provided after construction
 * through SetStorage. Until then, document reads return null, writes are dropped and
 * GetPersistentDirectory throws. GetStorageDirectory derives a data directory from the servlet
 * context, caches it, and fills in AppName when none was given.
 */
using System.Xml.Schema;
using BrileRix.AgentNS.Storage;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Net;
using BrileRix.Framework.Servlet;
using BrileRix.Framework.Util;

using BrileRix.Xmlaccess.Xml;
using BrileRix.Protocol;
using BrileRix.Util.Text;
using BrileRix.Wsutility.Messaging.Transports.Http.Servlet;
using BrileRix.Wsutility.Wsdl;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Soap;
using BrileRix.Xmlaccess.Utils;
using BrileRix.Modman;
using BrileRix.Modman.Finders;
using BrileRix.Modman.Resources;

namespace BrileRix.AgentNS.BackplaneNS.Servlet
{
    /**
    * This class serves as a container for all Backplane deployments. In time, it will
    * contain more features.
    */
    public class ServletContainer: Container, ModmanContainer
    {

    internal IJServletContext Context;
    internal AgentType AgentType;
    internal PersistentStorage Storage;
    internal string AppName;

    /// <summary>
    /// Null or empty means not yet resolved, so GetStorageDirectory repeats its search on every
    /// call until it finds a usable directory.
    /// </summary>
    internal string StorageDirectory;

    /** A hint to the URL being read */
    internal string AboutToReadURL;

    public ServletContainer(
            IJServletContext ctx,
            AgentType agentType,
            string appName,
            string sDirectory)
    {
        Context = ctx;
        AgentType = agentType;
        AppName = appName;
        StorageDirectory = sDirectory;
    }


    public virtual void SetStorage(PersistentStorage storage) {
        Storage = storage;
    }





    /// <summary>
    /// Falls back to the system temporary directory when no storage directory can be derived.
    /// </summary>
    public virtual string GetLogDirectory() {
        string dir = GetStorageDirectory();
        if (dir == null) {
            dir = JSystem.GetProperty("java.io.tmpdir");
        }
        return dir;
    }

    /// <summary>
    /// Throws NotSupportedException when SetStorage has not supplied storage.
    /// </summary>
    public virtual string GetPersistentDirectory() {
        if (Storage != null) {
            return Storage.GetPersistentDirectory();
        } else throw new System.NotSupportedException();
    }

    public virtual void Log(BrileRix.AgentNS.BackplaneNS.Intrinsics.LogRecord rec) {
        Context.Log(rec.GetMessageString());
    }

    public virtual AgentType GetAgentType() {
        return AgentType;
    }

    public virtual BrileRix.Xmlaccess.DocumentInstance GetDocument(string name) {
        if (Storage == null) {
            return null;
        } else return Storage.GetDocument(name);
    }

    public virtual void PutDocument(string name, BrileRix.Xmlaccess.DocumentInstance doc) {
        if (Storage == null) {
            return;
        } else Storage.PutDocument(name, doc);
    }

    public virtual void PutDocument(string name, System.Xml.XmlNode doc) {
        if (Storage == null) {
            return;
        } else Storage.PutDocument(name, doc);
    }








    internal virtual string GetStorageDirectory() {
        if (StorageDirectory == null || StorageDirectory.Length == 0) {
            // see if the context knows about a directory
            StorageDirectory = null;

            // When the context has no real path for the web root, the container's temp directory
            // attribute is used as the starting point instead.
            string realPath = Context.GetRealPath("/");

            JFile tempDir;
            if (realPath == null) {
                tempDir = (JFile) Context.GetAttribute(
                        "javax.servlet.context.tempdir");
            }
            else {
                    // CR34948
                tempDir = new JFile(Context.GetRealPath("/"));
            }
            if (tempDir != null && tempDir.Exists()) {
                // Without a configured name, the located directory's own name becomes AppName and
                // also names the data subdirectory.
                if (AppName == null) {
                    AppName = tempDir.GetName();
                }
                // Goes up two levels from the located directory and puts data under brilerix/<app
                // name> there. For example, /srv/apps/site gives /srv/brilerix/site.
                BrileRix.Framework.IO.JFile dir2 = tempDir.GetParentFile();
                if (dir2 != null) {
                    dir2 = dir2.GetParentFile();
                }
                if (dir2 != null && dir2.Exists()) {
                    // This is so our data isn't deleted when the
                    // application server restarts.
                    JFile dir3 = new JFile(dir2,"brilerix");
                    JFile dir4 = new JFile(dir3, AppName);
                    // The directory is created only when the grandparent is writable, and it is
                    // used only if it then exists as a writable directory; otherwise
                    // StorageDirectory stays null.
                    if (!dir4.Exists() && dir2.CanWrite()) {
                        dir4.Mkdirs();
                    }
                    if (dir4.IsDirectory() && dir4.CanWrite()) {
                        StorageDirectory = dir4.ToString();
                    }
                 }
             }
        }

        // AppName becomes an empty string after the first call, so GetAppName can still return
        // null before GetStorageDirectory has run.
        if (AppName == null) {
            AppName = "";
        }
        return StorageDirectory;
    }

    public virtual JUrl GetAllModules() {
        return Context.GetResource("/WEB-INF/application/resources/allmodules.xml");
    }

    public virtual JUrl GetConfigurationLoader() {
        return Context.GetResource("/WEB-INF/application/resources/configurationLoader.apx");
    }

    public virtual void AboutToReadWSDL(string wsdlURL) {
        AboutToReadURL = wsdlURL;
    }






    // CR 31493.
    public virtual bool AllowRuntimeModuleChecks() {
        return true;
    }

    public virtual void AddContainerModuleFinders(
            ModelLoader loader, ErrorList errs)
    {
        // Registers one finder that reads modules from the servlet's own resources.
        loader.AddModuleFinder(
                new ServletModuleFinder(this));
    }

    public virtual PersistentStorage GetPersistentStorage() {
        return Storage;
    }

    public virtual string GetAppName() {
        return AppName;
    }


    internal class ServletModuleFinder
        : ModmanModuleFinder
    {
        private ServletContainer _AP_this;

        internal ServletModuleFinder(ServletContainer _AP_this)
        {
            this._AP_this = _AP_this;
        }

        public virtual string GetSourceName() {
            return "container stuff";
        }

        /// <summary>
        /// Prefers the application's allmodules.xml resource; only when that resource is absent
        /// does it search with ServicesResourceModuleFinder for com.brilerix.modules.xml.
        /// </summary>
        public virtual void FindModules(IJCollection found) {
            JUrl url = _AP_this.GetAllModules();
            if (url != null) {
                found.Add(new URLResource(url));
            } else {
                ModmanModuleFinder f = new ServicesResourceModuleFinder(
                    "com.brilerix.modules.xml",
                    this.GetType());
                f.FindModules(found);
            }
        }
    }
}
}
