namespace BrileRix.Framework.Text {
	/// <summary>
	/// Description of IJCharacterIterator_Constants.
	/// </summary>
	public class IJCharacterIterator_Constants {
		public IJCharacterIterator_Constants() {
		}

    /// <summary>
    /// 0xFFFF is the end-of-text marker that the iterators return.
    /// </summary>
    public static readonly char DONE = (char)0xFFFF;
  }
}
