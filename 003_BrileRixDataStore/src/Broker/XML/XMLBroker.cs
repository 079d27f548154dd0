using System;
using System.Xml;

using BrileRix.Logging;
using BrileRix.Util.Text;

using BrileRix.DataStore;
using BrileRix.DataStore.Store;
using BrileRix.DataStore.Store.XML;
using BrileRix.DataStore.Domains;
using BrileRix.DataStore.Domains.Impl;
using BrileRix.DataStore.Broker;
using BrileRix.DataStore.Data;
using BrileRix.DataStore.Util;
using static BrileRix.DataStore.Store.XML.XMLSchemaManager;

using BrileRix.Xmlaccess.Xml;
using BrileRix.DOM;

using BrileRix.Framework.Util;

namespace BrileRix.DataStore.Broker.XML {
	using Common = BrileRix.DataStore.Util.Common;
	
	/// <summary>
	/// Broker that maps data holder definitions to XML and writes objects as XML; only Store and
	/// ReadAll are supported, all other operations throw NotSupportedException.
	/// </summary>
	public class XMLBroker : BaseBroker  {
		
	 	private static readonly string CLASS_NAME = Package.NAME + ".XMLBroker";
			
		//error text
		private static readonly TextManager TxtMgr = Package.Errors;
		
		//logging necessities
		private static Logger Logger = Logger.GetLogger( CLASS_NAME );

		private int _options;
		private XMLConfig _xmlConfig;

		private XMLEngine _xmlEngine;

        public XMLBroker( IJList domains, StoreChannelConfig config ) : base ( domains, config ) {

            // The cast fails at construction unless the channel config is an XMLConfig.
            _xmlConfig = (XMLConfig) config;

        }

		public override void Initialize() {
			
			Initialize( 0 );
			
		}

		/// <summary>
		/// Builds the XML mapping for every domain, then creates the engine; Store and ReadAll need
		/// Initialize to have run.
		/// </summary>
		public override void Initialize( int options ) {

			//initialize the parent
			base.Initialize( options );

			for ( int i = 0; i < _domains.Size(); i++ ) {

				DomainsRepository domain = (DomainsRepository) _domains.Get( i );
				StoreTypeDefinition definition = domain.GetSchemaDefinition( "xml" );
				XmlElement schemaTag = null;
				XmlElement mapTag = null;

				// Without an XML definition, every object keeps its own name and every property is
				// an attribute under its own name.
				if ( !( definition is XMLDefinition ) ) {
					Logger.Fine( "No XML schema definition provided for the domain(s) [" + Common.ListToString( domain.ListDomains() ) + "]. Using default object names mapping." );
				} else {
					XMLDefinition holder = (XMLDefinition) definition;
					schemaTag = holder.GetSchemaDefinition();
					mapTag = holder.GetMapDefinition();
				}
												
				if ( Logger.IsLoggable ( Level.FINEST ) ) {
					Logger.Finest( "Retreived xml schema " + ( schemaTag == null ? "null" : new DocumentPrettyPrinter( schemaTag ).ToString() ) );
					Logger.Finest( "Retreived xml mapping " + ( mapTag == null ? "null" : new DocumentPrettyPrinter( mapTag ).ToString() ) );
				}
				
				/*
				 * Correlate the DataHolder and the Schema definitions in memory before 
				 * parsing any file containing the data.
				 * 
				 * Schema Definition helps DataStore read and write any XML to/from
				 * the DataHolder. Temporarily storing the schema definition in memory
				 * allows many optimizations, like, storing the pointer to the content
				 * object being stored/read. Post XSL, many format translations
				 * make the document to be much larger and dirgressive from DataHolders.
				 */
				DataHolderFactory factory = domain.GetObjectFactory();
				// Each object definition becomes an element named after it, with its properties as
				// attributes by default.
				IJIterator names = factory.GetDefinitions();
								
				//temporary structure to house the XML schema definitions in memory
				XMLSchema xmlSchema = new XMLSchema();
				
				//process all the schema objects available in the factory
				while ( names.HasNext() ) {
					
					String currschema = (String) names.Next();
					DataHolderClass schemaclass = factory.GetObjectDefinition(  currschema );					
						
					Element schemaElem = new Element ( currschema );

					//process all the properties in each schema
					IJList properties = schemaclass.GetProperties();

					for ( int n = 0; n < properties.Size(); n++ ) {
					
						DataHolderProperty dhproperty = (DataHolderProperty) properties.Get( n );
					
						Property property = new Property ( dhproperty.GetName(), true );
						schemaElem.Add( property );

						// Links run both ways, so the engine can go from holder to XML node and
						// back.
						property.SetHolderReference( dhproperty ); 
						dhproperty.SetSchemaMapping( _xmlConfig, property );
					}

					xmlSchema.Add( schemaElem ); //add the schema elem

					schemaElem.SetHolderReference( schemaclass ); 
					schemaclass.SetSchemaMapping( _xmlConfig, schemaElem );
				}
					
				/* 
				 * Now build the XMLSchema temporary structure by parsing the
				 * 'mapTag' first, implying: "set of mappings".
				 */
				if ( mapTag != null ) {

					//the root name resembles the definition in the domains.xml file, in other words is not the tag name!
					String search = Common.BuildSearchTag( "map" );
					NodeIterator mapIterator = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator( mapTag, search );
					XmlNode mapNode;
					while ( ( mapNode = mapIterator.NextNode() ) != null ) {

						string schema = ( (XmlElement) mapNode ).GetAttribute( "object" );
						string element = ( (XmlElement) mapNode ).GetAttribute( "element" );

						if ( Logger.IsLoggable ( Level.FINEST ) ) {
							Logger.Finest( "Mapping object " + schema + " with XML element " + element );
						}
						
						DataHolderClass holderClass = factory.GetObjectDefinition( schema );

						// A map naming an unknown object aborts the whole initialization.
						if ( holderClass == null ) {
							
							String txt = TxtMgr.GetText( "no-object-definition-err", schema );
							TraceHelper.Error( Logger, txt );
							throw new DomainBrokerException( txt ); 
							
						}

						Element schemaElem = xmlSchema.GetElement( schema );
						
						// Renaming is skipped when the element name matches the object name.
						if ( ! element.Equals( schema ) ) {
							schemaElem.SetName( element );
						}

						//process all properties; includes children ( if they are not overridden )
						search = Common.BuildSearchTag( "property" );
						NodeIterator propIterator = BrileRix.Xmlaccess.Xml.DOM.GetNodeIterator( mapNode, search );
						XmlNode propNode;
						while ( ( propNode = propIterator.NextNode() ) != null ) {
					
							// true means attribute, false means child element; attribute wins when
							// both are given.
							bool type = true;
					
							string attr = ( (XmlElement) propNode ).GetAttribute( "attribute" );
							string elem = ( (XmlElement) propNode ).GetAttribute( "element" );
							string name = ( (XmlElement) propNode ).GetAttribute( "name" );
					
							string target = null;
							if ( Common.IsDefined( attr ) ) {
								type = true;
								target = attr;
							} else if ( Common.IsDefined( elem ) ) {
								type = false;
								target = elem;
							}

							if ( target != null ) {
								// The property is found by its original name, so a map cannot
								// refer to a property by an earlier rename.
								Property property = schemaElem.GetProperty( name );

								// Change only if the name differs or the property moves to a child
								// element.
								if ( ! name.Equals( target ) || ! type ) {
									property.SetName( target ); //change the target node name
									property.SetAttribute( type );
								}
							} else {
								DataHolderProperty property = holderClass.GetProperty( name );
								property.SetSchemaMapping( _xmlConfig, null );
							}
						}
					}
				}
				
			}
			
			// The type converter and the engine are set last so they see the finished mappings.
			SetTypeConverter( new XMLTypeConverter( _xmlConfig ) );

            _xmlEngine = new XMLEngine( this );

		}
		
		public override void Close() {
			
			base.Close();
			
		}

        public override void Store( object obj ) {
			
			// A list is written as one document inside an enclosing element; null items are skipped,
			// and any other non-DataHolder item throws before anything is written.
			if ( obj is IJList ) {

				IJList list = (IJList) obj;
				JArrayList holders = new JArrayList();
				for ( int i = 0; i < list.Size(); i++ ) {

					Object current = list.Get( i );
					if ( current == null ) {
						continue;
					}
					
					if ( current is DataHolder ) {
						holders.Add( current );
					} else {
						String type = current == null ? "null" : current.GetType().FullName;
						String txt = TxtMgr.GetText( "invalid-object-type-in-list-err", type );
						TraceHelper.Error( Logger, txt );
						throw new DomainBrokerException( txt ); 
					}
				}
				_xmlEngine.Write( holders, true );
			} else {
				// A single null object is rejected with its type reported as "null".
				if ( obj is DataHolder ) {
                    _xmlEngine.Write( (DataHolder)obj );
				} else {
					String type = obj == null ? "null" : obj.GetType().FullName;
					String txt = TxtMgr.GetText( "invalid-object-type-err", type );
					TraceHelper.Error( Logger, txt );
					throw new DomainBrokerException( txt ); 
				}
			}
		}		

		public override void Remove( object obj ) {
			throw new System.NotSupportedException();
		}
		
		public override void Update( object obj ) { 
			throw new System.NotSupportedException();
		}

		public override void Begin() {
			throw new System.NotSupportedException();
		}
		
		public override void Commit() {
			throw new System.NotSupportedException();
		}

		public override void Rollback() {
			throw new System.NotSupportedException();
		}

		public override IJList ReadAll( string name ) {

			if ( Logger.IsLoggable( Level.FINER ) ) {
				Logger.Finer( "reading back all " + name + "objects from XML" );
			}
							
			// Reads every object of the given name with no criterion, ordering or limit.
			return _xmlEngine.ReadAll( name, GetDataHolderFactory( name ), null, null, null );
			
		}

		public override IJList ReadById( string name, string id ) {
			throw new System.NotSupportedException();
		}

		public override BrileRix.DataStore.Broker.Query.SimpleQuery BuildQuery( string s, BrileRix.DataStore.Broker.Query.Criterion criterion, IJList orderBy ) {
			throw new System.NotSupportedException();
		}

		public virtual IJList ReadByConstraint( string name, string constraint ) {
			throw new System.NotSupportedException();
		}

		public virtual IJList ReadByIdAndConstraint( string name, string id, string constraint ) {
			throw new System.NotSupportedException();
		}

		public virtual IJList Query( string name, BrileRix.DataStore.Broker.Query.Criterion criterion ) {
			throw new System.NotSupportedException();
		}
		
	}
}
