using BrileRix.Modman;
using BrileRix.Wsutility.Wsclient;

namespace BrileRix.Wsutility.Wsclient.Http
{
   /// <summary> 
   /// <code>WebRequestModule</code> is the Modman module class which ensures that 
   /// the http WS client implementation is loaded and registered.
   /// </summary>
   ///
   /// <seealso cref="ModmanModule"/>
   /// <seealso cref="WebRequestTransport"/>
   public class WebRequestModule : ModmanModule
   {

      /// <summary> The one instance.</summary>
      ///
      private static WebRequestModule ModuleInstance;

         /// <summary> Force this module to be loaded into and initialized by 
         /// the Modman infrastructure.</summary>
         public static void  EnsureLoaded()
         {
            // The lock makes concurrent callers create and initialize at most one module, so the
            // HTTP transport is not registered twice through this path.
            lock (typeof(WebRequestModule))
            {
               // This stays non-null once Modman has called Initialize(bp), so a later call here
               // does not add a second transport.
               if (ModuleInstance == null)
               {
                  ModuleInstance = new WebRequestModule();
                  ModuleInstance.Initialize();
               }
            }
         }

         /// <summary> Initializes by simply registering the 
         /// <code>WebRequestTransport</code> singleton.
         /// </summary>
         public virtual void  Initialize()
         {
            // Each call appends a new transport to WSClient's list and nothing checks for an
            // earlier one, so every call adds one more entry.
            WSClient.Register(new WebRequestTransport());
         }

         /// <summary> Initializes by simply registering the 
         /// <code>WebRequestTransport</code> singleton.
         /// </summary>
         ///
         /// <param name="bp"> The Modman backplane (unused).</param>
         public virtual void  Initialize(BrileRix.Modman.ModmanBackplane bp)
         {
            // Recording this instance first makes later EnsureLoaded calls see the module as
            // loaded.
            ModuleInstance = this;
            Initialize();
         }

         /// <summary> Implementation is a noop.</summary>
         ///
         /// <param name="modmanBackplane">  The Modman backplane for this node.
         /// </param>
         public virtual void  InitializationComplete(BrileRix.Modman.ModmanBackplane modmanBackplane)
         {
         }

         /// <summary> Implementation is a noop.</summary>
         ///
         public virtual void  Destroy(BrileRix.Modman.ModmanBackplane bp)
         {
         }
   }
}
