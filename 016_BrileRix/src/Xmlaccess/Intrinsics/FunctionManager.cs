using System.Collections;

namespace BrileRix.Xmlaccess.Intrinsics
{
	/// <summary>
	/// The installed XPath extension functions, by namespace URI and then by local name. A
	/// function installed again under the same name replaces the earlier one.
	/// </summary>
	public class FunctionManager
	{
		/// <summary>URI to (name to ExtendedXPathFunction); a null URI is stored as "".</summary>
		private static Hashtable Functions = new Hashtable();
		private static int ModificationLevel = 0;
		private static object Lock = new object();

		private FunctionManager()
		{
		}

		public static void InstallFunction(FunctionDescriptor desc, FunctionExecutor exec)
		{
			lock (Lock)
			{
				string uri = desc.GetURI() == null ? "" : desc.GetURI();
				// Readers get the tables without the lock, so both levels are copied, never
				// changed in place.
				Hashtable names = Functions[uri] == null ? new Hashtable() : (Hashtable) ((Hashtable) Functions[uri]).Clone();
				names[desc.GetName()] = new ExtendedXPathFunction(desc, exec);
				Hashtable functions = (Hashtable) Functions.Clone();
				functions[uri] = names;
				Functions = functions;
				ModificationLevel++;
			}
		}

		/// <returns>the function installed under uri and name, or null</returns>
		public static ExtendedXPathFunction GetFunctionObject(string uri, string name)
		{
			Hashtable names = (Hashtable) Functions[uri == null ? "" : uri];
			return names == null ? null : (ExtendedXPathFunction) names[name];
		}

		/// <returns>the descriptor of the function installed under uri and name, or null</returns>
		public static FunctionDescriptor GetFunction(string uri, string name)
		{
			ExtendedXPathFunction func = GetFunctionObject(uri, name);
			return func == null ? null : func.Desc;
		}

		/// <summary>Counts installations, so that users of the table can see it has changed.</summary>
		public static int GetModificationLevel()
		{
			return ModificationLevel;
		}

		/// <summary>The current table, URI to (name to ExtendedXPathFunction); it is not changed later.</summary>
		public static Hashtable GetFunctionTable()
		{
			return Functions;
		}
	}
}
