namespace BrileRix.Metadata
{
    /// <summary>
    /// One request and its response, as logged for an operation.
    /// </summary>
    public interface OmExchange
    {
        string GetId();

        OmMessage GetRequest();

        OmMessage GetResponse();
    }
}
