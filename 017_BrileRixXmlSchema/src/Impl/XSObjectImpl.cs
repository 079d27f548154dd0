/*
 * An abstract base for schema objects that hold a System.Xml.Schema.XmlSchema. It converts between
 * XmlQualifiedName and QName, sorts collections with XSComparator, and provides a filtered
 * ToString. Named objects outside a requested target namespace print as an empty string, and all
 * others go to the subclass's indented ToString.
 */
using System;
using System.Xml.Schema;
using System.Xml;

using BrileRix.XmlSchema;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Framework.Util;

namespace BrileRix.XmlSchema.Impl
{
    public abstract class XSObjectImpl : XSObject
    {

        private System.Xml.Schema.XmlSchema m_Schema;

        protected XSObjectImpl(System.Xml.Schema.XmlSchema schema)
        {
            Schema = schema;
        }

        protected System.Xml.Schema.XmlSchema Schema
        {
            get { return m_Schema; }
            set { m_Schema = value; }
        }

        /// <summary>
        /// A null or empty local name gives null. An empty namespace becomes null, so
        /// XmlQualifiedName("a", "") maps to QName(null, "a").
        /// </summary>
        public QName ToQName(XmlQualifiedName qn)
        {
            if (qn != null && qn.Name != null && qn.Name.Length > 0)
            {
                string ns = qn.Namespace;
                if (ns != null && ns.Length == 0)
                {
                    ns = null;
                }
                return new QName(ns, qn.Name);
            }
            else return null;
        }

        /// <summary>
        /// A missing or empty local name gives null instead of an unnamed qualified name.
        /// </summary>
        public XmlQualifiedName ToQualifiedName(QName qn)
        {
            if (qn != null && qn.GetLocalname() != null &&
                qn.GetLocalname().Length > 0)
            {
                return new XmlQualifiedName(qn.GetLocalname(), qn.GetNamespace());
            }
            else return null;
        }

        /// <summary>
        /// A list argument is sorted in place; any other collection is copied into a new list
        /// first.
        /// </summary>
        public IJList Sort(IJCollection collection)
        {
            IJList list = collection as IJList;
            if (list == null)
            {
                list = new JArrayList(collection);
            }
            JCollections.Sort(list, new XSComparator());
            return list;
        }


        /// <summary>
        /// A null target namespace disables filtering, and an object without a name is never
        /// skipped. Otherwise, a name whose namespace differs from the target is skipped.
        /// </summary>
        protected bool Skip(string targetNamespace, XSNamedObject obj)
        {
            if (targetNamespace == null) return false;
            else
            {
                QName name = obj.GetName();
                if (name != null)
                {
                    return !targetNamespace.Equals(name.GetNamespace());
                }
                return false;
            }
        }

        public override string ToString()
        {
            return ToString("", null);
        }

        public string ToString(string indent, string targetNamespace)
        {
            if (this is XSNamedObject)
            {
                if (Skip(targetNamespace, (XSNamedObject)this))
                {
                    return "";
                }
            }
            return ToString(indent);
        }

        public abstract string ToString(string indent);

    }
}
