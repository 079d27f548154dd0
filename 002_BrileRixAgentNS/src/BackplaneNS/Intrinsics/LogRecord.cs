/*
 * Log message content: SetBytes stores bytes together with their encoding name. The content can be
 * read back as a string, or as bytes either plain or in a named encoding.
 */
namespace BrileRix.AgentNS.BackplaneNS.Intrinsics
{
    public interface LogRecord
    {
        void SetBytes(byte[] source,string encoding);
        string GetMessageString();
        byte[] GetMessageBytes(string encoding);
        string GetSourceDocumentName();
        byte[] GetMessageBytes();
        string GetPrimaryEncoding();
    };
}
