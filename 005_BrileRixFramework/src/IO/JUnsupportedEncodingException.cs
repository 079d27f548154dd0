using System;
using System.IO;

namespace BrileRix.Framework.IO
{
/// <summary>
/// Thrown when a character encoding is asked for by a name that the system does not know.
/// </summary>
public class JUnsupportedEncodingException : IOException
{
    public JUnsupportedEncodingException(String message) : base(message)
    {
    }

    public JUnsupportedEncodingException(String message, Exception innerException)
        : base(message, innerException)
    {
    }
}
}
