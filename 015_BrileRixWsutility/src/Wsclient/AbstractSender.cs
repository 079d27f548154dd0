/*
 * Holds the session and destination endpoint shared by transport-specific senders, and leaves
 * message creation, credentials, timeouts and sending to subclasses. It keeps authentication
 * options that later calls merge into, and it offers a reachability check that opens a connection
 * to the endpoint's location URL.
 */
using System;

using BrileRix.Protocol;
using BrileRix.Framework.Util;
using BrileRix.Framework.Net;
using BrileRix.Framework.IO;
using BrileRix.Wsutility.Wsdl;

namespace BrileRix.Wsutility.Wsclient
{
  /// <summary>
  /// Implements methods shared across transports.
  /// </summary>
  public abstract class AbstractSender : WSSender
  {
    /// <summary>
    /// Message creation, credentials, timeouts and the send itself are left for each concrete
    /// transport to implement.
    /// </summary>
    public abstract WSMessage CreateMessage ();

    public abstract void SetCredentials (UserPasswordCredentials creds);

    public abstract int GetTimeout ();

    public abstract void SetTimeout (int millis);

    public abstract WSMessage Send (WSMessage message);

    /// <summary>The session member</summary>
    protected internal WSSession M_session;
     
    /// <summary>The endpoint (destination) member</summary>
    protected internal WSEndpoint M_dest;
     
    /// <summary>The authentication mechanism</summary>
    protected internal string M_authnMech;
     
    /// <summary>The authentication mechanism options</summary>
    protected internal Properties M_authnMechOpts;
     
    /// <summary>Creates this instance given its session and destination</summary>
    /// <param name="session"></param>
    /// <param name="dest"></param>
    protected internal AbstractSender(WSSession session, WSEndpoint dest)
    {
      // Session and destination are stored as given, with no null check; GetSession and
      // GetEndpoint return these same references.
      M_session = session;
      M_dest = dest;
    }
     
    /// <seealso cref="WSSender.GetSession"></seealso>
    public virtual WSSession GetSession()
    {
      return M_session;
    }
     
    /// <seealso cref="WSSender.GetEndpoint"></seealso>
    public virtual WSEndpoint GetEndpoint()
    {
      return M_dest;
    }
            
    /// <seealso cref="WSSender.SetAuthnMech"></seealso>
    public virtual void SetAuthnMech(string authnMech)
    {
      // The one-argument form forwards with null options.
      SetAuthnMech(authnMech, null);
    }

    /// <seealso cref="WSSender.SetAuthnMech"></seealso>
    public virtual void SetAuthnMech(string authnMech,
                                     Properties authnMechOpts)
    {
    }

    /// <seealso cref="WSSender.SetAuthnMechOpts"></seealso>
    public virtual void SetAuthnMechOpts(Properties authnMechOpts)
    {
      // The options set is created on first use, and each call merges the given entries into it
      // with PutAll rather than replacing it, so keys from earlier calls persist unless
      // overwritten.
      if (M_authnMechOpts == null)
        M_authnMechOpts = new Properties();
      M_authnMechOpts.PutAll(authnMechOpts);
    }

    /// <summary>
    /// Counts the endpoint as available when a connection to its location URL can be opened with
    /// output enabled and its output stream obtained; no data is written.
    /// </summary>
    public virtual bool IsPortAvailable ()
    {
      string loc = M_dest.GetLocation ();
      // A missing location throws instead of returning false.
      if (loc == null)
        throw new System.InvalidOperationException ("AbstractSender.isPortAvailable called on an end point without a location");
      
      try
      {
        JUrl url = new JUrl (loc);
        JURLConnection conn = url.OpenConnection ();
        conn.SetDoOutput (true);
        JOutputStream outs = conn.GetOutputStream ();
        // Closing the stream is best effort; its failure does not change the result, because the
        // connection was already obtained.
        try
        {
          outs.Close ();
        }
        catch (Exception)
        {
        }

        return true;
      }
      catch (Exception)
      {
        // Any failure while parsing the URL, opening the connection or getting its stream reports
        // the port as unavailable.
        return false;
      }
    }
  }
}
