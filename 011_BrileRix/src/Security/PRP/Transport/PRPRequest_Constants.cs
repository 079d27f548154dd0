using System;
using BrileRix.Framework.Util;
using BrileRix.DataStore;
using BrileRix.Logging;
using BrileRix.Xmlaccess;
using BrileRix.Xmlaccess.Xml;

namespace BrileRix.Security.PRP.Transport
{
	/// <summary> 
	/// The operations allowed for a request message to the PRP Service Model.
	/// </summary>
	public abstract class PRPRequest_Constants
	{
		// Allowed operations for a particular request message to the PRP
		public const System.String OP_GETONE = "getone";
		public const System.String OP_GETMATCH = "getmatch";
		public const System.String OP_ADD = "add";
		public const System.String OP_UPDATE = "update";
		public const System.String OP_REMOVE = "remove";
		public const System.String OP_LISTGROUPS = "listgroups";
		public const System.String OP_CREATEGROUP = "creategroup";
		public const System.String OP_REMOVEGROUP = "removegroup";
		public const System.String OP_RENAMEGROUP = "renamegroup";
		public const System.String OP_MERGEGROUP = "mergegroup";
		public const System.String OP_COPYGROUP = "copygroup";
		/// <summary>
		/// The value differs from the constant name. Match on the string "newgroup", not on the
		/// name.
		/// </summary>
		public const System.String OP_CHECKGROUP = "newgroup";
		public const System.String OP_GETACTIVEGROUP = "getactivegroup";
		public const System.String OP_SETACTIVEGROUP = "setactivegroup";
	}
}
