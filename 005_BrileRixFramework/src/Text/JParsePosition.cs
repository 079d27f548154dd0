/*
 * Keeps no state: the index given is dropped and GetErrorIndex returns 0.
 */
namespace BrileRix.Framework.Text {
	/// <summary>
	/// Description of JParsePosition.
	/// </summary>
	public class JParsePosition {
		public JParsePosition(int index) {
		}

    public void SetIndex(int index) {
    }

    public int GetErrorIndex() {
      return 0;
    }
	}
}
