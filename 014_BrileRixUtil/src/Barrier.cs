using System;

using BrileRix.Framework.Util;
using BrileRix.Framework.Lang;
using BrileRix.Framework.IO;

namespace BrileRix.Util
{

	/// <summary>
	/// Synchronization barrier; 
	/// Usage: register threads; at points where threads execute code in which all
	/// registered threads must know each other, call Sync().  Threads wait until
	/// all registered threads have called Sync(), at which point the barrier is released
	/// and the threads continue.
	/// </summary>
	public class Barrier {
      
		/// <summary> mutex for all methods; implicit functionality</summary>
		private Object Lock;

		/// <summary> 
		/// Holds references to all of the threads registered with this barrier.
		/// Typically, these are volatile Runnable reference
		/// </summary>
		private JHashSet Threads;

		/// <summary> 
		/// number of currently waiting threads; i.e. reached the barrier,
		/// but all registered threads have not reached the barrier.
		/// </summary>
		private int Waiting;

		/// <summary> initialize barrier</summary>
		public Barrier() {
			// Lock and Threads must exist before any Add, Remove or Sync; every method locks on
			// Lock.
			_AP_Init();
		}

		/// <summary> Adds a known thread that must know all other threads.
		/// <p><h3> Notes </h3><ul>
		/// <li> threads that began operating before this barrier was/is known,
		/// should call add themselves as they become aware of the barrier.
		/// <li> known threads that die should call remove themselves
		/// from the barrier when they begin completing their runtime.
		/// <li> threads may not call Sync() when not known.
		/// </ul>
		/// </summary>
		public virtual void  Add(Object key) {
  
			lock(Lock){
				Threads.Add(key);
			}
		}



		/// <summary> 
		/// Removes a known thread.  Because the barrier needs to know the total
		/// number of known threads that have reached the barrier, unknown threads
		/// should not call Sync.
		/// </summary>
		public virtual void  Remove(Object key) {

			lock(Lock){
				Threads.Remove(key);
				// A removal can leave the threads already waiting at or above the new registered
				// count; releasing them here keeps them from blocking forever. With nobody waiting
				// there is nothing to release.
				if (Waiting > 0 && Waiting >= Threads.Size())
				{
					Waiting = 0;
					BrileRix.System_Mappings.Object.notifyAll(Lock);
				}
			}
		}

		/// <summary> 
		/// Blocks activity on this thread until all known threads using
		/// this barrier call Sync.
		/// </summary>
		public virtual void  Sync() {
    
			lock(Lock){
				// The count is of Sync calls, not of distinct threads. The call that brings it to
				// the registered count does not wait: it resets the counter to 0, so the barrier
				// can be used again, and then wakes the others.
				if ((Waiting = Waiting + 1) >=Threads.Size())
				{
					JSystem.Err.Println("waiting="+Waiting+",size="+Threads.Size() + ",thread="+System.Threading.Thread.CurrentThread);
					Waiting = 0;
					BrileRix.System_Mappings.Object.notifyAll(Lock);
				}
				else
				{
					try
					{
						// An interrupt ends the wait without a release; Sync returns and Waiting
						// still includes this call.
						BrileRix.System_Mappings.Object.wait(Lock);
					}
					catch (System.Threading.ThreadInterruptedException)
					{
					}
				}
			}
		}

		/// <summary> invoked on construction.</summary>
		private void  _AP_Init() {
			Lock = new Object()
				;
			Threads = new JHashSet()
				;
		}
	}
}
