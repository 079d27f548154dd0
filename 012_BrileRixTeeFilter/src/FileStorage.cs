/*
 * Keeps XML documents in one writable directory, holding each name in up to four files prefixed
 * INPROGRESS, CURRENT, PREVIOUS and INITIAL. The static factory takes the directory from a servlet
 * init parameter, or derives a default from the webapp's location, and the constructor rejects
 * anything that is not a writable directory. Writes go to the INPROGRESS file first and are then
 * rotated into CURRENT, with the old CURRENT becoming PREVIOUS. Reads try the versions in a fixed
 * order and return the first that parses, and reads and writes lock on the same instance.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text;
using System.Xml;
using BrileRix.Framework.IO;
using BrileRix.Framework.Servlet;
using BrileRix.Framework.Util;
using BrileRix.Util.Text;
using BrileRix.Xmlaccess;

namespace BrileRix.TeeFilter {

  public class FileStorage {

    public const String STORAGE_DIR_PARAM = 
      "com.brilerix.storageDir";
    public const String USE_AP_DEFAULT = "BrileRixDefault";

    /// <summary>
    /// Base directory for every versioned file name, set only by the constructor.
    /// </summary>
    internal JFile Directory = null;                         
                                              
    public static FileStorage GetBrileRixWebappFileStorage
      ( IJServletContext sCtx, String appName ) {
      String dirName = sCtx.GetInitParameter( STORAGE_DIR_PARAM );
      // An empty, missing or "BrileRixDefault" init parameter all select the default location under
      // the webapp's grandparent directory.
      if ( dirName == null || dirName.Length == 0 
	   || dirName.Equals( USE_AP_DEFAULT ) ) {
	//  Find the BrileRix Default Directory
	dirName = null;
	JFile webappDir = null;
	String rPath = sCtx.GetRealPath( "/" );
	if ( rPath != null ) {
	  webappDir = new JFile( rPath );
	} else {
	  // Used only when the context has no real path, so the temp directory stands in for the
	  // webapp location.
	  webappDir = (JFile) sCtx.GetAttribute( "javax.servlet.context.tempdir" );
	}
	if ( webappDir != null && webappDir.Exists() ) {
	  JFile existingParent = webappDir.GetParentFile();
	  if ( existingParent != null ) {
	    // Goes up two levels, so the storage sits beside the webapps area as brilerix/appName
	    // rather than inside a deployable directory.
	    existingParent = existingParent.GetParentFile();
	  }
	  if ( existingParent != null && existingParent.Exists() ) {
	    JFile ampDir = new JFile( existingParent, "brilerix" );
	    JFile storPath = new JFile( ampDir, appName );
	    // Creates the directory only when the parent is writable; if no writable directory
	    // results, dirName stays null and that null goes to the constructor.
	    if ( ! storPath.Exists() && existingParent.CanWrite() ) {
	      storPath.Mkdirs();
	    }
	    if ( storPath.IsDirectory() && storPath.CanWrite() ) {
	      dirName = storPath.ToString();
	    }
	  }
	}
      }
      // The constructor throws IOException unless the chosen path is a writable directory.
      FileStorage fs = new FileStorage( dirName );
      return fs;
    } //  GetBrileRixWebappFileStorage

    public FileStorage(String dirName) {
      Directory = new JFile( dirName );
      if ( ! Directory.IsDirectory() ) {
	throw new IOException( "The name " + dirName + 
			       " is not a directory." );
      } else if ( !Directory.CanWrite() ) {
	throw new IOException( "The directory " + dirName + 
			       " is not writable." );
      } // else we have success
    } // FileStorage

    public virtual String GetDirectory() {
      try {
	// An IOException while resolving the canonical path surfaces as NotSupportedException.
	return Directory.GetCanonicalPath();
      } catch ( IOException ) {
	throw new NotSupportedException();
      }
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public virtual DocumentInstance GetDocument( String name ) {
      JFile inProgress = new JFile( Directory, "INPROGRESS." + name );
      JFile current = new JFile( Directory, "CURRENT." + name );
      JFile previous = new JFile( Directory, "PREVIOUS." + name );
      JFile initial = new JFile( Directory, "INITIAL." + name );
      // CURRENT comes first; INPROGRESS is tried next, so that an INPROGRESS left between the two
      // renames of PutDocument is still found.
      JFile[] tryOrder = {current, inProgress, previous, initial};
      DocumentInstance result = null;
      JArrayList exceptions = null;
      for ( int i = 0; i < tryOrder.Length; i++ ) {
	// Absent versions are skipped silently; if none exist, no exception is recorded and the method
	// returns null.
	if ( ! tryOrder[i].Exists() ) continue;
	try {
	  JFileInputStream fis = new JFileInputStream( tryOrder[i] );
	  try {
	    result = DocumentInstanceFactory.Create( fis, false );
	  } finally {
	    fis.Close();
	  }
	  // The first version that parses wins, and errors from earlier versions are dropped; e.g. a
	  // corrupt CURRENT with a readable PREVIOUS returns PREVIOUS without error.
	  return result;           
	} catch ( IOException ioe ) {
	  if ( exceptions == null ) exceptions = new JArrayList();
	  exceptions.Add( ioe );
	  result = null;
	} catch ( XmlException xe ) {
	  if ( exceptions == null ) exceptions = new JArrayList();
	  exceptions.Add( xe );
	  result = null;
	}
      } // for
      // Reached only when at least one version existed and every existing one failed to read or
      // parse.
      if ( result == null && exceptions != null ) {
	StringBuilder buf = new StringBuilder();
	buf.Append( "Unable to read any version of file " );
	buf.Append( name );
	buf.Append( " because of the following exceptions:\n" );
	for ( int i = 0; i < exceptions.Size(); i++ ) {
	  Exception e = (Exception) exceptions.Get( i );
	  buf.Append( e.Message );
	  buf.Append( "\n" );
	}
	throw new IOException( buf.ToString() );
      }
      return result;
    } // GetDocument

    [MethodImpl(MethodImplOptions.Synchronized)]
    public virtual void PutDocument( String name,
				     DocumentInstance doc ) {
      // Only the root element is written, through the XmlNode overload.
      PutDocument( name, doc.GetDOM().DocumentElement );
    }

    [MethodImpl(MethodImplOptions.Synchronized)]
    public virtual void PutDocument( String name,
				     XmlNode doc ) {
      JFile inProgress = new JFile( Directory, "INPROGRESS." + name );
      if ( inProgress.Exists() ) {
	// Clears a stale INPROGRESS left by an earlier failed write.
	inProgress.Delete(); // remove old file
      }
      JFile current = new JFile( Directory, "CURRENT." + name );
      JFile previous = new JFile( Directory, "PREVIOUS." + name );
      JFileOutputStream outStream = new JFileOutputStream( inProgress );
      IdentityTransformer tf = XSLTFactory.NewIdentityTransformer();
      try {
	// On failure, the partial INPROGRESS is closed, deleted and the exception rethrown, leaving
	// CURRENT and PREVIOUS untouched.
	outStream.Write( tf.TransformToBytes( doc ) );
      } catch ( IOException ) {
	outStream.Close();                // close output stream
	inProgress.Delete();         // remove signal
	throw;                       // rethrow exception
      } catch ( System.Xml.Xsl.XsltException ) {
	outStream.Close();                // close output stream
	inProgress.Delete();         // remove signal
	throw;                       // rethrow exception
      }                                              
      outStream.Close();                                  // close output stream
      // Rotation order matters: drop PREVIOUS, move CURRENT to PREVIOUS, then INPROGRESS to
      // CURRENT, so a complete copy exists at every step.
      if ( previous.Exists() ) {                     
	previous.Delete();
      }
      if ( current.Exists() ) {
	current.RenameTo( previous );
      }
      inProgress.RenameTo( current );
    } // PutDocument

  }/* END FileStorage class*/
}
