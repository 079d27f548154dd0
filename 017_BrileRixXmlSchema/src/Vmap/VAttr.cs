/*
 * Plain holder for one attribute's name, value and prefix; the setters store values as given.
 */
using System;

namespace BrileRix.XmlSchema.Vmap
{
  public class VAttr
  {
    /// <summary>
    /// Link to a VNode, internal so only code in the same assembly can set or read it.
    /// </summary>
    internal VNode Vnode;
    private String Name;
    private String Value;
    private String Prefix;

    public VAttr() {}

    public virtual String GetName()
    {
      return Name;
    }

    public virtual void SetName(String _value)
    {
      Name = _value;
    }

    public virtual String GetValue()
    {
      return Value;
    }

    public virtual void SetValue(String _value)
    {
      Value = _value;
    }

    public virtual String GetPrefix()
    {
      return Prefix;
    }

    public virtual void SetPrefix(String _value)
    {
      Prefix = _value;
    }
  }
}
