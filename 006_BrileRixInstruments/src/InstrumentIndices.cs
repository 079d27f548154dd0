/*
 * Keeps a fixed, ordered list of index names and, for each name, an optional string value, an
 * optional XPath expression and an allow-blank flag. The names are checked on construction, and
 * every setter rejects a name that is not in the list. Two strings are built lazily from the
 * values in name order and then cached: a combined key and a printable form. Setting a value
 * clears both caches. Ordering, equality and hashing all go through the combined key, so they need
 * every name to have a value.
 */
namespace BrileRix.Instruments {
  using System;
  using BrileRix.Framework.Lang;
  using BrileRix.Framework.Util;
  using JHashMap = BrileRix.Framework.Util.JHashMap;
  using IJMap = BrileRix.Framework.Util.IJMap;
  using IJIterator = BrileRix.Framework.Util.IJIterator;
  using TextManager = BrileRix.Util.Text.TextManager;
  using XPathExpression = BrileRix.Xmlaccess.XPathExpression;
  public class InstrumentIndices : IComparable {
    const string CLASS_LOCAL = "InstrumentIndices";
    static readonly String CLASS_NAME = "com.brilerix.util.instruments" + "." + BrileRix.Framework.Support.ToString(CLASS_LOCAL);
    /// <summary>
    /// Source of the message texts for the exceptions below, looked up by key with optional
    /// arguments.
    /// </summary>
    static TextManager Errors = Package.Errors;
    /// <summary>
    /// Throws if the names are null or empty. The array is stored by reference, not copied, and
    /// every name starts with allow-blank set to false.
    /// </summary>
    public InstrumentIndices(System.String[] indexNames)
      : base() {
      _AP_Init();
      {
        bool namesMissing = indexNames == null;
        if (namesMissing)
          throw new System.SystemException(Errors.GetText("null-index"));
      }
      {
        bool namesEmpty = indexNames.Length == 0;
        if (namesEmpty)
          throw new System.SystemException(Errors.GetText("req-index"));
      }
      M_indexNames = indexNames;
      M_indexValueMap = new JHashMap();
      M_indexXPathMap = new JHashMap();
      M_indexAllowBlankMap = new JHashMap();
      // Must run after the maps are created, because it writes into the allow-blank map.
      SetAllowBlankValueForAll(false);
    }
    public InstrumentIndices(InstrumentIndices basedOn)
      : this(basedOn, false) {
    }
    /// <summary>
    /// Shares the names array of basedOn, since GetIndexNames returns the field itself. Values and
    /// XPaths are copied only when includeMaps is true, but allow-blank flags are always copied. A
    /// null basedOn fails in the chained call.
    /// </summary>
    public InstrumentIndices(InstrumentIndices basedOn, System.Boolean includeMaps)
      : this(basedOn.GetIndexNames()) {
      int j;
      {
        bool copyMaps = includeMaps;
        if (copyMaps) {
          for (j = 0; j < M_indexNames.Length; j++) {
            System.String idxVal = basedOn.GetIndexValue(M_indexNames[j]);
            {
              bool hasValue = idxVal != null;
              if (hasValue)
                M_indexValueMap.Put(M_indexNames[j], idxVal);
            }
            XPathExpression xp = basedOn.GetIndexXPathExp(M_indexNames[j]);
            {
              bool hasXPath = xp != null;
              if (hasXPath)
                M_indexXPathMap.Put(M_indexNames[j], xp);
            }
          }
        }
      }
      // Replaces the all-false defaults written by the chained constructor with the flags read
      // from basedOn.
      for (j = 0; j < M_indexNames.Length; j++)
        M_indexAllowBlankMap.Put(M_indexNames[j], new JBoolean(basedOn.GetIndexAllowBlankIndicator(M_indexNames[j])));
    }
    virtual public void SetAllowBlankValueForAll(System.Boolean flag) {
      for (int i = 0; i < M_indexNames.Length; i++)
        M_indexAllowBlankMap.Put(M_indexNames[i], new JBoolean(flag));
    }
    virtual public void SetIndexAllowBlankValue(System.String index, System.Boolean flag) {
      SetIndexAllowBlankValue(index, new JBoolean(flag));
    }
    /// <summary>
    /// Uses a linear search over the names. An unknown name throws with the full comma list of
    /// names, and a null index fails on the Equals call.
    /// </summary>
    virtual public void SetIndexAllowBlankValue(System.String index, JBoolean flag) {
      bool foundIndex = false;
      int i = 0;
      {
        for (; i < M_indexNames.Length; i++) {
          {
            bool isMatch = index.Equals(M_indexNames[i]);
            if (isMatch) {
              foundIndex = true;
              break;
            }
          }
        }
      }
      {
        bool found = foundIndex;
        if (found) {
          M_indexAllowBlankMap.Put(index, flag);
        }
        else {
					throw new System.SystemException(Errors.GetText("unknown-index-name", 
																													index,
																													GetIndexNamesAsString()));
        }
      }
    }
    /// <summary>
    /// Built on first call and reused afterwards; for example, names {"a","b","c"} give "a,b,c".
    /// </summary>
    virtual public System.String GetIndexNamesAsString() {
      {
        bool notBuilt = M_indexNamesAsString == null;
        if (notBuilt) {
          M_indexNamesAsString = "";
          for (int i = 0; i < M_indexNames.Length; i++) {
            M_indexNamesAsString += M_indexNames[i];
            {
              bool notLast = i < M_indexNames.Length - 1;
              if (notLast)
                M_indexNamesAsString += ",";
            }
          }
        }
      }
      return M_indexNamesAsString;
    }
    /// <summary>
    /// Locks on this instance for the whole check and store. A null value is rejected.
    /// </summary>
    virtual public void SetIndexValue(System.String index, System.String value) {
  		System.Threading.Monitor.Enter(this);
      try {
        bool foundIndex = false;
        {
          bool valueMissing = value == null;
          if (valueMissing)
            throw new System.SystemException(Errors.GetText("null-index-value"));
        }
        int i = 0;
        {
          for (; i < M_indexNames.Length; i++) {
            {
              bool isMatch = index.Equals(M_indexNames[i]);
              if (isMatch) {
                foundIndex = true;
                break;
              }
            }
          }
        }
        {
          bool found = foundIndex;
          if (found) {
            // The trimmed copy is used only for the blank test; the untrimmed value is what gets
            // stored. With allow-blank false, "  " trims to "" and throws.
            String theValue = value.Trim();
            {
              bool acceptable = !(theValue.Equals("")) || GetIndexAllowBlankIndicator(index);
              if (acceptable) {
                M_indexValueMap.Put(index, value);
                // Both cached strings depend on the values, so they are cleared here and rebuilt
                // on their next read.
                M_combinedValue = null;
                M_printableNameValue = null;
              }
              else {
								throw new System.SystemException(Errors.GetText("blank-not-allowed", 
																																index));
              }
            }
          }
          else {
							throw new System.SystemException(Errors.GetText("unknown-index-name", 
																															index,
																															GetIndexNamesAsString()));
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    virtual public void SetIndexXPath(System.String index, XPathExpression xpath) {
  		System.Threading.Monitor.Enter(this);
      try {
        bool foundIndex = false;
        {
          bool xpathMissing = xpath == null;
          if (xpathMissing)
            throw new System.SystemException(Errors.GetText("null-index-xpath"));
        }
        int i = 0;
        {
          for (; i < M_indexNames.Length; i++) {
            {
              bool isMatch = index.Equals(M_indexNames[i]);
              if (isMatch) {
                foundIndex = true;
                break;
              }
            }
          }
        }
        {
          bool found = foundIndex;
          if (found) {
            // The XPath is not part of either cached string, so no cache is cleared.
            M_indexXPathMap.Put(index, xpath);
          }
          else {
						throw new System.SystemException(Errors.GetText("unknown-index-name", 
																														index,
																														GetIndexNamesAsString()));
          }
        }
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    /// <summary>
    /// Does no name check; returns null for a name that is unset or unknown.
    /// </summary>
    virtual public System.String GetIndexValue(System.String index) {
      return (System.String) M_indexValueMap.Get(index);
    }
    virtual public XPathExpression GetIndexXPathExp(System.String index) {
      return (XPathExpression) M_indexXPathMap.Get(index);
    }
    virtual public System.Boolean GetIndexAllowBlankIndicator(System.String index) {
      JBoolean allowBlank = (JBoolean) M_indexAllowBlankMap.Get(index);
      // A name with no stored flag counts as allowing blanks. The constructors store a flag for
      // every name, so for a listed name the stored flag decides.
      return allowBlank == null || allowBlank.BooleanValue();
    }
    virtual public System.String[] GetIndexNames() {
      return M_indexNames;
    }
    /// <summary>
    /// Walks only the names that have a value, in whatever order the hash map yields them, not the
    /// declared order.
    /// </summary>
    virtual public IJIterator Iterator() {
      return M_indexValueMap.KeySet().Iterator();
    }
    /// <summary>
    /// Joins name_value pairs with "-" in declared name order; for example, names {"a","b"} with
    /// values "1" and "2" give "a_1-b_2". If a name has no value, this throws
    /// "unexpected-null-value".
    /// </summary>
    virtual public System.String GetCombinedIndexValues() {
  		System.Threading.Monitor.Enter(this);
      try {
        {
          bool notCached = M_combinedValue == null;
          if (notCached) {
            M_combinedValue = "";
            for (int i = 0; i < M_indexNames.Length; i++) {
              {
                bool hasValue = M_indexValueMap.Get(M_indexNames[i]) != null;
                if (hasValue) {
                  string value = BrileRix.Framework.Support.ToString(M_indexNames[i]) + "_" + BrileRix.Framework.Support.ToString((string) M_indexValueMap.Get(M_indexNames[i]));
                  {
                    // The separator goes before every pair except the first, so no leading or
                    // trailing "-" appears.
                    bool notFirst = i > 0;
                    if (notFirst)
                      value = "-" + BrileRix.Framework.Support.ToString(value);
                  }
                  M_combinedValue += value;
                }
                else {
									throw new System.SystemException(Errors.GetText("unexpected-null-value", 
																																	M_indexNames[i]));
                }
              }
            }
          }
        }
        return M_combinedValue;
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    /// <summary>
    /// Same walk as the combined key but in display form; the same example gives "[a=1,b=2]". It
    /// also throws when a value is missing.
    /// </summary>
    virtual public System.String GetPrintableIndexNameValue() {
  		System.Threading.Monitor.Enter(this);
      try {
        {
          bool notCached = M_printableNameValue == null;
          if (notCached) {
            M_printableNameValue = "[";
            for (int i = 0; i < M_indexNames.Length; i++) {
              {
                bool hasValue = M_indexValueMap.Get(M_indexNames[i]) != null;
                if (hasValue) {
                  string value = BrileRix.Framework.Support.ToString(M_indexNames[i]) + "=" + BrileRix.Framework.Support.ToString((string) M_indexValueMap.Get(M_indexNames[i]));
                  {
                    bool notFirst = i > 0;
                    if (notFirst)
                      value = "," + BrileRix.Framework.Support.ToString(value);
                  }
                  M_printableNameValue += value;
                }
                else {
									throw new System.SystemException(Errors.GetText("unexpected-null-value", 
																																	M_indexNames[i]));
                }
              }
            }
            M_printableNameValue += "]";
          }
        }
        return M_printableNameValue;
      }
      finally {
        System.Threading.Monitor.Exit(this);
      }
    }
    /// <summary>
    /// Returns the internal map itself rather than a copy.
    /// </summary>
    virtual public IJMap GetIndexValueMap() {
      return M_indexValueMap;
    }
    /// <summary>
    /// Compares the other object's key against this one, which reverses ordinary string order. For
    /// this "a_1" and other "a_2", "a_2".CompareTo("a_1") is positive, so this object sorts after
    /// the other. A non-InstrumentIndices argument fails the cast.
    /// </summary>
    virtual public System.Int32 CompareTo(System.Object o1) {
      InstrumentIndices ii = (InstrumentIndices) o1;
      System.String cmp = ii.GetCombinedIndexValues();
      return cmp.CompareTo(GetCombinedIndexValues());
    }
    public override System.Boolean Equals(System.Object o) {
      if (System.Object.ReferenceEquals(this, o))
        return true;
      InstrumentIndices ii = o as InstrumentIndices;
      if (ii == null)
        return false;
      // Building a key throws SystemException when a value is missing; that case is reported as
      // not equal instead of being passed on.
      try {
        return CompareTo(ii) == 0;
      }
      catch (System.SystemException) {
        return false;
      }
    }
    /// <summary>
    /// Hashes the combined key, so objects that are equal by key share a hash. Unlike Equals, this
    /// lets the missing-value exception through.
    /// </summary>
    public override System.Int32 GetHashCode() {
      return GetCombinedIndexValues().GetHashCode();
    }
    /// <summary>
    /// Clears both cached strings; the first constructor calls this before anything else.
    /// </summary>
    void  _AP_Init() {
      M_combinedValue = null;
      M_printableNameValue = null;
    }
    /// <summary>
    /// Declared order of the names; it sets the order of both cached strings.
    /// </summary>
    System.String[] M_indexNames = null;
    /// <summary>
    /// Cache for GetIndexNamesAsString; no setter clears it.
    /// </summary>
    System.String M_indexNamesAsString = null;
    /// <summary>
    /// Maps each name to a JBoolean allow-blank flag.
    /// </summary>
    JHashMap M_indexAllowBlankMap = null;
    /// <summary>
    /// Maps each name to its stored string value.
    /// </summary>
    JHashMap M_indexValueMap = null;
    /// <summary>
    /// Maps each name to its XPathExpression.
    /// </summary>
    JHashMap M_indexXPathMap = null;
    /// <summary>
    /// Cached key from GetCombinedIndexValues; null means it will be rebuilt on the next call.
    /// </summary>
    System.String M_combinedValue = null;
    /// <summary>
    /// Cached text from GetPrintableIndexNameValue; null means it will be rebuilt on the next call.
    /// </summary>
    System.String M_printableNameValue = null;
  }
}
