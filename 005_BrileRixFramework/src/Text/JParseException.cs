namespace BrileRix.Framework.Text {
	using System;

	/// <summary>
	/// Description of JParseException.
	/// </summary>
  public class JParseException : Exception
  {
    int Offset;

    public JParseException(String message, int offset) : base(message)
    {
      Offset = offset;
    }

    //Special internal constructor used for mapping an inner exception into
    //this hierarchy.
    internal JParseException(String message, Exception inner) : base(message, inner)
    {
      // -1 marks an error that came from a .NET exception, with no known position.
      Offset = -1;
    }

    public int GetErrorOffset() {
      return Offset;
    }
  }
}
