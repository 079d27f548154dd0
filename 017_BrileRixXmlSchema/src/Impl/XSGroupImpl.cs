namespace BrileRix.XmlSchema.Impl
{
    using BrileRix.Framework.Util;
    using BrileRix.Logging;
    using BrileRix.Xmlaccess.Xml;
    using System;
    using System.Text;

    using Schema = System.Xml.Schema;
    using Xml = System.Xml;

    /// <summary>
    /// Implementation of the <see cref="XSGroup"/> interface.
    /// </summary>
    public class XSGroupImpl : XSParticleImpl, XSGroup
    {
        #region Private Variables

        /// <summary>
        /// Group type value for an "all" group.
        /// </summary>
        private const int GROUP_ALL = 0;

        /// <summary>
        /// Group type value for a "choice" group.
        /// </summary>
        private const int GROUP_CHOICE = 1;

        /// <summary>
        /// Group type value for a "sequence" group.
        /// </summary>
        private const int GROUP_SEQUENCE = 2;

        /// <summary>
        /// The group delegate from .NET.
        /// </summary>
        private Schema.XmlSchemaGroup m_Group;

        /// <summary>
        /// The qualified name of this group.
        /// </summary>
        private QName m_qname;

        #endregion

        #region Constructor

        /// <summary>
        /// Wraps a bare particle with no delegate group and no name, so GetName returns null for
        /// groups built this way.
        /// </summary>
        public XSGroupImpl( Schema.XmlSchema schema, Schema.XmlSchemaParticle groupParticle ) : base( schema, groupParticle )
        {
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="group">delegate group.</param>
        public XSGroupImpl( Schema.XmlSchema schema, Xml.XmlQualifiedName qname, Schema.XmlSchemaGroup group ) : base( schema, group.Particle )
        {
            m_Group = group;
            // Only this constructor sets a name; the qualified name comes from the schema's group
            // table.
            m_qname = ToQName( qname );
        }

        #endregion

        #region XSGroup interface

        /// <summary>
        /// Returns the name of the group or null if the group is an
        /// anonymous group or "all".
        /// </summary>
        public QName GetName()
        {
            if ( null != m_qname )
                return m_qname;
            return null;
        }

        /// <summary>
        /// Returns true if this group is a reference to another group.
        /// </summary>
        public bool IsReference()
        {
            return ( Particle is Schema.XmlSchemaGroupRef );
        }

        /// <summary>
        /// Returns the referenced group, or null if this group is not a
        /// reference.
        /// </summary>
        public XSGroup GetReference()
        {
            if ( IsReference() )
            {
                Schema.XmlSchemaGroupRef groupRef = ( Schema.XmlSchemaGroupRef )Particle;
                // The referenced group's own particle becomes the wrapped particle, so the
                // returned group has no name or delegate group and reports its compositor directly
                // rather than as a reference.
                return new XSGroupImpl( Schema, ( Schema.XmlSchemaParticle )groupRef.Particle );
            }
            return null;
        }

        /// <summary>
        /// Returns the type of this group.
        /// </summary>
        /// <seealso cref="XSGroup.GetGroupType"/>
        public int GetGroupType()
        {
            if ( IsReference() )
            {
                // Delegates to the referenced group, so a reference reports the compositor of the
                // group it points to, never a value of its own.
                return GetReference().GetGroupType();
            }
            else if ( Particle is Schema.XmlSchemaChoice )
            {
                return GROUP_CHOICE;
            }
            else if ( Particle is Schema.XmlSchemaSequence )
            {
                return GROUP_SEQUENCE;
            }
            else
            {
                // Any particle that is neither choice nor sequence lands here, including one of
                // another kind, so "all" is the fallback rather than a positive match.
                return GROUP_ALL;
            }
        }

        /// <summary>
        /// Returns the type of this group as a string
        /// (<code>"choice" | "sequence" | "all"</code>).
        /// </summary>
        public String GetGroupTypeAsString()
        {
            switch ( GetGroupType() )
            {
                case GROUP_CHOICE:
                    return "choice";
                case GROUP_SEQUENCE:
                    return "sequence";
                default:
                    return "all";
            }
        }

        /// <summary>
        /// Returns a collection of items in this group.
        /// </summary>
        public IJCollection GetItems()
        {
            if ( IsReference() )
            {
                // A reference lists the items of the group it points to, not its own.
                return GetReference().GetItems();
            }
            IJList list = new JLinkedList();
            Schema.XmlSchemaObjectCollection items = null;
            if ( Particle is Schema.XmlSchemaChoice )
            {
                items = ( ( Schema.XmlSchemaChoice )Particle ).Items;
            }
            else if ( Particle is Schema.XmlSchemaSequence )
            {
                items = ( ( Schema.XmlSchemaSequence )Particle ).Items;
            }
            else if ( Particle is Schema.XmlSchemaAll )
            {
                items = ( ( Schema.XmlSchemaAll )Particle ).Items;
            }
            // Stays null when the particle is none of the three compositors, which yields an empty
            // list instead of an exception.
            if ( null != items )
            {
                // Each item must be a particle; the cast in the loop throws on any other schema
                // object.
                foreach ( Schema.XmlSchemaParticle particle in items )
                {
                    list.Add( XSParticleImpl.Construct( Schema, particle ) );
                }
            }
            return list;
        }

        #endregion

        #region toString()

        /// <summary>
        /// Returns a string representing this object.
        /// </summary>
        /// <param name="indent">Each new line of the string should begin
        /// with these spaces.</param>
        /// <returns>the string representation of this object.</returns>
        public override String ToString( String indent )
        {
            StringBuilder sb = new StringBuilder();
            sb.Append( indent ).Append( "[GROUP:" );
            // Attributes appear only when present, e.g. a named sequence prints [GROUP: Name="g"
            // GroupType="sequence"].
            if ( null != GetId() )
                sb.Append( " Id=\"" ).Append( GetId() ).Append( '"' );
            if ( null != GetName() )
            {
                // The same name is shown as Ref for a reference and as Name otherwise.
                if ( IsReference() )
                {
                    sb.Append( " Ref=\"" ).Append( GetName() ).Append( '"' );
                }
                else
                {
                    sb.Append( " Name=\"" ).Append( GetName() ).Append( '"' );
                }
            }
            sb.Append( " GroupType=\"" ).Append( GetGroupTypeAsString() ).Append( '"' );
            sb.Append( "]" );
            IJIterator it = GetItems().Iterator();
            // A newline follows the header only when there are items, so an empty group prints on
            // one line with no trailing newline.
            if ( it.HasNext() )
            {
                sb.Append( '\n' );
            }
            while ( it.HasNext() )
            {
                XSObject next = ( XSObject )it.Next();
                // Each nesting level adds two spaces, e.g. a grandchild line begins with indent
                // plus four spaces.
                sb.Append( next.ToString( indent + "  " ) );
                // Newlines go only between items, never after the last one.
                if ( it.HasNext() )
                    sb.Append( '\n' );
            }
            return sb.ToString();
        }

        #endregion
    }
}
