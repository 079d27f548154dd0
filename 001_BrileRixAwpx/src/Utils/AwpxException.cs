/*
 * Defines a base exception that can wrap an inner cause and turn its stack trace into text through
 * the framework's writer and stream helpers. GetRootCause returns only the immediate inner
 * exception, so the two PrintStackTrace overloads print at most one "Caused by" section, while the
 * static GetStackTraceAsString walks the whole chain.
 */
using System;
using BrileRix.Framework.IO;
namespace BrileRix.Awpx.Utils {
 /// <summary>
 ///  An exception that signals that a problem has arisen.
 /// </summary>


 public class AwpxException : System.Exception {

  public AwpxException()  {
  }

  public AwpxException(System.String msg) : base(msg) {
  }

  public AwpxException(System.String msg, System.Exception cause) : base(msg, cause) {
  }

  public AwpxException(System.Exception cause) : base(null, cause) {
  }

  public virtual System.Exception GetRootCause() {
   return this.InnerException;
  }

  //
  // Static Methods
  //

  public static System.String GetStackTraceAsString(System.Exception ex) {
   JStringWriter sw = new JStringWriter();
   JPrintWriter pw = new JPrintWriter(sw);
   BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToWriter(ex, pw);

   // Follows InnerException until null, so a chain of three exceptions gives the top trace plus
   // two "Caused by" sections.
   for(System.Exception cause = ex.InnerException; cause != null; 
       cause = cause.InnerException) {
    pw.Print("\n");
    pw.Print("Caused by: ");
    BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToWriter(cause, pw);
    pw.Print("\n");
   }
   return sw.ToString();
  }

  public virtual System.String GetStackTraceAsString() {
   return GetStackTraceAsString(this);
  }

  public virtual void PrintStackTrace() {
   // Wraps standard output in a print stream and hands it to the stream overload below.
   PrintStackTrace(new JPrintStream(System.Console.OpenStandardOutput()));
  }

  public virtual void PrintStackTrace(JPrintWriter @out) {
   BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToWriter(this, @out);
   @out.Print("\n");
   if (GetRootCause() != null) {
    @out.Print("Caused by: ");
    BrileRix.Framework.Lang.ThrowableSupport.printStackTraceToWriter(GetRootCause(), @out);
    @out.Print("\n");
   }
  }

  public virtual void PrintStackTrace(JPrintStream @out) {
   BrileRix.Framework.Lang.ThrowableSupport
     .printStackTraceToStream(this, @out);
   @out.Print("\n");
   if (GetRootCause() != null) {
    @out.Print("Caused by: ");
    BrileRix.Framework.Lang.ThrowableSupport
      .printStackTraceToStream(GetRootCause(), @out);
    @out.Print("\n");
   }
  }

 } // end of class AwpxException
}
