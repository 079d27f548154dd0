/*
 * A repeating task that, while active, refreshes the cached metrics of each managed web service
 * and of its operations, then sleeps for one minute. The active flag is read and written under a
 * lock on the instance, so another thread can stop the loop with SetActive(false). The loop ends
 * once the current refresh and sleep have finished.
 */
using System;
using System.Threading;

using BrileRix.Framework.Lang;
using BrileRix.Framework;
using BrileRix.Framework.Util;
using BrileRix.Products.Deved.Ui.Model;
using BrileRix.Products.Deved.Model;

using BrileRix.Products.Deved.Ui.Error;

namespace BrileRix.Products.Deved.Ui.Module
{
  public class RefreshMetricsCacheThread : IRunnable
  {
    /// <summary>
    /// Starts true, so Run begins refreshing at once until SetActive(false) is called.
    /// </summary>
    private bool _isActive = true;
    
    internal RefreshMetricsCacheThread()
    {
    }
    public virtual void Run()
    {
      while (IsActive())
      {
        Refresh();
        
        try
        {
          // The sleep is 60 * 1000 ms, which is one minute. An interrupt only cuts it short, and
          // the loop then checks the active flag again.
          Thread.Sleep(60 * 1000);
        }
        catch (ThreadInterruptedException)
        {
        }
      }
    }
    
    public virtual bool IsActive()
    {
      lock (this)
      {
        return _isActive;
      }
    }
    
    public virtual void SetActive(bool state)
    {
      lock (this)
      {
        _isActive = state;
      }
    }
    
    /// <summary>
    /// A service that is unmanaged or whose own refresh throws is skipped together with all its
    /// operations. An operation whose refresh throws is skipped without stopping the remaining
    /// operations.
    /// </summary>
    private void Refresh()
    {
      //------------------------------------------------------------------------------
      // Refresh these metrics
      //------------------------------------------------------------------------------
      if (KuiModel.GetWebServices() != null)
      {
        IJIterator wsIter = KuiModel.GetWebServices().Iterator();
        while (wsIter.HasNext())
        {
          bool isManaged = false;
          KuiWebService ws = (KuiWebService) wsIter.Next();
          
          try
          {
            isManaged = ws.IsManaged();
            if (!isManaged)
              continue;
            
            KomMetricsCacheAccessor.Refresh(ws.GetWebService());
          }
          catch (Exception)
          {
            continue;
          }
          
          IJIterator opIter = ws.GetOperations().Iterator();
          while (opIter.HasNext())
          {
            KuiOperation op = (KuiOperation) opIter.Next();
            try
            {
              KomMetricsCacheAccessor.Refresh(op.GetOperation());
            }
            catch (Exception)
            {
              continue;
            }
          }
        }
      }
    }
  }
}
