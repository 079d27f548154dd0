/*
 * Builds and keeps one process-wide container model, chosen from the server type that the
 * request's driver context reports, and can persist that model to a file through a serializer that
 * listens for model events. KomContainerFactory.Create picks an implementation class name and
 * constructs it by reflection with the KomContainerInfo. It then either swaps in a model loaded by
 * KomSerializer or runs Discover, and finally registers the serializer so later model events
 * rewrite the file. Factory and serializer share static state: the single Container and Serializer
 * fields, plus the serializer's single instance and file name, so SetSerializer has to run before
 * Create for persistence to apply. The rest of the code splits '|'-separated identifiers, forwards
 * to the metrics cache, builds query criteria that render as nested XML elements, and implements
 * exchanges and logs tied to a web service and its deployment's agent.
 */
using System;
using BrileRix.Awpx.Page;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Metadata;
using BrileRix.Metadata.Impl;
using BrileRix.Products.Deved.Model.Impl;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Products.Deved.Model
{
    #region KomContainerFactory class

    /// <summary>
    /// Factory for generating new instances of KomContainer.
    /// </summary>

    public class KomContainerFactory
    {
        // The class that contains the actual container implementation
        private const string CONTAINER_CLASSNAME_TOMCAT_AXIS = "com.brilerix.products.deved.model.impl.tomcataxis.TomcatAxisContainer";
        /// <summary>
        /// These two class names are plain strings that ReflectionSupport.ClassForName resolves at
        /// runtime. The IIS, Cassini and simple names below come from typeof, so they are
        /// assembly-qualified names of types this code references directly.
        /// </summary>
        private const string CONTAINER_CLASSNAME_WEBSPHERE = "com.brilerix.products.deved.model.impl.websphere.WebSphereContainer";
        
        /// <summary>
        /// The single shared container. Create fills it once and later calls return it unchanged,
        /// CreateSimpleContainer overwrites it, and ResetContainer clears it so the next Create
        /// builds a new one.
        /// </summary>
        private static KomContainer Container = null;

        // debug method: Force the use of the simple container for running
        // tests on production code
        public static bool DEBUG_USE_SIMPLE_CONTAINER = false;

        private static readonly string CONTAINER_CLASSNAME_SIMPLE
            = typeof(Impl.Simple.SimpleContainer).AssemblyQualifiedName;
        
        private static readonly string CONTAINER_CLASSNAME_IIS
            = typeof(Impl.Iis.IISContainer).AssemblyQualifiedName; 
        
        private static readonly string CONTAINER_CLASSNAME_CASSINI
            = typeof(Impl.Cassini.CassiniContainer).AssemblyQualifiedName;

        /// <summary>
        /// Set through SetSerializer. While it is null, Create neither loads a stored model nor
        /// registers a listener, so nothing is written to disk.
        /// </summary>
        private static KomSerializer Serializer = null;

        /// <summary>
        /// Returns the shared container, building it on the first successful call: choose a class,
        /// construct it, then load a stored model or run Discover, then attach the serializer. Any
        /// failure clears Container and surfaces as KomDiscoveryException.
        /// </summary>
        public static KomContainer Create(KomContainerInfo containerInfo)
        {
            // The lock on the factory type is also taken by CreateSimpleContainer, so two threads
            // calling Create cannot both see a null Container and build two models.
            lock (typeof (KomContainerFactory))
            {
                try
                {
                    // Once a container exists, the containerInfo argument is ignored and the
                    // existing model is returned.
                    if (Container == null)
                    {
                        // The class that contains the actual container implementation
                        string klassname;
                        KomLogger.GetLogger().Info("Creating a Container from " + Support.ToString(containerInfo));
                        klassname = null;
                        // cinfo is the server description from the driver context, and the
                        // container-type checks below read it.
                        AwpxContainerInfo cinfo = 
                            ((containerInfo == null)
                             ) ? null : containerInfo.GetDriverContext().GetContainerInfo();
                        // The debug flag takes precedence over the detected server type.
                        if (DEBUG_USE_SIMPLE_CONTAINER)
                        {
                            klassname = CONTAINER_CLASSNAME_SIMPLE;
                        }
                        else
                        {
                            // Types are tested in a fixed order (Tomcat, IIS, WebSphere, Cassini)
                            // and the first match wins.
                            if (cinfo.IsContainerType("Tomcat"))
                            {
                                klassname = CONTAINER_CLASSNAME_TOMCAT_AXIS;
                            }
                            else
                            {
                                if (cinfo.IsContainerType("IIS"))
                                {
                                    klassname = CONTAINER_CLASSNAME_IIS;
                                }
                                else
                                {
                                    if (cinfo.IsContainerType("WebSphere"))
                                    {
                                        klassname = CONTAINER_CLASSNAME_WEBSPHERE;
                                    }
                                    else
                                    {
                                        if (cinfo.IsContainerType("Cassini"))
                                        {
                                            klassname = CONTAINER_CLASSNAME_CASSINI;
                                        }
                                        else
                                        {
                                            // An unrecognised type falls into the outer catch,
                                            // which turns it into a KomDiscoveryException and
                                            // leaves Container null.
                                            throw new Exception("Unsupported container [" +
                                                                Support.ToString(cinfo)
                                                                + "]");
                                        }
                                    }
                                }
                            }
                        }
                        Type klass = ReflectionSupport.ClassForName(klassname);
                        Type[] paramTypes = new Type[]{typeof(KomContainerInfo)};
                        // The chosen class is looked up by its constructor taking a single
                        // KomContainerInfo, and that constructor receives the caller's
                        // containerInfo unchanged.
                        System.Reflection.ConstructorInfo constructor = ReflectionSupport.GetConstructor(klass,paramTypes);
                        object[] args = new Object[]{containerInfo};
                        Container =
                            (KomContainer) constructor.Invoke(args);
                        if (Serializer != null)
                        {
                            // A stored model is tried only when the serializer's file exists, is a
                            // regular file and is not empty.
                            if (Serializer.IsSerialized())
                            {
                                try
                                {
                                    KomLogger.GetLogger().Info("Loading the model from file [" + Support.ToString(KomSerializer.GetSerializerFilename()) +
                                                               "]");

                                    // On success the freshly constructed container is dropped in
                                    // favour of the loaded one, and Discover is skipped.
                                    Container = Serializer.Load(containerInfo);
                                    if (Container != null)
                                    {
                                        // Storing right away rewrites the file from the loaded
                                        // model, and the listener then rewrites it on later model
                                        // events.
                                        Serializer.Store();
                                        Container.AddListener(Serializer);

                                        return Container;
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failed load is only logged. Container still holds the
                                    // reflectively built instance, which then goes through
                                    // Discover below as if no file existed.
                                    KomLogger.GetLogger().Info("Failed to load the model from file [" + Support.ToString(KomSerializer.GetSerializerFilename()) +
                                                               "] -- " + Support.ToString(e.ToString()));
                                }
                            }
                        }

                        // Discover runs only when no stored model was returned above.
                        Container.Discover();

                        if (Serializer != null)
                        {
                            // The first Store happens before the listener is attached, so the file
                            // reflects the discovered model even if no event ever fires.
                            Serializer.Store();
                            Container.AddListener(Serializer);
                        }
                    }
                }
                catch (Exception e)
                {
                    // Clearing Container lets a later Create retry from scratch. The caller
                    // receives a KomDiscoveryException whose message is the full ToString text of
                    // the original exception.
                    Container = null;
                    KomDiscoveryException kde = new KomDiscoveryException(e.ToString());
                    
                    if (kde == e)
                    {
                        throw;
                    }
                    
                    throw kde;
                }

                return Container;
            }
        }

        // Check if the container is cassini or not
        public static bool IsCassiniContainer()
        {
            // Returns false rather than throwing when no container exists yet or it carries no
            // KomContainerInfo. Otherwise it asks the same driver-context server info that Create
            // used to pick the class.
            KomContainer container = GetContainer();
            if ( container == null || container.GetContainerInfo() == null)
                return false;          
            AwpxContainerInfo containerInfo = 
              container.GetContainerInfo().GetDriverContext().GetContainerInfo();
            return containerInfo.IsContainerType("Cassini");
        }
        
        // Check if the container is iis or not
        public static bool IsIISContainer()
        {
            // Same null checks as IsCassiniContainer, but it tests for the IIS type.
            KomContainer container = GetContainer();
            if ( container == null || container.GetContainerInfo() == null)
                return false;          
            AwpxContainerInfo containerInfo = 
              container.GetContainerInfo().GetDriverContext().GetContainerInfo();
            return containerInfo.IsContainerType("IIS");
        }

        /// <summary>
        /// Under the factory lock, replaces any existing container unconditionally and runs
        /// Discover. Unlike Create, it takes no KomContainerInfo, does not consult the serializer
        /// and registers no listener.
        /// </summary>
        public static KomContainer CreateSimpleContainer()
        {
            lock (typeof (KomContainerFactory))
            {
                Container = new Impl.Simple.SimpleContainer();
                Container.Discover();

                return Container;
            }
        }

        /// <summary>
        /// Returns null before Create or CreateSimpleContainer succeeds, and after ResetContainer.
        /// </summary>
        public static KomContainer GetContainer()
        {
            return Container;
        }

        public static void ResetContainer()
        {
            // Only the reference is cleared, so the next Create builds, loads or discovers a new
            // model.
            Container = null;
        }

        public static bool IsSimpleContainer()
        {
            // True for SimpleContainer or a subclass, whether it came from CreateSimpleContainer
            // or from Create under the debug flag.
            return Container != null && ( (Container) is
                                                Impl.Simple.SimpleContainer);
        }

        /// <summary>
        /// Must be called before Create for the model to be loaded from or stored to a file. A
        /// serializer set afterwards is not attached to a container that already exists.
        /// </summary>
        public static void SetSerializer(KomSerializer setTo)
        {
            Serializer = setTo;
        }

        /// <summary>
        /// Forwards the path to SimpleContainer's static SetModelFile.
        /// </summary>
        public static void SetSimpleContainerModelFile(String setTo)
        {
            Impl.Simple.SimpleContainer.SetModelFile(setTo);
        }
    } // class KomContainerFactory
    #endregion // class KomContainerFactory
}

namespace BrileRix.Products.Deved.Model
{
    #region KomContainerInfo class

    /// <summary>
    /// Class used to create a Container via the KomContainerFactory
    /// </summary>

    [Serializable]
    public class KomContainerInfo
    {

        /// <summary>
        /// All five fields are set only by the constructor, and GetRootUrl assembles a URL from
        /// Scheme, ServerName and Port.
        /// </summary>
        private string Scheme;
        private string ServerName;
        private int Port;
        private string RootDirectory;
        private AwpxRequestDriverContext Context;

        /// <summary>
        /// The server name is always "localhost" here, whatever host the request named. Scheme,
        /// port, root directory and driver context come from the request.
        /// </summary>
        public KomContainerInfo(AwpxRequestContext requestContext)
            : this(requestContext.GetRootDirectory(),
                   requestContext.GetScheme(),
                   "localhost",
                   requestContext.GetServerPort(),
                   requestContext.GetDriverContext())
        {
        }

        public KomContainerInfo(String rootDir,
                                String scheme,
                                String serverName,
                                int port,
                                AwpxRequestDriverContext context)
        {
            RootDirectory = rootDir;
            Scheme = scheme;
            ServerName = serverName;
            Port = port;
            Context = context;
        }

        public virtual String GetRootDirectory()
        {
            return RootDirectory;
        }

        public virtual String GetScheme()
        {
            return Scheme;
        }

        public virtual String GetServerName()
        {
            return ServerName;
        }

        public virtual int GetPort()
        {
            return Port;
        }

        public virtual AwpxRequestDriverContext GetDriverContext()
        {
            return Context;
        }

        public virtual String GetRootUrl()
        {
            System.Text.StringBuilder
                url = new System.Text.StringBuilder(128);
            url.Append(Scheme);
            url.Append("://");
            url.Append(ServerName);
            if (((Port != 80) &&
                 Scheme.ToLower().Equals("http")) ||
                ((Port != 443) &&
                 Scheme.ToLower().Equals("https")))
            {
                url.Append(':');
                url.Append(Port);
            }
            url.Append('/');

            return url.ToString();
        }

        public override String ToString()
        {
            System.Text.StringBuilder buf = new System.Text.StringBuilder();
            buf.Append("KomContainerInfo = {");
            // Context must be non-null here, since the server info is read from it.
            StringBufferSupport.Append(buf.Append("ServerInfo=["), Context.GetContainerInfo()).Append("] ");
            buf.Append("rootUrl=[").Append(GetRootUrl()).Append("] ");
            buf.Append("rootDirectory=[").Append(RootDirectory).Append("]}");

            return buf.ToString();
        }
    } // class KomContainerInfo

    #endregion // class KomContainerInfo
}

namespace BrileRix.Products.Deved.Model
{
	#region KomDiscoveryException class
    /// <summary>
    /// Thrown when discovering the container model fails.
    /// </summary>

    [Serializable]
	public class KomDiscoveryException : Exception{

        public KomDiscoveryException(){
        }
        
        /// <summary>
        /// The factory builds this from the full ToString text of the underlying failure, so the
        /// message includes that exception's stack trace.
        /// </summary>
        public KomDiscoveryException(String message):
            base(message)
        {
        }
	} // class KomDiscoveryException
	#endregion // class KomDiscoveryException
}
namespace BrileRix.Products.Deved.Model
{
    #region KomListener class

    /// <summary>
    /// A Model event callback
    /// </summary>

    public abstract class KomListener_Constants
    {
        /// <summary>
        /// Event codes passed to KomListener.HandleEvent. KomSerializer treats every code the same
        /// way and uses it only in its log message.
        /// </summary>
        public const int MODELINIT_EVENT = 99;
        public const int MODELCHANGE_EVENT = 0;
        public const int SERVICE_MANAGEMENT_STATE_EVENT = 1;
        public const int DEPLOYMENT_MANAGEMENT_STATE_EVENT = 2;

    } // class KomListener

    #endregion // class KomListener
}

namespace BrileRix.Products.Deved.Model
{
    #region KomMetrics class

    /// <summary>
    /// An object that contains deved metrics data
    /// </summary>

    public abstract class KomMetrics_Constants
    {
        /// <summary>
        /// Buffer selectors that KomUtils.GetBufferName maps to the agent's buffer names. Any other
        /// value is rejected there.
        /// </summary>
        public const int SECONDS_BUFFER = 0;
        public const	int MINUTES_BUFFER = 1;
        public const	int HOURS_BUFFER = 2;
    } // KomMetrics_Constants

    #endregion // KomMetrics_Constants

}
namespace BrileRix.Products.Deved.Model
{
    #region KomMetricsCacheAccessor class

    /// <summary>
    /// Allows access to the cached metrics.
    /// </summary>

    public class KomMetricsCacheAccessor
    {
        public const int ENTRY_AGE_LIMIT = 60000;

        public const int CACHED_BUFFER_ID = 1;

        /// <summary>
        /// Calls the cache's message-count lookup and discards the count, so its only effect is
        /// whatever that lookup does to the cached entry for this service.
        /// </summary>
        public static void Refresh(KomWebService webService)
        {
            Products.Deved.Model.Impl.KomMetricsCache.GetMessageCount(webService);
        }

        /// <summary>
        /// Each getter forwards straight to Impl.KomMetricsCache, and this class holds no state of
        /// its own.
        /// </summary>
        public static int GetMessageCount(KomWebService webService)
        {
            return Products.Deved.Model.Impl.KomMetricsCache.GetMessageCount(webService);
        }

        public static int GetFaultCount(KomWebService webService)
        {
            return Products.Deved.Model.Impl.KomMetricsCache.GetFaultCount(webService);
        }

        /// <summary>
        /// Same as the service overload, applied to a single operation.
        /// </summary>
        public static void Refresh(KomOperation operation)
        {
            Products.Deved.Model.Impl.KomMetricsCache.GetMessageCount(operation);
        }

        public static int GetMessageCount(KomOperation operation)
        {
            return Products.Deved.Model.Impl.KomMetricsCache.GetMessageCount(operation);
        }

        public static int GetFaultCount(KomOperation operation)
        {
            return Products.Deved.Model.Impl.KomMetricsCache.GetFaultCount(operation);
        }
        
        /// <summary>
        /// Private, so the class is used only through its static members.
        /// </summary>
        private KomMetricsCacheAccessor()
        {
        }
    } // KomMetricsCacheAccessor
    #endregion // KomMetricsCacheAccessor class
}
namespace BrileRix.Products.Deved.Model
{
	#region KomSerializationException class
    /// <summary>
    /// Thrown when serializing or loading the model fails.
    /// </summary>

    [Serializable]
	public class KomSerializationException : Exception{

        public KomSerializationException(){
        }

        /// <summary>
        /// Store and Load wrap underlying failures in this type, adding the file path and the
        /// original exception text.
        /// </summary>
        public KomSerializationException(String message):
            base(message)
        {
        }

	} // class KomSerializationException

	#endregion // class KomSerializationException
}
namespace BrileRix.Products.Deved.Model
{
    #region KomSerializer class

    /// <summary>
    /// an KomListener that will serialize the model.
    /// </summary>

    public sealed class KomSerializer : KomListener
    {
        /// <summary>
        /// Gets an instance of the serializer, if it exists, based on the serization filename, 
        /// otherwise creates a new one.
        /// </summary>
        /// <param name="serializationFilename">The serialization filename.</param>
        /// <returns>An instance of the serializer.</returns>

        public static KomSerializer GetSerializer(String serializationFilename)
        {
            // Only the first call creates the instance. Later calls return it and ignore their
            // argument, so the file name can be chosen only once per process.
            if (Instance == null)
            {
                Instance = new KomSerializer(serializationFilename);
            }

            return Instance;
        }

        ///<summary>
        /// Constructs a new serializer.
        ///</summary>
        ///<param name="serializationFilename">Name of the serializerfile.</param>

        private KomSerializer(String serializationFilename)
        {
            // The name is kept in a static field shared with GetSerializerFilename and every
            // instance method.
            SerializerFilename = serializationFilename;
        }

        ///<summary>
        /// Handles an event and serializes the model.
        ///</summary>
        ///<param name="event">The event.</param>
        ///<param name="o">The object.</param>

        public void HandleEvent(int @event, Object o)
        {
            // With no file name, events are ignored instead of failing.
            if (SerializerFilename == null)
            {
                return;
            }

            try
            {
                if (KomLogger.IsFine())
                {
                    KomLogger.GetLogger().Fine("Serializing the model for event " + @event);
                }

                // Every event, whatever its code, rewrites the whole model. Only
                // KomSerializationException is caught and logged here, so a failed write does not
                // propagate back to the code that raised the event.
                Store();
            }
            catch (KomSerializationException kse)
            {
                KomLogger.GetLogger().Info("Model Serialization failed -- " +
                                           Support.ToString(kse.ToString()));
            }
        }

        /// <summary>
        /// Gets the serializer filename.
        /// </summary>
        /// <returns>The serializer filename.</returns>
        public static String GetSerializerFilename()
        {
            // Static; the factory reads it through the type when logging load attempts.
            return SerializerFilename;
        }
        
        ///<summary>
        /// Serializes the container model to the serializer file.
        ///</summary>
        public void Store()
        {
            // A null file name makes Store do nothing.
            if (SerializerFilename != null)
            {
                Store(SerializerFilename);
            }
        }

        private void Store(String filename)
        {
            BrileRix.Framework.IO.JFileOutputStream fos = null;
            // The file object is created before any I/O so its absolute path is available for log
            // and error messages.
            BrileRix.Framework.IO.JFile output = new BrileRix.Framework.IO.JFile(filename);

            if (KomLogger.IsFine())
            {
                KomLogger.GetLogger().Fine("Serializing the model to " + Support.ToString(output.GetAbsolutePath()));
            }

            try
            {
                byte[] toWrite;

                fos = new BrileRix.Framework.IO.JFileOutputStream(output);

                // Serializes the factory's shared container rather than an argument, so Store
                // writes whatever model GetContainer returns at that moment.
                toWrite = BrileRix.Util.SerializationUtil.Serialize(KomContainerFactory.GetContainer());

                fos.Write(toWrite);
            }
            catch (Exception e)
            {
                // Any failure opening, serializing or writing is rethrown as
                // KomSerializationException, carrying the absolute path and the original text.
                KomSerializationException kse =
                    new KomSerializationException("Error serializing the model to file [" +
                                                  Support.ToString(output.GetAbsolutePath()) +
                        "] -- " + Support.ToString(e.ToString()));

                if (kse == e)
                {
                    throw;
                }

                throw kse;
            }
            finally
            {
                // Flush and Close run whenever the stream was opened, including after a write
                // failure. An IOException here is wrapped the same way, and a throw from this
                // finally block replaces any exception already in flight.
                if (fos != null)
                {
                    try
                    {
                        fos.Flush();
                        fos.Close();
                    }
                    catch (System.IO.IOException ioe)
                    {
                        KomSerializationException kse =
                            new KomSerializationException("Error flushing or closing the serialized model file [" +
                                                          Support.ToString(output.GetAbsolutePath()) +
                                "] -- " + Support.ToString(ioe.ToString()));

                        if (kse == ((Exception) ioe))
                        {
                            throw;
                        }

                        throw kse;
                    }
                }

                if (KomLogger.IsFine())
                {
                    KomLogger.GetLogger().Fine("Model successfully written to " +
                                               Support.ToString(output.GetAbsolutePath()) + " (" +
                                               output.Length() + " bytes)");
                }
                
                
                // Besides the logger, each store also prints the path and byte count through
                // JSystem.Out, without any level check.
                BrileRix.Framework.Lang.JSystem.Out.Println("@@@@@@@@@@@@@ Model successfully written to " +
                                           Support.ToString(output.GetAbsolutePath()) + " (" +
                                           output.Length() + " bytes)");

                // Reassigns the static name with the path just used; for the public Store this is
                // the value it already held.
                SerializerFilename = filename;
            }
        }
        
        ///<summary>
        /// determines if a serialized model exists. Returns true if there is a model and its size
        /// is greater than 0.
        ///</summary>
        ///<returns></returns>
        public bool IsSerialized()
        {
            // Returns false for a missing path, a directory or an empty file, which makes Create
            // fall back to Discover.
            return IsSerialized(SerializerFilename);
        }

        // Returns true if the model serialized to a byte stream given on params
        // exists
        private bool IsSerialized(String filename)
        {
            BrileRix.Framework.IO.JFile check = new BrileRix.Framework.IO.JFile(filename);
            // All three checks must pass, so a zero-length file counts as no model.
            return check.Exists() && check.IsFile() && (check.Length() > 0);
        }
        
        ///<summary>
        /// Loads the serialized container from raw data.
        ///</summary>
        ///<returns></returns>
        public KomContainer Load(KomContainerInfo containerInfo)
        {
            // Reads from the single configured file and hands containerInfo to the restored
            // container's InitAfterDeserialize.
            return Load(SerializerFilename, containerInfo);
        }
        
        private KomContainer Load(String filename, KomContainerInfo containerInfo)
        {
            KomContainer container = null;

            BrileRix.Framework.IO.JFileInputStream fis = null;
            BrileRix.Framework.IO.JBufferedInputStream bis = null;
            BrileRix.Framework.IO.JFile input = new BrileRix.Framework.IO.JFile(filename);

            if (KomLogger.IsFine())
            {
                KomLogger.GetLogger().Fine("Load Model from " + Support.ToString(input.GetAbsolutePath()) +
                                           " (" + input.Length() + " bytes)");
            }

            try
            {
                byte[] toRead = null;

                fis = new BrileRix.Framework.IO.JFileInputStream(filename);
                bis = new BrileRix.Framework.IO.JBufferedInputStream(fis);
                // The buffer is sized from Available() and filled by a single Read call, and the
                // whole buffer is then passed to Deserialize.
                toRead = new byte[bis.Available()];
                bis.Read(toRead, 0, toRead.Length);

                // A null result is turned into an error, so a successful Load never returns null.
                container = (KomContainer)BrileRix.Util.SerializationUtil.Deserialize(toRead);
                if (container == null)
                {
                    throw new Exception("Deserializing the Container returned a NULL object");
                }
                ((Impl.KomContainerBase) container).InitAfterDeserialize(containerInfo);

                if (KomLogger.IsFine())
                {
                    KomLogger.GetLogger().Fine("Model successfully loaded from " +
                                               Support.ToString(input.GetAbsolutePath()) + " (" +
                                               input.Length() + " bytes)");
                }
            }
            catch (Exception e)
            {
                // Every failure in reading or restoring, the null case included, leaves as a
                // KomSerializationException that names the file.
                Exception original = e;
                KomSerializationException kse =
                    new KomSerializationException("Error reading the serialized model from file [" +
                                                  Support.ToString(input.GetAbsolutePath()) + "] -- " +
                                                  Support.ToString(e.ToString()));
                if (kse == original)
                {
                    throw;
                }

                throw kse;
            }
            finally
            {
                // Close the streams no matter what
                try
                {
                    // The buffered stream is closed first. The nested finally ensures the file
                    // stream's Close is still attempted if closing the buffered stream throws.
                    if (bis != null)
                    {
                        bis.Close();
                    }
                }
                catch (Exception e)
                {
                    Exception original = e;
                    KomSerializationException kse =
                        new KomSerializationException("Error closing the serialized model file -- " +
                                                      Support.ToString(e.ToString()));

                    if (kse == original)
                    {
                        throw;
                    }

                    throw kse;
                }
                finally
                {
                    try
                    {
                        if (fis != null)
                        {
                            fis.Close();
                        }
                    }
                    catch (Exception e)
                    {
                        Exception original = e;
                        KomSerializationException kse =
                            new KomSerializationException("Error closing the serialized model file -- " +
                                                          Support.ToString(e.ToString()));

                        if (kse == original)
                        {
                            throw;
                        }

                        throw kse;
                    }
                }
            }

            // Reached only after deserialization and InitAfterDeserialize have both succeeded.
            return container;
        }

        /// <summary>
        /// Both fields are static: one serializer and one file per process.
        /// </summary>
        private static KomSerializer Instance = null;
        private static String SerializerFilename = null;
    } // class KomSerializer
    #endregion // class KomSerializer
}
namespace BrileRix.Products.Deved.Model
{
    #region KomUtils class

    public class KomUtils
    {
        /// <summary>
        /// Identifiers take the form deployment|service|operation. The four parsers below split on
        /// this separator and read its current value on each call.
        /// </summary>
        public static string ID_SEPARATOR = "|";

        public static String GetBufferName(int bucket)
        {
            // Maps a KomMetrics_Constants bucket to the agent's buffer name. Any other value, e.g.
            // 3, throws ArgumentException.
            switch ( bucket )
            {
                case ( KomMetrics_Constants.SECONDS_BUFFER ):
                    return Impl.KomAgentImpl.SECONDS_BUFFER;
                case ( KomMetrics_Constants.MINUTES_BUFFER ):
                    return Impl.KomAgentImpl.MINUTES_BUFFER;
                case ( KomMetrics_Constants.HOURS_BUFFER ):
                    return Impl.KomAgentImpl.HOURS_BUFFER;
                default:
                    throw new ArgumentException
                        ( "Invalid bucket [" + bucket + "]" );
            }
        }
    
        public static String GetDeploymentName(String serviceId)
        {
            String result = null;

            if (serviceId != null) 
            {
                // Takes the text before the first separator, so "dep|svc" gives "dep". A null id
                // gives null.
                result = Framework.Lang.StringSupport.Substring(serviceId, 0, serviceId.IndexOf(ID_SEPARATOR));
            }

            return result;
        }

        public static String GetServiceName(String serviceId)
        {
            String result = null;

            if (serviceId != null) 
            {
                // Takes everything after the first separator: "dep|svc" gives "svc" and
                // "dep|svc|op" gives "svc|op". With no separator, IndexOf returns -1, so the whole
                // string comes back.
                result = serviceId.Substring(serviceId.IndexOf(ID_SEPARATOR) + 1);
            }

            return result;
        }

        public static String GetOperationName(String operationId)
        {
            String result = null;

            if (operationId != null) 
            {
                // Takes everything after the last separator, so "dep|svc|op" gives "op". With no
                // separator the whole string is returned.
                result = operationId.Substring(operationId.LastIndexOf(ID_SEPARATOR) + 1);
            }

            return result;
        }

        public static String GetServiceId(String operationId)
        {
            String result = null;

            if (operationId != null) 
            {
                // Takes the text before the last separator, the counterpart of GetOperationName:
                // "dep|svc|op" gives "dep|svc".
                result = Framework.Lang.StringSupport.Substring(operationId, 0, operationId.LastIndexOf(ID_SEPARATOR));
            }

            return result;
        }

        private KomUtils()
        {
        }
    } // KomUtils class

    #endregion // KomUtils class
}
namespace BrileRix.Products.Deved.Model.Log
{
    /// <summary>
    /// Abstract base class for log querying object elements
    /// </summary>
    public abstract class KomQueryObject 
    { 

        /// <summary>
        /// Renders the element as a string by letting the subclass write into a fresh XMLCreator.
        /// </summary>
        public override String ToString() 
        {
            XMLCreator                  xc = new XMLCreator(false);
            ToXML (xc);
            return xc.ToString();
        }
        /// <summary>
        /// Subclasses write their own element, and any nested ones, into the creator they are
        /// given.
        /// </summary>
        public abstract void ToXML(XMLCreator xc);

    }
}
namespace BrileRix.Products.Deved.Model.Log
{
    /// <summary>
    /// Abstract base class for representative log query criterion instances,
    /// translatable into equivalent XML.
    /// </summary>
    public abstract class KomQueryCriterion : KomQueryObject
    {
        /// <summary>
        /// Operands may be criteria or any other query object, so criteria nest into trees that
        /// render as nested elements.
        /// </summary>
        private KomQueryObject              _left;
        private KomQueryObject              _right;
        private String                      _op;
        
        protected internal KomQueryCriterion
            (KomQueryObject left,
             KomQueryObject right,
             String @operator) 
        {
            _left = left;
            _right = right;
            _op = @operator;
        }

        public override void ToXML(XMLCreator xc)
        {
            // Writes an element named by the operator with the left operand, then the right, as
            // children. EQCriterion(a, b) yields an ap:equals element holding a's XML followed by
            // b's.
            xc.BeginElement(_op);

            _left.ToXML(xc);
            _right.ToXML(xc);
        
            xc.EndElement();
        }
    }
}
namespace BrileRix.Products.Deved.Model.Log
{
    /// <summary>
    /// ANDing query criterion
    /// </summary>
    public class ANDCriterion : KomQueryCriterion
    {
        /// <summary>
        /// Both operands must be criteria, unlike the comparison criteria, which accept any query
        /// object.
        /// </summary>
        public ANDCriterion(KomQueryCriterion left, KomQueryCriterion right) : 
            base(left, right, "ap:and")
        { }
        
        /// <summary>
        /// A null or empty array gives null, null entries are skipped, and a lone non-null entry is
        /// returned unwrapped. More entries chain left-deep: [a, null, b, c] gives AND(AND(a, b),
        /// c), and an all-null array gives null.
        /// </summary>
        public static KomQueryCriterion Join(KomQueryCriterion[] array) 
        {
            if ( array == null || array.Length == 0 )
            {
                return null;
            }
            
            KomQueryCriterion result = null;

            for ( int i = 0; i < array.Length; i++ ) 
            {
                if ( array[i] != null )
                {
                    if ( result != null ) 
                    {
                        result = new ANDCriterion(result, array[i]);
                    }
                    else 
                    {
                        result = array[i];
                    }
                }
            }

            return result;
        }
    } // class ANDCriterion
}
namespace BrileRix.Products.Deved.Model.Log
{
    /// <summary>
    /// EQing query criterion
    /// </summary>
    public class EQCriterion : KomQueryCriterion
    {
        /// <summary>
        /// Like the comparison criteria below, it differs only in element name, with the left
        /// operand written first.
        /// </summary>
        public EQCriterion(KomQueryObject left, KomQueryObject right) : 
            base(left, right, "ap:equals")
        { }
    }
}
namespace BrileRix.Products.Deved.Model.Log
{
    /// <summary>
    /// Greater Or Equals query criterion
    /// </summary>
    public class GECriterion : KomQueryCriterion
    {
        /// <summary>
        /// Renders as ap:greaterOrEquals, keeping the left operand before the right.
        /// </summary>
        public GECriterion(KomQueryObject left, KomQueryObject right) :
            base(left, right, "ap:greaterOrEquals")
        { }        
    }
}
namespace BrileRix.Products.Deved.Model.Log
{
    /// <summary>
    /// Greater Than query criterion
    /// </summary>
    public class GTCriterion : KomQueryCriterion
    {
        /// <summary>
        /// Renders as ap:greaterThan, keeping the left operand before the right.
        /// </summary>
        public GTCriterion(KomQueryObject left, KomQueryObject right) : 
            base(left, right, "ap:greaterThan")
        { }        
    }
}
namespace BrileRix.Products.Deved.Model.Log.Impl
{
    /// <summary>
    /// Implementation of <see cref="KomExchange"/>
    /// </summary>
    public class KomExchangeImpl
    : OmExchangeImpl, KomExchange
    {
        /// <summary>
        /// The full identifiers are kept here, while the base class receives only the short names
        /// parsed from them, when it receives names at all.
        /// </summary>
        private String            _webServiceId;
        private String            _operationId;
        private KomLogImpl        _log;

        /// <summary>
        /// Reached only through the properties constructor below, so it passes no names, id or
        /// fault data to the base.
        /// </summary>
        private KomExchangeImpl(KomLogImpl   log,
        String              webServiceId,
        String              operationId,
        long                exchangeTime,
        long                elapsedTime,
        int                 responseType,
        KomMessageImpl      request,
        KomMessageImpl      response) : base(exchangeTime, elapsedTime, responseType, 
                                             request, response)
        {
            _log = log;
            _webServiceId = webServiceId;
            _operationId = operationId;
        }

        /// <summary>
        /// The base gets names extracted with KomUtils: webServiceId "dep|svc" and operationId
        /// "dep|svc|op" yield "svc" and "op".
        /// </summary>
        public KomExchangeImpl(KomLogImpl   log,
        String            webServiceId,
        String            operationId,
        String            id,
        long              exchangeTime,
        long              elapsedTime,
        int               responseType,
        String            faultCode,
        String            username,
        String            clientAddress,
        KomMessageImpl    request,
        KomMessageImpl    response) : base(KomUtils.GetServiceName(webServiceId), 
                                           KomUtils.GetOperationName(operationId),
                                           id,
                                           exchangeTime, elapsedTime,
                                           responseType, faultCode,
                                           username, clientAddress,
                                           request, response)
        {
            _log = log;
            _webServiceId = webServiceId;
            _operationId = operationId;
        }

        public KomExchangeImpl(KomLogImpl  log,
        String              webServiceId,
        String              operationId,
        JHashMap           properties,
                                     long                   exchangeTime,
                                     long                   elapsedTime,
                                     int                    responseType,
                                     KomMessageImpl    request,
                                     KomMessageImpl    response) : this(log, webServiceId, operationId, exchangeTime, elapsedTime, responseType, request, response)
        {
            // Properties are applied through the base class's SetProperties after base
            // construction has finished.
            SetProperties(properties);
        }

        protected internal virtual KomLogImpl GetLog()
        {
            return _log;
        }

        public virtual String GetWebServiceId()
        {
            return _webServiceId;
        }

        public virtual String GetOperationId()
        {
            return _operationId;
        }

        /// <summary>
        /// Returns the base class's request typed as KomMessage; the cast fails if the stored
        /// request is not one.
        /// </summary>
        public virtual KomMessage GetKomRequest()
        {
            return (KomMessage) GetRequest();
        }

        public virtual KomMessage GetKomResponse()
        {
            return (KomMessage) GetResponse();
        }

        /// <summary>
        /// Response type 1 is a fault (see KomQueryImpl.Execute).
        /// </summary>
        public virtual bool IsFault()
        {
            return GetResponseType() == 1;
        }

    } // class KomExchangeImpl

}
namespace BrileRix.Products.Deved.Model.Log.Impl
{
    /// <summary>
    /// Concrete implementation of a <see cref="KomLog"/>.
    /// </summary>
    [Serializable]
    public class KomLogImpl : KomLog
    {
        private KomWebServiceImpl _webService;
        /// <summary>
        /// Starts as LOG_LEVEL_UNKNOWN and, in the public constructor, is replaced by the agent's
        /// current level for this service.
        /// </summary>
        private int _logLevel = KomLog_Constants.LOG_LEVEL_UNKNOWN;

        #region Constructors
        public KomLogImpl(KomWebServiceImpl komWebService)
        {
            _webService = komWebService;
            // Construction queries the agent, so the service's deployment and its agent must
            // already be reachable.
            DetermineLogLevel();
        }

        /// <summary>
        /// Leaves no web service and an unknown level, and any method that reaches the agent needs
        /// _webService to be set.
        /// </summary>
        protected internal KomLogImpl()
        {
        }
        #endregion

        protected internal virtual KomWebServiceImpl GetWebServiceImpl()
        {
            return _webService;
        }

        #region Implementation of KomLog

        /// <summary>
        /// Executes a query and returns result
        /// </summary>
        /// <param name="query">Query to be executed.</param>
        /// <returns>Result of query.</returns>
        public virtual IJList Execute(KomQuery query)
        {
            // Ignores the query and always returns a new empty list.
            return new JArrayList();
        }

        /// <summary>
        /// Creates a query based on <see cref="KomQueryCriterion"/>
        /// </summary>
        /// <param name="criteria">Criteria of query.</param>
        /// <returns>Query.</returns>
        public virtual KomQuery CreateQuery(KomQueryCriterion criteria)
        {
            // The new query keeps a reference to this log.
            return new KomQueryImpl(criteria, this);
        }

        /// <summary>
        /// Creates a query with unconstrainted criteria
        /// </summary>
        /// <returns>Query.</returns>
        public virtual KomQuery CreateQuery()
        {
            return new KomQueryImpl(this);
        }

        /// <summary>
        /// Flush the log into the Metadata manager.
        /// </summary>
        public virtual void Flush()
        {
            // Flushing is skipped while the deployment is inactive. Otherwise the agent is asked
            // to flush under this log's name.
            if (GetWebServiceImpl().GetDeployment().IsActive())
            {
                GetAgent().FlushLog(GetName());
            }
        }

        /// <summary>
        /// Return the name of this instance.
        /// </summary>
        /// <returns>The name.</returns>
        public virtual String GetName()
        {
            // Derived from the web service's full name on each call rather than stored.
            return KomWebServiceImpl.GetLogName(_webService.GetFullName());
        }

        /// <summary>
        /// Returns current logging level of instance.
        /// </summary>
        /// <returns>Logging level.</returns>
        public virtual int GetLevel()
        {
            return _logLevel;
        }

        public virtual void SetLevel(int logLevel)
        {
            // Setting the current level again returns before contacting the agent.
            if (_logLevel == logLevel)
            {
                return;
            }

            switch (logLevel)
            {
                case KomLog_Constants.LOG_LEVEL_NONE:
                case KomLog_Constants.LOG_LEVEL_ALL:
                case KomLog_Constants.LOG_LEVEL_FAULTS_ONLY:
                    // The agent is updated before the field, so if sending the configuration
                    // throws, the stored level keeps its old value.
                    UpdateLogConfiguration(logLevel);
                    _logLevel = logLevel;
                    break;
                default:
                    // Any value outside these three throws ArgumentException and changes nothing.
                    throw new ArgumentException("Illegal log level setting: " +
                                                logLevel);
            }
        }
        #endregion

        protected internal virtual KomAgentImpl GetAgent()
        {
            // The agent is reached through the web service's deployment, which must be a
            // KomDeploymentBase for the cast to succeed.
            KomDeploymentBase deployment =
                (KomDeploymentBase) _webService.GetDeployment();
            return deployment.GetAgent();
        }

        public virtual void DetermineLogLevel()
        {
            // Overwrites the cached level with the agent's value, discarding any level recorded
            // locally.
            _logLevel = GetAgent().GetLogLevel(_webService.GetFullName());
        }

        private void UpdateLogConfiguration(int logLevel)
        {
            // Sends the new level keyed by the web service's full name.
            GetAgent().SendServiceConfiguration(_webService.GetFullName(),
                                                logLevel);
        }

    } // KomLogImp
}
