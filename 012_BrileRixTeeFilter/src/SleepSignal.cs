using System;
using System.IO;
using BrileRix.Framework.IO;

namespace BrileRix.TeeFilter {

  // The File-Based signalling mechanism should not be used in production,
  // but is nice for coordinating things in a development environment
  public class SleepSignal  { // uses a Signal File on File to implement signal
    private const String SIGNAL_FILE = "c:/ap_signal.txt";
    /// <summary>
    /// Polls once per second and returns only when opening the signal file fails, normally because
    /// it was deleted. Any other error also ends the wait, so a missing file means no wait at all.
    /// </summary>
    public static void SleepUntilSignal() {
      try {
	// Signal files are deleted to signal. The file is only opened and
	// closed again so that it can still be deleted
	while ( true ) {  // for each signal
 	  JFileInputStream fis = new JFileInputStream( SIGNAL_FILE );
	  fis.Close();
	  System.Threading.Thread.Sleep( 1000 ); // wait for signal
        }
      } catch ( Exception ) {
	// Unable to sleep, just return
	return;
      }
    }
  }
}
