using System;
using System.Xml.Schema;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.XmlSchema.Impl {
	public abstract class XSParticleImpl : XSAnnotatedImpl, XSParticle {
		protected XSParticleImpl(System.Xml.Schema.XmlSchema schema, XmlSchemaParticle p) : base(schema,p) {}

		protected XmlSchemaParticle Particle {
			get { return Annotated as XmlSchemaParticle; }
		}

		/// <summary>Returns the particle max occurs</summary>
		/// <returns>particle max occurs</returns>
		public int GetMaxOccurs() {
			if (Particle != null) {
				// An unbounded maximum is detected from the original text and returned as -1,
				// which IsUnbounded relies on.
				if ("unbounded".Equals(Particle.MaxOccursString)) {
					return -1;
				}
				// A decimal MaxOccurs is truncated to an int.
				return (int)Particle.MaxOccurs;
			}
			// When no particle object is wrapped, both limits fall back to the XML Schema default
			// of 1.
			return 1;
		}
		
		/// <summary>Returns the particle min occurs</summary>
		/// <returns>particle min occurs</returns>
		public int GetMinOccurs() {
			if (Particle != null) {
				return (int)Particle.MinOccurs;
			}
			return 1;			
		}

		/// <summary>Check if max occurs is unbounded</summary>
		/// <returns>true if max occurs is unbounded, false otherwise</returns>
		public bool IsUnbounded() {
			return GetMaxOccurs() < 0;
		}
    
		public static XSParticle Construct(System.Xml.Schema.XmlSchema schema, XmlSchemaParticle particle) {
			if (particle is XmlSchemaElement) {
				return new XSElementDeclarationImpl(schema, (XmlSchemaElement)particle);
			} else if (particle is XmlSchemaGroupBase || particle is XmlSchemaGroupRef) {
				// Compositors and group references both get the same group wrapper.
				return new XSGroupImpl(schema, particle);
			} else if (particle is XmlSchemaAny) {
				return new XSWildcardImpl(schema, (XmlSchemaAny)particle);
			}

			// Null is returned for null and for particle kinds without a case here, and callers
			// such as GetParticle pass that through.
			return null;
		}
	}
}
