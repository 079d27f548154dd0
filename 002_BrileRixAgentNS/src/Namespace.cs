/*
 * Subclass of the Xmlaccess Namespace class that adds nothing beyond a parameterless constructor.
 */
namespace BrileRix.AgentNS
{
    public class Namespace : BrileRix.Xmlaccess.Xml.Namespace
    {
        public Namespace()
            : base()
        {
        }
    }
}
