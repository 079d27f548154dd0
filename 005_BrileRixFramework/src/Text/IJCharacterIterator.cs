namespace BrileRix.Framework.Text {
	/// <summary>
	/// Walks the characters of a text; at the end it returns IJCharacterIterator_Constants.DONE.
	/// </summary>
	public interface IJCharacterIterator {
		char First();

		char Next();
	}
}
