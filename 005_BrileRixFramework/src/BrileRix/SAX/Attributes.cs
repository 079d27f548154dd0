namespace BrileRix.SAX
{
	/// <summary>
	/// The attributes of one element, in document order, without the namespace declarations.
	/// An index or name that is not in the list gives null.
	/// </summary>
	public interface Attributes
	{
		int GetLength ();
		string GetURI (int index);
		string GetLocalName (int index);
		string GetQName (int index);
		string GetType (int index);
		string GetValue (int index);
		string GetValue (string qName);
	}
}
