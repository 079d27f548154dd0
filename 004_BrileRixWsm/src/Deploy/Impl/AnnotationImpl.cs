/*
 * Wraps one annotation record held in a DataHolder and reads and writes its fields by name.
 * ExcInstanceImpl.NewAnnotation gets a new holder from the exception's annotations, wraps it, then
 * sets the note, timestamp, type, exception id (only when the exception has one) and user. Its
 * constructor also wraps holders already present when an exception is loaded. The setters are
 * protected internal, so outside code can only read.
 */
using System;

using BrileRix.DataStore.Data;
using BrileRix.Wsm.Model;

namespace BrileRix.Wsm.Deploy.Impl
{
	
	
	
	public class AnnotationImpl : Annotation
	{
		
		
		
		internal DataHolder MProperties;
		
		
		/// <summary>
		/// These repeat the Annotation_Constants values under slightly different names; EXC_ID_PROP
		/// matches EXCID_PROP.
		/// </summary>
		public const System.String ID_PROP = "id";
		
		
		public const System.String EXC_ID_PROP = "exception-id";
		
		
		public const System.String ANNOTATION_PROP = "annotation";
		
		
		public const System.String TYPE_PROP = "type";
		
		
		public const System.String ENTRYTIME_PROP = "entryTime";
		
		
		public const System.String USERNAME_PROP = "userName";
		
		protected internal AnnotationImpl(DataHolder annoDH)
		{
			InitBlock();
			MProperties = annoDH;
		}
		
		private void VerifyType(System.String type)
		{
			// Accepts only "system" or "user". Null is rejected too, and its message then ends
			// without a ": type" suffix.
			if (!(type != null?type.Equals(Annotation_Constants.SYSTEM) || type.Equals(Annotation_Constants.USER):false ))
				throw new System.ArgumentException("unknown annotation type" + (type == null?"":": " + type));
		}
		
		public virtual System.String getType()
		{
			return MProperties.GetString(TYPE_PROP);
		}
		
		/// <summary>
		/// Validates before storing, so a bad type throws and leaves the record unchanged.
		/// </summary>
		protected internal virtual void  SetType(System.String type)
		{
			VerifyType(type);
			MProperties.Set(TYPE_PROP, type);
		}
		
		public virtual System.String GetUser()
		{
            System.String retStr = MProperties.GetString(USERNAME_PROP);
            // A missing user name reads as an empty string, never null; GetNote does the same for
            // the note.
            if (retStr != null)
            {
                return retStr;
            }
            else
            {
                return "";
            }
		}
		
		protected internal virtual void  SetUser(System.String user)
		{
			MProperties.Set(USERNAME_PROP, user);
		}
		
		protected internal virtual void  SetExceptionId(long excId)
		{
			MProperties.Set(EXC_ID_PROP, excId);
		}
		
		public virtual System.String GetNote()
		{
            System.String retStr = MProperties.GetString(ANNOTATION_PROP);
            if (retStr != null)
            {
                return retStr;
            }
            else
            {
                return "";
            }
		}
		
		protected internal virtual void  SetNote(System.String note)
		{
			MProperties.Set(ANNOTATION_PROP, note);
		}
		
		public virtual long GetTimeStamp()
		{
			return MProperties.GetLong(ENTRYTIME_PROP);
		}
		
		protected internal virtual void  SetTimeStamp(long tStamp)
		{
			MProperties.Set(ENTRYTIME_PROP, tStamp);
		}
		
		public virtual System.String GetTimeStampFormatted()
		{
			long tstamp = MProperties.GetLong(ENTRYTIME_PROP);
			// A stored -1 means no entry time and formats as an empty string.
			if (tstamp == - 1)
				return "";
			
			return TimestampMgr.GetFormattedCreateTime(tstamp);
		}
		
		public virtual long GetID()
		{
			return MProperties.GetLong(ID_PROP);
		}
		
		private void  InitBlock()
		{
			MProperties = null;
		}
	}
}
