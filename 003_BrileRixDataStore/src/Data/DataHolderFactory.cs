using System;
using System.IO;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.DataStore.Util;
using BrileRix.Logging;
using BrileRix.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using JHashMap = BrileRix.Framework.Util.JHashMap;
using JArrayList = BrileRix.Framework.Util.JArrayList;
using BrileRix.Framework.Util;

namespace BrileRix.DataStore.Data
{
	using Common = BrileRix.DataStore.Util.Common;
	/// <summary>
	/// <p>Factory for creating DataHolder objects. Can load object definitions from XML documents. 
	/// The DataHolderFactory is a singleton.</p>
	/// </summary>
	public class DataHolderFactory
	{

		/// <summary>Use in a document to tag a list of objects.</summary>
		internal const string OBJECT_LIST = "objects";

		/// <summary>Use in a document to tag an object.</summary>
		internal const string OBJECT_ELT = "object";

		/// <summary>Use in a document to tag a property.</summary>
		internal const string PROPERTY_ELT = "property";

		/// <summary>Use in a document to tag the name of data.</summary>
		internal const string NAME_ATTR = "name";

		/// <summary>Use in a document to tag the type of data.</summary>
		internal const string TYPE_ATTR = "type";

		/// <summary>Object property definition can end in this string, indicating an object that has the
		/// same name.</summary>
		public const string INDEX_IDENTIFIER = "[]";

		/// <summary>Object property definition can end in this char at the beginning of an index.  
		/// This indicates a DataHolder.</summary>
		public const char INDEX_CHAR_START = '[';

		/// <summary>Object property definition can end in this closing bracket.</summary>
		public const char INDEX_CHAR_END = ']';

		/// <summary>Name to use for logging purposes.</summary>
		private static readonly string CLASS_NAME = "com.brilerix.datastore.data" 
															+ ".DataHolderFactory";

		/// <summary>Handle to the text manager.</summary>
		private static readonly TextManager TxtMgr = Package.Errors;

		/// <summary>Handle to the logger.</summary>
		private static Logger Logger = Logger.GetLogger(CLASS_NAME);

		/// <summary>The default factory instance.</summary>
		private static DataHolderFactory DefaultFactory = new DataHolderFactory();
		
		/// <summary>Map to hold holder class definitions.</summary>
		private JHashMap TypesByName;

		/// <summary>Create a factory.</summary>
		public DataHolderFactory()
		{
			TypesByName = new JHashMap();
		}

		/// <summary>Get the default factory.</summary>
		/// <returns>Default factory.</returns>
		public static DataHolderFactory GetDefaultFactory()
		{
			// One shared instance is created when the class loads. Instances built with the
			// constructor keep separate registries.
			return DefaultFactory;
		}

		/// <summary>Reset the factory to its default state.</summary>
		public virtual void  Clear()
		{
			TypesByName.Clear();
		}

		/// <summary>Remove this class from the factory.</summary>
		public virtual void  Remove(string name)
		{
			TypesByName.Remove(name);
		}

		/// <summary>Retrieve a new instance of a data holder, by data holder name.</summary>
		/// <param name="name">Name of data holder.
		/// </param>
		/// <returns>       New instance.
		/// </returns>
		public virtual DataHolder NewInstance(string name)
		{
			DataHolderClass dhc = (DataHolderClass)TypesByName.Get(name);
			if (dhc == null)
			{
				// The message lists the known type names to help diagnose a misspelled or unloaded
				// type.
				string unknownObjectTypeErr = TxtMgr.GetText("unknown-object-type-err", name, 
																Common.HashKeysToString(
																			TypesByName));
			    TraceHelper.Error(Logger, unknownObjectTypeErr);
			    throw new DataHolderException(unknownObjectTypeErr);
			}
			return dhc.NewInstance();
		}

		/// <summary>Add the 'ap' prefix to the tag, and pre-pend a self reference.</summary>
		private string BuildSearchTag(string tag)
		{
			// The ".//" prefix matches descendants at any depth below the given node, not just its
			// direct children.
			return ".//" + "ap" + ":" + tag;
		}

		/// <summary>Load classes from input stream.
		/// 
		/// <p><b>Note:</b>This method is blocking until EOF is read.</p>
		/// 
		/// </summary>
		/// <param name="inStream"> Input stream to read from.
		/// </param>
		public virtual void  Load(JInputStream inStream)
		{
			bool packageAdded = false;
			JArrayList packageNames = new JArrayList();
			try
			{
				DocumentInstance newDoc = null; // the XML document object
				
				try
				{
					// Any read or parse failure is logged and rethrown as DataHolderException
					// before anything is registered.
					newDoc = DocumentInstanceFactory.Create(inStream, false);
				}
                catch (Exception exc)
				{
					string msg = TxtMgr.GetText("failed-loading-object-schema-err", exc.Message);
				    TraceHelper.Error(Logger, msg, exc);
					throw new DataHolderException(msg, exc);
				}
				XmlNode element = newDoc.GetDOM().DocumentElement;
				
				string searchTag = BuildSearchTag(OBJECT_LIST); // first, build list of dataholder classes

                BrileRix.DOM.NodeIterator iter1 = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(element, searchTag);

				XmlNode node;
				while ((node = iter1.NextNode()) != null)
				{
					searchTag = BuildSearchTag(OBJECT_ELT);
                    BrileRix.DOM.NodeIterator iter2 = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(node, searchTag);
					// iter1 keeps its own position, so reusing node for the inner results does not
					// disturb the outer walk.
					while ((node = iter2.NextNode()) != null)
					{
						// A name defined twice adds two entries here. The later definition
						// replaces the earlier one in the map.
						packageNames.Add(AddHolderClass((XmlElement)node));
					}
				}
				
				// Now, once all DataHolder classes are added to the factory, make sure all the classes are valid
				//      - Make sure that everything is in the map TypesByName
				
				for (int i = 0; i < packageNames.Size(); i++)
				{
					string pkgName = (string)packageNames.Get(i);
					DataHolderClass aPkg = (DataHolderClass)TypesByName.Get(pkgName);
					// A name recorded in this batch must still be registered. If it is not, the
					// load fails and the batch is rolled back.
					if (aPkg == null)
					{
						string fatalErr = TxtMgr.GetText("missing-type-after-add-err", pkgName, 
																Common.
																	HashKeysToString(
																				TypesByName));
					    TraceHelper.Error(Logger, fatalErr);
					    throw new DataHolderException(fatalErr);
					}
					IJList props = aPkg.GetProperties();
					for (int j = 0; j < props.Size(); j++)
					{
						DataHolderProperty dhp = (DataHolderProperty)props.Get(j);
						// Reserved type names are accepted without a registry entry. Every other
						// property type must name a registered definition, or the whole load
						// fails.
						if (!BrileRix.DataStore.Data.DataHolderClass.IsNameReserved(dhp.GetTypeName()))
						{
							if (TypesByName.Get(dhp.GetTypeName()) == null)
							{
								string fatalErr = TxtMgr.GetText("missing-type-definition-err", pkgName, 
																			dhp.GetName(), 
																			dhp.GetTypeName());
							    TraceHelper.Error(Logger, fatalErr);
							    throw new DataHolderException(fatalErr);
							}
						}
					}
				}
				
				// if we got all the way to here, everything makes sense and we can mark the whole batch as good
				packageAdded = true;
				
			}
			finally
			{
				// Rollback removes every name this batch registered, including a definition that
				// had been registered under the same name before this load and was replaced by it.
				// A parse failure leaves the list empty, so nothing is removed.
				if (!packageAdded)
				{
					for (int i = 0; i < packageNames.Size(); i++)
					{
						string pkgName = (string)packageNames.Get(i);
						TypesByName.Remove(pkgName);
					}
				}
			}
		}

		/// <summary>Process a dataholder class definition node, be it legacy or new.</summary>
		public virtual string AddHolderClass(XmlElement elt)
		{
			bool isLegacy = false;
			// A missing name attribute gives an empty string, and the definition is registered
			// under that key.
			string dhcName = elt.GetAttribute(NAME_ATTR);
			DataHolderClass dhc = new DataHolderClass(dhcName, this);

		  // Process the children - these are properties
			string searchTag = BuildSearchTag(PROPERTY_ELT);
            BrileRix.DOM.NodeIterator iter1 = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator(elt, searchTag);
			XmlNode node;
			while ((node = iter1.NextNode()) != null)
			{
				string propName = ((XmlElement)node).GetAttribute(NAME_ATTR);
				string propType = ((XmlElement)node).GetAttribute(TYPE_ATTR);
			 
			// Handle legacy. 
				isLegacy = false;
				if (propType.StartsWith(INDEX_IDENTIFIER))
				{
					// Strips a leading index marker: "[]Address" becomes "Address".
					propType = propType.Substring(INDEX_IDENTIFIER.Length + 1 - 1);
					isLegacy = true;
				}
				else if (propType.EndsWith(INDEX_IDENTIFIER))
				{
					// Strips a trailing index marker: "Address[]" has length 9, so Substring(0, 7)
					// gives "Address". Only one marker is removed, so "[]X[]" becomes "X[]".
					propType = propType.Substring(0, (propType.Length - INDEX_IDENTIFIER.Length + 1) - 1);
					isLegacy = true;
				}
		  
			// Make sure this type legal
				Type cl = DataHolderClass.TypeToClass(propType);
				// An unrecognised type becomes a reference to another definition, and Load later
				// checks that it is registered. Legacy (indexed) properties map to
				// DataHoldersImpl, the others to DataHolderClass.
				if (cl == null)
				{
					if (isLegacy)
					{
						cl = typeof(DataHoldersImpl);
					}
					else
					{
						cl = typeof(DataHolderClass);
					}
				}
				DataHolderProperty property = new DataHolderProperty(propName, propType, cl, isLegacy);
				dhc.AddProperty(property);
			}
			AddHolderClass(dhc);
			return dhcName;
		}

		/// <summary>Add a new holder class to the factory.
		/// 
		/// </summary>
		/// <param name="dhc"> Class definition to add.
		/// @since   5.6.1
		/// 
		/// </param>
		public virtual void  AddHolderClass(DataHolderClass dhc)
		{
			// Replaces any existing definition with the same name.
			TypesByName.Put(dhc.GetName(), dhc);
		}

		/// <summary>Determine if there is an object definition present in the factory.
		/// 
		/// </summary>
		/// <param name="name"> Dataholder name.
		/// </param>
		/// <returns>     True or false, object defined.
		/// @since  5.6.0
		/// 
		/// </returns>
		public virtual bool HasObjectDefinition(string name)
		{
			return TypesByName.ContainsKey(name);
		}

		/// <summary>Get an object's definition. 
		/// 
		/// </summary>
		/// <param name="objName"> Name of object.
		/// @since  5.6
		/// 
		/// </param>
		public virtual DataHolderClass GetObjectDefinition(string objName)
		{
            return (DataHolderClass)TypesByName.Get(objName);
		}

		/// <summary>Return a list of current defintions by name.
		/// 
		/// </summary>
		/// <returns>          Iterator of names (strings).
		/// 
		/// @since  5.6 
		/// 
		/// </returns>
		public virtual IJIterator GetDefinitions()
		{
			return TypesByName.KeySet().Iterator();
		}

		/// <summary>Describe the factory by the names of its definitions.</summary>
		public override string ToString()
		{
			return "DataHolderFactory: " + BrileRix.Framework.Support.ToString(Common.HashKeysToString(TypesByName));
		}
	}
}
