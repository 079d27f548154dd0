using System;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Broker;
using BrileRix.Util.Text;

namespace BrileRix.DataStore.Support
{
    /// <summary> Single point of access to the datastore for clients.
    /// Storing objects and creating new instances are supported; the other
    /// operations throw a <code>NotSupportedException</code>.
    /// </summary>
    public class DomainClient
    {
        /// <summary> Constant value representing an error status</summary>
        
        public const int STATUS_ERROR = - 1;
        /// <summary> Constant value representing the DataStore database is up to date</summary>
        
        public const int STATUS_UP_TO_DATE = 0;
        /// <summary> Constant value representing the DataStore database has no datastore
        /// tables
        /// </summary>
        
        public const int STATUS_NO_TABLE = 1;
        /// <summary> Constant value representing the DataStore database has tables but some
        /// need upgrade
        /// </summary>
        
        public const int STATUS_SCHEMA_NEED_UPGRADE = 2;

        /// <summary>  Broker instance used by the DomainClient </summary>
		private Broker.Broker _broker;
        
        /// <summary>
        /// These state fields are set only by _AP_Init in the code shown; GetConnected and
        /// GetConnectionError throw instead of reading them.
        /// </summary>
        private System.String _connectionError = null;
        private bool _initialized = false;
        private bool _isConnected = false;
        /// <summary> The XML namespace definitions.</summary>
        private BrileRix.Xmlaccess.Xml.Namespace _ns;
        
        /// <summary> Builds a map of the objects hashed on the specified field. Not supported.
        /// </summary>
        /// <param name="objs">The objects list to hash.
        /// </param>
        /// <param name="fieldName">The field to use as the hash key.
        /// </param>
        
        public static IJMap BuildMap(DObjects objs, System.String fieldName)
		{
			// Every unsupported member throws NotSupportedException rather than returning an empty
			// result, so callers find out at once.
			throw new System.NotSupportedException();
		}
		
		/// <summary>
		/// The constructor is private and nothing here creates an instance, so the broker is never
		/// assigned in the code shown.
		/// </summary>
		private DomainClient()
		{
			_AP_Init();
		}

        /// <summary> Add a new {@link com.brilerix.DataStore.Support.DObject} to the
        /// datastore.
        /// </summary>
        /// <param name="d">The {@link com.brilerix.DataStore.Support.DObject} to store.
        /// </param>
        /// <returns>the stored object.
        /// </returns>
        public virtual DObject Create(DObject d)
        {
            // Stores through the broker and returns the same instance passed in, not a copy.
            _broker.Store(d);
            return d;
        }
        
        /// <summary> Add a set of related {@link com.brilerix.DataStore.Support.DObjects} to the datastore as
        /// a unit.
        /// </summary>
        /// <param name="dobjs">a list of <code>DObject</code>s to be added to the
        /// database.
        /// </param>
        /// <returns>the stored objects.
        /// </returns>
        public virtual DObjects Create(DObjects dobjs)
        {
            // The whole list is handed to the broker in one call, and the same list is returned.
            _broker.Store(dobjs);
            return dobjs;
        }

        /// <summary> Do an Administrative operation. Not supported.
        /// </summary>
        /// <param name="op">an XML <code>operations</code> Document, in text</param>
        public virtual Xmlaccess.DocumentInstance DoAdmin(System.String op)
        {
            throw new System.NotSupportedException();
        }
        /// <summary> Do an Administrative operation with additional parameters. Not supported.
        /// </summary>
        /// <param name="op">an XML <code>operations</code> Document, in text</param>
        /// <param name="props">a (reference) list of additional properties</param>
        
        public virtual Xmlaccess.DocumentInstance DoAdmin(System.String op, Properties props)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Fetches a single instance of the named object as defined by a given key. Not supported.
        /// </summary>
        /// <param name="name">the object type.
        /// </param>
        /// <param name="key">the key value for the object.
        /// </param>
        public virtual DObject Fetch(System.String name, System.String key)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Fetches object list for a set of keys. Not supported.
        /// </summary>
        /// <param name="name">the object type.
        /// </param>
        /// <param name="keys">an <code> IJList </code> of key values for the desired objects.
        /// </param>
        public virtual DObjects Fetch(System.String name, IJList keys)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Fetch all objects of the specified type. Not supported.</summary>
        /// <param name="name">Name of the object
        /// </param>
        public virtual DObjects FetchAll(System.String name)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Fetch the specified number of objects of the specified type
        /// filtering on the condition. Not supported.
        /// </summary>
        /// <param name="name">Name of the object
        /// </param>
        /// <param name="condition">SQL WHERE clause (not including the WHERE itself)
        /// </param>
        /// <param name="count">the number of instance to fecth
        /// </param>
        public virtual DObjects FetchAll(System.String name, System.String condition, long count)
        {
            throw new System.NotSupportedException();
        }


        /// <summary> Gets all objects of the specified type.</summary>
        /// <param name="name">Name of the object
        /// </param>
        /// <returns>XMLDocumentInstance the instance
        /// </returns>
        public virtual Xmlaccess.DocumentInstance GetAll(System.String name)
        {
            // A null condition and count -1 mean no filter and no limit, but the overload throws
            // NotSupportedException anyway.
            return GetAll(name, null, - 1);
        }
        
        /// <summary> Gets the specified number of objects of the specified type filtering on the condition. Not supported.</summary>
        /// <param name="name">Name of the object
        /// </param>
        /// <param name="condition"> SQL WHERE clause (not including the WHERE itself)
        /// </param>
        /// <param name="count">the number of instance to fecth
        /// </param>
        public virtual Xmlaccess.DocumentInstance GetAll(System.String name, System.String condition, long count)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Return the connection status (not yet supported).
        /// </summary>
        public virtual bool GetConnected()
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Return the last connection error. Not supported.
        /// </summary>
        public virtual System.String GetConnectionError()
        {
            throw new System.NotSupportedException();
        }

        /// <summary> Verify th connection to the database with the properties in the given table. Not supported.</summary>
        /// <param name="info"> <code>IJMap</code> with the information about the connection
        /// </param>
        public virtual void CheckDatabaseConnection(IJMap info)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Drop all the DataStore tables in the database. Not supported.</summary>
        /// <param name="info"> <code>IJMap</code> with information about the database connection.
        /// </param>
        public virtual void DropDatabaseTables(IJMap info)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Check the compatibility of the DataStore database's tables. Not supported.
        /// </summary>
        /// <param name="info">information about the database connection.</param>
        public virtual int CheckDatabaseTables(IJMap info)
        {
            throw new System.NotSupportedException();
        }

        /// <summary> Find out if the database connection specified is compatible
        /// with the required schema. Not supported.
        /// </summary>
        /// <param name="info">map of database connection properties</param>
        /// <param name="assumeCreateTablePermission">whether we only create the tables when we are sure the
        ///    user holds the "create table" permission
        /// </param>
        
        public virtual void CheckDatabaseCompatibility(IJMap info, bool assumeCreateTablePermission)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Set the database connection information. Not supported.
        /// </summary>
        /// <param name="map">A map of name,value pairs of database connection parameters.
        /// </param>
        /// <param name="createTablePermission">whether the user holds the "create table" permission
        /// </param>
        public virtual void  SetDbInfo(IJMap map, bool createTablePermission)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Get the database connection information structure. Not supported.
        /// </summary>
        public virtual IJMap GetDbInfo()
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Get the supported drivers lists. Not supported.
        /// </summary>
        public virtual IJMap GetSupportedDrivers()
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Return the name Store domain in which a given {@link com.brilerix.DataStore.Support.DObject} is saved. Not supported.
        /// </summary>
        /// <param name="d">a DObject</param>
        public virtual System.String GetDomainName(DObject d)
        {
            throw new System.NotSupportedException();
        }

        /// <summary> Gets the Store Model as an XML Document. Not supported.</summary>
        public virtual Xmlaccess.DocumentInstance GetModel()
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Return the name of the database column in which the given field of the
        /// specified object is stored. Not supported.
        /// </summary>
        /// <param name="dname">database object name</param>
        /// <param name="fname">field name
        /// </param>
        public virtual System.String GetSqlColumnName(System.String dname, System.String fname)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Return the name of the database table in which the values of the
        /// specified object are stored. Not supported.
        /// </summary>
        /// <param name="dname">database object name
        /// </param>
        public virtual System.String GetSqlTableName(System.String dname)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Return the name of the database table in which the values
        /// of the specified property field are stored. Not supported.
        /// </summary>
        /// <param name="dname">database object name</param>
        /// <param name="fname">field name</param>
        public virtual System.String GetSqlTableName(System.String dname, System.String fname)
        {
            throw new System.NotSupportedException();
        }

        /// <summary> Get the store model as an XML Document. Not supported.
        /// </summary>
        public virtual Xmlaccess.DocumentInstance InitDomains()
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Initializes the access to the Store model. Not supported.
        /// </summary>
        public virtual bool InitModel()
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Returns <code>true</code> if the given domain or schema name is valid. Not supported.
        /// </summary>
        public virtual bool IsDomainValid(System.String name)
        {
            throw new System.NotSupportedException();
        }

        /// <summary> Marshals the dobjs into a string. Not supported.
        /// </summary>
        /// <param name="name">The object type.
        /// </param>
        /// <param name="dobjs">List of objects to marshals.
        /// </param>
        public virtual System.String Marshal(System.String name, DObjects dobjs)
        {
            throw new System.NotSupportedException();
        }


        /// <summary> Returns a new instance ot the given type.</summary>
        public virtual DObject NewInstance(System.String name)
        {
            // The broker result is cast to DObject; any other type throws InvalidCastException.
            return (DObject) _broker.NewInstance(name);
        }
        
        /// <summary> Returns a new instance ot the given type and field. Not supported.</summary>
        public virtual System.Object NewInstance(System.String name, System.String field)
        {
            throw new System.NotSupportedException();
        }
        /// <summary> Create a new model instance for the given objects. Not supported.
        /// </summary>
        /// <param name="deep">whether sub-objects are included
        /// </param>
        /// <param name="name">Name of the DOject
        /// </param>
        /// <param name="dobjs">the set of conforming DObjects
        /// </param>
        public virtual Xmlaccess.DocumentInstance NewObject(bool deep, System.String name, DObjects dobjs)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Create a new model instance for the given objects. Not supported.</summary>
        public virtual Xmlaccess.DocumentInstance NewObject(System.String name, DObjects d)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Removes(deletes) the specified <code> DObject </code> from the
        /// datastore. Not supported.
        /// </summary>
        /// <param name="dobj">the <code> DObject </code> to be removed
        /// </param>
        public virtual void Remove(DObject dobj)
        {
            throw new System.NotSupportedException();
        }
        /// <summary> Removes(deletes) the specified <code> DObject</code>s from the
        /// datastore. Not supported.
        /// </summary>
        /// <param name="dobjs">the <code> DObjects </code> to be removed
        /// </param>
        public virtual void Remove(DObjects dobjs)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Deprecated, use marshal instead.
        /// </summary>
        private DObjects Unmarshal(System.String name, XmlNode n)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Unmarshals an xml representation of an object. Not supported.
        /// </summary>
        /// <param name="name">The object type.
        /// </param>
        /// <param name="txt">An xml representation of an object.
        /// </param>
        public virtual DObjects Unmarshal(System.String name, System.String txt)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Deprecated, use marshal instead.</summary>
        public virtual DObjects Unmarshal(System.String name, Xmlaccess.DocumentInstance di, XmlNode n)
        {
            throw new System.NotSupportedException();
        }
        
        /// <summary> Deprecated, use marshal instead.</summary>
        public virtual DObjects Unmarshal(System.String name, BrileRix.Xmlaccess.DocumentInstance di)
		{
			throw new System.NotSupportedException();
		}
		
		/// <summary> Update a {@link com.brilerix.DataStore.Support.DObject} in the datastore. Not supported.
		/// </summary>
		/// <param name="d">a DObject</param>
		public virtual DObject Update(DObject d)
		{
			throw new System.NotSupportedException();
		}
			
		/// <summary> Update or create the given objects. Not supported.</summary>
		/// <param name="dobjs">a set of objects</param>
		/// <param name="create">whether to create or update (for modifying)</param>
		public virtual DObjects Update(DObjects dobjs, bool create)
		{
			throw new System.NotSupportedException();
		}

		/// <summary> Update the <code> DObject</code>s passed to the Store Database. Not supported.</summary>
		/// <param name="dobjs">a set of objects
		/// </param>
		public virtual DObjects Update(DObjects dobjs)
		{
			throw new System.NotSupportedException();
        }
        
        /// <summary> Loading is not supported; this method does nothing.
        /// </summary>
        /// <param name="d">the set of <code>DataHolder</code>s to be loaded.
        /// </param>
        /// <param name="reset">whether to reset the currently stored data.
        /// </param>
        public virtual void Load(DObjects d, bool reset)
        {
        }

        /// <summary>
        /// Creates a fresh namespace for every client and resets the connection flags to not
        /// connected.
        /// </summary>
        private void _AP_Init()
        {
            _connectionError = null;
            _initialized = false;
            _isConnected = false;
            _ns = new BrileRix.Xmlaccess.Xml.Namespace();
        }
    }
}
