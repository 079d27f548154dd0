/*
 * Stores named XML documents as files in one writable directory, keeping up to four copies per
 * name: CURRENT, INPROGRESS, PREVIOUS and INITIAL. PutDocument serialises to INPROGRESS first,
 * then drops PREVIOUS, renames CURRENT to PREVIOUS and renames INPROGRESS to CURRENT. GetDocument
 * reads the copies in a fixed order and returns the first that parses, so a corrupt or missing
 * CURRENT falls back to an older copy. Both methods lock on the instance, so reads and writes
 * through one FileStorage never interleave. File collections are built over this same storage.
 */
namespace BrileRix.AgentNS.Storage.Impl {
  using System;
  using System.Text;
  using System.Xml;
  using System.Xml.Xsl;

  using BrileRix.Framework.IO;
  using BrileRix.Framework.Util;
  using BrileRix.Logging;
  using BrileRix.Xmlaccess;

  using JFile=BrileRix.Framework.IO.JFile;
  using IOException=System.IO.IOException;

public class FileStorage : PersistentStorage {
  internal static readonly string CLASS_NAME = Package.NAME + ".FileStorage";
  private static Logger Logger = Logger.GetLogger(CLASS_NAME);

  /// <summary>
  /// Fails at construction if the path is not a writable directory, so later reads and writes can
  /// assume the directory exists.
  /// </summary>
  public FileStorage(string dirName) {
    Directory = new JFile(dirName);
    if (!Directory.IsDirectory())
      throw new IOException("The name "+dirName+" is not a directory.");
    if (!Directory.CanWrite()) 
      throw new IOException("The directory "+dirName+" is not writable.");
  }

  internal JFile Directory;


  /// <summary>
  /// Any IOException from resolving the canonical path becomes a NotSupportedException, and the
  /// original message is dropped.
  /// </summary>
  public virtual String GetPersistentDirectory() {
    try {
      return Directory.GetCanonicalPath();
    } catch (IOException) {
      throw new System.NotSupportedException();
    }
  }


  public virtual DocumentInstance GetDocument(String name) {
    lock(this) {

    // If the current exists, check that the file is not corrupt.
    // If so, use it. Otherwise use the previous.

    // These all hold doc-style XML stores
    JFile tmp = new JFile(Directory, "INPROGRESS."+name);
    JFile cur = new JFile(Directory, "CURRENT."+name);
    JFile prev = new JFile(Directory, "PREVIOUS."+name);
    JFile initial = new JFile(Directory, "INITIAL."+name);

    // Lookup order: CURRENT first, then an INPROGRESS left by a write that stopped before its
    // final rename, then PREVIOUS, and INITIAL last.
    JFile[] files = {cur, tmp, prev, initial};
    DocumentInstance inst=null;
    JArrayList exns=null;
    for (int i=0; i<files.Length; i++) {
      // Missing copies are skipped; if none exists, exns stays null and the method returns null
      // instead of throwing.
      if (!files[i].Exists()) continue;
      try {
        JFileInputStream fis = new JFileInputStream(files[i]);
        try {
          inst = DocumentInstanceFactory.Create(fis, false);
        } finally {
          fis.Close();
        }
        // The first copy that parses is returned, and later copies are never opened.
        return inst;
      } catch (IOException e) {
        if (exns==null) exns = new JArrayList();
        exns.Add(e);
        inst = null;
      } catch (XmlException e) {
        if (exns==null) exns = new JArrayList();
        exns.Add(e);
        inst = null;
      }
    }
    // Throws only when at least one copy existed and every existing copy failed; the message lists
    // each failure's text on its own line.
    if (inst==null && exns!=null) {
      StringBuilder sb = new StringBuilder();
      sb.Append("Unable to read any version of file ");
      sb.Append(name);
      sb.Append(" because of the following exceptions:\n");
      for (int i=0; i<exns.Size(); i++) {
        Exception e = (Exception)exns.Get(i);
        sb.Append(e.Message);
        sb.Append("\n");
      }
      throw new IOException(sb.ToString());
    }
    return inst;
    }
  }

  public virtual void PutDocument(String name, DocumentInstance doc) {
    lock(this) {
    // Writes the DOM's document element through the XmlNode overload; the nested lock is on the
    // same object and is reentrant.
    PutDocument(name, doc.GetDOM().DocumentElement);
    }
  }

  public virtual void PutDocument(String name, XmlNode doc) {
    lock (this) {

    JFile tmp = new JFile(Directory, "INPROGRESS."+name);
    JFile cur = new JFile(Directory, "CURRENT."+name);
    JFile prev = new JFile(Directory, "PREVIOUS."+name);

    // Delete existing INPROGRESS file
    if (tmp.Exists()) tmp.Delete();

    // Write out tmp file
    JFileOutputStream fos = new JFileOutputStream(tmp);
    IdentityTransformer trans = XSLTFactory.NewIdentityTransformer();
    try {
      // The whole document is serialised to bytes first and then written in one call.
      fos.Write(trans.TransformToBytes(doc));
    } catch (IOException) {
      // On failure the partial INPROGRESS file is closed and deleted before rethrowing, so CURRENT
      // and PREVIOUS are left untouched.
      fos.Close();
      tmp.Delete();
      throw;
    } catch (XsltException) {
      fos.Close();
      tmp.Delete();
      throw;
    }
    // The rotation that follows keeps a readable copy at every step: CURRENT exists until it
    // becomes PREVIOUS, and INPROGRESS exists until it becomes CURRENT.
    fos.Close();

    // Delete the PREVIOUS file
    if (prev.Exists()) prev.Delete();

    // Move the CURRENT file to the PREVIOUS file
    if (cur.Exists()) cur.RenameTo(prev);

    // Move the INPROGRESS file to the CURRENT file
    tmp.RenameTo(cur);
    }
  }

  public virtual bool SupportsFileCollections() {
    return true;
  }

  public virtual PersistentFileCollection CreateFileCollection(String name) {
    return new FileCollectionImpl(this, name);
  }

  /// <summary>
  /// Any failure while building the collection from the element is rethrown as
  /// InvalidOperationException, with the cause's text in the message.
  /// </summary>
  public virtual PersistentFileCollection OpenFileCollection(XmlElement doc) {
    try {
      return new FileCollectionImpl(this, doc);
    } catch (Exception exn) {
      throw new InvalidOperationException("Can't read document for file collection:" + exn.ToString());
    }
  }
  

}
}
