/*
 * Forward-only iterator over a copy of a string's chars, returning DONE past the end. First moves
 * to -1 and then steps once, giving element 0. A new iterator starts at 0, so its first Next
 * returns element 1.
 */
namespace BrileRix.Framework.Text {
  /// <summary>
  /// Class JStringCharacterIterator.
  /// </summary>
  public class JStringCharacterIterator : IJCharacterIterator {
    static int INIT = 0;
    static int FIRST = -1;
    char[] charArr;
    int index;

    public JStringCharacterIterator(string str) {
      charArr = str.ToCharArray();
      index = INIT;
    }

    public char First() {
      index = FIRST;
      return Next();
    }

    public char Next() {
      if (index + 1 < charArr.Length) {
        return charArr[index = index + 1]; // Must be ++index
      } else {
        return IJCharacterIterator_Constants.DONE;
      }
    }
  }
}
