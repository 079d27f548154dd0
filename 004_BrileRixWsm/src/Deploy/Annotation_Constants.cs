/*
 * Names the record fields of an annotation and its two allowed type values, and builds the dotted
 * path under which annotations sit inside exceptions.
 */
using System;

namespace BrileRix.Wsm.Deploy
{
	
	
	
	public abstract class Annotation_Constants
	{
		
		
		public const string ID_PROP = "id";
		
		
		public const string EXCID_PROP = "exception-id";
		
		
		public const string ANNOTATION_PROP = "annotation";
		
		
		public const string TYPE_PROP = "type";
		
		
		public const string ENTRYTIME_PROP = "entryTime";
		
		
		public const string USERNAME_PROP = "userName";
		
		
		public const string SYSTEM = "system";
		
		
		public const string USER = "user";
		
		/// <summary>
		/// Resolves to "correlation.exceptions.annotations", because EXCEPTIONS_PATH is itself
		/// built on GROUP_PATH.
		/// </summary>
		public static readonly System.String ANNOTATION_PATH = ExcInstance_Constants.EXCEPTIONS_PATH + "." + "annotations";
	}
}
