/*
 * Opens a schema document by URI through XmlUrlResolver and returns the stream wrapped in the
 * framework's input stream type.
 */
using System;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.Framework.Lang;
using BrileRix.Framework.Util;
using BrileRix.Logging;

namespace BrileRix.XmlSchema.Impl
{
  public class XSUriFinderImpl : XSUriFinder
  {
    /**
     * Logger initialization.
     */
    private static Logger Lgr = Logger.GetLogger("com.brilerix.util.xmlschema.XSUriFinderImpl");

    /**
     * Instantiates a new <code>XSUriFinderImpl</code> object.
     */
    public XSUriFinderImpl() 
    {
    }

    // met: InputStream getInputStream(String uri);
    public JInputStream GetInputStream(String uri)
    {
      Lgr.Fine("XSUriFinderImpl.GetInputStream uri="+uri);
      XmlUrlResolver r = new XmlUrlResolver();
      System.IO.Stream s = null;
      // The string must parse as an absolute URI; any failure while parsing or fetching is printed
      // to the console and null is returned.
      try { s = (System.IO.Stream) r.GetEntity(new Uri(uri), null, null);}
      catch (Exception e) { ThrowableSupport.printStackTraceToConsole(e); }

      if (s == null) {
	return null;
      } else return new NativeInputStream(s);
    }
  }
}
