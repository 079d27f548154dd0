namespace BrileRix.DataStore.Broker.XML
{
    using System;
#pragma warning disable 1591
using BrileRix.DataStore.Broker.Query;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Store.XML;
using BrileRix.DataStore.Util;
using BrileRix.Framework;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;
using BrileRix.DOM;
using System.Xml;
#pragma warning restore 1591

    /// <summary>
    /// The persistence engine for the XML StoreBroker implementation. This class
    /// provides the Create, Retrieve and Query methods used by the broker to execute
    /// these operations on the XML store.
    /// </summary>
    /// <remarks>
    /// <structure name="XML Reading/Writing Mechanism">
    /// <para>
    /// In order to read/write XML, the data holder classes need to be mapped to
    /// XML elements and their properties need to be mapped to XML element or
    /// element attributes. The XML DOM is used internally to read or write XML.
    /// The object mapping to XML is therefore of the form descibed below.
    /// </para>
    /// <para><img src="Doc-files/XMLEngine-1.GIF"/></para>
    /// <para>
    /// The data holder class field 'persistent' maps as an attribute of
    /// the associated class element and has for value either 'new' or 'deleted'.
    /// This attribute is written only if an update/delete is performed and if the
    /// broker was configured to write the attribute (see XMLConfig.STORE_WITH_CHANGES). 
    /// The XMLEngine property mapping is used to establish the property
    /// to element association or property to element's atrribute.
    /// </para>
    /// </structure>    
    /// </remarks>    
#pragma warning disable 1591
    public class XMLEngine : PersistenceEngine, QueryEngine
#pragma warning restore 1591
    {
        private readonly string CHANGES_PROP_ATTR = "apProperty";
        private readonly string CHANGES_ELT = "apDataHolderChanges";       
        private readonly string CHANGES_STATE_ATTR = "apDataHolderState";
        private readonly string CHANGES_NEW_ATTR_VALUE = "new";
        private readonly string CHANGES_DELETED_ATTR_VALUE = "deleted";
        private readonly string LIST_ELT = "apDataHolders";

        private static readonly string CLASS_NAME = "com.brilerix.datastore.broker.xml" + ".XMLEngine";
        private static readonly TextManager TxtMgr = Package.Errors;
        private static Logger Logger = Logging.Logger.GetLogger(CLASS_NAME);

        private XMLCreator _xc;
        private JOutputStream _out;
        private JInputStream _in;
        private XMLConfig _config;
        private XMLBroker _broker;
        private TypeConverter _converter;        
        
        /// <summary>
        /// Construct a new XMLEngine instance using the given broker.
        /// </summary>
        /// <param name="broker">The broker connected to the XML store.</param>
        public XMLEngine(XMLBroker broker) : base()
        {
            _config = (XMLConfig) broker.GetStoreChannelConfig();
            _xc = _config.GetXMLCreator();
            _out = _config.GetOutputStream();           
            _in = _config.GetInputStream();
            _broker = broker;
            _converter = _broker.GetTypeConverter();

            if (_xc == null)
            {
                _xc = new XMLCreator(false);
            }
        }

        /// <summary>
        /// Create a store command that will write the given data holder properties and
        /// references.
        /// </summary>
        /// <param name="dh">The data holder to write.</param>
        /// <returns>The store command to write this data holder.</returns>
        public virtual StoreCommand Write(DataHolder dh)
        {
            JArrayList holders = new JArrayList();

            holders.Add(dh);
            return Write(holders, false);
        }

        /// <summary>
        /// Create a store command that will write the given data holders, inside one enclosing
        /// element when enclose is set, so that a stream receives a single document.
        /// </summary>
        /// <param name="holders">The data holders to write.</param>
        /// <param name="enclose">Whether to write them inside one enclosing element.</param>
        /// <returns>The store command to write these data holders.</returns>
        public virtual StoreCommand Write(IJList holders, bool enclose)
        {
            Exception th, th2;

            if (_xc == null)
            {
                _xc = new XMLCreator();
            }

            // A stream is sent only what this call writes.
            if (_out != null) { _xc.Reset(false); }
            if (enclose) { _xc.BeginElement(LIST_ELT); }

            for (int i = 0; i < holders.Size(); i++)
            {
                // The changes flag is the inverse of broker option 4, so with that option set no state
                // attribute or change list is written and reading treats every object as new.
                WriteXml(_xc, (DataHolder) holders.Get(i), ! _broker.HasOption(4), false);
            }
            if (enclose) { _xc.EndElement(); }
            
            if (_out != null)
            {
                try
                {
                    _out.Write(_xc.ToBytes());
                }
                catch (System.IO.IOException e)
                {
                    th = e;                    
                    String msg = TxtMgr.GetText("failed-writing-xml-to-stream-err", enclose ? LIST_ELT : ((DataHolder) holders.Get(0)).GetDataHolderClass().GetName(), e.Message);

                    TraceHelper.Error(Logger, msg);

                    th2 = new DataStoreException(msg, e);

                    // th2 is always a new exception, so this always throws the wrapped
                    // DataStoreException with the IO error as its inner exception.
                    if (th2 == th) { throw; } else { throw th2; }
                }
            }
            
            // The command is built even when no output stream is configured, so the XML is still
            // available through the buffer.
            return new XMLCommand(_xc.GetBuffer());
        }
        
        /// <summary>
        /// Writes one element for the data holder, in a fixed order: the state attribute, then the
        /// mapped simple properties as attributes, then the change list, then references,
        /// collections and element-mapped values as children. Attributes must come before any child
        /// element is begun, which is why there are two passes over the properties.
        /// </summary>
        private void WriteXml(XMLCreator xc, DataHolder dh, bool changes, bool deleted)
        {
            DataHolderClass dhc = dh.GetDataHolderClass();
            XMLSchemaManager.Element elt = (XMLSchemaManager.Element) dhc.GetSchemaMapping(_config);
            IJList props = dhc.GetProperties();

            xc.BeginElement(elt.GetName());
            
            if (changes)
            {
                // A non-persistent holder is marked "new" even when deleted is true, because the
                // new state is tested first.
                if (! dh.IsPersistent())
                {
                    xc.AddAttr(this.CHANGES_STATE_ATTR, this.CHANGES_NEW_ATTR_VALUE);
                }
                else if (deleted)
                {
                    xc.AddAttr(this.CHANGES_STATE_ATTR, this.CHANGES_DELETED_ATTR_VALUE);
                }
            }

            for (int i = 0; i < props.Size(); i++)
            {
                DataHolderProperty prop = (DataHolderProperty) props.Get(i);
                XMLSchemaManager.Property propMap = (XMLSchemaManager.Property) prop.GetSchemaMapping(_config);

                if (propMap == null) { continue; }
                
                Object value = dh.Get(prop.GetName());
                            
                // Null values are skipped entirely, so on reading they stay unset rather than
                // becoming empty strings.
                if (value == null) { continue; }

                if (! prop.IsReference() && ! prop.IsIndexed())
                {
                    if (propMap.IsAttribute())
                    {
                        // A value whose text is empty or undefined is dropped from the attribute
                        // list, so it reads back as unset.
                        String value2 = _converter.Convert(prop.GetTypeClass(), typeof(string), value).ToString();

                        if (Common.IsDefined(value2)) { xc.AddAttr(propMap.GetName(), value2); }
                    }
                }                                   
            }

            // Write out deleted attributes if the instance is persistent and has
            // changes.
            if (changes && dh.IsPersistent())
            {
                IJList changedAttrs = dh.GetChangedProperties();

                if (changedAttrs != null && changedAttrs.Size() > 0)
                {
                    bool wroteChangeElt = false;

                    for (int i = 0; i < changedAttrs.Size(); i++)
                    {
                        string propName = (string) changedAttrs.Get(i);

                        // Reference properties are left out of the list; their changes travel with
                        // the nested child elements and their own state attributes.
                        if (! dhc.GetProperty(propName).IsReference())
                        {
                            // The wrapper element is opened lazily so that a list holding only
                            // references produces no empty change element.
                            if (! wroteChangeElt)
                            {
                                xc.BeginElement(CHANGES_ELT);
                                wroteChangeElt = true;
                            }

                            xc.WriteElement(this.CHANGES_PROP_ATTR, propName);
                        }
                    }

                    if (wroteChangeElt) { xc.EndElement(); }
                }
            }

            // Recursively traverse through the DataHolder map references
            for (int i = 0; i < props.Size(); i++)
            {
                DataHolderProperty prop = (DataHolderProperty) props.Get(i);
                XMLSchemaManager.Property propMap = (XMLSchemaManager.Property) prop.GetSchemaMapping(_config);

                if (propMap == null) { continue; }

                String pattrName = prop.GetName();
                Object value = dh.Get(pattrName);

                // If current property is a reference, then check the attached
                // current instance.
                if (prop.IsReference())
                {
                    if (value != null)
                    {
                        // A live reference is written as a nested element under the same changes
                        // setting and is never marked deleted here.
                        WriteXml(xc, (DataHolder) value, changes, false);
                    }
                    else
                    {
                        if (changes)
                        {
                            // If DataHolder instance is deleted (so the reference value
                            // is not set).
                            IJList deletedDHList = dh.GetRemovedDataHolderForProperty(prop.GetTypeName());

                            // A removed single reference is written only when exactly one removed
                            // holder is recorded for the type; with zero or several nothing is
                            // written.
                            if (deletedDHList != null && deletedDHList.Size() == 1)
                            {
                                WriteXml(xc, (DataHolder) deletedDHList.Get(0), changes, true);
                            }
                        }
                    }
                }
                else if (prop.IsIndexed())
                {
                    // Recursively traverse each map referenced by the existing collection
                    // and write the non-null properties.
                    IJList holderList = (IJList) value;
                    IJList deletedHolderList = null;

                    if (changes) 
                    { 
                        deletedHolderList = dh.GetRemovedDataHolderForProperty(prop.GetTypeName());
                    }
                    
                    // Only create the group element tag if there is something to
                    // write.
                    if (holderList != null || (deletedHolderList != null && deletedHolderList.Size() != 0))
                    {
                        xc.BeginElement(propMap.GetName());
                        
                        if (holderList != null)
                        {
                            for (int j = 0; j < holderList.Size(); j++)
                            {
                                DataHolder holder = (DataHolder) holderList.Get(j);

                                if (holder != null)
                                {
                                    WriteXml(xc, holder, changes, false);
                                }                    
                            }
                        }
                        
                        if (deletedHolderList != null)
                        {
                            for (int j = 0; j < deletedHolderList.Size(); j++)
                            {
                                DataHolder holder = (DataHolder) deletedHolderList.Get(j);

                                // Removed holders are written after the live ones and carry the
                                // deleted state attribute so that reading can put them back in the
                                // removed list.
                                WriteXml(xc, holder, changes, true);
                            }
                        }
                        
                        xc.EndElement();
                    }             
                }
                else
                {
                    // Write as attribute or XML element
                    if (! propMap.IsAttribute() && value != null)
                    {
                        string valStr = _converter.Convert(prop.GetTypeClass(), typeof(string), value).ToString();

                        xc.WriteElement(propMap.GetName(), valStr);
                    }
                } 
            }
            
            xc.EndElement();
        }
        
        /// <summary>
        /// Create a store command that will perform an update operation for the 
        /// given data holder instance.
        /// </summary>
        /// <param name="object">The data holder representing the object to update.</param>
        /// <returns>The store command to write this data holder.</returns>
        public virtual StoreCommand Update(DataHolder @object)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Create a store command that will perform a delete operation for the 
        /// given data holder instance.
        /// </summary>
        /// <param name="object">The data holder representing the object to delete.</param>
        /// <returns>The store command to write this data holder.</returns>
        public virtual StoreCommand Delete(DataHolder @object)
        {
            throw new NotSupportedException();
        }
        
        /// <summary>
        /// Read the object(s) from the input stream.
        /// </summary>
        /// <param name="name">The name of the object to read.</param>
        /// <param name="factory">The factory to build the object with.</param>
        /// <param name="unit">The store channel to read the object from.</param>
        /// <param name="id">The ID of the object.</param>
        /// <param name="constraint">A query to search for the object.</param>
        /// <returns>The list of objects built from the XML.</returns>
        public virtual IJList ReadAll(string name, DataHolderFactory factory, StoreChannelUnit unit, string id, string constraint)
        {
            JArrayList dhList = new JArrayList();

            try
            {
                DocumentInstance doc = DocumentInstanceFactory.Create(_in, false);
                XmlElement rootElt = doc.GetDOM().DocumentElement;
                DataHolderClass dhc = factory.GetObjectDefinition(name);
                XMLSchemaManager.Element xelt = (XMLSchemaManager.Element) dhc.GetSchemaMapping(_config);
                String eltName = xelt.GetName();

                // A root element with the mapped element name is the one object instance;
                // otherwise the instances are searched below the root.
                if (eltName.Equals(rootElt.Name))
                {
                    // Assume that the root element is the unique object instance. This
                    // should always be so for StreamBroker elements.
                    dhList.Add(BuildFromNode(factory, dhc, rootElt, ! _broker.HasOption(4)).Dh);
                }
                else
                {
                    string searchTag = Common.BuildSearchTagNoPrefix(eltName);
                    
                    XmlNode node;
                    NodeIterator iter = DOM.GetNodeIterator(rootElt, searchTag);

                    while ((node = iter.NextNode()) != null)
                    {
                        dhList.Add(BuildFromNode(factory, dhc, node, ! _broker.HasOption(4)).Dh);
                    }
                }
                
                return dhList;
            }
            catch (Exception e)
            {
                Exception th = e;                
                String msg = TxtMgr.GetText("failed-unmarshalling-err", e.Message);
                
                TraceHelper.Error(Logger, msg);

                Exception th2 = new DomainBrokerException(msg, e);

                if (th2 == th) { throw; } else { throw th2; }
            }
        }

        /// <summary>
        /// Unsupported operation.
        /// </summary>
        /// <param name="name">The name of the object to query.</param>
        /// <param name="criterion">The selection criterion.</param>
        /// <exception cref="NotSupportedException">Unsupported opreration.</exception>
        public virtual SimpleQuery BuildQuery(string name, Criterion criterion)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Unsupported operation.
        /// </summary>
        /// <param name="name">The name of the object to query.</param>
        /// <param name="criterion">The selection criterion.</param>
        /// <exception cref="NotSupportedException">Unsupported opreration.</exception>
        public virtual IJList Query(string name, Criterion criterion)
        {
            throw new NotSupportedException();
        }

        private ObjectInstanceContext BuildFromNode(DataHolderFactory factory, DataHolderClass dhc, XmlNode node, bool changes)
        {
            bool changed = true;
            bool deleted = false;
            XmlElement elt = (XmlElement) node;
            XMLSchemaManager.Element xelt = (XMLSchemaManager.Element) dhc.GetSchemaMapping(_config);
            // The true argument appears to make the new instance ignore changes while it is
            // filled; SetIgnoreChanges(false) at the end turns tracking back on, so the sets below
            // are not counted as edits.
            DataHolder dh = dhc.NewInstance(true);
            
            // Get all attribute properties.
            XmlNamedNodeMap attrs = elt.Attributes;
            for (int i = 0; i < attrs.Count; i++)
            {
                XmlNode cur = attrs.Item(i);
                                
                if (cur == null) { continue; }
                
                string pname = cur.Name;
                XMLSchemaManager.Property pmap = xelt.GetProperty(pname);

                if (pmap != null)
                {                                                            
                    string attrName = pmap.GetHolderReference().GetName();
                    string attrValue = cur.Value;
                    
                    // Special processing for java.util.Date instance
                    if (pmap.GetHolderReference().GetTypeClass() == typeof(JDate))
                    {
                        // Dates are stored as their time value in text, so a number such as "1000"
                        // becomes new JDate(1000); text that is not a number throws and fails the
                        // whole read.
                        dh.Set(attrName, new JDate(JLong.ParseLong(attrValue)));
                    }
                    else
                    {
                        dh.Set(attrName, attrValue);
                    }
                }
                else if (pname != null)
                {
                    // Check if store has information regarding deleted or new
                    // instance and value is deferent from null.
                    if (pname.Equals(this.CHANGES_STATE_ATTR))
                    {
                        string attrValue = cur.Value;
                        
                        if (this.CHANGES_NEW_ATTR_VALUE.Equals(attrValue))
                        {
                            // "new" means the object was never persisted, so changed is what
                            // decides the persistent flag at the end.
                            changed = false;
                        }
                        else if (this.CHANGES_DELETED_ATTR_VALUE.Equals(attrValue))
                        {
                            deleted = true;
                        }
                    }
                }
            }

            XmlNodeList list = elt.ChildNodes;
            
            for (int i = 0; i < list.Count; i++)
            {
                XmlNode cur = list.Item(i);
                string name = cur.Name;
                
                if (name != null && name.Equals(this.CHANGES_ELT))
                {
                    // Get deleted properties and set touch flag on in the property
                    // change list.
                    XmlNodeList chList = ((XmlElement) cur).GetElementsByTagName(this.CHANGES_PROP_ATTR);

                    for (int j = 0; j < chList.Count; j++)
                    {
                        XmlNode cn = chList.Item(j) as XmlNode;
                        string propName = DOM.GetText(cn);

                        if (propName != null)
                        {
                            if (Common.IsDefined(propName))
                            {
                                dh.Touched(propName, true);
                            }
                        }
                    }
                }
                else
                {
                    XMLSchemaManager.Property pmap = xelt.GetProperty(name);                
                     
                    if (pmap != null)
                    {                                       
                        DataHolderProperty refProp = pmap.GetHolderReference();
                        
                        if (refProp != null)
                        {
                            name = refProp.GetName();

                            if (refProp.IsReference())
                            {
                                ObjectInstanceContext oic = BuildFromNode(factory,
                                                                          factory.GetObjectDefinition(refProp.GetTypeName()),
                                                                          cur,
                                                                          changes);
                                // A deleted child is recorded as removed and the property marked
                                // touched, so the next write can mark it deleted again.
                                if (oic.Deleted)
                                {
                                    dh.Removed(oic.Dh, true);
                                    dh.Touched(name, true);
                                }                      
                                else
                                {
                                    dh.Set(name, oic.Dh);

                                    // This is done so that when we finish the
                                    // parsing, all the AMOs on whose file we depend
                                    // are known.
                                    if (! oic.Dh.IsUpToDate() || ! oic.Dh.IsPersistent())
                                    {
                                        dh.Touched(name, true);
                                    }   
                                }
                            }
                            else if (refProp.IsIndexed())
                            {
                                DataHolderClass targetDHC = factory.GetObjectDefinition(refProp.GetTypeName());
                                string eltName = ((XMLSchemaManager.Element)targetDHC.GetSchemaMapping(_config)).GetName();
                                
                                XmlNodeList childList = cur.ChildNodes;
                                for (int j = 0; j < childList.Count; j++)
                                {
                                    XmlNode child = childList.Item(j);

                                    // Only children whose tag matches the target class's mapped
                                    // element are read; other nodes inside the group, such as
                                    // whitespace, are skipped.
                                    if (eltName.Equals(child.Name))
                                    {
                                        ObjectInstanceContext oic = BuildFromNode(factory, targetDHC, child, changes);

                                        if (oic.Deleted)
                                        {
                                            dh.Removed(oic.Dh, true);
                                        }
                                        else
                                        {
                                            dh.Add(name, oic.Dh);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // Retrieve non AMO objects
                                string text = DOM.GetText(cur);
                                
                                // Special processing for java.util.Date instance
                                if (refProp.GetTypeClass() == typeof(JDate))
                                {
                                    // The parsed number is wrapped in a JDate as in the attribute
                                    // branch above.
                                    dh.Set(name, new JDate(JLong.ParseLong(text)));
                                }
                                else
                                {
                                    dh.Set(name, text);
                                }
                            }
                        }
                    }
                }
            }

            dh.SetIgnoreChanges(false);

            if (changes)
            {
                // With change tracking on, an object marked "new" is left non-persistent and every
                // other object is treated as persistent.
                dh.SetPersistent(changed);
            }
            else
            {
                dh.SetPersistent(false);
                // Without change tracking every object is read as new and any touched flags from
                // the change list are discarded.
                dh.ClearChangeList();
            }

            return new ObjectInstanceContext(dh, deleted);
        }

        /// <summary>
        /// Carries the built holder together with its deleted state, since a deleted holder must go
        /// into the parent's removed list instead of being set.
        /// </summary>
        internal class ObjectInstanceContext
        {
            internal DataHolder Dh;
            internal bool Deleted;

            internal ObjectInstanceContext(DataHolder dh, bool deleted)
            {
                Dh = dh;
                Deleted = deleted;
            }
        }
    }
}
