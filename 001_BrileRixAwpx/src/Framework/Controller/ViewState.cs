/*
 * Holds the parameter values a page last rendered, parsed once from a URL-encoded string into a
 * map whose values are either single strings or string arrays. The getters hide that difference.
 * GetParameter returns the first value and GetParameterValues always returns an array. Both return
 * null for an unknown name.
 */
using BrileRix.Awpx.Utils;
namespace BrileRix.Awpx.Framework.Controller
{
	using IJIterator = BrileRix.Framework.Util.IJIterator;
	using IJMap = BrileRix.Framework.Util.IJMap;
	
	public class ViewState
	{
		/// <summary> 
		/// This class must be immutable</summary>
		private IJMap Parameters;
		
		public ViewState(string urlEncodedValue)
		{
			Parameters = AwpxHtmlUtils.ParseQueryString(urlEncodedValue);
		}
		
		virtual public bool HasParameter(string name)
		{
			return Parameters.ContainsKey(name);
		}

		virtual public string GetParameter(string name)
		{
			System.Object o = Parameters.Get(name);
			if (o is string)
				return (string) o;
			if (o is string[])
				return ((string[]) o)[0];
			return null;
		}
		
		virtual public IJIterator GetParameterNames()
		{
			return Parameters.KeySet().Iterator();
		}
		
		virtual public string[] GetParameterValues(string name)
		{
			System.Object o = Parameters.Get(name);
			if (o is string)
				return new string[]{(string) o};
			if (o is string[])
				return (string[]) o;
			return null;
		}
	}
}
// NAMESPACE
