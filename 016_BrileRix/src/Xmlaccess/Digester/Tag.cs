using BrileRix.Framework.Util;

namespace BrileRix.Xmlaccess.Digester
{
	/// <summary>
	/// An element name that rules match, with the factory for each parent element it may appear
	/// under. Names are kept as "{uri}local", or "local" without a namespace.
	/// </summary>
	public class Tag
	{
		private string M_uri;
		private string M_name;
		/// <summary>Parent key to ObjectFactory.</summary>
		private IJMap M_factories = new JHashMap();

		public Tag(string uri, string name)
		{
			M_uri = uri;
			M_name = name;
		}

		public virtual string GetURI()
		{
			return M_uri;
		}

		public virtual string GetName()
		{
			return M_name;
		}

		/// <summary>Parent key to ObjectFactory, one for each parent the tag has a rule under.</summary>
		public virtual IJMap GetFactories()
		{
			return M_factories;
		}

		public virtual void AddFactory(string parentURI, string parent, ObjectFactory factory)
		{
			M_factories.Put(MakeKey(parentURI, parent), factory);
		}

		/// <returns>the factory of the rule for this tag under the parent, or null</returns>
		public virtual ObjectFactory GetFactory(string parentURI, string parent)
		{
			return (ObjectFactory) M_factories.Get(MakeKey(parentURI, parent));
		}

		/// <summary>A null name (no parent element) gives a null key, whatever the URI.</summary>
		public static string MakeKey(string uri, string name)
		{
			if (name == null)
				return null;
			return (uri == null || uri.Length == 0) ? name : "{" + uri + "}" + name;
		}

		public override string ToString()
		{
			return MakeKey(M_uri, M_name);
		}
	}
}
