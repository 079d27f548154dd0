using BrileRix.Wsutility.Messaging.Messages;
using BrileRix.Framework.Util;

namespace BrileRix.Wsutility.Messaging.Basic
{
  using System;

  /// <summary>
  /// Names and values are parallel lists: entry i of each forms one header. Duplicate names are
  /// allowed and their insertion order is kept.
  /// </summary>
  public class BasicHeaderBag
  {
    protected internal JArrayList M_names;
    protected internal JArrayList M_values;

    /// <summary>Creates this instance</summary>
    public BasicHeaderBag ()
    {
      M_names = new JArrayList();
      M_values = new JArrayList();
    }
    
    /// <summary>Creates this instance with an initial capacity</summary>
    /// <param name="estimatedNumHeaders"></param>
    public BasicHeaderBag(int estimatedNumHeaders)
    {
      M_names = new JArrayList(estimatedNumHeaders);
      M_values = new JArrayList(estimatedNumHeaders);
    }
    
    /// <inheritdoc />
    public virtual string GetMessageHeader(string name)
    {
      // Header names have no letter case; only the first occurrence is returned.
      for (int index = 0; index < M_names.Size(); index++)
        if (string.Equals((string) M_names.Get(index), name, StringComparison.OrdinalIgnoreCase))
          return (string) M_values.Get(index);
      
      // not found
      return null;
    }
        
    /// <inheritdoc />
    public virtual void SetMessageHeader(string name, string value)
    {
      int firstIndex = M_names.IndexOf(name);
      
      // add a new header...
      if (firstIndex < 0) 
      {
        if (value != null)
          AddMessageHeader(name, value);
      }
      // ...or replace, or delete an existing header 
      else
      {
        // delete any duplicates of the header to be set
        for (int i = M_names.Size() - 1; i > firstIndex; i--) 
        {
          if (M_names.Get(i).Equals (name)) 
          {
            M_names.Remove(i);
            M_values.Remove(i);
          }
        }
        
        // A null value deletes the header, so set cannot be used to store a null.
        if (value == null) 
        {
          M_names.Remove(firstIndex);
          M_values.Remove(firstIndex);
        } 
        else 
        {
          // The first occurrence keeps its position, so the header order stays stable.
          M_values.Set(firstIndex, value);          
        }
      }
    }

    
    /// <inheritdoc />
    public virtual void AddMessageHeader(string name, string value)
    {
      M_names.Add(name);
      M_values.Add(value);
    }
    
    /// <inheritdoc />
    public virtual MessageHeaderIterator GetMessageHeaders()
    {
      // The iterator shares the live lists, so changing the bag while iterating shifts what it
      // returns.
      return new HeaderIterator(M_names, M_values);
    }
    
    /// <inheritdoc />
    public virtual void ClearHeaders()
    {
      M_names.Clear();
      M_values.Clear();
    }
    
    /// <summary>
    /// An simple iterator that works off a names and values arraylist in a coordinated manner.
    /// </summary>
    public class HeaderIterator : MessageHeaderIterator
    {
      internal int Index;

      internal int NextIndex;

      internal JArrayList Names;

      internal JArrayList Values;

      /// <summary>Creates a new instance of this object given its underlying arrays</summary>
      /// <param name="names"></param>
      /// <param name="values"></param>
      public HeaderIterator(JArrayList names, JArrayList values)
      {
        _AP_Init();
        Names = names;
        Values = values;
      }

      /// <summary>
      /// Returns the next name.
      /// </summary>
      /// <returns></returns>
      public virtual bool Next()
      {
        // Index advances even past the end, so Name and Value must be called only after Next
        // returns true.
        bool retval = NextIndex < Names.Size();
        Index = NextIndex;
        NextIndex++;
        return retval;
      }

      /// <summary>
      /// Returns the name of the current header.
      /// </summary>
      /// <returns></returns>
      public virtual string Name()
      {
        return (string) Names.Get(Index);
      }

      /// <summary>
      /// Returns the value of the current header.
      /// </summary>
      /// <returns></returns>
      public virtual string Value()
      {
        return (string) Values.Get(Index);
      }

      private void  _AP_Init()
      {
        // Starts before the first entry, so Next must be called once before Name or Value.
        Index = - 1;
      }
    }
  }
}
