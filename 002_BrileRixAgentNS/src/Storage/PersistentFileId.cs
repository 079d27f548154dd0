namespace BrileRix.AgentNS.Storage {
  using System;

  /// <summary>Identifies a version of a persistent file.</summary>
  public class PersistentFileId : IComparable {
    public PersistentFileId(String uri, int version) {
      M_uri = uri;
      M_version = version;
    }
  
    /// <summary>An arbitrary string that identifies this persistent file
    /// version. This is intended to embedded in messages, so the
    /// module can identify the version it previously gave to a
    /// peer module.</summary>
    public virtual String GetUri() {
      return M_uri;
    }
  
    /// <summary>An identifier for the version of the file.</summary>
    public virtual int GetVersion() {
      return M_version;
    }

    /// <summary>
    /// Orders first by URI, then by version. Mixing in another type throws InvalidCastException.
    /// </summary>
    public virtual int CompareTo(object o) {
      PersistentFileId pv = (PersistentFileId)o;
      int v = M_uri.CompareTo(pv.M_uri);
      // The subtraction can overflow when the versions have opposite signs and large magnitudes.
      if (v==0) v = M_version - pv.M_version;
      return v;
    }

    public override bool Equals(Object o) {
      // Equality follows CompareTo, so the URI and the version must both match.
      if (o is PersistentFileId)
        return CompareTo(o)==0;
      return false;
    }

    public override int GetHashCode() {
      // Equal ids give equal hashes, as Equals requires.
      return M_uri.GetHashCode() + M_version;
    }

    internal String M_uri;
    internal int M_version;
  }


  [Serializable]
  public class PersistentFileVersionException : Exception {
  
    public PersistentFileVersionException(String msg) : base(msg) { }

  }
}
