using System.Runtime;

namespace BrileRix.Wsutility.Messaging.Transports
{
    /// <summary>
    /// Opaque logical marker for message processing end-points.
    /// </summary>
    public abstract class Endpoint
    {
        /// <summary>
        /// Only subclasses in this assembly can create endpoints.
        /// </summary>
        protected internal Endpoint()
        {
        }
    }
}
