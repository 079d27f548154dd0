// Stand-in for WSE's Microsoft.Web.Services.Dime.TypeFormatEnum (WSE is served by no
// registry). The values are the TYPE_T codes of a DIME record header.
namespace Microsoft.Web.Services.Dime
{
    public enum TypeFormatEnum
    {
        Unchanged = 0x00,
        MediaType = 0x01,
        AbsoluteUri = 0x02,
        Unknown = 0x03,
        None = 0x04
    }
}
