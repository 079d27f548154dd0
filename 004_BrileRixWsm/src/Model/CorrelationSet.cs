/*
 * Holds a named correlation set as two lists, property names and property types, that stay matched
 * by index because AddCorrelationProperty always appends to both. GetNumCorrelations counts the
 * name list. PopulateDocument writes the set back as an exm correlationSet element with one
 * property child per entry, in the order the entries were added.
 */
using System.Xml;
using BrileRix.Framework.Util;
using BrileRix.System_Mappings;
using obj=System.Object;
using XmlMap=BrileRix.System_Mappings.Xml_Mappings;

namespace BrileRix.Wsm.Model
{
	public class CorrelationSet:AppValidatable
	{
		private string Name;
		/// <summary>
		/// PropertyName and PropertyType are read with the same index, so entry i of each describes
		/// one property.
		/// </summary>
		private JArrayList PropertyName;
		private JArrayList PropertyType;
		
		/*
		 * Public methods.
		 */
		public virtual void AddCorrelationProperty(string _propertyName, string _propertyType)
		{
			// Both appends happen together, so an index from GetPropertyName also selects the
			// matching type from GetPropertyType.
			PropertyName.Add(_propertyName);
			PropertyType.Add(_propertyType);
		}
		public virtual string GetName()
		{
			return Name;
		}
		public virtual void SetName(string value)
		{
			Name = value;
		}
		public virtual int GetNumCorrelations()
		{
			return PropertyName.Size();
		}
		public virtual string GetPropertyName(int index)
		{
			return (string) PropertyName.Get(index);
		}
		public virtual string GetPropertyType(int index)
		{
			return (string) PropertyType.Get(index);
		}

        /* <correlationSet name="corr1" >
                    <property name="Interface" type="STRING"/>
                    <property name="Link" type="STRING"/>
                </correlationSet>
        */
        public virtual XmlElement PopulateDocument(XmlDocument doc, XmlNode parent)
        {
            XmlElement correlationSetElement = XmlMap.XmlDocument.createElementNS(doc,"urn:com.brilerix.exm","correlationSet");
            XmlMap.XmlElement.setAttribute(correlationSetElement, "name", Name);
            // Each element is preceded by a newline text node, which puts one element per line in
            // the written document; the set element is attached to parent before its property
            // children are added.
            XmlMap.XmlNode.appendChild(parent, doc.CreateTextNode("\n"));
            XmlMap.XmlNode.appendChild(parent, correlationSetElement);
            for (int i = 0, n = PropertyName.Size(); i < n; i++)
            {
                string corrName = (string) PropertyName.Get(i);
                string corrType = (string) PropertyType.Get(i);
                XmlElement propElement = XmlMap.XmlDocument.createElementNS(doc,"urn:com.brilerix.exm","property");
                XmlMap.XmlElement.setAttribute(propElement, "name", corrName);
                XmlMap.XmlElement.setAttribute(propElement, "type", corrType);
                XmlMap.XmlNode.appendChild(correlationSetElement, doc.CreateTextNode("\n"));
                XmlMap.XmlNode.appendChild(correlationSetElement, propElement);
            }
            return correlationSetElement;
        }
		
		public virtual void Validate(ExceptionManager model, ApplicationDef appDef, IJCollection  errors)
		{
			
			// Only the name is checked, so a set with no properties passes; a failure is added to
			// errors as a message, not thrown.
			if (Name == null || Name.Length == 0)
			{
				errors.Add("Correlation set definition has a null or empty name");
			}
		}
		
		
		/*
		 *	Ctor.
		 */
		public CorrelationSet()
		{
			PropertyName = new JArrayList();
			PropertyType = new JArrayList();
		}
	}
}
