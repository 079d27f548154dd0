using BrileRix.Framework.Lang;
using System.Xml;

namespace BrileRix.Util
{

	/// <summary>
	/// A <tt>HostMapper</tt> manufacturing class.
	/// <p>
	/// The builtin algorithms support the following arguments in the configuration:
	/// <ul>
	/// <li><b>algorithm</b> - what type of mapping algorithm to use, or 
	/// omitted to just use the original string as found (lower-cased).
	/// <ul>
	///    <li><b>asSent</b> - map as sent (except lower-case everything).
	///    <li><b>useIpAddr</b> - map host to an IP addr (if the name is known).
	///    <li><b>useAlternate</b> - map everything to the alternate's value.
	/// </ul>
	/// <li><b>alternate</b> - defines the value of the <b>alternate</b> attribute.
	/// </ul>
	/// </summary>
	public class HostMapperFactory
	{
		public const string ALGORITHM_ATTR = "algorithm";
		public const string ALTERNATE_ATTR = "alternate";

		private HostMapperFactory()
		{
		}

		/// <summary>
		/// Create a <code>HostMapper</code>.
		/// </summary>
		/// <param name="hostMapperElem"> <code>&lt;hostMapper></code> from the XML configuration file. </param>
		/// <returns> The constructed <tt>HostMapper</tt>. </returns>
		public static HostMapper NewHostMapper(XmlElement hostMapperElem)
		{
			string algName = null;
			string alternate = null;
			if (hostMapperElem != null)
			{
				algName = hostMapperElem.GetAttribute(ALGORITHM_ATTR);
				alternate = hostMapperElem.GetAttribute(ALTERNATE_ATTR);
			}
			return new BuiltinHostMapper(algName, alternate);
		}

		public class BuiltinHostMapper : HostMapper
		{
			private const int HOST_MAP_NONE = 0;
			private const int HOST_MAP_IP = 1;
			private const int HOST_MAP_ALT = 2;

			private const string ALG_AS_SENT = "asSent";
			private const string ALG_USE_IP = "useIpAddr";
			private const string ALG_USE_ALT = "useAlternate";

			private const string DEFAULT_ALG = ALG_AS_SENT;

			private int Alg = 0;
			private string Alt = null;

			public BuiltinHostMapper(string algStr, string alternate)
			{
				InitializeInstanceFields();
				// A missing attribute comes back from GetAttribute as an empty string, so both
				// null and empty select the default.
				if (algStr == null || "".Equals(algStr))
				{
					algStr = DEFAULT_ALG;
				}
				if (ALG_AS_SENT.Equals(algStr))
				{
					Alg = HOST_MAP_NONE;
					Alt = null;
				}
				else if (ALG_USE_IP.Equals(algStr))
				{
					Alg = HOST_MAP_IP;
				}
				else if (ALG_USE_ALT.Equals(algStr))
				{
					Alg = HOST_MAP_ALT;
					// The alternate attribute is kept only for useAlternate; other algorithms
					// ignore it.
					Alt = alternate;
				}
				else
				{
					// skip builtin
				}
			}

			public virtual string MapHost(string host)
			{
				switch (Alg)
				{
					case HOST_MAP_IP:
						// The result depends on HostToIp when the name cannot be resolved.
						return UriCanonicalizer.HostToIp(host);
					case HOST_MAP_ALT:
						// Every host maps to the same value, which is an empty string when the
						// attribute was absent.
						return Alt;
					case HOST_MAP_NONE:
					default:
						break;
				}
				// Lower-casing uses the current culture.
				return host.ToLower();
			} // MapHost

			public virtual string Description()
			{
				switch (Alg)
				{
					case HOST_MAP_IP:
						return "Map host names to numerical IP addresses.";
					case HOST_MAP_ALT:
						return "Map all hosts to \"" + Alt + "\".";
					case HOST_MAP_NONE:
					default:
						break;
				}
				return "Do no host mapping other than lower-casing.";
			} // description

			private void InitializeInstanceFields()
			{
				Alg = HOST_MAP_NONE;
				Alt = null;
			}
		} // class BuiltinHostMapper

	}
}
