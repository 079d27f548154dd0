/*
 * Holds one document position (public id, system id, line and column) in mutable fields, read
 * through virtual getters and written through virtual setters. The copy constructor takes a
 * snapshot of another locator's four values at construction, so later changes to that source are
 * not seen here.
 */
namespace BrileRix.SAX.Helpers
{
	/// <summary>
	/// Provides an implementation of the Locator interface.
	/// </summary>
	public class LocatorImpl : Locator
	{
		private string PublicId;
		private string SystemId;
		private int LineNumber;
		private int ColumnNumber;
		/// <summary>
		/// Leaves both ids null and both numbers zero until a setter is called.
		/// </summary>
		public LocatorImpl ()
		{
		}
		/// <summary>
		/// Copies through the virtual setters, so a subclass's setter overrides run during
		/// construction; a null locator throws NullReferenceException.
		/// </summary>
		public LocatorImpl (Locator locator)
		{
			SetPublicId (locator.GetPublicId());
			SetSystemId (locator.GetSystemId());
			SetLineNumber (locator.GetLineNumber());
			SetColumnNumber (locator.GetColumnNumber());
		}



		public virtual string GetPublicId ()
		{
			return PublicId;
		}

		public virtual string GetSystemId ()
		{
			return SystemId;
		}

		public virtual int GetLineNumber ()
		{
			return LineNumber;
		}

		public virtual int GetColumnNumber ()
		{
			return ColumnNumber;
		}


		public virtual void SetPublicId (string publicId)
		{
			PublicId = publicId;
		}


		public virtual void SetSystemId (string systemId)
		{
			SystemId = systemId;
		}


		public virtual void SetLineNumber (int lineNumber)
		{
			LineNumber = lineNumber;
		}


		public virtual void SetColumnNumber (int columnNumber)
		{
			ColumnNumber = columnNumber;
		}

	} 
}
