using System;
using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess.Xml;
using BrileRix.AgentNS.BackplaneNS.Intrinsics;
using BrileRix.Framework.IO;
using LogRecord = BrileRix.AgentNS.BackplaneNS.Intrinsics.LogRecord;

namespace BrileRix.Monitoring {

	/// <summary>Handles snapshot buffer access and cleanup</summary> 
	public class SnapshotBufferHandler 
	{
		private const string CLASS_LOCAL = "SnapshotBufferHandler";
		private static readonly string CLASS_NAME = "com.brilerix.agent.monitoring"+ 
			"."+Support.ToString(CLASS_LOCAL);
		private static Logger M_logger = Logger.GetLogger(CLASS_NAME);
		private static TextManager Errors = Package.Errors;

		private JLinkedList M_Buffer = new JLinkedList();
		private long M_Buffer_Expiration_Period;
		private object M_Buffer_Lock = new object();
		private bool M_includeTimestamp = true;
		private int M_Buffer_Size = 0;
		private QName M_Buffer_Name;

		public SnapshotBufferHandler(QName bufferName, long expirationPeriod) : base() 
		{
			M_Buffer_Name = bufferName;
			M_Buffer_Expiration_Period = expirationPeriod;
		}

		///<summary>Delete expired records while the entry count exceeds the buffer size</summary>
		///<param name="olderThan">the Timestamp older than this point of time
		/// will be considered as expired. If null, the current time minus the
		/// expiration period is used.</param>
		private void RemoveExpiredRecord(JTimestamp olderThan)
		{
			SnapshotBufferHandler.BufferElement first_elem;
			bool LG_FINEST = M_logger.IsLoggable(Level.FINEST);

			// This count check is read outside the lock, so another thread may change the list
			// between the check and the removal loop; the list is checked again under the lock.
			if((!(M_Buffer).IsEmpty())
				&& (M_Buffer_Size < GetEntryCount()))
			{
				if(olderThan == null)
				{
					long time = JSystem.CurrentTimeMillis();
					long deletedPt = time - M_Buffer_Expiration_Period;
					olderThan = new JTimestamp(deletedPt);
					olderThan.SetTime(deletedPt);
				}

				lock(M_Buffer_Lock)
				{
				first_elem = M_Buffer.IsEmpty() ? null : (SnapshotBufferHandler.BufferElement)M_Buffer.GetFirst();
				while(first_elem != null 
					&& first_elem.M_Timestamp.Before(olderThan))
				{
					// output removed entry to log
					if(LG_FINEST)
					{
						M_logger.Log(Level.FINE,
							Errors.GetText("rm-entry-msg", 
							new Object[] {
								new JLong(first_elem.
								M_Timestamp.GetTime()),
								first_elem.M_Record,
								M_Buffer_Name }));
					}

					// remove the oldest entry in the queue
					M_Buffer.RemoveFirst();

					// The condition is checked again after each removal so the loop stops once the
					// count falls back to the configured size. Example: size 3 with 5 records, all
					// expired, leaves the 3 newest.
					if((!(M_Buffer).IsEmpty())
						&& (M_Buffer_Size < GetEntryCount()))
					{
						first_elem = (SnapshotBufferHandler.BufferElement)M_Buffer.GetFirst();
					}
					else
					{
						first_elem = null;
					}
					
				}
				}
			} // end of remove expired records M_Buffer
		}

		/// <summary>record the content to the appropriate repository, file, buffer, etc. 
		/// based on the configuration</summary>
		/// <returns> the structure of the buffer record</returns>
		public virtual LogRecord RecordToBuffer(System.String rec)
		{
			bool LG_FINEST = M_logger.IsLoggable(Level.FINEST);

			// remove the first entry which exceeds expiration period
			long time = JSystem.CurrentTimeMillis();
			long deletedPt = time - M_Buffer_Expiration_Period; 
			JTimestamp outOfDatePt = new JTimestamp(deletedPt);
			outOfDatePt.SetTime(deletedPt);
			RemoveExpiredRecord(outOfDatePt);

			SnapshotBufferHandler.BufferElement newRecord;
			JTimestamp tStamp;

			lock(M_Buffer_Lock)
			{
			  // The time is read again under the lock, so appended records keep non-decreasing
			  // timestamps even after the removal step above.
			  time = JSystem.CurrentTimeMillis();
			  tStamp = new JTimestamp(time);
			  tStamp.SetTime(time); // resolve p2 underflow issue
			  newRecord = new SnapshotBufferHandler.BufferElement(this, tStamp, rec);
			
			  // A plain append is enough here because the new timestamp is never earlier than any
			  // record added through this overload.
			  M_Buffer.AddLast(newRecord);
			}
			
			// output adding entry to log
			if(LG_FINEST)
			{
				M_logger.Log(Level.FINE,
					Errors.GetText("add-entry", 
					new Object[] {
						new JLong(newRecord.
						M_Timestamp.GetTime()),
						newRecord.M_Record,
						M_Buffer_Name }));
			}

			return newRecord;
		}

		/// <summary>record the content to the appropriate repository, file, buffer, etc. 
		/// based on the configuration</summary>
		public virtual void RecordToBuffer(System.String rec, long tStamp)
		{
			bool LG_FINEST = M_logger.IsLoggable(Level.FINEST);

			// remove the first entry which exceeds expiration period
			long time = JSystem.CurrentTimeMillis();
			long deletedPt = time - M_Buffer_Expiration_Period; 
			JTimestamp outOfDatePt = new JTimestamp(deletedPt);
			outOfDatePt.SetTime(deletedPt);
			RemoveExpiredRecord(outOfDatePt);

			SnapshotBufferHandler.BufferElement newRecord;
			JTimestamp TStamp;

			lock(M_Buffer_Lock)
			{
				TStamp = new JTimestamp(tStamp);
				//resolve p2 underflow issue
				TStamp.SetTime(tStamp);
				newRecord = new SnapshotBufferHandler.BufferElement(this, TStamp, rec);
			
				InsertIt(newRecord);
			}
			
			// output adding entry to log
			if(LG_FINEST)
			{
				M_logger.Log(Level.FINE,
					Errors.GetText("add-entry", 
					new Object[] {
						new JLong(newRecord.
						M_Timestamp.GetTime()),
						newRecord.M_Record,
						M_Buffer_Name }));
			}
		}

		/// <summary>
		/// Keeps the list in ascending timestamp order, which the head-only removal and the fetch
		/// both depend on. The caller holds the buffer lock. Records older than the head or newer
		/// than the tail skip the search. A timestamp equal to the tail's falls through to the
		/// search.
		/// </summary>
		private void InsertIt(SnapshotBufferHandler.BufferElement new_record)
		{
			SnapshotBufferHandler.BufferElement first_elem = null;
			SnapshotBufferHandler.BufferElement last_elem = null;

			if(!(M_Buffer).IsEmpty())
			{
				first_elem = (SnapshotBufferHandler.BufferElement)M_Buffer.GetFirst();
				last_elem = (SnapshotBufferHandler.BufferElement)M_Buffer.GetLast();
			}

			if(first_elem != null && last_elem != null)
			{
				if(first_elem.M_Timestamp.After(new_record.M_Timestamp))
				{
					M_Buffer.AddFirst(new_record);
				}
				else if(last_elem.M_Timestamp.Before(new_record.M_Timestamp))
				{
					M_Buffer.AddLast(new_record);
				}
				else
				{
					int curPos = 0;
					int start = 0;
					int end = M_Buffer.Size()-1;
					// The search covers the whole list. The checks above guarantee that the new
					// timestamp is between the first and last timestamps, inclusive.
					curPos = FindInsertPosition(new_record.M_Timestamp, start, end);
					
					if(curPos != -1)
						M_Buffer.Add(curPos, new_record);
				}
			}
			else
			{
				//list is empty
				M_Buffer.AddFirst(new_record);
			}
		}

		private int FindInsertPosition(JTimestamp curTS, int start, int end)
		{
			int index;

			// When the range has shrunk to one or two neighbouring slots, inserting at end places
			// the record after start and before end.
			if((start == end)||((end-start)==1))
				index = end;
			else
			{
				SnapshotBufferHandler.BufferElement sTS = 
					(SnapshotBufferHandler.BufferElement)M_Buffer.Get(start);
				SnapshotBufferHandler.BufferElement eTS = 
					(SnapshotBufferHandler.BufferElement)M_Buffer.Get(end);
				// Midpoint of the search range. Example: start 0 and end 9 give 4. The midpoint
				// stays inside the range, so each recursive call keeps both ends at indices that
				// already exist.
				int curInd = start + (end-start)/2;
				SnapshotBufferHandler.BufferElement curTSV = 
					(SnapshotBufferHandler.BufferElement)M_Buffer.Get(curInd);

				// A timestamp equal to an end of the range goes at that index, ahead of the equal
				// record that is already there.
				if(curTS.Equals(sTS.M_Timestamp))
					index = start;
				else if(curTS.Equals(eTS.M_Timestamp))
					index = end;
				else if(curTS.Before(curTSV.M_Timestamp))
					index = FindInsertPosition(curTS, start, curInd);
				else if(curTS.After(curTSV.M_Timestamp))
					index = FindInsertPosition(curTS, curInd, end);
				else
					index = curInd;
			}

			return index;
		}

		/// <summary>Configuration buffer flag value for snapshot buffers (special attention needed in JMX/MBean support for backward compatibility)</summary>
		public virtual void SetIncludeTimestampFlag(bool flagValue)
		{
			this.M_includeTimestamp = flagValue;
		}

		/// <summary> Configuration buffer size for tracing and snapshot buffers</summary>
		public virtual void SetBufferSize(int bufferSize)
		{
			this.M_Buffer_Size = bufferSize;
		}

		/// <summary> Configuration buffer size for tracing and snapshot buffers</summary>
		public virtual int GetBufferSize()
		{
			return M_Buffer_Size;
		}

		/// <summary>
		/// For Tracing (should be in proper order; the caller has to call the outputs in reverse order 
		/// to get the records in the proper order).
		/// </summary>
		public virtual System.String FetchFromBuffer(JTimestamp since)
		{
			return FetchFromBuffer(since, true);
		}

		/// <summary>
		/// For Tracing (should be in proper order)
		/// </summary>
		public virtual System.String FetchFromBuffer(JTimestamp since, JTimestamp last)
		{
			return FetchFromBuffer(since, true, last);
		}

		/// <summary>
		/// For Snapshot (do not care in what order - being a merge operation in the first place)
		/// </summary>
		public virtual System.String FetchFromBuffer(JTimestamp since, bool removeExpired)
		{
			JTimestamp last = null;
			return FetchFromBuffer(since, removeExpired, last);
		}

		/// <summary>
		/// For Snapshot (do not care in what order - being a merge operation in the first place)
		/// </summary>
		/// <returns>the records that has timestamp after than the requested one</returns>
		public virtual System.String FetchFromBuffer(
			JTimestamp since, 
			bool removeExpired,
			JTimestamp last)
		{
			bool LT_FINEST = M_logger.IsLoggable(Level.FINEST);

			if(removeExpired)
				RemoveExpiredRecord(null);

			XMLCreator bufCreator = new XMLCreator(false);
			JLinkedList xsBuffer;

			lock(M_Buffer_Lock)
			{
				// The fetch walks a copy taken under the lock, so new records and removals do not
				// affect the current iteration.
				xsBuffer = (JLinkedList)M_Buffer.Clone();
			}

			IJListIterator iterator = xsBuffer.ListIterator();
			bool isSinceFound = false;

			// fix the issue of calling Timestamp.before(null), 
			// because no one/nobody has the requested timestamp for this buffer
			if(since == null)
			{
				isSinceFound = true;
			}

			SnapshotBufferHandler.BufferElement tmp_rec = null;
			while(iterator.HasNext())
			{
				tmp_rec = (SnapshotBufferHandler.BufferElement)iterator.Next();
				// The since bound is exclusive, so a record stamped exactly at since is skipped.
				// The list is in time order, so once one record matches, every later one is taken
				// without comparing again.
				if(isSinceFound || since.Before(tmp_rec.M_Timestamp))
				{
					isSinceFound = true;
					if (M_includeTimestamp)
					{
						bufCreator.BeginElement("ap" + ":" + "timestamp");
						bufCreator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
						bufCreator.AddAttr("value",JLong.ToString(tmp_rec.M_Timestamp.GetTime()));
						bufCreator.WriteRaw(tmp_rec.M_Record);
						bufCreator.EndElement();
					}
					else
					{
						bufCreator.WriteRaw(tmp_rec.M_Record);
					}
					
					if(LT_FINEST)
					{
						M_logger.Log(Level.FINE,
							Errors.GetText("fetch-entry", 
							new Object[] {
								new JLong(tmp_rec.
								M_Timestamp.GetTime()),
								tmp_rec.M_Record,
								M_Buffer_Name }));
					}
				}
			}

			// The caller's last timestamp is changed in place to the newest record in the copy.
			// This happens even when no record passed since, and is skipped when the buffer was
			// empty.
			if((tmp_rec != null)&&(last != null))
			{
				last.SetTime(tmp_rec.M_Timestamp.GetTime());
			}

			return bufCreator.ToString();
		}
		
		/// <summary>Returns timestamp of oldest element in buffer
		/// </summary>
		/// <returns> timestamp of oldest element in buffer</returns>
		public virtual JTimestamp GetFirstTS()
		{
			JTimestamp ts;
			SnapshotBufferHandler.BufferElement tmpRec = null;

			lock(M_Buffer_Lock)
			{
			tmpRec = (SnapshotBufferHandler.BufferElement)M_Buffer.GetFirst();
			ts = tmpRec.M_Timestamp;
			}

			return ts;
		}

		/// <summary>Returns timestamp of latest element in buffer
		/// </summary>
		/// <returns> timestamp of latest element in buffer</returns>
		public virtual JTimestamp GetLastTS()
		{
			JTimestamp ts = null;
			// This emptiness check is made before taking the lock.
			if(!(M_Buffer).IsEmpty())
			{
				SnapshotBufferHandler.BufferElement tmpRec; 
				
				lock(M_Buffer_Lock)
				{
				tmpRec = (SnapshotBufferHandler.BufferElement)M_Buffer.GetLast();
				ts = tmpRec.M_Timestamp; 
				}
			}

			return ts;
		}

		/// <summary>set expiration period in milseconds</summary> 
		public virtual void SetExpirationPeriod(long milsecs)
		{
			M_Buffer_Expiration_Period = milsecs;
		}

		/// <summary>get expiration period in milseconds</summary>
		public virtual long GetExpirationPeriod()
		{
			return M_Buffer_Expiration_Period;
		}

		/// <summary>get name of buffer</summary>
		public virtual QName GetName()
		{
			return M_Buffer_Name;
		}

		/// <summary>get entry count in buffer</summary>
		public virtual int GetEntryCount()
		{
			return M_Buffer.Size();
		}

		protected internal virtual void ClearBuffer()
		{
			lock(M_Buffer_Lock)
			{
				// The list is replaced instead of cleared, so a copy that a fetch already took is
				// left unchanged.
				M_Buffer = new JLinkedList();
			}
		}

		/// <summary>Contents to write to buffer.</summary>
		internal class BufferElement:LogRecord 
		{
			private SnapshotBufferHandler _AP_this;

			/// <summary>time stamp.</summary>
			internal JTimestamp M_Timestamp;
			/// <summary>record content.</summary>
			internal System.String M_Record;

			public BufferElement(SnapshotBufferHandler _AP_this, JTimestamp ts, System.String rec):base()
			{
				this._AP_this = _AP_this;
				this.M_Timestamp = ts;
				this.M_Record = rec;
			}

			/// <summary>
			/// The encoding argument is ignored; the bytes are always decoded as UTF-8.
			/// </summary>
			public virtual void  SetBytes(byte[] source, System.String encoding)
			{
				try
				{
					this.M_Record = StringSupport.CreateString(source, "UTF-8");
				}
				catch (JUnsupportedEncodingException e)
				{
					throw new SystemException(e.Message);
				}
			}

			/// <summary>
			/// Gives the same wrapped form that FetchFromBuffer produces when timestamps are
			/// included. The record is written raw and not escaped, so it must already be
			/// well-formed XML.
			/// </summary>
			public virtual System.String GetMessageString()
			{
				XMLCreator bufCreator = new XMLCreator(false);
				bufCreator.BeginElement("ap" + ":" + "timestamp");
				bufCreator.AddNamespaceAttr("ap", "http://namespace.brilerix.com/amf");
				bufCreator.AddAttr("value",JLong.ToString(M_Timestamp.GetTime()));
				bufCreator.WriteRaw(M_Record);
				bufCreator.EndElement();
				return bufCreator.ToString();
			}

			public virtual byte[] GetMessageBytes(System.String encoding)
			{
				return GetMessageBytes();
			}

			public virtual System.String GetSourceDocumentName()
			{
				return null;
			}

			public virtual byte[] GetMessageBytes()
			{
				try
				{
					return StringSupport.GetBytes(GetMessageString(), "UTF-8");
				}
				catch (JUnsupportedEncodingException e)
				{
					throw new SystemException(e.Message);
				}
			}

			public virtual System.String GetPrimaryEncoding()
			{
				return "UTF-8";
			}
		} // end of inner classes SnapshotBufferHandler.BufferElement
	}
}
