/*
 * Stores the attributes of one element as a list of entries and answers the Attributes queries
 * from that list. The index lookups all go through one bounds-checking helper that returns null
 * out of range. The lookup by qualified name scans the list.
 */
using System.Collections;

namespace BrileRix.SAX.Helpers
{
	/// <summary>
	/// Provides an implementation of the Attributes interface: a list the parser fills with
	/// AddAttribute, one entry per attribute in document order.
	/// </summary>
	public class AttributesImpl : Attributes
	{
		/// <summary>
		/// Entries are kept in the order AddAttribute is called, which is the order the index
		/// methods use.
		/// </summary>
		private ArrayList Entries = new ArrayList();

		private class Entry
		{
			internal string Uri;
			internal string LocalName;
			internal string QName;
			internal string Type;
			internal string Value;
		}

		public AttributesImpl ()
		{
		}

		public virtual void AddAttribute (string uri, string localName, string qName, string type, string value)
		{
			Entry entry = new Entry();
			entry.Uri = uri;
			entry.LocalName = localName;
			entry.QName = qName;
			entry.Type = type;
			entry.Value = value;
			Entries.Add(entry);
		}

		public virtual int GetLength ()
		{
			return Entries.Count;
		}

		public virtual string GetURI (int index)
		{
			Entry entry = Get(index);
			return entry == null ? null : entry.Uri;
		}

		public virtual string GetLocalName (int index)
		{
			Entry entry = Get(index);
			return entry == null ? null : entry.LocalName;
		}

		public virtual string GetQName (int index)
		{
			Entry entry = Get(index);
			return entry == null ? null : entry.QName;
		}

		public virtual string GetType (int index)
		{
			Entry entry = Get(index);
			return entry == null ? null : entry.Type;
		}

		public virtual string GetValue (int index)
		{
			Entry entry = Get(index);
			return entry == null ? null : entry.Value;
		}

		public virtual string GetValue (string qName)
		{
			foreach (Entry entry in Entries)
			{
				// This is an ordinal, case-sensitive compare; if a name occurs twice, the first
				// entry wins.
				if (entry.QName == qName)
				{
					return entry.Value;
				}
			}
			return null;
		}

		private Entry Get (int index)
		{
			// Example: with two entries, index 2 or -1 gives null rather than an exception.
			return (index < 0 || index >= Entries.Count) ? null : (Entry)Entries[index];
		}
	}
}
