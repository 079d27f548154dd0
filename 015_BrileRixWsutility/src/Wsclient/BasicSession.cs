using System;

namespace BrileRix.Wsutility.Wsclient
{
	using BrileRix.Framework.Util;

    /// <summary>
	/// <tt>BasicSession</tt> is an basic implementation of the 
	/// <tt>WSSession</tt> interface.
	/// </summary>
	///
	/// <seealso cref="WSSession">
	public class BasicSession : WSSession
	{
        /// <summary>
        /// One entry per protocol name; setting the same name again replaces the earlier session
        /// object.
        /// </summary>
        private JHashMap Protocols;

        /// <summary>
        /// Create a <tt>BasicSession</tt>.
        /// </summary>
        public BasicSession()
        {
            _AP_Init();
        }

        /// <summary>
        /// Gets the transport-level session information for a protocol.
        /// An example of session information is a cookie container used for
        /// HTTP cookies.
        /// </summary>
        /// <param name="protocol">  the protocol name </param>
        /// <returns> the session object
        /// </returns>
        /// <since> Wsutility 2.2 </since>
        public virtual object GetTransportSession(System.String protocol)
        {
            // Returns whatever the map yields for an unknown protocol; no default session is
            // created.
            return Protocols.Get(protocol);
        }

        /// <summary>
        /// Sets the transport-level session information for a protocol.
        /// </summary>
        /// <param name="protocol">  the protocol name </param>
        /// <param name="session">   the session object
        /// </param>
        /// <since> Wsutility 2.2 </since>
        public virtual void SetTransportSession(System.String protocol, object session)
        {
            Protocols.Put(protocol, session);
        }

		private void _AP_Init()
		{
			// Created in the constructor so the getters and setters never see a null map.
			Protocols = new JHashMap();
		}
	}
}
