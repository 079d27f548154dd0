/*
 * Builds a TrustModel from an optional trustModel XML element, picking the class from its type
 * attribute; with no element it returns the model that rejects everything. It also holds two fixed
 * models, TrustModelNone and TrustModelAll, whose IsTrusted overloads return a constant and whose
 * DereferenceObjects and Validate do nothing, so they can go through the same
 * dereference-then-validate steps as the keystore-based models. TrustModelIDs and TrustModelCAs
 * come back without a keystore: DereferenceObjects must load it before Validate will pass.
 */
using System;
using BrileRix.Xmlaccess.Xml;
using BrileRix.Security.Util;
using BrileRix.Framework;
using BrileRix.DOM;
using BrileRix.Framework.Security.Cert;
using BrileRix.Framework.Security;
using Dereferencer = BrileRix.Security.Util.Dereferencer;
using Validatable = BrileRix.Security.Util.Validatable;

namespace BrileRix.Common.Trust
{

	/// <summary>
	/// Instantiates and deserializes TrustModel instances.
	/// </summary>
	public class TrustModelFactory
	{
		//
		// Constants.
		//

		public const string TRUST_MODEL_TAG = "trustModel";
		public const string TYPE_ATTR = "type";
		public const string TM_TYPE_NONE = "trustNone";
		public const string TM_TYPE_ALL = "trustAll";
		public const string TM_TYPE_IDS = "trustIDs";
		public const string TM_TYPE_CAS = "trustCAs";
		public const string TM_TYPE_DEFAULT = TM_TYPE_NONE;

		//
		// Private constructors.  (Not instantiable.)
		//

		private TrustModelFactory()
		{
		}

		//
		// Method.
		//

		public static TrustModel NewTrustModel(System.Xml.XmlElement root)
		{

			// Create the appropriate trust model.
			TrustModel trustModel = null;
			// Defaults.
			string type = (TM_TYPE_NONE as string);
			// A null root leaves type at trustNone, so the IDs and CAs branches below are only
			// reached with a non-null element.
			if (root != null)
			{
				if (!BrileRix.Xmlaccess.Xml.Namespace.IsNodeNamed(root, "http://namespace.brilerix.com/amf", TRUST_MODEL_TAG))
				{
					// The message names the element actually found, prefix and local name, so a
					// wrong tag is easy to spot in the configuration.
					throw new TrustModelConfigException("Expecting an <ap:" + TRUST_MODEL_TAG + "> element, got <" + BrileRix.Framework.Support.ToString((DOM.NodeSupport.GetPrefix(root))) + ":" + BrileRix.Framework.Support.ToString(root.LocalName) + ">.", root);
				}

				// The "type" attribute.
				type = root.GetAttribute(TYPE_ATTR);
			}

			// Matching is exact and case-sensitive, so "TrustAll" is not accepted. An element with
			// no type attribute gets an empty string from GetAttribute, matches none of the four
			// names and ends in the exception below.
			if ((TM_TYPE_NONE as string).Equals(type))
			{
				trustModel = new TrustModelNone();
			}
			else if ((TM_TYPE_ALL as string).Equals(type))
			{
				trustModel = new TrustModelAll();
			}
			else if ((TM_TYPE_IDS as string).Equals(type))
			{
				trustModel = new TrustModelIDs(root as System.Xml.XmlElement);
			}
			else if ((TM_TYPE_CAS as string).Equals(type))
			{
				// TrustModelCAs reuses the TrustModelIDs constructor, so both read an optional
				// useKeystore child here; the keystore itself is only looked up later, in
				// DereferenceObjects.
				trustModel = new TrustModelCAs(root as System.Xml.XmlElement);
			}
			else
			{
				throw new TrustModelConfigException("This <ap:" + TRUST_MODEL_TAG + "> element has no recognized \"" + TYPE_ATTR + "=\" attribute.", root);
			}
			return trustModel;
		}

			/// <summary>
		/// The most restrictive trust model: all messages are rejected.
		/// </summary>
		public class TrustModelNone : TrustModel, Validatable
		{
	
			internal TrustModelNone()
			{
			}
			public virtual bool IsTrusted(JCertificate[] certChain)
			{
				return false;
			}

			public virtual bool IsTrusted(JCertificate cert)
			{
				return false;
			}

			public virtual bool IsTrusted(JPublicKey pubKey)
			{
				return false;
			}
	
			//
			// These are here so that we can treat all the Validators the same.
			//

			public virtual void DereferenceObjects(Dereferencer deref)
			{
			}
			public virtual void Validate()
			{
			}
		}

		/// <summary>
		/// The most trusting trust model: all messages are accepted.
		/// </summary>
		public class TrustModelAll : TrustModel, Validatable
		{
	
			internal TrustModelAll()
			{
			}
			public virtual bool IsTrusted(JCertificate[] certChain)
			{
				// The argument is never examined, so null, an empty chain and any certificate are
				// all accepted.
				return true;
			}

			public virtual bool IsTrusted(JCertificate cert)
			{
				return true;
			}

			public virtual bool IsTrusted(JPublicKey pubKey)
			{
				return true;
			}
	

			//
			// Validators
			//
			public virtual void DereferenceObjects(Dereferencer deref)
			{
			}
			public virtual void Validate()
			{
			}
		}
	}

}
