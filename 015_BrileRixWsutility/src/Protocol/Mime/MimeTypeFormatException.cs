using System;

namespace BrileRix.Protocol.Mime
{
    /// <summary>
    /// A media type specification that cannot be parsed.
    /// </summary>
    [Serializable]
    public class MimeTypeFormatException : Exception
    {
        public MimeTypeFormatException(string msg) : base(msg)
        {
        }
    }
}
