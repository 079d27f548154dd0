/*
 * Builds XML for instruments in two forms. One is live DOM elements inside a DocumentInstance,
 * whose value texts and some attributes come from the instrument's callbacks. The other is markup
 * streamed through an XMLCreator, including a filtered snapshot form. A live element is built by
 * the private constructor and then attached by AddToDoc, which appends it under the document root,
 * links it to its instrument and records it in a per-document map kept as user data on the root
 * element. Indexed instruments are expanded into one element per member instance, and their
 * combined index values make registry keys distinct and order elements when a whole InstrumentMap
 * is added.
 */
namespace BrileRix.Instruments
{
	using System;
	using System.Collections;

	using BrileRix.DOM;
	using BrileRix.Framework;
	using BrileRix.Framework.Lang;
	using BrileRix.Framework.Util;
	using BrileRix.Logging;
	using BrileRix.Util;
	using BrileRix.Util.Text;
	using BrileRix.Xmlaccess;
	using BrileRix.Xmlaccess.Intrinsics;
	using BrileRix.Xmlaccess.Xml;

	using Xml = System.Xml;

	using Xml_Mappings = BrileRix.System_Mappings.Xml_Mappings;

	public class InstrumentElement
	{
		/// <summary>
		/// DOM element built for the instrument; it is not part of the document until AddToDoc
		/// appends it under the root.
		/// </summary>
		private Xml.XmlElement M_elm;
		private Instrument M_inst;
		private QName M_qname;

		/// <summary>
		/// Concatenated index values; empty for non-indexed instruments, and left null for an
		/// indexed instrument built with dummy values.
		/// </summary>
		private string M_combinedIndexValues;
		public const string ATTRIBUTE_STATE_LOCAL = "state";
		public const string ATTRIBUTE_ALARMSTATES_LOCAL = "alarmStates";
		public const string ATTRIBUTE_KEYWORDS_LOCAL = "keywords";
		public const string ATTRIBUTE_TYPE_LOCAL = "type";
		private const string CLASS_LOCAL = "InstrumentElement";
		/// <summary>
		/// Qualified class name, used only as the logger name.
		/// </summary>
		private static readonly string CLASS_NAME = "com.brilerix.util.instruments" + "." + Support.ToString(CLASS_LOCAL);
		private static readonly TextManager Errors = Package.Errors;
		protected internal static Logger M_logger = Logger.GetLogger(CLASS_NAME);
		/// <summary>
		/// These qualified names use the "ap" prefix, which every element built here binds to the
		/// amf namespace.
		/// </summary>
		public static readonly string ATTRIBUTE_STATE = "ap" + ":" + Support.ToString(ATTRIBUTE_STATE_LOCAL);
		public static readonly string ATTRIBUTE_ALARMSTATES = "ap" + ":" + Support.ToString(ATTRIBUTE_ALARMSTATES_LOCAL);
		public static readonly string ATTRIBUTE_KEYWORDS = "ap" + ":" + Support.ToString(ATTRIBUTE_KEYWORDS_LOCAL);
		public static readonly string ATTRIBUTE_TYPE = "ap" + ":" + Support.ToString(ATTRIBUTE_TYPE_LOCAL);
	
		/// <summary>
		/// Pairs each instrument with the namespace URI its element should use, for
		/// AddInstrumentsToDoc; instruments are the keys.
		/// </summary>
		public class InstrumentMap
		{

			private JHashMap Map;

			public InstrumentMap()
			{
				Map = new JHashMap();
			}

			public virtual void Put(Instrument inst, string uri)
			{
				Map.Put(inst, uri);
			}

			public virtual string Get(Instrument inst)
			{
				return (string)Map.Get(inst);
			}

			/// <summary>
			/// Walks the instrument keys; AddInstrumentsToDoc sorts the built elements itself
			/// rather than relying on this order.
			/// </summary>
			public virtual IJIterator Iterator()
			{
				return Map.KeySet().Iterator();
			}

			internal virtual IJMap GetMap()
			{
				return Map;
			}
		}

		private InstrumentElement(Instrument inst, string uri, DocumentInstance docInst)
			: this(inst, uri, docInst, false)
		{
		}

		/// <summary>
		/// The QName is built first because CreateElement needs it; the element is only built here
		/// and must still be attached by AddToDoc. A DOM failure is rethrown as an Xmlaccess
		/// DOMException carrying the instrument name and the original message.
		/// </summary>
		private InstrumentElement(Instrument inst, string uri, DocumentInstance docInst, bool setDummyValues)
		{

			try
			{
				M_inst = inst;
				M_qname = BuildQName(inst, uri);
				M_elm = CreateElement(inst, M_qname, GetPrefix(inst), docInst.GetDOM(), setDummyValues);

				if (inst.IsAnIndexedInstrument())
				{
					InstrumentIndices indices = inst.GetIndices();
					if (!setDummyValues)
					{
						M_combinedIndexValues = indices.GetCombinedIndexValues();
					}
				}
				else
				{
					this.M_combinedIndexValues = "";
				}
			}
			catch (BrileRix.DOM.DOMException de)
			{
				BrileRix.Xmlaccess.DOMException domEx = new Xmlaccess.DOMException(Errors.GetText("error-creating-elm", inst.GetName()), de.Message);
				if (domEx == (object)de)
				{
					throw;
				}
				throw domEx;
			}
		}

		private static Xml.XmlElement CreateElement(Instrument inst, QName qname, string prefix, Xml.XmlDocument doc)
		{
			return CreateElement(inst, qname, prefix, doc, false);
		}

		/// <summary>
		/// Without a namespace the element is unprefixed and only "ap" is declared. With one, a
		/// missing prefix becomes "tns", that prefix is bound to the namespace, and "ap" is
		/// declared separately unless it is already the prefix, which avoids declaring it twice.
		/// Example: name "x:temp" with URI "urn:a" gives element x:temp with xmlns:x="urn:a" plus
		/// xmlns:ap.
		/// </summary>
		private static Xml.XmlElement CreateElement(Instrument inst, QName qname, string prefix, Xml.XmlDocument doc, bool setDummyValues)
		{
			Xml.XmlElement elm;
			if (qname.GetNamespace() == null)
			{
				elm = doc.CreateElement(qname.GetLocalname());

				ElementSupport.SetAttributeNS(elm, "http://www.w3.org/2000/xmlns/", "xmlns:" +
					"ap", "http://namespace.brilerix.com/amf");
			}
			else
			{
				if (prefix == null)
				{
					prefix = "tns";
				}

				elm = Xml_Mappings.XmlDocument.createElementNS(doc, qname.GetNamespace(), Support.ToString(prefix) +
					":" + Support.ToString(qname.GetLocalname()));

				ElementSupport.SetAttributeNS(elm, "http://www.w3.org/2000/xmlns/", "xmlns:" +
					Support.ToString(prefix), qname.GetNamespace());

				if (!prefix.Equals("ap"))
				{
					ElementSupport.SetAttributeNS(elm, "http://www.w3.org/2000/xmlns/", "xmlns:" +
						"ap", "http://namespace.brilerix.com/amf");
				}
			}

			// One child element per value name, sorted so child order is stable; each child's text
			// is a DynamicTextImpl built from that value's callback rather than fixed text.
			IJMap values = inst.GetInstrumentType().GetValues();
			IJList list = new JArrayList(values.KeySet());

			JCollections.Sort(list, StringSorter.Sorter);

			for (IJIterator i = list.Iterator(); i.HasNext(); )
			{
				String name = (String) i.Next();
				InstrumentValue value = (InstrumentValue) values.Get(name);
				TextCallback callback = inst.GetCallback(name);
				Xml.XmlElement node = doc.CreateElement(name);
				Xml.XmlText text = new DynamicTextImpl(doc, callback);

				Xml_Mappings.XmlNode.appendChild(elm, node);
				Xml_Mappings.XmlNode.appendChild(node, text);
			}

			Xml.XmlAttribute @type;

			@type = Xml_Mappings.XmlDocument.createAttributeNS(doc, "http://namespace.brilerix.com/amf", InstrumentElement.ATTRIBUTE_TYPE);
			@type.Value = inst.GetInstrumentType().GetName();
			Xml.XmlAttribute state;
			Xml.XmlAttribute alarmStates;

			Xml.XmlAttribute keywords;

			// Keywords are always callback-backed, even when dummy values are requested.
			keywords = new DynamicAttrImpl(doc, "http://namespace.brilerix.com/amf", InstrumentElement.ATTRIBUTE_KEYWORDS, inst.GetKeywordsCallback());

			Xml_Mappings.XmlElement.setAttributeNode(elm, type);

			// With dummy values, state is fixed to "normal" and alarmStates to empty; otherwise
			// both come from the instrument's callbacks.
			if (setDummyValues)
			{
				state = Xml_Mappings.XmlDocument.createAttributeNS(doc, "http://namespace.brilerix.com/amf", InstrumentElement.ATTRIBUTE_STATE);
				state.Value = "normal";
				alarmStates = Xml_Mappings.XmlDocument.createAttributeNS(doc, "http://namespace.brilerix.com/amf", InstrumentElement.ATTRIBUTE_ALARMSTATES);
				alarmStates.Value = "";
			}
			else
			{
				state = new DynamicAttrImpl(doc, "http://namespace.brilerix.com/amf", InstrumentElement.ATTRIBUTE_STATE, inst.GetStateCallback());
				alarmStates = new DynamicAttrImpl(doc, "http://namespace.brilerix.com/amf", InstrumentElement.ATTRIBUTE_ALARMSTATES, inst.GetAlarmStateCallback());
			}

			Xml_Mappings.XmlElement.setAttributeNode(elm, state);
			Xml_Mappings.XmlElement.setAttributeNode(elm, alarmStates);

			Xml_Mappings.XmlElement.setAttributeNode(elm, keywords);

			// Add indices as XML attributes
			// 
			if (inst.IsAnIndexedInstrument())
			{
				InstrumentIndices indices = inst.GetIndices();
				String[] indexNames = indices.GetIndexNames();
				for (int i = 0; i < indexNames.Length; i++)
				{
					// Dummy mode still writes every index attribute, but empty, so the element has
					// the same attribute set without real index values.
					if (setDummyValues)
					{
						Xml_Mappings.XmlElement.setAttribute(elm, indexNames[i], "");
					}
					else 
					{
						Xml_Mappings.XmlElement.setAttribute(elm, indexNames[i], indices.GetIndexValue(indexNames[i]));
					}
				}
			}

			// Checking the level first avoids building the message text when FINE logging is off.
			bool fine = M_logger.IsLoggable(Level.FINE);
			if (fine)
			{
				M_logger.Log(Level.FINE,   Errors.GetText("created-dom-elm", qname));
			}
			return elm;
		}

		/// <summary>
		/// Streams a one-off copy whose values are read at call time through GetState,
		/// CheckAllAlarms, GetKeywords and each callback's ReturnText. The element name is the full
		/// instrument name, prefix included, and the prefix is declared only when both the URI and
		/// a prefix exist. Attributes come first, then the sorted value children, as the writer
		/// needs.
		/// </summary>
		public static void CreateElement(Instrument inst, String uri, XMLCreator cre)
		{
			String name = inst.GetName();
			cre.BeginElement(name);

			String prefix = GetPrefix(inst);
			if (uri != null && prefix != null)
			{
				cre.AddAttr("xmlns:" + Support.ToString(prefix), uri);
			}

			if (prefix == null || !prefix.Equals("ap"))
			{
				cre.AddAttr("xmlns:" + "ap", "http://namespace.brilerix.com/amf");
			}

			cre.AddAttr(ATTRIBUTE_STATE, inst.GetState());
			cre.AddAttr(ATTRIBUTE_ALARMSTATES, inst.CheckAllAlarms());
			cre.AddAttr(ATTRIBUTE_TYPE, inst.GetInstrumentType().GetName());
			cre.AddAttr(ATTRIBUTE_KEYWORDS, inst.GetKeywords());

			// Add indices as XML attributes
			// 
			if (inst.IsAnIndexedInstrument())
			{
				InstrumentIndices indices = inst.GetIndices();
				String[] indexNames = indices.GetIndexNames();
				for (int i = 0; i < indexNames.Length; i++)
				{
					cre.AddAttr(indexNames[i], indices.GetIndexValue(indexNames[i]));
				}
			}

			IJMap values = inst.GetInstrumentType().GetValues();
			IJList list = new JArrayList(values.KeySet());

			JCollections.Sort(list, StringSorter.Sorter);

			for (IJIterator i = list.Iterator(); i.HasNext(); )
			{
				String niceName = (String) i.Next();
				InstrumentValue value = (InstrumentValue) values.Get(niceName);
				TextCallback callback = inst.GetCallback(niceName);
				cre.BeginElement(niceName);
				cre.WriteText(callback.ReturnText());
				cre.EndElement();
			}

			cre.EndElement();
		}

		public static void CreateElementForSnapshotBuffer(Instrument inst, String uri, XMLCreator cre, IJList measurements) 
		{
			// The public entry always starts at the top level, so indexed instruments are expanded
			// into their members.
			CreateElementForSnapshotBuffer(inst, uri, cre, measurements, true);
		}
	
		/// <summary>
		/// An indexed instrument at the top level writes nothing itself. It recurses into its
		/// members with top false, so each member is written; with no members nothing is written.
		/// Non-indexed instruments and indexed members are written only when
		/// IsThereValueChangeAfterReset(false) reports a change.
		/// </summary>
		private static void CreateElementForSnapshotBuffer(Instrument inst, String uri, XMLCreator cre, IJList measurements, bool top) 
		{
			bool add = false;
		
			if (inst.IsAnIndexedInstrument()) 
			{
				// make sure that if an instrument center is indexed then all of the
				// members get added to the document
				//
				if (top && inst.HasMemberInstances()) 
				{
					for (IJIterator i = inst.GetMemberInstances().Values().Iterator(); i.HasNext(); ) 
					{
						Instrument memberInst = (Instrument) i.Next();
						CreateElementForSnapshotBuffer(memberInst, uri, cre, measurements, false);
					}
				} 
				else 
				{
					if (!top) 
					{
						add = true;
					}
				}
			} 
			else 
			{
				add = true;
			}
		
			if (add && inst.IsThereValueChangeAfterReset(false)) 
			{
				String name = inst.GetName();
				cre.BeginElement(name);

				String prefix = GetPrefix(inst);
				if (uri != null && prefix != null)
				{
					cre.AddAttr("xmlns:" + Support.ToString(prefix), uri);
				}

				if (prefix == null || !prefix.Equals("ap"))
				{
					cre.AddAttr("xmlns:" + "ap", "http://namespace.brilerix.com/amf");
				}

				cre.AddAttr(ATTRIBUTE_STATE, inst.GetState());
				cre.AddAttr(ATTRIBUTE_ALARMSTATES, inst.CheckAllAlarms());
				cre.AddAttr(ATTRIBUTE_TYPE, inst.GetInstrumentType().GetName());
				cre.AddAttr(ATTRIBUTE_KEYWORDS, inst.GetKeywords());
		
				// Add indices as XML attributes
				// 
				if (inst.IsAnIndexedInstrument()) 
				{
					InstrumentIndices indices = inst.GetIndices();
					String[] indexNames = indices.GetIndexNames();
					for (int i = 0; i < indexNames.Length; i++) 
					{
						cre.AddAttr(indexNames[i], indices.GetIndexValue(indexNames[i]));
					}
				}
			
				IJMap values = inst.GetInstrumentType().GetValues();
			
				IJList list;
				// A non-empty measurements list replaces the type's value names; note it is then
				// sorted in place, which reorders the caller's list. Otherwise all value names are
				// used except the six limit, extreme, last and initial-value names.
				if (measurements!=null && measurements.Size() > 0) 
				{
					list = measurements;
				} 
				else 
				{
					list = new JArrayList(values.KeySet());
					list.Remove("minLimit");
					list.Remove("maxLimit");
					list.Remove("last");
					list.Remove("minimum");
					list.Remove("maximum");
					list.Remove("initialValue");
				}

				JCollections.Sort(list, StringSorter.Sorter);

				for (IJIterator i = list.Iterator(); i.HasNext(); ) 
				{
					String niceName = (String) i.Next();
					InstrumentValue value = (InstrumentValue) values.Get(niceName);
					TextCallback callback = inst.GetCallback(niceName);
					cre.BeginElement(niceName);
					cre.WriteText(callback.ReturnText());
					cre.EndElement();
				}
			
				cre.EndElement();
			}
		}
		
		private void AddToDoc(DocumentInstance docInst)
		{
			AddToDoc(docInst, false);
		}
		/// <summary>
		/// The element is appended under the root, registered as user data so the wrapper can be
		/// found from its node, and handed to the instrument via SetNode. The map key is normally
		/// the QName. For an indexed instrument without dummy values it is the local name with the
		/// combined index values appended, so members of one instrument get separate entries.
		/// Example: "temp" with combined values "X" gives key "tempX".
		/// </summary>
		private void AddToDoc(DocumentInstance docInst, bool setDummyValues)
		{
			try
			{
				Xml.XmlDocument amDoc = docInst.GetDOM();
				Xml.XmlElement top = amDoc.DocumentElement;

				Xml_Mappings.XmlNode.appendChild(top, M_elm);
				docInst.SetUserData(M_elm, this);
				M_inst.SetNode(M_elm);

				QName name = M_qname;
				if (M_inst.IsAnIndexedInstrument())
				{
					name = BuildQName(M_inst, M_qname.GetNamespace(), !setDummyValues);
				}

				// The lock covers both lazy creation of the per-document map and the put, so
				// concurrent adds to one document share one map.
				lock(docInst)
				{
					IJMap map = GetInstrumentMap(docInst, true);
					map.Put(name, this);
				}
			}
			catch (BrileRix.DOM.DOMException de)
			{
				BrileRix.Xmlaccess.DOMException domEx = new Xmlaccess.DOMException(Errors.GetText("error-adding-elm", M_inst.GetName()), de.Message);
				if (domEx == (object)de)
				{
					throw;
				}
				throw domEx;
			}
		}

		public static InstrumentElement CreateInstrumentElement(Instrument inst, string uri, DocumentInstance docInst)
		{
			return CreateInstrumentElement(inst, uri, docInst, false);
		}
		/// <summary>
		/// Builds the element and attaches it at once; the dummy flag is passed to both steps so
		/// the registry key matches the element's contents.
		/// </summary>
		public static InstrumentElement CreateInstrumentElement(Instrument inst, string uri, DocumentInstance docInst, bool setDummyValues)
		{
			InstrumentElement ie = new InstrumentElement(inst, uri, docInst, setDummyValues);
			ie.AddToDoc(docInst, setDummyValues);
			return ie;
		}

		/// <summary>
		/// An indexed instrument yields one attached element per member instance, or an empty list
		/// if it has none. In both cases the instrument receives the document through
		/// SetDocInstance. A non-indexed instrument yields exactly one element.
		/// </summary>
		public static IJList CreateInstrumentElements(Instrument inst, string uri, DocumentInstance docInst)
		{
			IJList list = new JArrayList();
			if (inst.IsAnIndexedInstrument())
			{
				// If this is a indexed instrument and if it has been referenced at least once,
				// make sure that its full element is added.
				//
				if (inst.HasMemberInstances())
				{
					IJMap instMap = inst.GetMemberInstances();
					IJIterator iter = instMap.Values().Iterator();
					while (iter.HasNext())
					{
						Instrument memberInst = (Instrument)iter.Next();
						list.Add(CreateInstrumentElement(memberInst, uri, docInst));
					}
				}
				// Pass on the DOM
				//
				inst.SetDocInstance(docInst);
			}
			else
			{
				list.Add(CreateInstrumentElement(inst, uri, docInst));
			}
			return list;
		}

		/// <summary>
		/// Every element is built before any is attached, so they can be sorted and appended in
		/// QName order, with combined index values breaking ties. The result is a document order
		/// that does not depend on map iteration.
		/// </summary>
		public static void AddInstrumentsToDoc(InstrumentMap map, DocumentInstance docInst)
		{
			JArrayList list = new JArrayList();
			IJIterator iter = map.GetMap().KeySet().Iterator();
			while (iter.HasNext())
			{
				Instrument inst = (Instrument)iter.Next();
				string uri = map.Get(inst);
				list.Add(new InstrumentElement(inst, uri, docInst));
			}
			JCollections.Sort(list, new InstElmComparator());

			iter = list.Iterator();
			while (iter.HasNext())
			{
				InstrumentElement ie = (InstrumentElement)iter.Next();
				ie.AddToDoc(docInst);
			}
		}

		/// <summary>
		/// Orders first by QName, then by combined index values, so members of the same indexed
		/// instrument sit together in index order.
		/// </summary>
		public class InstElmComparator : IComparer
		{
			public virtual int Compare(object o1, object o2)
			{
				InstrumentElement ie1 = (InstrumentElement)o1;
				InstrumentElement ie2 = (InstrumentElement)o2;

				string indexValue1 = ie1.GetCombinedIndexValues();
				string indexValue2 = ie2.GetCombinedIndexValues();

				int order = ie1.M_qname.CompareTo(ie2.M_qname);
				return (order != 0) ? order : indexValue1.CompareTo(indexValue2);
			}
		}

		public virtual Xml.XmlElement GetElement()
		{
			return M_elm;
		}

		public virtual QName GetQName()
		{
			return M_qname;
		}

		public virtual Instrument GetInstrument()
		{
			return M_inst;
		}

		public virtual string GetURI()
		{
			return M_qname.GetNamespace();
		}

		/// <summary>
		/// Returns the text before the first colon, or null when there is none; "a:b:c" gives "a"
		/// and ":x" gives an empty prefix.
		/// </summary>
		public static String GetPrefix(String name)
		{
			int @sep = name.IndexOf(':');

			if (@sep >= 0)
			{
				return StringSupport.Substring(name, 0, @sep);
			}

			return null;
		}

		public static String GetPrefix(Instrument inst)
		{
			return GetPrefix(inst.GetName());
		}

		public virtual String GetPrefix()
		{
			return GetPrefix(M_inst);
		}

		/// <summary>
		/// Returns everything after the first colon, so "a:b:c" gives "b:c"; a name without a colon
		/// is returned whole.
		/// </summary>
		public static String GetLocalName(string name)
		{
			int @sep = name.IndexOf(':');

			if (@sep >= 0)
			{
				return name.Substring(@sep + 1);
			}

			return name;
		}

		public static String GetLocalName(Instrument inst)
		{
			return GetLocalName(inst.GetName());
		}

		public virtual String GetLocalName()
		{
			return GetLocalName(M_inst);
		}

		public virtual string GetCombinedIndexValues()
		{
			return M_combinedIndexValues;
		}

		/// <summary>
		/// Two absent namespaces count as equal; otherwise ordinary string equality decides.
		/// </summary>
		public virtual bool SameURI(string otherURI)
		{
			string thisURI = GetURI();
			if (thisURI == null)
			{
				return otherURI == null;
			}
			return thisURI.Equals(otherURI);
		}
		/// <summary>
		/// The registry lives as user data on the root element. With create false, whatever is
		/// stored is returned, which may be null; with create true, an empty map is stored on first
		/// use.
		/// </summary>
		public static IJMap GetInstrumentMap(DocumentInstance docInst, bool create)
		{
			Xml.XmlElement docElement = docInst.GetDOM().DocumentElement;
			Object o = docInst.GetUserData(docElement);
			IJMap map;
			if (!create || o != null)
			{
				map = (IJMap)o;
			}
			else
			{
				map = new JHashMap();
				docInst.SetUserData(docElement, map);
			}
			return map;
		}

		private static QName BuildQName(Instrument inst, string uri)
		{
			return BuildQName(inst, uri, false);
		}
		/// <summary>
		/// The prefix is stripped from the local part only when a URI is given. Example: "x:temp"
		/// with "urn:a" gives (urn:a, temp), but with a null URI it gives (null, "x:temp").
		/// addIndex appends the combined index values for indexed instruments only.
		/// </summary>
		private static QName BuildQName(Instrument inst, string uri, bool addIndex)
		{
			String fullName = inst.GetName();
			String prefix = null;
			int sep = fullName.IndexOf(':');
			if (uri != null && sep >= 0)
			{
				prefix = StringSupport.Substring(fullName, 0, sep);
				fullName = fullName.Substring(sep + 1);
			}
			if (addIndex)
			{
				if (inst.IsAnIndexedInstrument())
				{
					fullName += inst.GetIndices().GetCombinedIndexValues();
				}
			}
			QName qname = new QName(uri, fullName);
			return qname;
		}

		public interface IndexedInstDocument
		{
			void ResetDocument(Instrument inst);
		}
	}
}
