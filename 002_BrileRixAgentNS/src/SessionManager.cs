using BrileRix.Util;
using BrileRix.Framework.Util;
using BrileRix.Wsutility.WsClientFacade;

using System;

namespace BrileRix.AgentNS
{
 /**
  * Class that manages web service sessions on a per-agent basis.
  *
  * <p>This handles the importtant part of caching and managing sessions
  * for a particular agent instance.</p>
  */
 public class SessionManager
 {

  /**
   * Name of object stored in config.
   * See the OSS of the config object for more details.
   */
  private const String OBJECT_NAME ="com.brilerix.agent.redirect.sessionManager";

  /**
   * Session holder object.
   */
  private JHashMap Sessions;
  /**
   * Returns an object of type SessionManager from the specified
   * configuration. Note that this may create such an object.
   * You can only have one SessionManager present in a given
   * configuration
   *
   * @param config the configuration to use
   * @return a <tt>SessionManager</tt> object
   */
  public static SessionManager GetSessionManager(AgentConfig config)
  {
    // The check and the store are not locked together, so two concurrent first calls could each
    // create a manager.
    SessionManager manager = (SessionManager)
      config.GetConfigurationObject(OBJECT_NAME);
    if (manager == null)
    {
      // create one and add it to a hashtable in the configuration
      manager = new SessionManager();
      config.PutConfigurationObject(OBJECT_NAME, manager);
    }
    return (manager);
  }

  /**
   * Obtain a session for the newly authenticated sender.
   * <p>Note that the session might not be authenticated, so the
   * authentication must be done after this call.</p>
   *
   * @param authnDef any authentication defn pertinent to this (possibly
                     sessionless) authentication.
   * @return a session authenticated and created by authnDef.
   */
  public virtual HTTPSession GetSession(AuthenticationDefinition authnDef)
  {
    // The lock covers both the lookup and the insert, so only one session is ever created for each
    // definition.
    lock(Sessions)
     {
      HTTPSession session;

      // hash the session object and 'authenticate' it as such
      session = (HTTPSession) Sessions.Get(authnDef);

      // Authentication runs once, when the session is created; cached sessions are returned
      // without it being repeated.
      if( session == null )
       {
        session = new HTTPSession();

        // A null definition is a valid key here and maps to a single shared session with no
        // authentication.
        if(authnDef != null)
         {
          authnDef.AuthenticateSession( session );
         }
        Sessions.Put( authnDef, session );
       }
      return (session);
     }
  }
  /**
   * Default constructor.
   */
  public SessionManager()
  {
    Sessions = new JHashMap();
  }
 }
}
