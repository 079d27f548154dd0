using BrileRix.Xmlaccess;

namespace BrileRix.Metadata
{
    /// <summary>
    /// An operation of a web service.
    /// </summary>
    public interface OmOperation : OmObject
    {
        OmWebService GetWebService();

        OmMessage CreateRequest(DocumentInstance di, long size);
    }
}
