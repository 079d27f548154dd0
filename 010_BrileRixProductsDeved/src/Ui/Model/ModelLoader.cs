/*
 * Builds the shared KuiModel container model for a page request and tracks whether a build is
 * running and what error the last build raised. Load takes a lock on the ModelLoader type and
 * returns at once if a build is already in progress. Otherwise it runs
 * ModelCreationThread.DoCreate on the calling thread, using container info taken from the page's
 * request context. DoCreate clears the scheduled flag and the last error, initializes the model
 * and logs a dump of it, and its finally block clears the in-progress flag. Callers can poll
 * IsCreationInProgress and read and clear a failure with GetLastError.
 */
using System;

using BrileRix.Awpx.Framework.Common;
using BrileRix.Awpx.Page;
using BrileRix.Awpx.Framework.Controller;

using BrileRix.Framework;
using BrileRix.Framework.Lang;
using BrileRix.Products.Deved.Ui.Common;
using BrileRix.Products.Deved.Model;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Ui.Util;
using BrileRix.Products.Deved.Ui.Error;

namespace BrileRix.Products.Deved.Ui.Model
{
  public class ModelLoader
  {
    private const bool USE_SEPARATE_THREAD = false;

    /// <summary>
    /// Static state shared by every loader instance and by the nested creation class, which sets
    /// these fields directly.
    /// </summary>
    private static bool CreationInProgress;
    private static bool CreationScheduled;
    private static Exception LastError;

    public static bool IsCreationInProgress()
    {
      lock(typeof(ModelLoader)) {
        return CreationInProgress;
      }
    }
    
    public static bool IsCreationScheduled()
    {
      return CreationScheduled;
    }
    
    public static void SetCreationScheduled(bool creationScheduled)
    {
      CreationScheduled = creationScheduled;
    }
    
    /// <summary>
    /// Read and reset happen under the same lock, so a recorded failure is handed to one caller and
    /// a second call returns null.
    /// </summary>
    public static Exception GetLastError()
    {
      lock(typeof(ModelLoader)) {
        var lastError = LastError;
        LastError = null;
        return lastError;
      }
    }
    
    /// <summary>
    /// The whole build runs while the type lock is held, so concurrent Load calls run one after
    /// another instead of overlapping.
    /// </summary>
    public static void Load(AwpxPageHandler pageHandler)
    {
      lock(typeof(ModelLoader)) {
        if (CreationInProgress) {
          return;
        }
        
        var creator = new ModelLoader();
        creator.DoLoad(pageHandler);
      }
    }
    
    private ModelLoader()
    {
    }
    
    /// <summary>
    /// The flag is raised before the build starts, so it stays set for the whole build; DoCreate's
    /// finally block lowers it again.
    /// </summary>
    public virtual void DoLoad(AwpxPageHandler pageHandler)
    {
      var containerInfo = new KomContainerInfo(pageHandler.GetRequestContext());
      CreationInProgress = true;

      var thread = new ModelCreationThread(this, containerInfo);
      thread.DoCreate(pageHandler);
    }
    
    //-----------------------------------------------------------------------
    // Inner class
    //-----------------------------------------------------------------------
    
    internal class ModelCreationThread : IRunnable
    {
      private ModelLoader Loader;

      private KomContainerInfo ContainerInfo;
      
      internal ModelCreationThread(ModelLoader loader, KomContainerInfo containerInfo)
      {
        this.Loader = loader;
        this.ContainerInfo = containerInfo;
      }
      
      /// <summary>
      /// Entry point when run as an IRunnable; it passes no page handler, so a failure is only
      /// stored in LastError and not rethrown.
      /// </summary>
      public virtual void Run()
      {
        DoCreate(null);
      }
      
      public virtual void DoCreate(AwpxPageHandler pageHandler)
      {
        try {
          try {
            // Both are reset before the build so that a stale schedule request or error from an
            // earlier attempt does not carry over into this one.
            CreationScheduled = false;
            LastError = null;

            KuiModel.InitModel(ContainerInfo);
            
            DevedLogger.GetLogger().Info("Initialized container " + Support.ToString(KuiModel.GetContainer()) +
                                         "\nDeployments:" + Support.ToString(KuiModel.GetContainer().Dump(2)) +
                                         "\n\nWeb Services and Operations" + Support.ToString(KuiModel.Dump()));
            // A container with zero web services still counts as a successful build; it only
            // produces a warning.
            if (KuiModel.GetNbWebServices() == 0) {
              DevedLogger.GetLogger().Warning("No Web Services were found in this container!");
            }
          }
          catch (Exception e) {
            // The error is stored before any rethrow, so GetLastError sees it whether the failure
            // is swallowed or propagated.
            LastError = e;
            // With a page handler, the failure is wrapped in a full-page deved exception that
            // carries a localized label and the original cause; without one, it is swallowed here.
            if (pageHandler != null) {
              DevedException de = new TotalDisplayDevedException(pageHandler,
                                                                 pageHandler.GetTextOrKey("error.label.discoveryError"), 
                                                                 "Failed to perform the initial container discovery", 
                                                                 e);
              if (de == e) {
                throw;
              }
              throw de;
            }
          }
        }
        finally {
          // This runs on success, on a swallowed failure and on a rethrow alike, so a failed build
          // never leaves the loader marked as in progress.
          CreationInProgress = false;
        }
      }
    }
  }
}
