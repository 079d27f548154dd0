using System;

namespace BrileRix.Ecmascript{

	/// <summary>
	/// A namespace declaration of an XML value: the prefix (null for the default namespace) and the
	/// URI it is bound to.
	/// </summary>
	public class XMLNamespace
	{
		private String Prefix;
		private String Uri;
		public virtual String GetPrefix()
		{
			return this.Prefix;
		}
		public virtual void SetPrefix(String prefix)
		{
			this.Prefix = prefix;
		}
		public virtual String GetUri()
		{
			return this.Uri;
		}
		public virtual void SetUri(String uri)
		{
			this.Uri = uri;
		}
	}
}
