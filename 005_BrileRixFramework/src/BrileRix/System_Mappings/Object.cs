using System;
using System.Threading;

namespace BrileRix.System_Mappings
{
	/// <summary>
	/// Java-style object monitor methods mapped onto System.Threading.Monitor.
	/// </summary>
	public class Object
	{
		public Object()
		{
		}

		/// <summary>
		/// Wakes up a single thread that is waiting on this object
		/// </summary>
		/// <param name="arg0">target object</param>
		public static void notify(System.Object arg0)
		{
			try
			{ 
				System.Threading.Monitor.Pulse(arg0);
			}
			catch(ArgumentNullException e)
			{
				// Turns the .NET null-argument error into NullReferenceException, matching the
				// Java failure, while keeping the inner cause.
				throw new NullReferenceException(e.Message, e.InnerException);
			}
		}

		/// <summary>
		/// Wakes up all threads that are waiting on this object
		/// </summary>
		/// <param name="arg0">target object</param>
		public static void notifyAll(System.Object arg0)
		{
			try
			{ 
				System.Threading.Monitor.PulseAll(arg0);
			}
			catch(ArgumentNullException e)
			{
				throw new NullReferenceException(e.Message, e.InnerException);
			}
		}

		/// <summary>
		/// Causes a thread to wait until awakened with the
		/// notify() method with a specified timeout
		/// </summary>
		/// <param name="arg0">target object</param>
		/// <param name="arg1">wait timeout specified in milliseconds</param>
		/// <param name="arg2">wait timeout specified in nanoseconds</param>
		public static void wait(System.Object arg0, long arg1, int arg2)
		{ 
			// Monitor.Wait requires the caller to hold the lock on arg0; otherwise it throws
			// SynchronizationLockException, which passes through.
			try
			{ 
				//Initializes a new instance of the TimeSpan class to the timeout expressed in ticks
				TimeSpan ts = new TimeSpan( Convert.ToInt64(arg1 * TimeSpan.TicksPerMillisecond + arg2 / 100) );
				// Ticks are 100 ns: 5 ms and 250000 ns give 50000 + 2500 = 52500 ticks.
				System.Threading.Monitor.Wait(arg0, arg1 == 0 && arg2 == 0 ? Timeout.InfiniteTimeSpan : ts);
			}
			catch(ArgumentNullException e)
			{
				throw new NullReferenceException(e.Message, e.InnerException);
			}
		}

		/// <summary>
		/// Causes a thread to wait until awakened with the
		/// notify() method with a specified timeout
		/// </summary>
		/// <param name="arg0">target object</param>
		/// <param name="arg1">wait timeout specified in milliseconds</param>
		public static void wait(System.Object arg0, long arg1)
		{
			try
			{ 
				// The cast to int cuts off the high bits of timeouts past int range, and -1 waits
				// forever.
				System.Threading.Monitor.Wait(arg0, arg1 == 0 ? Timeout.Infinite : (int)arg1);
			}
			catch(ArgumentNullException e)
			{
				throw new NullReferenceException(e.Message, e.InnerException);
			}
		}
		
		/// <summary>
		/// Causes a thread to wait until awakened with the notify() method.
		/// </summary>
		/// <param name="arg0">target object</param>
		public static void wait(System.Object arg0)
		{
			try
			{ 
				// Waits with no timeout until pulsed; the lock must already be held.
				System.Threading.Monitor.Wait(arg0);
			}
			catch(ArgumentNullException e)
			{
				throw new NullReferenceException(e.Message, e.InnerException);
			}
		}
	}
}
