using System;
using BrileRix.Util;
namespace BrileRix.AgentNS.Ref
{
 /**
  * Exception used when there is a problem compiling references.
  *
  * @version $Date: 2003-11-03 13:23:36 -0800 (Mon, 03 Nov 2003) $, $Revision: 47010 $
  */
 [Serializable()]
 public class ReferenceException : System.Exception
 {
  /**
   * Default constructor.
   */
  public ReferenceException() : base()
    {
    }

  /**
   * Constructor with a string.
   *
   * @param s a string containing information about what went wrong.
   */
  public ReferenceException(String s) : base(s)
   {
   }
 }
}
