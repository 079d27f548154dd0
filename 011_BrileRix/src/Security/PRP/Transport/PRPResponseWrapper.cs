/*
 * Wraps an XML node as a PRP response, adding child elements and storing error reasons, error info
 * and a completion flag as text at paths under the node in the amf namespace. Error paths take the
 * form ERROR/ap:<type name>/REASON or ERROR/ap:<type name>/INFO, where the type name is read from
 * PRPErrors.ERRTYPE_STRING by index. A setter and a getter given the same type therefore meet at
 * the same node. NotifyError records its message as a controller error, and HasError looks only at
 * controller and processor reasons.
 */
using System;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.DataStore;
using BrileRix.Framework;

using Support = BrileRix.Framework.Support;

namespace BrileRix.Security.PRP.Transport
{
	using Common = BrileRix.Security.PRP.Util.Common;
	public class PRPResponseWrapper : PRPWrapper, PRPResponse, ErrorNotifier
	{
		private const String PACKAGE_NAME = "com.brilerix.security.prp.transport";
		private static readonly String CLASS_NAME =
			PACKAGE_NAME + ".PRPResponseWrapper";
		private static Logger Logger=Logger.GetLogger(CLASS_NAME);

		public PRPResponseWrapper(System.Xml.XmlNode node) : base (node)
		{
		}

		public virtual IJIterator GetElements()
		{
			return new IteratorWrapper(Node, ELEMENT, typeof(PRPElementWrapper));
		}

		/// <summary>
		/// A null element adds nothing and returns null; otherwise a new child node is created and
		/// the wrapper is built from it and the given element.
		/// </summary>
		public virtual PRPElement AddElement(PRPElement element)
		{
			if (element == null) return null;
			System.Xml.XmlNode newNode = Common.AddPathNode(Node, ELEMENT, "http://namespace.brilerix.com/amf");
			return new PRPElementWrapper(newNode, element);
		}

		public virtual PRPElement AddElement()
		{
			System.Xml.XmlNode newNode = Common.AddPathNode(Node, ELEMENT, "http://namespace.brilerix.com/amf");
			return new PRPElementWrapper(newNode);
		}

		public virtual void SetError(int type, String reason)
		{
			// The type must be a valid index into PRPErrors.ERRTYPE_STRING, since it selects the
			// path segment for both the reason and its log line.
			Common.AddPathValue(Node, Support.ToString(ERROR)
				+ '/' + "ap" + ':' + Support.ToString(PRPErrors.ERRTYPE_STRING[type])
				+ '/' + Support.ToString(REASON), reason, "http://namespace.brilerix.com/amf");

			Logger.Log(Level.FINER, "error: " + Support.ToString(PRPErrors.ERRTYPE_STRING[type])
				+ " " + Support.ToString(reason));
		}

		public virtual void SetErrorInfo(int type, String info)
		{
			// Writes to the same path as SetError except for the INFO leaf, so the info sits
			// beside the reason of the same error type.
			Common.SetPathValue(Node, Support.ToString(ERROR)
				+ '/' + "ap" + ':' + Support.ToString(PRPErrors.ERRTYPE_STRING[type])
				+ '/' + Support.ToString(INFO), info, "http://namespace.brilerix.com/amf");

			Logger.Log(Level.FINER, "error info: "
				+ Support.ToString(PRPErrors.ERRTYPE_STRING[type])
				+ " " + Support.ToString(info));
		}

		public virtual void Completed(Boolean value)
		{
			// The flag is stored as the JBoolean string form so that HasCompleted can parse it
			// back with JBoolean.
			Common.SetPathValue(Node, COMPLETED, new Framework.Lang.JBoolean(value)
            .ToString(), "http://namespace.brilerix.com/amf");
			Logger.Log(Level.FINER, "PRP message completed: " + Support.ToString(value));
		}

		public virtual String GetError(int type)
		{
			return Common.GetPathValue (Node, Support.ToString(ERROR)
				+ '/'+ Support.ToString ("ap") + ':'+ Support.ToString (PRPErrors.ERRTYPE_STRING[type])
				+ '/'+ Support.ToString (REASON), "http://namespace.brilerix.com/amf");
		}

		public virtual String GetErrorInfo(int type)
		{
			return Common.GetPathValue (Node, Support.ToString(ERROR)
				+ '/'+ Support.ToString ("ap") + ':'+ Support.ToString (PRPErrors.ERRTYPE_STRING[type])
				+ '/'+ Support.ToString (INFO), "http://namespace.brilerix.com/amf");
		}

		public virtual Boolean HasError()
		{
			// Only reason text counts: info alone does not make an error, and error types other
			// than controller and processor are not checked.
			return Common.IsStringDefined(GetError(PRPErrors.ERRTYPE_CONTROLLER))
				|| Common.IsStringDefined(GetError(PRPErrors.ERRTYPE_PROCESSOR));
		}

		public virtual Boolean HasCompleted()
		{
			return new Framework.Lang.JBoolean(
				Common.GetPathValue(Node, COMPLETED, "http://namespace.brilerix.com/amf")
				).BooleanValue();
		}


		/* --------------------ErrorNotifier methods---------------- */
		public virtual void NotifyError(String reason, Exception e)
		{
			// A null exception gives the reason followed by ": " and empty text.
			SetError(PRPErrors.ERRTYPE_CONTROLLER, Support.ToString(reason)
				+ ": " + Support.ToString(e == null ? "" : e.Message));
		}
	}
}
